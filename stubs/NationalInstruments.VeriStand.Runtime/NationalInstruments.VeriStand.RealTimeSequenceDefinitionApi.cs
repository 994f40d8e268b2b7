// Stand-in for VeriStand's real-time sequence definition API (namespace NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi): written from the plug-in's callers; not NI code.
// A sequence file is read and written as plain XML holding the sequence's parameter declarations:
// <RealTimeSequence><Variables><Parameters><Parameter Identifier="" DataType="Float64" DefaultValue="0" DefaultChannel=""/>...
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using NationalInstruments.VeriStand.Data;

namespace NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi
{
    public partial class RealTimeSequence
    {
        public const string NamespaceName = "http://www.ni.com/VeriStand/RealTimeSequence";

        private static readonly XNamespace Ns = NamespaceName;

        public RealTimeSequence()
        {
        }

        /// <summary>Reads a sequence file; throws if the file is missing or is not a sequence.</summary>
        public RealTimeSequence(string path)
        {
            var root = XDocument.Load(path).Root;
            if (root == null || root.Name.LocalName != "RealTimeSequence")
            {
                throw new InvalidDataException("Not a real-time sequence file: " + path);
            }
            // Only the parameter declarations are read from the file in this stub, while
            // VeriStand's sequence class also loads the sequence's local variables, return value
            // and code.
            var parameters = root.Element(Ns + "Variables")?.Element(Ns + "Parameters")?.Elements(Ns + "Parameter") ?? Enumerable.Empty<XElement>();
            foreach (var element in parameters)
            {
                Variables.Parameters.Variables.Add(new ParameterDeclaration(
                    (string)element.Attribute("Identifier") ?? string.Empty,
                    Enum.TryParse((string)element.Attribute("DataType"), out DataType type) ? type : DataType.Float64,
                    (string)element.Attribute("DefaultValue") ?? string.Empty,
                    (string)element.Attribute("DefaultChannel") ?? string.Empty));
            }
        }

        public SequenceVariables Variables { get; } = new SequenceVariables();

        public void SaveSequence(string path)
        {
            // Only the parameter declarations are written here, so a file saved by this stub holds
            // nothing else, whereas VeriStand's SaveSequence writes the whole sequence including
            // its code.
            new XDocument(new XElement(Ns + "RealTimeSequence",
                new XElement(Ns + "Variables",
                    new XElement(Ns + "Parameters", Variables.Parameters.Variables.Select(p => new XElement(Ns + "Parameter",
                        new XAttribute("Identifier", p.Identifier),
                        new XAttribute("DataType", p.DataType.ToString()),
                        new XAttribute("DefaultValue", p.DefaultValueText),
                        new XAttribute("DefaultChannel", p.DefaultAssignment.Channel ?? string.Empty))))))).Save(path);
        }
    }

    public partial class SequenceVariables
    {
        public ParameterDeclarations Parameters { get; } = new ParameterDeclarations();
    }

    public partial class ParameterDeclarations
    {
        public IList<ParameterDeclaration> Variables { get; } = new List<ParameterDeclaration>();
    }

    /// <summary>What a parameter is assigned to by default: a channel, or nothing (then its default value).</summary>
    public partial class ParameterAssignment
    {
        public string Channel { get; set; } = string.Empty;
    }

    public partial class ParameterDeclaration
    {
        public ParameterDeclaration(string identifier, DataType dataType, string defaultValue, string defaultChannel)
        {
            Identifier = identifier;
            DataType = dataType;
            DefaultValueText = defaultValue ?? string.Empty;
            DefaultAssignment = new ParameterAssignment { Channel = defaultChannel ?? string.Empty };
        }

        public string Identifier { get; }

        public DataType DataType { get; }

        public ParameterAssignment DefaultAssignment { get; }

        internal string DefaultValueText { get; }

        /// <summary>The default value typed by <see cref="DataType"/>; null for types without a scalar value.</summary>
        public DataValue DefaultValue
        {
            get
            {
                var text = DefaultValueText;
                var culture = CultureInfo.InvariantCulture;
                switch (DataType)
                {
                    case DataType.Boolean:
                        return new BooleanValue(bool.TryParse(text, out var b) ? b : text == "1");
                    case DataType.I32:
                        return new I32Value(int.TryParse(text, NumberStyles.Integer, culture, out var i32) ? i32 : 0);
                    case DataType.I64:
                        return new I64Value(long.TryParse(text, NumberStyles.Integer, culture, out var i64) ? i64 : 0L);
                    case DataType.U32:
                        return new U32Value(uint.TryParse(text, NumberStyles.Integer, culture, out var u32) ? u32 : 0u);
                    case DataType.U64:
                        return new U64Value(ulong.TryParse(text, NumberStyles.Integer, culture, out var u64) ? u64 : 0ul);
                    case DataType.Float64:
                        return new DoubleValue(double.TryParse(text, NumberStyles.Float, culture, out var d) ? d : 0d);
                    default:
                        return null;
                }
            }
        }
    }
}

// Stand-in for NI's HMI framework (namespace NationalInstruments.Hmi.Core): written from the plug-in's callers; not NI code.
using System;
using NationalInstruments.DataTypes;
using NationalInstruments.DynamicProperties;

namespace NationalInstruments.Hmi.Core
{
    /// <summary>An XML name (local name and namespace) of a serialized property.</summary>
    public sealed partial class NameWithNamespace : IEquatable<NameWithNamespace>
    {
        public NameWithNamespace(string name, string namespaceName)
        {
            Name = name ?? string.Empty;
            Namespace = namespaceName ?? string.Empty;
        }

        public string Name { get; }

        public string Namespace { get; }

        public bool Equals(NameWithNamespace other) => other != null && Name == other.Name && Namespace == other.Namespace;

        public override bool Equals(object obj) => Equals(obj as NameWithNamespace);

        public override int GetHashCode() => Name.GetHashCode() ^ Namespace.GetHashCode();

        public override string ToString() => string.IsNullOrEmpty(Namespace) ? Name : "{" + Namespace + "}" + Name;
    }

    /// <summary>Data types of HMI values that have no LabVIEW equivalent.</summary>
    public static partial class CustomTypes
    {
        /// <summary>The type of an alarm reference (a cluster named "Alarm" holding the alarm path).</summary>
        public static NIType Alarm { get; } = CreateAlarmType();

        private static NIType CreateAlarmType()
        {
            var builder = NITypes.Factory.DefineCluster();
            builder.Name = "Alarm";
            builder.DefineField(NITypes.String, "Path");
            return builder.CreateType();
        }
    }

    /// <summary>XAML generation of HMI chart plots: properties keep their default attribute names.</summary>
    public partial class HmiChartPlotXamlHelper : XamlGenerationHelper
    {
    }
}

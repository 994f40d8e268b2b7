using System;
using System.Xml.Linq;
using NationalInstruments.DynamicProperties;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;

#pragma warning disable 1591
namespace NationalInstruments.VeriStand.SourceModel.LoggingSpecification
{
    /// <summary>
    /// This file defines the VariableMappingModel as a static on disk schema. This is used to store the variable mappings in the Logging Specification UI
    /// used by Logging Setup Page.
    /// </summary>
    public class VariableMappingModel : UIModel
    {
        private const string ElementName = "VariableMappingModel";
        public const string VariableNameName = "VariableName";
        public static readonly PropertySymbol VariableNameSymbol = ExposePropertySymbol<VariableMappingModel>(VariableNameName, string.Empty);
        
        public const string VariablePathName = "VariablePath";
        public static readonly PropertySymbol VariablePathSymbol = ExposePropertySymbol<VariableMappingModel>(VariablePathName, string.Empty);

        public const string MappingTypeName = "MappingTypeName";
        public static readonly PropertySymbol MappingTypeSymbol = ExposePropertySymbol<VariableMappingModel>(MappingTypeName, VariableMappingType.StartTriggerMapping);

        public VariableMappingModel()
        {  
        }

        public VariableMappingModel(string variableName, string variablePath)
        {
            VariableName = variableName;
            VariablePath = variablePath;
        }

        public override Type GetPropertyType(PropertySymbol identifier)
        {
            switch (identifier.Name)
            {
                case VariablePathName:
                    return typeof(string);
                case VariableNameName:
                    return typeof(string);
                case MappingTypeName:
                    return typeof(VariableMappingType);
                default:
                    return null;
            }
        }

        public override XName XmlElementName => XName.Get(ElementName, VeriStandNamespace.Name);

        [XmlParserFactoryMethod(ElementName, VeriStandNamespace.Name)]
        public static Element CreateVariableMappingModel(IElementCreateInfo info)
        {
            var model = new VariableMappingModel();

            model.Initialize(info);

            return model;
        }

        /// <summary>
        /// This represents the variableName from a VariableMappingModel.
        /// The default for this property is <see cref="string.Empty"/>
        /// </summary>
        public string VariableName
        {
            get { return ImmediateValueOrDefault<string>(VariableNameSymbol); }
            set { SetOrReplaceImmediateValue(VariableNameSymbol, value); }
        }
        
        /// <summary>
        /// This represents the variablePath from a VariableMappingModel.
        /// The default for this property is <see cref="string.Empty"/>
        /// </summary>
        public string VariablePath
        {
            get { return ImmediateValueOrDefault<string>(VariablePathSymbol); }
            set { SetOrReplaceImmediateValue(VariablePathSymbol, value); }
        }

        /// <summary>
        /// This represents the mapping type from a VariableMappingModel.
        /// The default for this property is <see cref="VariableMappingType.StartTriggerMapping"/>
        /// </summary>
        public VariableMappingType MappingType
        {
            get { return ImmediateValueOrDefault<VariableMappingType>(MappingTypeSymbol); }
            set { SetOrReplaceImmediateValue(MappingTypeSymbol, value); }
        }
    }
}

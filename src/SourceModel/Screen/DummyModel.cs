using System;
using System.Windows;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.DynamicProperties;
using NationalInstruments.Hmi.Core.Screen;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.Core;

namespace NationalInstruments.VeriStand.SourceModel.Screen
{
    /// <summary>
    /// Model for dummy model for completing the model graph.
    /// </summary>
    public class DummyModel : BaseScreenModel
    {
        /// <summary>
        /// The keyword carries this type's full name.
        /// </summary>
        public override BindingKeyword ModelDefinitionType { get; } = new BindingKeyword("NationalInstruments.VeriStand.SourceModel.Screen.DummyModel", null);

        /// <remarks>
        /// Do not use this constructor in any other way than internal to static
        /// factory methods.
        /// </remarks>
        protected DummyModel()
        {
        }

        public static DummyModel Create(IElementCreateInfo info)
        {
            // Host is set in the object initializer, so it is already in place when Initialize
            // runs.
            var model = new DummyModel { Host = info.Host };
            model.Initialize(info);
            return model;
        }

        public override Type GetPropertyType(PropertySymbol identifier)
        {
            // Returns null for every identifier, so no property of this model has a type.
            return null;
        }
    }
}

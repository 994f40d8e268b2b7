using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.DynamicProperties;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace NationalInstruments.VeriStand.SourceModel.Screen
{
    /// <summary>
    /// A boolean button model for VeriStand action controls that provide sequence parameter functionality.
    /// </summary>
    [ExposeAttachedProperties(typeof(VeriStandActionControlModelImplementation<VeriStandActionBooleanButtonModel>), "http://www.vendor.example/VeriStand")]
    public class VeriStandActionBooleanButtonModel : ActionBooleanBaseButtonModel, ISequenceParameterOwnerModel
    {
        /// <summary>
        /// This name is shared by XmlElementName and the factory attribute. Changing it stops
        /// existing screen files from loading.
        /// </summary>
        private const string VeriStandActionButtonName = "VeriStandActionButton";

        private VeriStandActionControlModelImplementation<VeriStandActionBooleanButtonModel> _actionControlModelImplementation;

        protected VeriStandActionBooleanButtonModel()
        {
            // DefaultValue and GetPropertyType dereference this field without a null check. It is
            // therefore created in the constructor, before the factory calls Initialize.
            _actionControlModelImplementation = new VeriStandActionControlModelImplementation<VeriStandActionBooleanButtonModel>(this);
        }

        /// <summary>
        /// The XML element name.
        /// </summary>
        public override XName XmlElementName
        {
            get { return XName.Get(VeriStandActionButtonName, "http://www.vendor.example/VeriStand"); }
        }

        /// <summary>
        /// Gets an enumerable that maps custom namespaces to older namespace versions and associates a specified <see cref="NamespaceSchema"/> 
        /// for each namespace / version.
        /// </summary>
        public override IEnumerable<ParsableNamespaceVersionCompatibility> ParsableNamespaceVersionCompatibility
        {
            get
            {
                // This adds a VersionZero entry for the VeriStand namespace to the base mappings,
                // so files written under that schema still parse.
                return base.ParsableNamespaceVersionCompatibility
                    .Concat(EnumerableHelper.ToEnumerable(new ParsableNamespaceVersionCompatibility("http://www.vendor.example/VeriStand", NamespaceSchema.VersionZero)));
            }
        }
        #region 'ActionBased' functionality

        /// <summary>
        /// Factory method used to create instances of <see cref="VeriStandActionBooleanButtonModel"/> when loading the model from a file.
        /// </summary>
        /// <param name="info">A specification object with information to create the model.</param>
        /// <returns>A new instance of a model with the properties from the created model.</returns>
        [XmlParserFactoryMethod(VeriStandActionButtonName, "http://www.vendor.example/VeriStand")]
        public static VeriStandActionBooleanButtonModel CreateVeriStandActionBooleanButtonModel(IElementCreateInfo info)
        {
            // The constructor is protected, so this factory is the entry point the parser uses
            // when loading from a file.
            var result = new VeriStandActionBooleanButtonModel();
            result.Initialize(info);
            return result;
        }

        /// <summary>
        /// The model spesific implementation for control behaviour.
        /// </summary>
        public override IActionControlModelImplementation<ActionBooleanBaseButtonModel> ActionControlModelImplementation
        {
            // The same instance is returned for the model's lifetime. It was created in the
            // constructor and is never reassigned.
            get { return _actionControlModelImplementation; }
        }

        /// <summary>
        /// Returns the default value of a given <paramref name="identifier"/> of a UIModel
        /// </summary>
        /// <param name="identifier">The <see cref="PropertySymbol" /> for which to retrieve the default value</param>
        /// <returns>The default value</returns>
        public override object DefaultValue(PropertySymbol identifier)
        {
            object value;
            // The implementation is consulted first. The base default applies only when it reports
            // that it does not handle the identifier.
            if (_actionControlModelImplementation.GetDefaultValue(identifier, out value))
            {
                return value;
            }

            return base.DefaultValue(identifier);
        }

        /// <summary>
        /// Called after the control is dropped on the screen in the UI.
        /// </summary>
        public void Placed()
        {
            _actionControlModelImplementation.Placed();
        }

        /// <summary>
        /// Implementation of <see cref="UIModel.GetPropertyType(PropertySymbol)" />
        /// </summary>
        /// <param name="identifier">The <see cref="PropertySymbol" /> for which to retrieve the 
        /// type</param>
        public override Type GetPropertyType(PropertySymbol identifier)
        {
            Type type;
            // As with DefaultValue, the implementation's answer takes precedence. The base lookup
            // applies only when it returns false.
            if (_actionControlModelImplementation.GetPropertyType(identifier, out type))
            {
                return type;
            }

            return base.GetPropertyType(identifier);
        }

        /// <summary>
        /// Resets sequence parameters to sequence file defaults.
        /// </summary>
        public void ResetSequenceParameters()
        {
            _actionControlModelImplementation.ResetSequenceParameters();
        }

        /// <summary>
        /// Gets or sets the Target.
        /// </summary>
        public string Target
        {
            get { return _actionControlModelImplementation.Target; }
            set { _actionControlModelImplementation.Target = value; }
        }
        #endregion

        /// <summary>
        /// Gets the Uri of the sequence file being used.
        /// </summary>
        public string SequencePath
        {
            // The sequence path is the inherited FilePath, not a separate stored property.
            get { return FilePath; }
        }

        /// <summary>
        /// Calls the action control model implementation on whether or not the parameters have changed.
        /// </summary>
        /// <param name="update">True if the sequence is to be updated.</param>
        public bool CheckParameters(bool update)
        {
            return _actionControlModelImplementation.CheckParameters(update);
        }

        /// <summary>
        /// Adds a range of components to the model.
        /// </summary>
        /// <param name="componentsToAdd">The range of UI model components to add.</param>
        public void ComponentsAddRange(IEnumerable<UIModel> componentsToAdd)
        {
            // Changes go through ComponentsForModify so they are made on the model's modifiable
            // component collection.
            ComponentsForModify.AddRange(componentsToAdd);
        }

        /// <summary>
        /// Removes any components from the model where the remove delegate returns true.
        /// </summary>
        /// <param name="removeDelegate">The delegate used to determine what is removed.</param>
        public void RemoveComponentsWhere(Func<object, bool> removeDelegate)
        {
            // The delegate receives each component as an object. Every component for which it
            // returns true is removed.
            ComponentsForModify.RemoveWhere(removeDelegate);
        }
    }
}

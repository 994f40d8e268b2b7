/*
 * Keeps an x/y calculated channel's choice between a connected channel and a constant value in
 * step with its system definition base node. Four undoable properties record their changes through
 * the transaction recruiter. UpdateBaseNodeRepresentationOnPropertyChange writes a changed
 * property to the base node under a property name the subclass supplies, and RefreshFromBaseNode
 * reads all four back while the channel is connected. Wiring a channel into the x or y input,
 * whether from the diagram or through SetInputToBaseNode, clears the matching constant flag in
 * both the model and the base node. The flags also decide which unwired inputs are reported as
 * unspecified and what the terminal documentation shows.
 */
using NationalInstruments.DynamicProperties;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using System.Collections.Generic;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    public abstract class BoundedNumericCalculatedChannel : CalculatedChannel
    {
        /// <summary>
        /// Both inputs start as constants with value 0.0, the same defaults the property symbols
        /// register below (true and 0.0).
        /// </summary>
        private bool _isXConstant = true;
        private bool _isYConstant = true;
        private double _xConstantValue;
        private double _yConstantValue;

        protected BoundedNumericCalculatedChannel() { }

        /// <summary>
        /// Gets or sets a value that corresponds to whether the x channel is a constant.
        /// </summary>
        public bool IsXConstant
        {
            get => _isXConstant;
            set
            {
                // A transaction item is enlisted only when the value actually changes, so
                // assigning the current value records no undo step and raises no base node update.
                // The item carries the old and new values plus a lambda that writes the field
                // directly, so undo and redo restore the field without passing back through this
                // setter.
                if (_isXConstant != value)
                {
                    this.TransactionRecruiter.EnlistPropertyItem(this, nameof(NationalInstruments.VeriStand.SourceModel.Mapping.BoundedNumericCalculatedChannel.IsXConstant), this._isXConstant, value, (v, _) => _isXConstant = v, TransactionHints.Semantic);
                    _isXConstant = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value that corresponds to whether the y channel is a constant.
        /// </summary>
        public bool IsYConstant
        {
            get => _isYConstant;
            set
            {
                if (_isYConstant != value)
                {
                    this.TransactionRecruiter.EnlistPropertyItem(this, nameof(NationalInstruments.VeriStand.SourceModel.Mapping.BoundedNumericCalculatedChannel.IsYConstant), this._isYConstant, value, (v, _) => _isYConstant = v, TransactionHints.Semantic);
                    _isYConstant = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the constant value used for the x channel.
        /// </summary>
        public double XConstantValue
        {
            get => _xConstantValue;
            set
            {
                // Doubles are compared with !=, so under IEEE rules a NaN never equals the stored
                // NaN and every NaN assignment enlists a new item.
                if (_xConstantValue != value)
                {
                    this.TransactionRecruiter.EnlistPropertyItem(this, nameof(NationalInstruments.VeriStand.SourceModel.Mapping.BoundedNumericCalculatedChannel.XConstantValue), this._xConstantValue, value, (v, _) => _xConstantValue = v, TransactionHints.Semantic);
                    _xConstantValue = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the constant value used for the y channel.
        /// </summary>
        public double YConstantValue
        {
            get => _yConstantValue;
            set
            {
                if (_yConstantValue != value)
                {
                    this.TransactionRecruiter.EnlistPropertyItem(this, nameof(NationalInstruments.VeriStand.SourceModel.Mapping.BoundedNumericCalculatedChannel.YConstantValue), this._yConstantValue, value, (v, _) => _yConstantValue = v, TransactionHints.Semantic);
                    _yConstantValue = value;
                }
            }
        }

        /// <summary>
        /// Exposes static property IsXConstant, which corresponds to the IsXConstant of this channel
        /// </summary>
        public static readonly PropertySymbol IsXConstantPropertySymbol = Element.ExposeStaticProperty<NationalInstruments.VeriStand.SourceModel.Mapping.BoundedNumericCalculatedChannel>(nameof(NationalInstruments.VeriStand.SourceModel.Mapping.BoundedNumericCalculatedChannel.IsXConstant), (NationalInstruments.VeriStand.SourceModel.Mapping.BoundedNumericCalculatedChannel obj) => obj.IsXConstant, (obj, value) => obj.IsXConstant = (bool)value, PropertySerializers.BooleanSerializer, true);

        /// <summary>
        /// Exposes static property IsYConstant, which corresponds to the IsYConstant of this channel
        /// </summary>
        public static readonly PropertySymbol IsYConstantPropertySymbol = Element.ExposeStaticProperty<NationalInstruments.VeriStand.SourceModel.Mapping.BoundedNumericCalculatedChannel>(nameof(NationalInstruments.VeriStand.SourceModel.Mapping.BoundedNumericCalculatedChannel.IsYConstant), (NationalInstruments.VeriStand.SourceModel.Mapping.BoundedNumericCalculatedChannel obj) => obj.IsYConstant, (obj, value) => obj.IsYConstant = (bool)value, PropertySerializers.BooleanSerializer, true);

        /// <summary>
        /// Exposes static property XConstantValue, which corresponds to the XConstantValue of this channel
        /// </summary>
        public static readonly PropertySymbol XConstantValuePropertySymbol = Element.ExposeStaticProperty<NationalInstruments.VeriStand.SourceModel.Mapping.BoundedNumericCalculatedChannel>(nameof(NationalInstruments.VeriStand.SourceModel.Mapping.BoundedNumericCalculatedChannel.XConstantValue), (NationalInstruments.VeriStand.SourceModel.Mapping.BoundedNumericCalculatedChannel obj) => obj.XConstantValue, (obj, value) => obj.XConstantValue = (double)value, PropertySerializers.DoubleSerializer, 0.0);

        /// <summary>
        /// Exposes static property YConstantValue, which corresponds to the YConstantValue of this channel
        /// </summary>
        public static readonly PropertySymbol YConstantValuePropertySymbol = Element.ExposeStaticProperty<NationalInstruments.VeriStand.SourceModel.Mapping.BoundedNumericCalculatedChannel>(nameof(NationalInstruments.VeriStand.SourceModel.Mapping.BoundedNumericCalculatedChannel.YConstantValue), (NationalInstruments.VeriStand.SourceModel.Mapping.BoundedNumericCalculatedChannel obj) => obj.YConstantValue, (obj, value) => obj.YConstantValue = (double)value, PropertySerializers.DoubleSerializer, 0.0);
        /// <summary>
        /// Subclasses supply the base node property names. The x and y channel names also serve as
        /// the input terminal names, and later methods compare them with a terminal's Name or
        /// PropertyName.
        /// </summary>
        public abstract string IsXConstantBaseNodePropertyName { get; }
        public abstract string IsYConstantBaseNodePropertyName { get; }
        public abstract string XConstantValueBaseNodePropertyName { get; }
        public abstract string YConstantValueBaseNodePropertyName { get; }
        public abstract string XChannelBaseNodePropertyName { get; }
        public abstract string YChannelBaseNodePropertyName { get; }

        /// <summary>
        /// These readers are used only by RefreshFromBaseNode to pull each value out of the base
        /// node.
        /// </summary>
        public abstract bool GetIsXConstantBaseNodeValue(BaseNode baseNode);

        public abstract bool GetIsYConstantBaseNodeValue(BaseNode baseNode);

        public abstract double GetXConstantValueBaseNodeValue(BaseNode baseNode);

        public abstract double GetYConstantValueBaseNodeValue(BaseNode baseNode);

        internal override void RefreshFromBaseNode()
        {
            base.RefreshFromBaseNode();

            // When the channel is not connected to a system definition, the model keeps its
            // current values. Assigning through the setters means a value that already matches
            // records nothing.
            if (IsConnectedToSystemDefinition)
            {
                IsXConstant = GetIsXConstantBaseNodeValue(BaseNode);
                IsYConstant = GetIsYConstantBaseNodeValue(BaseNode);
                XConstantValue = GetXConstantValueBaseNodeValue(BaseNode);
                YConstantValue = GetYConstantValueBaseNodeValue(BaseNode);
            }
        }

        protected override void UpdateBaseNodeRepresentationOnPropertyChange(TransactionItem item)
        {
            base.UpdateBaseNodeRepresentationOnPropertyChange(item);

            // The cases match the names the setters pass to EnlistPropertyItem through nameof. Any
            // other property is left to the base class, which has already handled it above.
            switch (item.PropertyName)
            {
                case nameof(IsXConstant):
                    this.EnlistSetBooleanProperty(BaseNode, IsXConstantBaseNodePropertyName, IsXConstant);
                    break;
                case nameof(IsYConstant):
                    this.EnlistSetBooleanProperty(BaseNode, IsYConstantBaseNodePropertyName, IsYConstant);
                    break;
                case nameof(XConstantValue):
                    this.EnlistSetDoubleProperty(BaseNode, XConstantValueBaseNodePropertyName, XConstantValue);
                    break;
                case nameof(YConstantValue):
                    this.EnlistSetDoubleProperty(BaseNode, YConstantValueBaseNodePropertyName, YConstantValue);
                    break;
            }
        }

        internal override void ReflectConnectionInSystemDefinition(MappingDiagramNodeTerminal sourceTerminal, MappingDiagramNodeTerminal destinationTerminal)
        {
            // Only input terminals of a connected channel clear a flag. The flag is cleared before
            // the base class reflects the connection itself.
            if (IsConnectedToSystemDefinition && destinationTerminal.IsInput())
            {
                ClearIsConstant(BaseNode, destinationTerminal.PropertyName);
            }
            base.ReflectConnectionInSystemDefinition(sourceTerminal, destinationTerminal);
        }

        protected override void SetInputToBaseNode(BaseNode calculatedChannel, string propertyName, BaseNode input)
        {
            base.SetInputToBaseNode(calculatedChannel, propertyName, input);

            // A null input leaves the constant flag as it is, so removing a channel does not
            // switch the input back to its constant.
            if (input != null)
            {
                ClearIsConstant(calculatedChannel, propertyName);
            }
        }

        /// <summary>
        /// Sets the corresponding IsXConstant or IsYConstant to false when the input is connected to a channel.
        /// </summary>
        /// <param name="calculatedChannel">The base node of the calculated channel.</param>
        /// <param name="propertyName">The name of the input property that was connected.</param>
        private void ClearIsConstant(BaseNode calculatedChannel, string propertyName)
        {
            // The property name is checked against the x input first and then the y input, and any
            // other name changes nothing. The model property is set (and recorded for undo), and
            // the base node property is enlisted separately with false, so the two stay
            // consistent.
            if(propertyName == XChannelBaseNodePropertyName)
            {
                IsXConstant = false;
                this.EnlistSetBooleanProperty(calculatedChannel, IsXConstantBaseNodePropertyName, false);
            }
            else if(propertyName == YChannelBaseNodePropertyName)
            {
                IsYConstant = false;
                this.EnlistSetBooleanProperty(calculatedChannel, IsYConstantBaseNodePropertyName, false);
            }
        }

        /// <summary>
        /// The message text is assigned even when the method returns false.
        /// </summary>
        protected override bool ShouldReportChannelNotSpecifiedMessageForInputTerminal(MappingDiagramNodeTerminal inputTerminal, out string messageText)
        {
            messageText = LocalizedStrings.MappingDiagram_CalculatedChannelInputChannelUnspecifiedAndNoConstant;
            // && binds tighter than ||. For example, an x terminal with IsXConstant false returns
            // true and is reported, while the same terminal with IsXConstant true returns false
            // because the constant supplies the value. Terminals that are neither x nor y always
            // return false.
            return inputTerminal.Name.Equals(XChannelBaseNodePropertyName) && IsXConstant == false ||
                   inputTerminal.Name.Equals(YChannelBaseNodePropertyName) && IsYConstant == false;
        }

        protected override bool IsChannelConfiguredToUseConstantValue(MappingDiagramNodeTerminal inputTerminal)
        {
            // This is the reverse of the check above: x with IsXConstant true, or y with
            // IsYConstant true, counts as using its constant. Any other terminal returns false.
            return inputTerminal.Name.Equals(XChannelBaseNodePropertyName) && IsXConstant == true ||
                   inputTerminal.Name.Equals(YChannelBaseNodePropertyName) && IsYConstant == true;
        }

        public override IEnumerable<string> InputTerminalNames
        {
            get
            {
                // A new array is built on every read, always ordered x then y.
                return new[] { XChannelBaseNodePropertyName, YChannelBaseNodePropertyName };
            }
        }

        public override IDocumentation CreateDocumentationForTerminal(Terminal terminal)
        {
            var doc = (Documentation)base.CreateDocumentationForTerminal(terminal);
            // The terminal is assumed to be a MappingDiagramNodeTerminal, and the static Equals
            // also accepts a null property name. For example, an x input with IsXConstant true and
            // XConstantValue 2.5 gets " (2.5)" appended to its documented name. The number is
            // formatted by string interpolation under the current culture.
            if (Equals(((MappingDiagramNodeTerminal)terminal).PropertyName, XChannelBaseNodePropertyName) && IsXConstant)
                doc.Name += $" ({XConstantValue})";
            else if (Equals(((MappingDiagramNodeTerminal)terminal).PropertyName, YChannelBaseNodePropertyName) && IsYConstant)
                doc.Name += $" ({YConstantValue})";
            // Terminals whose input is not constant, or that are neither x nor y, keep the base
            // documentation unchanged.
            return doc;
        }
    }
}

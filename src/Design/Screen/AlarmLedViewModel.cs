using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Documents;
using NationalInstruments.Composition;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Design;
using NationalInstruments.Controls.SourceModel;
using NationalInstruments.Core;
using NationalInstruments.Design;
using NationalInstruments.DynamicProperties;
using NationalInstruments.SourceModel;
using NationalInstruments.Hmi.Core;
using NationalInstruments.Hmi.Core.Screen;
using NationalInstruments.MocCommon.Design;
using NationalInstruments.PanelCommon.Design;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SourceModel.Screen;
using NationalInstruments.VeriStand.DataTypes;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.Search;
using NationalInstruments.DataTypes;
using NationalInstruments.Hmi.Core.Commands;
using NationalInstruments.Hmi.Core.Controls.Mapping;
using NationalInstruments.Shell;
using NationalInstruments.Restricted;
using NationalInstruments.Hmi.Core.SystemReflection;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.Controls.Primitives;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.PanelCommon.SourceModel;

namespace NationalInstruments.VeriStand.Design.Screen
{
    /// <summary>
    /// View Model for the Control indicator
    /// </summary>
    public class AlarmLedViewModel : BooleanLEDViewModel, IAlarmControlViewModel, ICustomizeSoftSelectionRect, IControlContextMenuHelper
    {
        private readonly AlarmControlViewModelImplementation<AlarmLedViewModel> _alarmControlViewModelImplementation;

        /// <summary>Initializes a new instance of the <see cref="AlarmLedViewModel" /> class.</summary>
        public AlarmLedViewModel(BooleanLEDModel model)
            : base(model)
        {
            // Assigned in the constructor body, so the field is still null while the base
            // constructor runs. The overrides below that use it must not be reached from there.
            _alarmControlViewModelImplementation = new AlarmControlViewModelImplementation<AlarmLedViewModel>(this);
        }

        /// <summary>
        /// Register AlarmStateChangedEventHandler event handler
        /// </summary>
        public void RegisterAlarmStateChangedEventHandler()
        {
            ((AlarmBooleanLedModel)Model).RegisterAlarmStateChangedEventHandler(AlarmStateChangedEventHandler);
        }

        /// <summary>
        /// Unregister AlarmStateChangedEventHandler event handler
        /// </summary>
        public void UnregisterAlarmStateChangedEventHandler()
        {
            ((AlarmBooleanLedModel)Model).UnregisterAlarmStateChangedEventHandler(AlarmStateChangedEventHandler);
        }

        /// <summary>
        /// Gets AlarmControlState from AlarmControlViewModelImplementation
        /// </summary>
        internal AlarmControlState AlarmControlState => _alarmControlViewModelImplementation.AlarmControlState;

        /// <summary>
        /// Events handler for AlarmChanged event
        /// Changes the icon based on the channel value
        /// </summary>
        private void AlarmStateChangedEventHandler(object sender, ClientAPI.AlarmChangeEventArgs eventArgs)
        {
            // ProxiedElement is passed so the implementation updates the displayed control
            // directly from the alarm change.
            _alarmControlViewModelImplementation.UpdateViewValue(ProxiedElement, eventArgs);
        }

        #region ICustomizeVisual

        /// <summary>
        /// Override to do special stuff on placement
        /// </summary>
        public override void Placed(PlacementReleaseEventArgs args)
        {
            // Base placement runs first, then the alarm-specific handling.
            base.Placed(args);

            _alarmControlViewModelImplementation.Placed(args);
        }

        #endregion

        #region ICustomizeSelect

        /// <summary>
        /// Override to do special stuff on Hard Select
        /// </summary>
        public override IEnumerable<Adorner> GetHardSelectAdorners()
        {
            // The base adorners are handed over so the implementation decides the final set.
            return _alarmControlViewModelImplementation.GetHardSelectAdorners(base.GetHardSelectAdorners());
        }

        /// <summary>
        /// Override to do special stuff on Soft Select
        /// </summary>
        public override IEnumerable<Adorner> GetSoftSelectAdorners()
        {
            return _alarmControlViewModelImplementation.GetSoftSelectAdorners(base.GetSoftSelectAdorners());
        }

        /// <summary>Gets the soft selection rectangle.</summary>
        /// <value>The soft selection rectangle.</value>
        /// <remarks>The soft selection rectangle defines whether a designer node is being hovered over, in which case it is highlighted.</remarks>
        public new SMRect SoftSelectionRectangle => _alarmControlViewModelImplementation.SoftSelectionRectangle;
        #endregion

        /// <summary>
        /// Override this method to add or remove commands from the configuration/inspector pane.
        /// </summary>
        public override void CreateCommandContent(ICommandPresentationContext context)
        {
            base.CreateCommandContent(context);
            // Alarm commands are added after the base LED commands in the same context.
            _alarmControlViewModelImplementation.CreateCommandContent(context);
        }

        /// <summary>
        /// Returns a list of ShellCommandInstances used to populate the context menu of this control in the screen
        /// </summary>
        public IEnumerable<ShellCommandInstance> CreateContextMenuCommands()
        {
            return _alarmControlViewModelImplementation.CreateContextMenuCommands();
        }

        /// <summary>
        /// Filter the commands that are found on the context menu to be displayed when the control is configured for Logic run setting.
        /// </summary>
        /// <returns>Returns list of configured commands</returns>
        public virtual IEnumerable<string> FilterContextMenuCommands()
        {
            // Nothing is filtered by default; derived classes override this to hide context menu
            // commands.
            return Enumerable.Empty<string>();
        }

        /// <summary>
        /// Notifies about the change in property and calls corresponding implementation.
        /// </summary>
        /// <param name="modelElement">Element which notifies about the change.</param>
        /// <param name="propertyName">Name of the changed property.</param>
        /// <param name="transactionItem">Previous and current values of the property.</param>
		public override void ModelPropertyChanged(Element modelElement, string propertyName, TransactionItem transactionItem)
		{
            base.ModelPropertyChanged(modelElement, propertyName, transactionItem);

            // The base handles the change first; the alarm implementation then reacts to the same
            // property.
            _alarmControlViewModelImplementation.ModelPropertyChanged(modelElement, propertyName, transactionItem);
        }

		/// <summary>
		/// Sets the given property to the given value
		/// </summary>
		protected override void SetProperty(PropertySymbol identifier, object value)
		{
            // ProxiedElement must be a BooleanContentButton; the cast throws otherwise.
            BooleanContentButton contentButton = (BooleanContentButton)ProxiedElement;
            // This is null when the model is not an alarm control. The two content cases then do
            // nothing and do not fall through to the base.
            IAlarmControlModel alarmboolledModel = Model as IAlarmControlModel;
            switch (identifier.Name)
            {
                case nameof(BooleanLEDModel.Content):
                    if (alarmboolledModel != null)
                    {
                        // Both states get the same text, so the LED shows identical content
                        // whether it is on or off.
                        contentButton.FalseContent = contentButton.TrueContent = value;
                    }

                    break;
                case nameof(IAlarmControlModel.IsContentBoundToAlarm):
                    if (alarmboolledModel != null)
                    {
                        // The value argument is not used here; the text is read back from the
                        // model. When bound, the label comes from the Alarm channel via
                        // ConvertChannelToLabel. Otherwise Content is cast to string, which throws
                        // InvalidCastException for non-string content.
                        string contentValue = alarmboolledModel.IsContentBoundToAlarm ? ChannelUtilities.ConvertChannelToLabel(alarmboolledModel.Alarm) : (string)((BooleanLEDModel)alarmboolledModel).Content;
                        {
                            contentButton.FalseContent = contentButton.TrueContent = contentValue;
                        }
                    }

                    break;
                // Direct pushes of FalseContent or TrueContent are dropped so they cannot
                // overwrite the single text that the two cases above write into both properties.
                case nameof(BooleanContentButton.FalseContent):
                case nameof(BooleanContentButton.TrueContent):
                    break;
                default:
                    base.SetProperty(identifier, value);
                    break;
            }
        }
    }
}

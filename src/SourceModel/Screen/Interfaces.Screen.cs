using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Design;
using NationalInstruments.Hmi.Core.Controls.Models.Runtime;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.SourceModel;
using NationalInstruments.Shell;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.Hmi.Core.Input;
using NationalInstruments.VeriStand.Internal;
using NationalInstruments.VeriStand.ServiceModel;

namespace NationalInstruments.VeriStand.SourceModel.Screen
{
    /// <summary>
    /// Defines a control that can behave as a custom VeriStand control
    /// </summary>
    public interface ICustomVeriStandControl
    {
        /// <summary>
        /// Target of the control. This is used to categorize controls that belong together under the same target in the palette
        /// </summary>
        string Target { get; }

        /// <summary>
        /// Name of the control. This will be displayed in the control palette
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Path within the project to an image for the control. This will be displayed in the control palette and should be a local path like @"Images\image.png"
        /// </summary>
        string ImagePath { get; }

        /// <summary>
        /// Tooltip for the control. This will be displayed when the user hovers over the control in the control palette
        /// </summary>
        string ToolTip { get; }

        /// <summary>
        /// The VeriStand custom control asset UniqueId
        /// </summary>
        string UniqueId { get; }

        /// <summary>
        /// The heirarchy where this control should be placed in the control palette
        /// </summary>
        IList<PaletteElementCategory> PaletteHierarchy { get; }
    }

    /// <summary>
    /// Operations for checking if a numeric type implements infinity or marker for a defined value.
    /// </summary>
    /// <typeparam name="TValue">The numeric type</typeparam>
    internal interface INumericOperations<TValue>
    {
        /// <summary>
        /// The expression to indicate infinity
        /// </summary>
        TValue Infinity { get; }

        /// <summary>
        /// The expression to indicate negative infinity
        /// </summary>
        TValue NegativeInfinity { get; }

        /// <summary>
        /// Checks if the given expression indicates infinity in either the positive or negative direction
        /// </summary>
        bool IsInfinite(TValue value);

        /// <summary>
        /// Checks if the given expression indicates a valid value
        /// </summary>
        bool IsDefined(TValue value);

        /// <summary>
        /// Compare implementation for the possible infinity values
        /// </summary>
        /// <param name="left">The left argument for the comparison</param>
        /// <param name="right">The right argument for the comparison</param>
        /// <returns>0 if both arguments are the same, 1 if left is greater than right, or -1 if left is less than right</returns>
        int Compare(TValue left, TValue right);

        /// <summary>
        /// A value of zero
        /// </summary>
        TValue Zero { get; }
    }

    /// <summary>
    /// The model needs to implement this so that it can support showing parameter modal dialogs from
    /// the context menu. The support for this comes from the dialogs within the shell-control.
    /// To give the minimum requirements for the ViewModel when it uses this service, a 
    /// Show(Object this, ISequenceParameterOwnerModel model) method is needed. In practice, models
    /// also implement IViewElement since a modal dialog usually just issues a model update of some 
    /// sort. In practice, they should be the same, but as far as the view model in the shell control 
    /// assembly is concerned, only the methods below are important.
    /// </summary>
    public interface ISequenceParameterOwnerModel
    {
        /// <summary>
        /// Resets the sequence parameters. Called as if a brand new sequence has been put on.
        /// </summary>
        void ResetSequenceParameters();

        /// <summary>
        /// Name of the Sequence. This will take the form of <i>MyProject\File (In Memory)\MySequenceFile.nivs:MySequence</i> for
        /// a RT Sequence On Development or <i>MyTarget(203.0.113.3:80)\MyNISDFFile.nivs:MyNIVSSequence</i> for a RT sequence On Target.
        /// Note the extra RT sequence prefix that will be added to the sequence model in the future: <i>MyProject\File (In Memory)\MySequenceFile.nivs(RT%20Sequence):MySequence</i>
        /// </summary>
        string SequencePath { get; }

        /// <summary>
        /// Checks the parameters in their current, unmodified form against the corresponding sequence instance to see
        /// if any expected values match or whether the expected values have been changed, etc.
        /// </summary>
        /// <param name="update">Whether the model should attempt to update itself to reflect the changes of the sequence instance.</param>
        /// <returns>True if the call to check the sequence parameters against the sequence succeeded, false otherwise.</returns>
        bool CheckParameters(bool update);

        /// <summary>
        /// This must be called from inside a transaction - it enforces that the addition is done in a transaction because failure to do a
        /// single step undo (work done in a single transaction) could lead to forgotten changes that are left after editing a parameter.
        /// </summary>
        /// <param name="componentsToAdd">Items that should be added as components within the model.</param>
        void ComponentsAddRange(IEnumerable<UIModel> componentsToAdd);

        /// <summary>
        /// This must be called from inside a transaction - it enforces that the removal is done in a transaction because failure to do a
        /// single step undo (work done in a single transaction) could lead to forgotten changes that are left after editing a parameter.
        /// </summary>
        /// <param name="removeDelegate">The delegate to determine which components should be removed.</param>
        void RemoveComponentsWhere(Func<object, bool> removeDelegate);
    }

    /// <summary>
    /// Represents all possible states that can be received from a <see cref="SequenceControlModel"/> messaging
    /// architecture.
    /// </summary>
    public enum SequenceControlState
    {
        /// <summary>
        /// {None}
        /// </summary>
        Idle,

        /// <summary>
        /// {Go}
        /// </summary>
        Running,

        /// <summary>
        /// {Single Step}
        /// </summary>
        SingleStepping,

        /// <summary>
        /// {Pause}
        /// </summary>
        Paused,

        /// <summary>
        /// {Stop, Abort, Terminate}
        /// </summary>
        Stopped,

        /// <summary>
        /// What we transition to when we've started but haven't yet gotten a sequence monitor.
        /// </summary>
        Starting,

        /// <summary>
        /// What we transition to from Running when the server says it's about to pause.
        /// </summary>
        Pausing,

        /// <summary>
        /// What we transition to from Any state when the server says it's about to stop.
        /// </summary>
        Stopping,
    }

    /// <summary>
    /// The defined values for the <see cref="ISequenceParameterProviderModel.Mode"/> property.
    /// </summary>
    public enum SequenceParameterMode
    {
        /// <summary>
        /// Indicates whether the sequence parameter provider model will provide a constant value to the sequence parameter.
        /// </summary>
        Constant,

        /// <summary>
        /// Indicates whether the sequence parameter provider model will provide a channel value to the sequence parameter.
        /// </summary>
        Channel,
    }

    /// <summary>
    /// Describes the types of data we stream from system channels.
    /// </summary>
    public enum StreamType
    {
        /// <summary>
        /// All available data
        /// </summary>
        AllData = 0,

        /// <summary>
        /// Stream periodically
        /// </summary>
        Periodically = 0x00000001,

        /// <summary>
        /// Stream the first N seconds
        /// </summary>
        FirstNSeconds = 0x00000002,

        /// <summary>
        /// Stream when data in range
        /// </summary>
        WhenDataInRange = 0x00000003,

        /// <summary>
        /// Stream when data out of range
        /// </summary>
        WhenDataOutOfRange = 0x00000004
    }

    /// <summary>
    /// Names of all properties on <see cref="AlarmControlModel"/>.
    /// </summary>
    public static class AlarmControlModelPropertyNames
    {
        /// <summary>
        /// The name of the Alarm property.
        /// </summary>
        public const string AlarmName = "Alarm";

        /// <summary>
        /// The name of the IsLabelBoundToAlarm property.
        /// </summary>
        public const string IsLabelBoundToAlarmName = "IsLabelBoundToAlarm";

        /// <summary>
        /// The name of the IsContentBoundToAlarm property.
        /// </summary>
        public const string IsContentBoundToAlarmName = "IsContentBoundToAlarm";

        /// <summary>
        /// The name of the BlinkPeriod property.
        /// </summary>
        public const string BlinkPeriodName = "BlinkPeriod";
    }

    /// <summary>
    /// A direction and screen control.
    /// </summary>
    public interface IAlarmControlModel : IDataEngineStateChangeObserver, IDirectionalControl, IViewElement
    {
        /// <summary>
        /// Name of the variable combined with the target to show the status of.
        /// </summary>
        string Alarm { get; set; }

        /// <summary>
        /// Whether the label is bound to the alarm status.
        /// </summary>
        bool IsLabelBoundToAlarm { get; set; }

        /// <summary>
        /// Whether the button content is bound to the alarm status.
        /// </summary>
        bool IsContentBoundToAlarm { get; set; }

        /// <summary>
        /// Time between blinks of the button content.
        /// </summary>
        double BlinkPeriod { get; set; }

        /// <summary>
        /// Acknowledge the alarm.
        /// </summary>
        void AcknowledgeAlarm();

        /// <summary>
        /// Unacknowledge the alarm.
        /// </summary>
        void UnacknowledgeAlarm();

        /// <summary>
        /// PropertyChanged.
        /// </summary>
        /// <param name="modelElement">The model element.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="transactionItem">The transaction item.</param>
        void PropertyChanged(Element modelElement, string propertyName, TransactionItem transactionItem);
    }
}

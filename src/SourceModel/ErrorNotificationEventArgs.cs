using System;

namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    /// Holds arguments sent from an <see cref="SimulationInterfaceControllerModel.ErrorNotificationRecieved"/> event
    /// </summary>
    public class ErrorNotificationEventArgs : EventArgs
    {
        /// <summary>
        /// Backing value for <see cref="ErrorObject"/>
        /// </summary>
        private readonly Error _errorObject;

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorNotificationEventArgs"/> class.
        /// </summary>
        /// <param name="error"></param>
        public ErrorNotificationEventArgs(Error error)
        {
            // The error is stored exactly as passed. Nothing checks it, so ErrorObject can be
            // null.
            _errorObject = error;
        }

        /// <summary>
        /// Gets the error object associated with this errror notification
        /// </summary>
        public Error ErrorObject
        {
            // There is no setter, so handlers cannot replace the error one another see.
            get { return _errorObject; }
        }
    }
}

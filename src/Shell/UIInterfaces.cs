using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using NationalInstruments.Design;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.SourceModel;
using NationalInstruments.Shell;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.ClientAPI.Logging;
using NationalInstruments.VeriStand.Internal;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.SourceModel;

namespace NationalInstruments.VeriStand.Shell
{
    /// <summary>
    /// Callback invoked to add channels.
    /// </summary>
    /// <param name="channels">The channels to add.</param>
    public delegate void AddChannelCallback(IList<object> channels);

    /// <summary>
    /// Finds or creates child ViewModels for a given modelElement.
    /// </summary>
    public interface ICreateChildViewModels
    {
        /// <summary>
        /// Finds or creates child ViewModels for a given modelElement.
        /// </summary>
        /// <param name="modelElement">The model element.</param>
        /// <returns>An element view model to use.</returns>
        IElementViewModel FindOrCreateChildViewModelForElement(Element modelElement);
    }

    /// <summary>
    /// Observer of a column value changing.
    /// </summary>
    /// <typeparam name="T">The type of object in the column.</typeparam>
    public interface INotifyColumnValueChanged<T>
    {
        /// <summary>
        /// Event fired after a value in a column has changed.
        /// </summary>
        event EventHandler<ColumnValueChangedEventArgs<T>> ColumnValueChanged;
    }

    /// <summary>
    /// Used to receive paging notifications.
    /// </summary>
    public interface IReceivePageNotifications
    {
        /// <summary>
        /// Invoked when a page goes out of view.
        /// </summary>
        /// <param name="index">Index of the page that went out of view.</param>
        void PagedOut(int index);

        /// <summary>
        /// Invoked when a page becomes visible.
        /// </summary>
        /// <param name="index">Index of the page that is now visible.</param>
        void PagedIn(int index);
    }

    /// <summary>
    /// Valid values for live alarm status.
    /// </summary>
    public enum LiveAlarmStatus : int
    {
        /// <summary>
        /// The alarm has been tripped.
        /// </summary>
        Tripped = 0,

        /// <summary>
        /// The alarm has been acknowledged.
        /// </summary>
        Acknowledged = 1,

        /// <summary>
        /// The alarm is unacknowledged.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly")]
        Unacknowledged = 2,
    }
}

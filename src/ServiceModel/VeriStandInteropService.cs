/*
 * Provides a lock-free dirty flag, and a service bound to a composition host that opens the
 * stimulus profile editor through VeriStandInterop.
 */
using System;
using System.Threading;
using NationalInstruments.Composition;
using NationalInstruments.Core;


namespace NationalInstruments.VeriStand.ServiceModel
{
    public class ThreadSafeDirtyFlag
    {
        private int _backingValue;

        public void SetDirty()
        {
            Interlocked.Exchange(ref _backingValue, 1);
        }

        /// <summary>
        /// Reads and clears in one atomic step, so after one SetDirty only one caller gets true.
        /// </summary>
        public bool GetDirtyAndReset()
        {
            return Interlocked.Exchange(ref _backingValue, 0) == 1;
        }
    }

    public class VeriStandInteropService : IVeriStandInteropService
    {
        public VeriStandInteropService(ICompositionHost host)
        {
            Host = host;
        }

        private ICompositionHost Host { get; set; }

        /// <summary>
        /// Parsed from a fixed string on every read.
        /// </summary>
        public Guid UniqueId { get => Guid.Parse("{06754BD7-B582-4A0F-8AAB-D13978EA63E5}"); }

        public bool LaunchStimulusProfileEditor(string path)
        {
            return VeriStandInterop.TryStartStimulusProfileEditor(Host, path);
        }
    }
}

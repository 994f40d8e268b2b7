using System;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Restricted.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.DataTypes;
using NationalInstruments.VeriStand.ClientAPI.Logging;
using NationalInstruments.VeriStand.ClientAPI.WaveformStreaming;
using System.Threading.Tasks;

namespace NationalInstruments.VeriStand.ServiceModel
{
    /// <summary>
    /// This utility class provides access to various VeriStand API interfaces in a centralized way. This should be the only place that the IFactory is referenced.
    /// </summary>
    internal class InterfaceUtilities
    {
        #region Singleton

        /// <summary>
        /// Lazy&lt;T&gt; with its default constructor is thread-safe, so concurrent first calls
        /// still create one instance through the parameterless constructor.
        /// </summary>
        internal static InterfaceUtilities TheInstance => _singleton.Value;
        private static readonly Lazy<InterfaceUtilities> _singleton = new Lazy<InterfaceUtilities>();
        #endregion Singleton

        #region Gateway IP Addresses

        /// <summary>
        /// Static and settable, so a change applies process-wide. LocalGateway is a const, so this
        /// initializer does not depend on field declaration order.
        /// </summary>
        public static string DefaultGateway { get; set; } = LocalGateway;
        public const string TestGateway = "testgateway";
        public const string LocalGateway = "localhost";
        #endregion Gateway IP Addresses

        /// <summary>
        /// Keeps track of whether or not the server got started (if either a local workspace or remote gateway was used).
        /// NOTE: This can become true if someone connects to a server first, then tries to open a workspace after.  If that gets called, it doesn't actually start a server.
        /// However, this should be okay, because the application that started the server is the same application that would try to shut it down.
        /// </summary>
        internal bool StartedServer { get; private set; }

        /// <summary>
        /// The factory is created on the first getter call, not when the singleton is constructed.
        /// </summary>
        private readonly Lazy<Factory> _factory = new Lazy<Factory>();

        internal IChannelMonitor GetChannelMonitor(string gatewayIpAddress)
        {
            // Only the channel monitor and workspace getters apply the data engine prefix. The
            // other getters pass the address to the factory unchanged.
            gatewayIpAddress = AddDataEnginePrefixIfNecessary(gatewayIpAddress);
            return _factory.Value.GetChannelMonitor(gatewayIpAddress);
        }

        internal IWaveformStreaming GetIWaveformStreaming(string gatewayIpAddress)
        {
            return _factory.Value.GetIWaveformStreaming(gatewayIpAddress);
        }

        internal ITestFactory TestFactoryRef { get; set; }

        internal IWorkspace2 GetIWorkspace2(string gatewayIpAddress)
        {
            // Both conditions are required. With no TestFactoryRef set, "testgateway" goes through
            // the real factory like any other address.
            if (gatewayIpAddress == TestGateway && TestFactoryRef != null)
            {
                return TestFactoryRef.GetIWorkspace2(gatewayIpAddress);
            }
            gatewayIpAddress = AddDataEnginePrefixIfNecessary(gatewayIpAddress);
            return _factory.Value.GetIWorkspace2(gatewayIpAddress);
        }

        /// <summary>
        /// Returns null only for exceptions that ExceptionHelper says should be caught. Any other
        /// exception propagates to the caller.
        /// </summary>
        internal IWorkspace2 TryGetIWorkspace2(string gatewayIpAddress)
        {
            try
            {
                return GetIWorkspace2(gatewayIpAddress);
            }
            catch (Exception e) when (ExceptionHelper.ShouldExceptionBeCaught(e))
            {
                return null;
            }
        }
        
        internal IModelManager2 GetIModelManager2(string gatewayIpAddress)
        {
            return _factory.Value.GetIModelManager2(gatewayIpAddress);
        }

        internal ICalibration2 GetICalibration2(string gatewayIpAddress)
        {
            return _factory.Value.GetICalibration2(gatewayIpAddress);
        }

        internal IDataLogging GetIDataLogging(string gatewayIpAddress)
        {
            return _factory.Value.GetIDataLogging(gatewayIpAddress);
        }

        internal IAlarmManager2 GetIAlarmManager2(string gatewayIpAddress)
        {
            return _factory.Value.GetIAlarmManager2(gatewayIpAddress);
        }

        /// <summary>
        /// Builds a new ChannelStreamMonitor on every call, bypassing the factory, so callers get
        /// separate instances.
        /// </summary>
        internal IChannelStreamMonitor GetIChannelStreamMonitor(string gatewayIpAddress, ICompositionHost host)
        {
            return new ChannelStreamMonitor(gatewayIpAddress, host);
        }

        internal IChannelFault GetIChannelFault(string gatewayIpAddress)
        {
            return _factory.Value.GetIChannelFault(gatewayIpAddress);
        }

        internal IAlarm GetIAlarm(string target, string name, string gatewayIpAddress)
        {
            return _factory.Value.GetIAlarm(target, name, gatewayIpAddress);
        }

        internal IStimulusProfileSession GetIStimulusProfileSession(string gatewayIpAddress, string sessionName, SequenceCallInfo[] sequences, string description)
        {
            return _factory.Value.GetIStimulusProfileSession(gatewayIpAddress: gatewayIpAddress, sessionName:sessionName, sequences:sequences, description: description);
        }

        /// <summary>
        /// A VeriStandException, for example when no such session is found, yields null. Other
        /// exception types propagate.
        /// </summary>
        internal IStimulusProfileSession GetIStimulusProfileSession(string sessionName, string gatewayIpAddress)
        {
            try
            {
                return _factory.Value.GetIStimulusProfileSession(gatewayIpAddress: gatewayIpAddress, sessionName: sessionName);
            }
            catch (VeriStandException)
            {
                return null;
            }
        }

        internal async Task StartGatewayAndProjectServerAsync()
        {
            await _factory.Value.StartGatewayAndProjectServerAsync();
            // Set only after the start completes. If the start throws, StartedServer keeps its
            // previous value.
            StartedServer = true;
        }

        internal bool IsPefSystemDefinition { get; set; }

        private string AddDataEnginePrefixIfNecessary(string gatewayIpAddress)
        {
            if (IsPefSystemDefinition)
                gatewayIpAddress = gatewayIpAddress.AddDataEnginePrefix();
            return gatewayIpAddress;
        }
    }
}

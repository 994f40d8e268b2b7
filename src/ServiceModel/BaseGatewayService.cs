using System;
using System.Net;
using System.Linq;
using System.Threading.Tasks;
using Composition = System.ComponentModel.Composition;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.VeriStand.DataTypes;

namespace NationalInstruments.VeriStand.ServiceModel
{
    /// <summary>
    /// Provides base functionality for exposing gateway actions to the Configuration Editor in a consistent manner
    /// </summary>
    public abstract class BaseGatewayService : IRunTimeService
    {
        /// <summary>
        /// Gateway error code for a server that no longer exists. This value, carried by a
        /// VeriStandException, is the only one that makes a failed activity disconnect the active
        /// provider.
        /// </summary>
        private const int ServerDoesNotExistErrorCode = -307652;

        /// <summary>
        /// Resolved once in the constructor; every scheduled gateway activity of this service runs
        /// through it.
        /// </summary>
        private readonly ScheduledActivityManager _activityManager;
        /// <summary>
        /// Gets the unique identifier of the service
        /// </summary>
        public abstract Guid UniqueId { get; }

        /// <summary>
        /// Constructor for the base gateway service
        /// </summary>
        /// <param name="host">
        /// Host from which to get shared exported values
        /// </param>
        protected BaseGatewayService(ICompositionHost host)
        {
            Host = host;
            _activityManager = host.GetSharedExportedValue<ScheduledActivityManager>();

            var gw = host.GetSharedExportedValue<VeriStandHelper>().Gateway;
            // Dns.GetHostAddresses throws a SocketException when the host name cannot be resolved,
            // and that fails construction.
            var addresses = Dns.GetHostAddresses(Dns.GetHostName());
            // This is decided once, at construction, by string comparison. The gateway is local
            // only when it is exactly "localhost" or matches the text form of one of this
            // machine's resolved addresses. Any other name, including this machine's host name,
            // counts as remote.
            IsRemoteGateway = !(gw == "localhost") && addresses.All(a => a.ToString() != gw);
        }

        /// <summary>
        /// Throws an exception if a Gateway action returns an error
        /// </summary>
        protected void ThrowIfError(Error error)
        {
            // A null error is treated as success and never throws.
            if (error != null && error.IsError)
            {
                throw new CodedException((int)error.Code, error.ResolvedErrorMessage);
            }
        }

        /// <summary>
        /// Gets the active run-time service provider.
        /// </summary>
        protected NationalInstruments.Hmi.Core.Services.IRunTimeServiceProvider ActiveProvider
        {
            // Looked up from the host on every access, so a change of provider is seen
            // immediately.
            get { return Host.GetSharedExportedValue<NationalInstruments.Hmi.Core.Services.IRunTimeServiceProviderAggregator>().ActiveProvider; }
        }

        /// <summary>
        /// Gets the core verbose event log
        /// </summary>
        protected CoreEventLog VerboseLog
        {
            get { return ActiveProvider.VerboseLog; }
        }

        /// <summary>
        /// Gets a boolean value indicating whether this service is connected.
        /// </summary>
        /// <value>True if this service is connected; false otherwise</value>
        protected bool IsConnected
        {
            get
            {
                // Both checks are needed: the provider can be Active while this service is not
                // among its services, and the service can be listed while the provider is not
                // Active.
                if (IsActive && ActiveProvider.Status == RunTimeProviderStatus.Active)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Gets A value indicating whether this service's gateway is a remote system
        /// </summary>
        /// <value>True if this service's gateway is a remote system; false otherwise</value>
        protected bool IsRemoteGateway
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets a boolean value indicating whether this service is active.
        /// </summary>
        /// <value>True if this service is active; false otherwise</value>
        protected bool IsActive
        {
            // Removing this service from the provider's Services makes IsActive false, and with it
            // GatewayAsyncServiceActivity.IsValid.
            get { return ActiveProvider.Services.Contains(this); }
        }

        /// <summary>
        /// Gets the host used to create export values
        /// </summary>
        /// <value>A container used to access exported services</value>
        protected ICompositionHost Host
        {
            get;
        }

        /// <summary>
        /// Invokes an action asynchronously as a scheduled activity
        /// </summary>
        /// <param name="parameter">
        /// Parameters of the action to be executed.
        /// </param>
        /// <param name="action">
        /// The action to be executed asynchronously.
        /// </param>
        /// <typeparam name="T">
        /// The type of action parameters.
        /// </typeparam>
        /// <typeparam name="TResult">
        /// The type of action results.
        /// </typeparam>
        /// <returns>Results of the action</returns>
        internal async Task<TResult> RunGatewayActionAsync<T, TResult>(T parameter, GatewayAsyncAction<T, TResult> action) where T : GatewayActionArgs<TResult>
        {
            // When not connected, the action runs directly without the scheduler, and any
            // exception it throws reaches the caller unchanged.
            if (!IsConnected)
            {
                await action(parameter);
            }
            else
            {
                // When connected, the action runs as a scheduled activity whose validity follows
                // IsActive, so RunGatewayActivityAsync can drop errors raised after the service is
                // deactivated.
                var gatewayActivity = new GatewayAsyncServiceActivity(
                        ActivityResourceAffinities.None,
                        AsyncTaskPriority.WorkerNormal,
                        "Run Async GatewayAction",
                        () => action(parameter),
                        Host,
                        () => IsActive);
                await RunGatewayActivityAsync(gatewayActivity);
            }
            // The action must store its output in the argument object, because the result is read
            // from ResultParameter after the action completes. For the single-parameter and
            // callback argument classes this is the first parameter, so an action that sets no
            // result returns its own input. For example, new
            // SingleParameterGatewayActionArgs<int>(7) yields 7.
            return parameter.ResultParameter;
        }

        // The overloads below name the argument class, so that callers passing a method group get TResult inferred.
        internal Task<T1> RunGatewayActionAsync<T1>(SingleParameterGatewayActionArgs<T1> parameter, GatewayAsyncAction<SingleParameterGatewayActionArgs<T1>, T1> action) => RunGatewayActionAsync<SingleParameterGatewayActionArgs<T1>, T1>(parameter, action);
        internal Task<T1> RunGatewayActionAsync<T1, T2>(DoubleParameterGatewayActionArgs<T1, T2> parameter, GatewayAsyncAction<DoubleParameterGatewayActionArgs<T1, T2>, T1> action) => RunGatewayActionAsync<DoubleParameterGatewayActionArgs<T1, T2>, T1>(parameter, action);
        internal Task<T1> RunGatewayActionAsync<T1, T2, T3>(TripleParameterGatewayActionArgs<T1, T2, T3> parameter, GatewayAsyncAction<TripleParameterGatewayActionArgs<T1, T2, T3>, T1> action) => RunGatewayActionAsync<TripleParameterGatewayActionArgs<T1, T2, T3>, T1>(parameter, action);
        internal Task<T1> RunGatewayActionAsync<T1, T2, T3, T4>(FourParameterGatewayActionArgs<T1, T2, T3, T4> parameter, GatewayAsyncAction<FourParameterGatewayActionArgs<T1, T2, T3, T4>, T1> action) => RunGatewayActionAsync<FourParameterGatewayActionArgs<T1, T2, T3, T4>, T1>(parameter, action);
        internal Task<T1> RunGatewayActionAsync<T1, T2, T3, T4, T5>(FiveParameterGatewayActionArgs<T1, T2, T3, T4, T5> parameter, GatewayAsyncAction<FiveParameterGatewayActionArgs<T1, T2, T3, T4, T5>, T1> action) => RunGatewayActionAsync<FiveParameterGatewayActionArgs<T1, T2, T3, T4, T5>, T1>(parameter, action);
        internal Task<T1> RunGatewayActionAsync<T1, T2, T3, T4, T5, T6>(SixParameterGatewayActionArgs<T1, T2, T3, T4, T5, T6> parameter, GatewayAsyncAction<SixParameterGatewayActionArgs<T1, T2, T3, T4, T5, T6>, T1> action) => RunGatewayActionAsync<SixParameterGatewayActionArgs<T1, T2, T3, T4, T5, T6>, T1>(parameter, action);
        internal Task<T1> RunGatewayActionAsync<T1, T2>(SingleParameterCallbackGatewayActionArgs<T1, T2> parameter, GatewayAsyncAction<SingleParameterCallbackGatewayActionArgs<T1, T2>, T1> action) => RunGatewayActionAsync<SingleParameterCallbackGatewayActionArgs<T1, T2>, T1>(parameter, action);
        internal Task<T1> RunGatewayActionAsync<T1, T2, T3>(DoubleParameterCallbackGatewayActionArgs<T1, T2, T3> parameter, GatewayAsyncAction<DoubleParameterCallbackGatewayActionArgs<T1, T2, T3>, T1> action) => RunGatewayActionAsync<DoubleParameterCallbackGatewayActionArgs<T1, T2, T3>, T1>(parameter, action);

        private async Task RunGatewayActivityAsync(ScheduledActivity activity)
        {
            bool shouldDisconnect = false;
            Exception exception = null;
            try
            {
                await _activityManager.RunActivityAsync(activity);
            }
            catch (Exception e) when (ExceptionHelper.ShouldExceptionBeCaught(e))
            {
                // An exception is kept only while the activity is still valid. If the host was
                // disposed or this service is no longer active, the error is dropped and the
                // method returns normally, so the caller gets whatever ResultParameter holds.
                if (activity.IsValid())
                {
                    // Test for server not found error: the server has gone away
                    shouldDisconnect = CheckForServerNotFound(e);
                    exception = e;
                }
            }

            // The disconnect is started without waiting, and the message is logged, before the
            // original exception is rethrown, so the caller still sees the failure.
            if (shouldDisconnect)
            {
                // If server not found error, queue up an ActiveProvider.Disconnect likely to happen on another thread
                AsyncHelpers.IgnoreAwait(Host.DisconnectActiveRunTimeServiceProviderAndReportErrorsAsync(), "RunGatewayActivityAsync");
                Host.LogUserMessage(new DebugMessage("Gateway", DebugMessageSeverity.Error, "Server connection has been interrupted"));
            }

            if (exception != null)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Returns true only for a VeriStandException whose code is a defined ErrorCode member
        /// equal to ServerDoesNotExistErrorCode. Any other exception type gives false.
        /// </summary>
        private bool CheckForServerNotFound(Exception e)
        {
            VeriStandException veristandException = e as VeriStandException;

            if (null != veristandException)
            {
                int errorCode = (int)veristandException.Code;
                if (Enum.IsDefined(typeof(ErrorCode), veristandException.Code) && errorCode == ServerDoesNotExistErrorCode)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// IsValid is false once the host is null or disposed, or once the isActive delegate
        /// returns false. RunGatewayActivityAsync uses it to decide whether an error reaches the
        /// caller.
        /// </summary>
        internal class GatewayAsyncServiceActivity : BasicAsyncFuncActivity
        {
            readonly ICompositionHost _host;
            readonly Func<bool> _isActive;

            public GatewayAsyncServiceActivity(ActivityResourceAffinities affinities, AsyncTaskPriority priority, string description,
                Func<Task> action, ICompositionHost host, Func<bool> isActive)
                : base(affinities, priority, description, () => true, action)
            {
                _host = host;
                _isActive = isActive;
            }
            public override bool IsValid()
            {
                return _host != null && !_host.IsDisposed && _isActive();
            }
        }

        /// <summary>
        /// Defines the basic interface for executing synchronous Gateway action
        /// </summary>
        internal class GatewayActionArgs<TResult>
        {
            /// <summary>
            /// Gets or sets the result parameter of the action.
            /// </summary>
            public virtual TResult ResultParameter { get; set; }
        }

        /// <summary>
        /// Defines the interface for executing synchronous Gateway action using a single callback
        /// </summary>
        internal class SingleParameterCallbackGatewayActionArgs<T1, T2> : GatewayActionArgs<T1>
        {
            public SingleParameterCallbackGatewayActionArgs(T1 parameter, Action<T2> callback)
            {
                Parameter = parameter;
                Callback = callback;
            }

            /// <summary>
            /// ResultParameter and Parameter share storage, so writing the result replaces the
            /// input parameter.
            /// </summary>
            public override T1 ResultParameter
            {
                get { return Parameter; }
                set { Parameter = value; }
            }
            /// <summary>
            /// Gets the parameter of the action method.
            /// </summary>
            public T1 Parameter { get; private set; }

            /// <summary>
            /// Gets the callback of the action method.
            /// </summary>
            public Action<T2> Callback { get; private set; }
        }

        /// <summary>
        /// Defines the interface for executing synchronous Gateway action taking two parameters using a single callback
        /// </summary>
        internal class DoubleParameterCallbackGatewayActionArgs<T1, T2, T3> : SingleParameterCallbackGatewayActionArgs<T1, T2>
        {
            public DoubleParameterCallbackGatewayActionArgs(T1 parameter, Action<T2> callback, T3 secondParameter)
                : base(parameter, callback)
            {
                SecondParameter = secondParameter;
            }
            
            /// <summary>
            /// Gets the second parameter of the action method.
            /// </summary>
            public T3 SecondParameter { get; private set; }
        }

        /// <summary>
        /// Defines the basic interface for executing synchronous Gateway action taking one parameter
        /// </summary>
        internal class SingleParameterGatewayActionArgs<T1> : GatewayActionArgs<T1>
        {
            /// <summary>
            /// With no argument the parameter starts as default(T1), for example 0 for int or null
            /// for a reference type, until the action sets the result.
            /// </summary>
            public SingleParameterGatewayActionArgs(T1 parameter = default)
            {
                FirstParameter = parameter;
            }

            /// <summary>
            /// ResultParameter aliases FirstParameter. Every derived argument class up to six
            /// parameters inherits this, so their result type is always T1.
            /// </summary>
            public override T1 ResultParameter
            {
                get { return FirstParameter; }
                set { FirstParameter = value; }
            }

            /// <summary>
            /// Gets the first parameter of the action method.
            /// </summary>
            public T1 FirstParameter { get; private set; }
        }

        /// <summary>
        /// Defines the basic interface for executing synchronous Gateway action taking two parameters
        /// </summary>
        internal class DoubleParameterGatewayActionArgs<T1, T2> : SingleParameterGatewayActionArgs<T1>
        {
            public DoubleParameterGatewayActionArgs(T1 parameter = default, T2 secondParameter = default) : base(parameter)
            {
                SecondParameter = secondParameter;
            }

            /// <summary>
            /// Gets the second parameter of the action method.
            /// </summary>
            public T2 SecondParameter { get; private set; }
        }

        /// <summary>
        /// Defines the basic interface for executing synchronous Gateway action taking three parameters
        /// </summary>
        internal class TripleParameterGatewayActionArgs<T1, T2, T3> : DoubleParameterGatewayActionArgs<T1, T2>
        {
            public TripleParameterGatewayActionArgs(T1 parameter, T2 secondParameter, T3 thirdParameter) : 
                base(parameter, secondParameter)
            {
                ThirdParameter = thirdParameter;
            }

            /// <summary>
            /// Gets the third parameter of the action method.
            /// </summary>
            public T3 ThirdParameter { get; private set; }
        }

        /// <summary>
        /// Defines the basic interface for executing synchronous Gateway action taking four parameters
        /// </summary>
        internal class FourParameterGatewayActionArgs<T1, T2, T3, T4> : TripleParameterGatewayActionArgs<T1, T2, T3>
        {
            public FourParameterGatewayActionArgs(T1 parameter, T2 secondParameter, T3 thirdParameter, T4 fourthParameter) :
                base(parameter, secondParameter, thirdParameter)
            {
                FourthParameter = fourthParameter;
            }

            /// <summary>
            /// Gets the fourth parameter of the action method.
            /// </summary>
            public T4 FourthParameter { get; private set; }
        }

        /// <summary>
        /// Defines the basic interface for executing synchronous Gateway action taking five parameters
        /// </summary>
        internal class FiveParameterGatewayActionArgs<T1, T2, T3, T4, T5> : FourParameterGatewayActionArgs<T1, T2, T3, T4>
        {
            public FiveParameterGatewayActionArgs(T1 parameter, T2 secondParameter, T3 thirdParameter, T4 fourthParameter, T5 fifthParameter) :
                base(parameter, secondParameter, thirdParameter, fourthParameter)
            {
                FifthParameter = fifthParameter;
            }

            /// <summary>
            /// Gets the fifth parameter of the action method.
            /// </summary>
            public T5 FifthParameter { get; private set; }
        }

        /// <summary>
        /// Defines the basic interface for executing synchronous Gateway action taking six parameters
        /// </summary>
        internal class SixParameterGatewayActionArgs<T1, T2, T3, T4, T5, T6> : FiveParameterGatewayActionArgs<T1, T2, T3, T4, T5>
        {
            public SixParameterGatewayActionArgs(T1 parameter, T2 secondParameter, T3 thirdParameter, T4 fourthParameter, T5 fifthParameter, T6 sixthParameter) :
                base(parameter, secondParameter, thirdParameter, fourthParameter, fifthParameter)
            {
                SixthParameter = sixthParameter;
            }

            /// <summary>
            /// Gets the sixth parameter of the action method.
            /// </summary>
            public T6 SixthParameter { get; private set; }
        }
    }
}

/*
 * Extension helpers that convert between DataArray, tag values and plain double data, build
 * ChannelData records by resolving nodes in the active system definition, and query or drive the
 * active runtime service provider. GetChannelDataAsync reads the active SystemDefinition from the
 * shared VeriStandHelper. It walks nodesInfo and channels index by index and picks a resolution
 * path from each node's type string. For one type it makes a further async call to
 * IWorkspaceService. The three gateway-state checks go through VeriStandRunTimeServiceProvider,
 * which casts the active provider to BaseVeriStandRunTimeServiceProvider. The connect and
 * disconnect helpers log success, and they show and log failures other than cancellations.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.VeriStand;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.SystemStorage.Utilities;
using Alias = NationalInstruments.VeriStand.SystemDefinitionAPI.Alias;

namespace NationalInstruments.VeriStand.ServiceModel
{
    public static class VeriStandServiceExtensions
    {
        /// <summary>
        /// Converts a DataArray into an ITagValue (scalar, vector, or matrix ITagValue).
        /// </summary>
        public static ITagValue ConvertDataArrayToTag(this DataArray array)
        {
            // A 1x1 array is treated as a scalar even when IsScalar is false. Because Dim[0] and
            // Dim[1] are both read, a non-null Dim needs at least two entries. Example: Dim {1,1}
            // with Value {3.5} yields a scalar tag of 3.5.
            if (array.IsScalar() || (array.Dim != null && array.Dim[0] == 1 && array.Dim[1] == 1))
            {
                return TagFactory.CreateTag(array.Value[0]);
            }
            if (array.IsVector())
            {
                return TagFactory.CreateTag(array.ToVector());
            }
            if (array.IsMatrix())
            {
                return TagFactory.CreateTag(array.ToMatrix());
            }
            // A null tag comes back when the array is neither scalar, vector nor matrix, so
            // callers must handle it.
            return null;
        }

        /// <summary>
        /// Converts an object to a DataArray object.
        /// </summary>
        public static DataArray ConvertToDataArray(this object value)
        {
            // The branch is picked from the runtime value's NI type, and the unboxing cast then
            // requires a boxed double. A boxed int or float would throw InvalidCastException here.
            if (PFTypes.IsScalar(value.GetNIType()))
            {
                DataArray da = new DataArray();
                da.FromDouble((double)value);
                return da;
            }
            // Multidimensional values must be double[,]. Every other non-scalar value falls
            // through to the vector branch and must be double[].
            if (value.GetNIType().IsMultiDimensional())
            {
                DataArray da = new DataArray();
                da.FromMatrix((double[,])value);
                return da;
            }
            else
            {
                DataArray da = new DataArray();
                da.FromVector((double[])value);
                return da;
            }
        }

        /// <summary> Builds the channel data for the given nodes from the Active SystemDefinition. </summary>
        /// <returns> Returns the channel data of every node that could be resolved. </returns>
        public static async Task<ChannelData[]> GetChannelDataAsync(this NodeInfo[] nodesInfo, IList<string> channels, bool ignoreErrors, ICompositionHost host)
        {
            // Nodes that have errors, or that are skipped under ignoreErrors, add no entry. The
            // returned array can therefore be shorter than nodesInfo, and its indexes no longer
            // line up with the inputs.
            List<ChannelData> channelData = new List<ChannelData>();
            // With no active system definition the loop never runs and an empty array is returned.
            SystemDefinition systemDefinition = host.GetSharedExportedValue<VeriStandHelper>().ActiveSystemDefinition;
            if (systemDefinition != null)
            {
                // channels[i] must describe the same node as nodesInfo[i], so channels needs at
                // least as many entries as nodesInfo.
                for (int i = 0; i < nodesInfo.Length; i++)
                {
                    // A null Name marks a node that failed lookup. Such a node bypasses the switch
                    // and is dropped whatever ignoreErrors says.
                    bool isError = nodesInfo[i].Name == null;
                    // This defaults to the requested channel path. Only the first case replaces it
                    // with another path.
                    string fullPath = channels[i];
                    bool isWritable = nodesInfo[i].IsWritable;
                    bool isFaultable = nodesInfo[i].IsFaultable;
                    bool isParameter = false;
                    uint[] dim = null;
                    string target = string.Empty;
                    string expression = string.Empty;
                    string typeGuid = string.Empty;
                    if (!isError)
                    {
                        // The type string is matched as an exact, case-sensitive string.
                        switch (nodesInfo[i].Type)
                        {
                            case "2c11e122-dad9-44da-989c-a66ff203fa31":
                            {
                                // Only this branch fills typeGuid. All other branches pass an
                                // empty string to ChannelData.
                                typeGuid = "2c11e122-dad9-44da-989c-a66ff203fa31";
                                fullPath = nodesInfo[i].FullPath;
                                BaseNode aliasBaseNode;
                                // This lookup uses the node's own FullPath, not the requested
                                // channels[i].
                                if (!systemDefinition.Root.FindNodeByPath(fullPath, out aliasBaseNode))
                                {
                                    if (ignoreErrors)
                                    {
                                        continue;
                                    }
                                    throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, LocalizedStrings.InvalidChannelPath, fullPath));
                                }
                                // The direct cast assumes the node found at that path is an Alias.
                                // Any other node type throws InvalidCastException.
                                Alias aliasNode = (Alias)aliasBaseNode;
                                // The ChannelData will carry the requested channel plus the linked
                                // channel's path, not the alias path.
                                fullPath = aliasNode.LinkedChannel.NodePath;
                                // The linked node is queried so that writability, faultability and
                                // dimensions come from the linked channel rather than from the
                                // alias. Because the await sits inside the loop, each such node is
                                // resolved one after another.
                                NodeInfo[] linkedNodesInfo = await host.GetRunTimeService<IWorkspaceService>().GetMultipleSystemNodesDataAsync(new string[] { fullPath });
                                // Exactly one result is expected for the single path. Zero results
                                // or several are both treated as failure.
                                if (linkedNodesInfo.Length != 1)
                                {
                                    if (ignoreErrors)
                                    {
                                        continue;
                                    }
                                    throw new InvalidOperationException(LocalizedStrings.GetMultipleSystemNodesDataReturnedNoData);
                                }
                                isWritable = linkedNodesInfo[0].IsWritable;
                                isFaultable = linkedNodesInfo[0].IsFaultable;
                                // dim is only set for non-scalar shapes. Example: 1 row by 4
                                // columns gives dim {1,4}, while 1x1 leaves dim null.
                                if (linkedNodesInfo[0].ChannelColumnDimension > 1 || linkedNodesInfo[0].ChannelRowDimension > 1)
                                {
                                    dim = new uint[] { linkedNodesInfo[0].ChannelRowDimension, linkedNodesInfo[0].ChannelColumnDimension };
                                }
                                // The node is reported as a parameter only when the linked channel
                                // is a ModelParameter. Its target and expression then come from
                                // that parameter.
                                ModelParameter linkedParameter = aliasNode.LinkedChannel as ModelParameter;
                                if (linkedParameter != null)
                                {
                                    isParameter = true;
                                    target = NodeLookup.GetOwningTarget(linkedParameter.BaseNodeType).Name;
                                    expression = linkedParameter.Expression;
                                }
                                break;
                            }
                            case "6044613d-0461-4bf2-b855-f3a1ff12b214":
                            {
                                // This branch makes no system definition lookup. Everything comes
                                // from the NodeInfo and its path.
                                if (nodesInfo[i].ChannelColumnDimension > 1 || nodesInfo[i].ChannelRowDimension > 1)
                                {
                                    dim = new uint[] { nodesInfo[i].ChannelRowDimension, nodesInfo[i].ChannelColumnDimension };
                                }
                                isParameter = true;
                                isWritable = true;
                                string[] pathParts = StringArrayToNodePathUtils.NodePathToStringArray(nodesInfo[i].FullPath);
                                // The target is the path segment right after "Targets". Example:
                                // segments ["Targets","Controller","Models","Gain"] give
                                // "Controller".
                                target = pathParts[ListHelper.IndexOf(pathParts, "Targets") + 1];
                                // The node's Name is used as the parameter expression.
                                expression = nodesInfo[i].Name;
                                break;
                            }
                            case "03D3B9A5-1485-13A6-56C6D6209A7E7998":
                            {
                                BaseNode parameterBaseNode;
                                // This lookup, and the one in the default branch, uses the
                                // requested path channels[i].
                                if (!systemDefinition.Root.FindNodeByPath(channels[i], out parameterBaseNode))
                                {
                                    if (ignoreErrors)
                                    {
                                        continue;
                                    }
                                    throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, LocalizedStrings.InvalidChannelPath, channels[i]));
                                }
                                if (nodesInfo[i].ChannelColumnDimension > 1 || nodesInfo[i].ChannelRowDimension > 1)
                                {
                                    dim = new uint[] { nodesInfo[i].ChannelRowDimension, nodesInfo[i].ChannelColumnDimension };
                                }
                                // The direct cast assumes the node is a ModelParameter.
                                // Writability is then forced to true, whatever NodeInfo reported.
                                ModelParameter parameter = (ModelParameter)parameterBaseNode;
                                isParameter = true;
                                isWritable = true;
                                target = NodeLookup.GetOwningTarget(parameter.BaseNodeType).Name;
                                expression = parameter.Expression;
                                break;
                            }
                            default:
                            {
                                // Plain channels are not parameters. Writability and faultability
                                // stay as NodeInfo reported, and the expression stays empty.
                                BaseNode channelNode;
                                if (!systemDefinition.Root.FindNodeByPath(channels[i], out channelNode))
                                {
                                    if (ignoreErrors)
                                    {
                                        continue;
                                    }
                                    throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, LocalizedStrings.InvalidChannelPath, channels[i]));
                                }
                                if (nodesInfo[i].ChannelColumnDimension > 1 || nodesInfo[i].ChannelRowDimension > 1)
                                {
                                    dim = new uint[] { nodesInfo[i].ChannelRowDimension, nodesInfo[i].ChannelColumnDimension };
                                }
                                // The target is the name of the target that owns the node's base
                                // node type.
                                target = NodeLookup.GetOwningTarget(channelNode.BaseNodeType).Name;
                                break;
                            }
                        }
                    }
                    if (!isError)
                    {
                        channelData.Add(new ChannelData(channels[i], fullPath, isParameter, target, expression, isWritable, isFaultable, typeGuid, dim));
                    }
                }
            }
            return channelData.ToArray();
        }
        
        /// <summary> Gets the Active Gateway Provider. This provider can be used to get information from the Gateway. </summary>
        /// <returns> Returns the active gateway provider, otherwise null. </returns>
        public static IGatewayProvider GetGatewayProvider(this ICompositionHost host)
        {
            // Because of the "as" cast, this returns null when the active provider does not
            // implement IGatewayProvider.
            return host.ActiveRunTimeServiceProvider() as IGatewayProvider;
        }
        
        /// <summary> Gets the Active SystemDefinition object that is validated. </summary>
        /// <returns> Returns the validated SystemDefinition object, otherwise null. </returns>
        public static SystemDefinition GetActiveSystemDefinition(this ICompositionHost host)
        {
            // Returns whatever the shared VeriStandHelper holds, including null; no check happens
            // here.
            return host.GetSharedExportedValue<VeriStandHelper>().ActiveSystemDefinition;
        }

        /// <summary> Finds a base node target type in the Active SystemDefinition. </summary>
        /// <returns> true if found, otherwise false. </returns>
        public static bool FindNodeByPathInActiveSystemDefinition(this ICompositionHost host, string nodePath, out BaseNode baseNode)
        {
            // The out parameter is assigned first because the null-conditional call below may
            // never run.
            baseNode = null;
            // Without an active system definition, ?. yields a null bool? that GetValueOrDefault
            // turns into false, and baseNode stays null.
            return (GetActiveSystemDefinition(host)?.Root.FindNodeByPath(nodePath, out baseNode)).GetValueOrDefault();
        }

        /// <summary> Determines whether the gateway is valid. </summary>
        /// <returns> true if it succeeds, false if it fails. </returns>
        public static bool IsGatewayValid(this ICompositionHost host)
        {
            GatewayState state = host.VeriStandRunTimeServiceProvider().GatewayState;
            // Every state except Error and Initializing counts as valid, including the deploying
            // and connecting states.
            return state != GatewayState.Error && state != GatewayState.Initializing;

        }

        /// <summary> Determines whether the gateway is being updated with new specifications.  </summary>
        /// <returns> true if it is updating, false if not. </returns>
        public static bool IsUpdatingGateway(this ICompositionHost host)
        {
            GatewayState state = host.VeriStandRunTimeServiceProvider().GatewayState;
            // Only these three transitional states count as updating. Active, Error and
            // Initializing do not.
            return state == GatewayState.Deploying || state == GatewayState.Connecting || state == GatewayState.Undeploying;
        }
        
        /// <summary> Determines whether the gateway is running.  </summary>
        /// <returns> true if it is running, false if not. </returns>
        public static bool IsGatewayRunning(this ICompositionHost host)
        {
            GatewayState state = host.VeriStandRunTimeServiceProvider().GatewayState;
            // ActiveButDisconnected still counts as running. Use IsConnectedToRunningGateway to
            // learn whether the provider itself is connected.
            return state == GatewayState.Active || state == GatewayState.ActiveButDisconnected;
        }

        /// <summary> Determines whether the current provider is actively running. </summary>
        /// <returns> true if the current provider is active and connected, false if not. </returns>
        public static bool IsConnectedToRunningGateway(this ICompositionHost host)
        {
            // This reads the provider's connection status rather than gateway state, and it works
            // with any provider type.
            return host.ActiveRunTimeServiceProvider().Status == RunTimeProviderStatus.Connected;
        }
        
        /// <summary> Ask the Active RunTimeServiceProvider to connect. </summary>
        /// <returns> Nothing. </returns>
        public static async Task ConnectActiveRunTimeServiceProviderAndReportErrorsAsync(this ICompositionHost host)
        {
            try
            {
                // Success is logged only after ConnectAsync completes without throwing.
                await host.ActiveRunTimeServiceProvider().ConnectAsync();
                LogHelper.LogDeploySucceeded(LogHelper.DeployCommand.Connect);
            }
            catch (Exception ex) when (ex.ShouldExceptionBeCaught())
            {
                // Cancellation is caught and swallowed with no dialog and no log. Exceptions
                // rejected by ShouldExceptionBeCaught propagate to the caller.
                if (!(ex is OperationCanceledException))
                {
                    // The error is shown to the user before it is logged as a failed Connect
                    // command.
                    NationalInstruments.VeriStand.Shell.ProjectCommands.ShowConnectionError(ex, host);
                    LogHelper.LogDeployFailedWithGatewayError(ex, LogHelper.DeployCommand.Connect);
                }
            }
        }
        
        /// <summary> Ask the Active RunTimeServiceProvider to disconnect. </summary>
        /// <returns> Nothing. </returns>
        public static async Task DisconnectActiveRunTimeServiceProviderAndReportErrorsAsync(this ICompositionHost host)
        {
            try
            {
                // Success is logged only after DisconnectAsync completes without throwing.
                await host.ActiveRunTimeServiceProvider().DisconnectAsync();
                LogHelper.LogDeploySucceeded(LogHelper.DeployCommand.Disconnect);
            }
            catch (Exception ex) when (ex.ShouldExceptionBeCaught())
            {
                // As with connect, cancellation is swallowed silently. Other caught errors are
                // shown and then logged as a failed Disconnect command.
                if (!(ex is OperationCanceledException))
                {
                    NationalInstruments.VeriStand.Shell.ProjectCommands.ShowConnectionError(ex, host);
                    LogHelper.LogDeployFailedWithGatewayError(ex, LogHelper.DeployCommand.Disconnect);
                }
            }
        }

        /// <summary> Convenience method to cast the ActiveRunTimeServiceProvider to the VeriStandRunTimeServiceProvider. </summary>
        /// <returns> Returns the casted ServiceProvider. </returns>
        public static BaseVeriStandRunTimeServiceProvider VeriStandRunTimeServiceProvider(this ICompositionHost host)
        {
            // This is a hard cast, so it throws InvalidCastException when the active provider is
            // another type. The three gateway-state checks depend on it.
            return (BaseVeriStandRunTimeServiceProvider)host.ActiveRunTimeServiceProvider();
        }
    }
}

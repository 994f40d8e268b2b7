// Host example: the part of VeriStand's editor (an NI program that is not here) that starts this plug-in, written
// against the host stand-ins in stubs/: check the application licence, create the feature set, compose the MEF parts
// found in the component paths that the feature set keeps, run the application initializers, and hand the command line
// to the feature set.
using System;
using System.IO;
using System.Threading.Tasks;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Licensing;
using NationalInstruments.Shell;
using NationalInstruments.VeriStand.Application;

namespace VeriStandEditorHost
{
    /// <summary>
    /// Starts VeriStand's editor plug-in the way the editor does.
    /// </summary>
    public static class EditorHost
    {
        /// <summary>
        /// The program's entry point.
        /// </summary>
        public static Task<int> Main(string[] args) => RunAsync(args, Console.Out);

        /// <summary>
        /// Checks the application licence and, only when it is granted, starts the plug-in with the command line.
        /// </summary>
        /// <returns>The exit code: 0 when started, 1 when the licence was refused.</returns>
        public static async Task<int> RunAsync(string[] args, TextWriter output)
        {
            var startupInfo = new VeriStandStartupInfo(CodeReadiness.Release, null);
            var licensingProvider = startupInfo.CreateLicensingProvider();
            var status = licensingProvider.CheckApplicationLicense();
            if (!status.IsLicensed)
            {
                output.WriteLine($"VeriStand cannot start: the licence {status.FeatureName} was refused. {status.Message}");
                return 1;
            }

            await StartLicensedAsync(startupInfo, licensingProvider, args);
            return 0;
        }

        /// <summary>
        /// What the editor does once the application licence is granted: creates the feature set, composes the parts
        /// of the component paths that it does not filter out, runs the application initializers and hands the feature
        /// set the command line.
        /// </summary>
        internal static async Task<IApplicationFeatureSet> StartLicensedAsync(VeriStandStartupInfo startupInfo, ILicensingProvider licensingProvider, string[] args)
        {
            var featureSet = (ApplicationFeatureSet)startupInfo.CreateFeatureSet();
            var host = CompositionHost.InitializeNew(startupInfo.ComponentPaths, featureSet);
            host.AddExportedValue<ILicensingProvider>(licensingProvider);
            host.AddExportedValue<IApplicationFeatureSet>(featureSet);
            featureSet.Host = host;
            host.SatisfyImports(featureSet);
            foreach (var initializer in host.GetExportedValues<IApplicationInitializer>())
            {
                await initializer.InitializeAsync();
            }

            await featureSet.PreProcessCommandLineAsync(new CommandLineArguments(args));
            return featureSet;
        }
    }
}

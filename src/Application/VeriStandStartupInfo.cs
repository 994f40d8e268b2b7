/*
 * Configures how the VeriStand shell starts up. It passes the shared application info to the base
 * StartupInfo and draws a splash screen on a background thread. It creates the VeriStand feature
 * set and a licensing provider built from VeriStandLicenseInfo. It fixes the language to en-US and
 * lists the folders scanned for components: the defaults, an Addons folder and an Examples folder
 * if one exists.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Core.IO;
using NationalInstruments.Licensing;
using NationalInstruments.Shell;
using NationalInstruments.VeriStand.Internal;
using DirectoryUtilities = NationalInstruments.VeriStand.Internal.DirectoryUtilities;

namespace NationalInstruments.VeriStand.Application
{
    /// <summary>
    /// StartupInfo class for VeriStand
    /// </summary>
    public class VeriStandStartupInfo : StartupInfo
    {
        /// <inheritdoc />
        public VeriStandStartupInfo(CodeReadiness readiness, ISplashScreen splashScreen)
            : base(
                readiness,
                VeriStandApplicationFeatureSet.ApplicationInfo,
                splashScreen)
        {
        }

        /// <inheritdoc/>
        protected override Window CreateDynamicSplashScreenOnBackgroundThread()
        {
            // The Rect sets text placement as x, y, width and height. Progress text starts 24 px
            // from the left and 355 px down, in a 690 by 32 px band.
            var splashScreen = new NationalInstruments.Shell.UpdatingSplashScreen
            {
                ApplicationInfo = ApplicationInfo,
                ProductName = ProductVersion.Name,
                ProgressPrefixText = ApplicationInfo.Copyright,
                TextBounds = new Rect(24, 355, 690, 32),
                Foreground = Brushes.White,
                FontSize = 12
            };

            // The window is created on the background thread that calls this override.
            return splashScreen;
        }

        /// <inheritdoc />
        public override IApplicationFeatureSet CreateFeatureSet()
        {
            // The feature set receives this startup info, so it can read settings such as
            // ApplicationInfo.
            return new VeriStandApplicationFeatureSet(this);
        }

        /// <inheritdoc />
        public override ILicensingProvider CreateLicensingProvider()
        {
            // A new VeriStandLicenseInfo is created for each call.
            return NILicenseManagerLicensingProviderHelper.CreateLicensingProvider(new VeriStandLicenseInfo());
        }

        /// <inheritdoc />
        public override string LanguagePreference => "en-US";

        /// <inheritdoc />
        public override IEnumerable<ComponentLocation> ComponentPaths
        {
            get
            {
                // Forwards to the static list, so callers outside an instance get the same
                // locations.
                return DefaultComponentPaths;
            }
        }

        /// <summary>
        /// Gets the default component locations, including the add-ons and examples folders.
        /// </summary>
        public static IEnumerable<ComponentLocation> DefaultComponentPaths
        {
            get
            {
                // Copies the default locations into a new list, so the additions below don't alter
                // CompositionHost.DefaultComponentLocations. A fresh list is built on every get.
                var locations = new List<ComponentLocation>(CompositionHost.DefaultComponentLocations);

                // Install path + Addons folder
                locations.Add(ComponentLocation.BuildLocation(typeof(VeriStandStartupInfo).Assembly, "Addons", true, true));

                var examplesFolder = LongPath.Combine(DirectoryUtilities.CommmonDocuments, "Examples");
                // A missing Examples folder is skipped rather than registered as a component
                // location.
                if (LongPathDirectory.Exists(examplesFolder))
                {
                    locations.Add(new ComponentLocation(examplesFolder, true, true));
                }

                return locations;
            }
        }
    }
}

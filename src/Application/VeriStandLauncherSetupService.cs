/*
 * Supplies launcher branding: the logo image, long titles and descriptions for the Learning and
 * Projects pages, an accent color, and the welcome page as the default page.
 */
using NationalInstruments.Core;
using NationalInstruments.Shell.Launcher;
using NationalInstruments.Shell.Launcher.View;
using NationalInstruments.VeriStand.Resources;

namespace NationalInstruments.VeriStand.Application
{
    /// <summary>
    /// Setup service implementation for the VeriStand Launcher window.
    /// </summary>
    [NationalInstruments.Shell.Launcher.ExportSetupService(0.5)]
    public class VeriStandLauncherSetupService : ILauncherSetupService
    {
        /// <summary>
        /// Alpha-first hex color string, parsed once into ApplicationColor.
        /// </summary>
        private const string VeriStandApplicationColor = "#FF00aba5";

        /// <inheritdoc/>
        public virtual PlatformImage GetApplicationSpecificImage(LauncherApplicationSpecificImage kind)
        {

            // Only the logo without a tagline has an image; every other kind returns NullImage.
            switch (kind)
            {
                case LauncherApplicationSpecificImage.ApplicationLogoWithoutTagline:
                    return VeriStandResourceKey.LoadImage("Resources/VeristandUILauncherLogo.png");
                default:
                    return PlatformImage.NullImage;
            }
        }

        /// <inheritdoc/>
        public bool ShowNetworkSystemsPage { get; }

        /// <inheritdoc/>
        public string GetLauncherString(System.Guid pageId, LauncherStringType stringType)
        {
            // Titles and descriptions exist only for the Learning and Projects pages. Any other
            // page or string type returns an empty string.
            switch (stringType)
            {
                case LauncherStringType.Title:
                    if (pageId == CommonPageIdentifiers.LearningPageId)
                    {
                        return ProductDefinitionStrings.LearningPageLongTitle;
                    }

                    if (pageId == CommonPageIdentifiers.ProjectsPageId)
                    {
                        return ProductDefinitionStrings.ProjectsPageLongTitle;
                    }

                    return string.Empty;
                case LauncherStringType.Description:
                    if (pageId == CommonPageIdentifiers.LearningPageId)
                    {
                        return ProductDefinitionStrings.LearningPageDescription;
                    }

                    if (pageId == CommonPageIdentifiers.ProjectsPageId)
                    {
                        return ProductDefinitionStrings.ProjectsPageDescription;
                    }

                    return string.Empty;
            }

            return string.Empty;
        }

        /// <inheritdoc/>
        public PlatformBrush ApplicationColor { get; } = PlatformBrush.Parse(VeriStandApplicationColor);

        /// <inheritdoc/>
        public System.Guid DefaultLauncherPageId { get; } = CommonPageIdentifiers.WelcomeMatId;
    }
}

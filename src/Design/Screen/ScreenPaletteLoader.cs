/*
 * Builds the new-widgets palette from the embedded XML resource, then appends a "Custom Controls"
 * category holding a leaf for each shared exported ICustomVeriStandControl. Each control's
 * optional PaletteHierarchy is walked folder by folder: a folder already under the current
 * category with the same UniqueId is reused, otherwise it is added. This way controls that share
 * folders are merged into one tree. The category is built anew on each call.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Core;
using NationalInstruments.Restricted;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.SourceModel.Screen;

namespace NationalInstruments.VeriStand.Design.Screen
{
    [PartCreationPolicy(CreationPolicy.Shared), PartMetadataExportIdentifier(ExportIdentifier.Elemental), PartMetadataRootContainer("")]
    [NationalInstruments.SourceModel.ExportPaletteLoader(NationalInstruments.SourceModel.KnownPalettes.NewWidgets)]
    public class ScreenPaletteLoader : ResourcePaletteLoader
    {

        ///<summary>
        ///Define the resourec path that is used as a Source for <see cref="ResourcePaletteLoader.Stream"/>
        ///</summary>
        protected override string ResourcePath
        {
            get
            {
                return @"NationalInstruments.VeriStand.Resources.NewScreenWidgetPalette.xml";
            }
        }
        /// <summary>
        /// Adds VeriStand Installed CutsomControlPalette Element
        /// </summary>
        public override async Task<IEnumerable<PaletteElement>> GetPaletteElementsAsync(Palette palette)
        {
            IEnumerable<PaletteElement> defaultPaletteElements = await base.GetPaletteElementsAsync(palette);

            // Controls come from the palette host's shared exports, so the custom set follows
            // whatever is exported when the palette loads.
            IEnumerable<ICustomVeriStandControl> tempControls = palette.Host.GetSharedExportedValues<ICustomVeriStandControl>();
            List<PaletteElement> updatedPalette = new List<PaletteElement>(defaultPaletteElements);
            PaletteElementCategory customCategory = new PaletteElementCategory(
                "Custom Controls",
                @"/NationalInstruments.VeriStand.Configuration;component/Resources/CustomControls_40X40.xml",
                @"CustomControls",
                1.0);

            foreach (ICustomVeriStandControl importedControl in tempControls)
            {
                PaletteElementCategory importedCategory = customCategory;

                if (importedControl.PaletteHierarchy != null)
                {
                    foreach (PaletteElementCategory folder in importedControl.PaletteHierarchy)
                    {
                        // Only direct children of the current category are searched. A match that
                        // is not a category casts to null, so the folder is added as a new child.
                        PaletteElementCategory matchedCategory = importedCategory.Elements.FirstOrDefault(c => c.UniqueId == folder.UniqueId) as PaletteElementCategory;
                        if (matchedCategory == null)
                        {
                            importedCategory.AddElement(folder);
                            // The control's own folder object joins the tree and becomes the
                            // parent for the next level. Example: A with [X, Y] adds X, then Y
                            // under X; B with [X, Z] reuses A's X and adds Z beneath it.
                            importedCategory = folder;
                        }
                        else
                        {
                            importedCategory = matchedCategory;
                        }
                    }
                }

                // With a null hierarchy the leaf goes directly under Custom Controls.
                importedCategory.AddElement(new PaletteElementLeaf(importedControl.Name, importedControl.ImagePath, importedControl.Target, importedControl.UniqueId, 0.2));
            }

            // Added even when no custom controls exist, leaving the category empty.
            updatedPalette.Add(customCategory);

            return updatedPalette;
        }
    }
}

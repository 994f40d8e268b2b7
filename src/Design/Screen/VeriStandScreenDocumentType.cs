/*
 * Registers the Screen document type through the export attribute, which gives its file extension,
 * name templates, icons and creation flags. CreateDocument makes a new ScreenDocument hosted on
 * the envoy's host.
 */
using NationalInstruments.Core;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.Shell;

namespace NationalInstruments.VeriStand.Design.Screen
{
    [ExportDocumentAndFileType("Screen", "Screen", "Untitled",
        "http://www.ni.com/VeriStand",
        null /*properyGridType*/,
        false /*isExecutable*/,
        ".nivsscr",
        "{0} for {1}",
        0.3,
        "" /*windowMenuIcon*/,
        true /*canFileTypeBeUsedToQualifyElement*/,
        true /*isVisible */,
        "openDocument {0}",
        "pack://application:,,,/NationalInstruments.VeriStand.Configuration;component/Resources/Screen_16x16.png",
        "pack://application:,,,/NationalInstruments.VeriStand.Configuration;component/Resources/Screen_32x32.png",
        "" /*getStartedPageInfo*/,
        true /*canShareEnvoys*/,
        UserAddableState.UserAddable,
        true /*shouldMakeChildDocumentsReadOnly*/,
        false /*canCreateDocumentInTask*/,
        "pack://application:,,,/NationalInstruments.VeriStand.Configuration;component/Resources/Screen_16x16.png",
        "pack://application:,,,/NationalInstruments.VeriStand.Configuration;component/Resources/Screen_32x32.png",
        true /*createNewDocumentInstanceAfterOpening*/,
        false /*includeForAddNewFileCommand*/)]
    public class ScreenDocumentType : SourceFileDocumentType
    {
        public override Document CreateDocument(Envoy envoy)
        {
            // A new document is created for every call. Only Host is set from the envoy.
            return new ScreenDocument()
            {
                Host = envoy.Host,
            };
        }
    }
}

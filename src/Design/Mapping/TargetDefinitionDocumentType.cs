/*
 * Exports, through MEF, a document type bound to the VeriStand TargetDefinition model element. It
 * creates TargetDefinitionDocument instances that share the composition host imported here. Once
 * imports are satisfied, it turns off automatic overlay help for that document type.
 */
using NationalInstruments.Composition;
using NationalInstruments.ContextualHelp;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel.Envoys;
using System.ComponentModel.Composition;

namespace NationalInstruments.VeriStand.Design.Mapping
{
    [Export(typeof(IDocumentType))]
    [BindsToModelDefinitionType(SourceModel.Mapping.TargetDefinition.ElementName, "http://www.ni.com/VeriStand")]
    public class TargetDefinitionDocumentType : IDocumentType, IPartImportsSatisfiedNotification
    {
        #region MEF Import

        /// <summary>
        /// MEF sets this before calling OnImportsSatisfied; documents created while it is unset get
        /// a null host.
        /// </summary>
        [Import]
        public ICompositionHost Host
        {
            get;
            set;
        }

        #endregion

        #region IDocumentType Members

        /// <summary>
        /// Creates a new TargetDefinitionDocument
        /// </summary>
        /// <param name="envoy">Document Envoy</param>
        /// <returns>TargetDefinitionDocument</returns>
        public Document CreateDocument(Envoy envoy)
        {
            // Each call builds a fresh document and passes it this type's host; the envoy argument
            // is not used.
            return new TargetDefinitionDocument() { Host = this.Host };
        }

        #endregion

        #region IPartImportsSatisfiedNotification Members

        public void OnImportsSatisfied()
        {
            // Runs after MEF has filled Host, so the help helper receives the imported host.
            HelpCommonHelpers.DisableOverlayHelpAutoDisplayForType(Host, typeof(TargetDefinitionDocument));
        }

        #endregion

        #region IDocumentType Members

        public Envoy SelectAlternateEnvoyForDocument(Envoy envoy)
        {
            // Returns the given envoy unchanged, so no alternate envoy is ever chosen.
            return envoy;
        }

        #endregion
    }
}

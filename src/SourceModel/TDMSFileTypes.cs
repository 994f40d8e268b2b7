/*
 * Routes envoy creation for VeriStand file types through the host's external-file type. Each of
 * the three envoy operations rewrites the create info's model definition type to the external-file
 * keyword, then hands the call to the file type that keyword resolves to. The TDMS type adds no
 * behavior of its own beyond its export attribute.
 */
using NationalInstruments.ConfigurationUI;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.VeriStand.SourceModel
{
    abstract class VeriStandExternalFileType : IFileType
    {
        public Envoy AddEnvoyForFile(Element parent, EnvoyCreateInfo createInfo)
        {
            return GetExternalFileType(parent.Host).AddEnvoyForFile(parent, UpdateCreateInfoToExternalFile(createInfo));
        }

        public EnvoyAndLoadResult AddEnvoyForStream(Element parent, EnvoyCreateInfo createInfo)
        {
            return GetExternalFileType(parent.Host).AddEnvoyForStream(parent, UpdateCreateInfoToExternalFile(createInfo));
        }

        public ILockedSourceFile AddNewEnvoy(Element parent, EnvoyCreateInfo createInfo)
        {
            return GetExternalFileType(parent.Host).AddNewEnvoy(parent, UpdateCreateInfoToExternalFile(createInfo));
        }

        /// <summary>
        /// The file type is looked up from the host's file type manager on every call rather than
        /// cached, so each operation uses whatever that manager currently returns.
        /// </summary>
        private static IFileType GetExternalFileType(Composition.ICompositionHost host)
        {
            return host.GetSharedExportedValue<IFileTypeManager>().GetFileType(ExternalFile.ModelDefinitionTypeKeyword);
        }

        private static EnvoyCreateInfo UpdateCreateInfoToExternalFile(EnvoyCreateInfo createInfo)
        {
            return createInfo.ChangeModelDefinitionType(ExternalFile.ModelDefinitionTypeKeyword);
        }
    }

    [ExportFileType("TDMS", "TDMS", "TDMS", "http://www.ni.com/VeriStand", null, false, ".tdms", "{1}", 0.1, false, "", false, true, "openDocument {0}", true, false, UserAddableState.UserAddable)]
    sealed class TDMSFileType : VeriStandExternalFileType
    {
    }
}

// Stand-in for VeriStand's gateway service configuration (namespace NationalInstruments.VeriStand.Contracts): written from the plug-in's callers; not NI code.
using System;
using System.Globalization;
using System.IO;
using System.Xml.Linq;

namespace NationalInstruments.VeriStand.Contracts
{
    /// <summary>The gateway's port settings, kept in an XML file in the user's application data.</summary>
    public partial class ServiceConfiguration
    {
        private const int DefaultServerPort = 2015;
        private const int DefaultProjectPort = 2014;
        private const int DefaultStreamingPort = 2016;

        public ServiceConfiguration()
        {
            SetDefaults();
        }

        /// <summary>Where the settings are stored.</summary>
        public static string ConfigurationFilePath { get; set; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "National Instruments", "VeriStand", "ServiceConfiguration.xml");

        public int ServerPortNumber { get; set; }

        public int ProjectPortNumber { get; set; }

        public int ServerStreamingPortNumber { get; set; }

        public bool UseDynamicPortNumbers { get; set; }

        public bool UseServiceLocatorForStaticPortNumbers { get; set; }

        /// <summary>Reads the stored settings; keeps the defaults for anything not stored.</summary>
        public void ReadConfiguration()
        {
            SetDefaults();
            if (!File.Exists(ConfigurationFilePath))
            {
                return;
            }
            var root = XDocument.Load(ConfigurationFilePath).Root;
            ServerPortNumber = ReadInt(root, nameof(ServerPortNumber), ServerPortNumber);
            ProjectPortNumber = ReadInt(root, nameof(ProjectPortNumber), ProjectPortNumber);
            ServerStreamingPortNumber = ReadInt(root, nameof(ServerStreamingPortNumber), ServerStreamingPortNumber);
            UseDynamicPortNumbers = (bool?)root?.Element(nameof(UseDynamicPortNumbers)) ?? UseDynamicPortNumbers;
            UseServiceLocatorForStaticPortNumbers = (bool?)root?.Element(nameof(UseServiceLocatorForStaticPortNumbers)) ?? UseServiceLocatorForStaticPortNumbers;
        }

        public void WriteConfiguration()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigurationFilePath));
            new XDocument(new XElement("ServiceConfiguration",
                new XElement(nameof(ServerPortNumber), ServerPortNumber.ToString(CultureInfo.InvariantCulture)),
                new XElement(nameof(ProjectPortNumber), ProjectPortNumber.ToString(CultureInfo.InvariantCulture)),
                new XElement(nameof(ServerStreamingPortNumber), ServerStreamingPortNumber.ToString(CultureInfo.InvariantCulture)),
                new XElement(nameof(UseDynamicPortNumbers), UseDynamicPortNumbers),
                new XElement(nameof(UseServiceLocatorForStaticPortNumbers), UseServiceLocatorForStaticPortNumbers))).Save(ConfigurationFilePath);
        }

        /// <summary>Restores and stores the default settings.</summary>
        public void WriteDefaultConfiguration()
        {
            SetDefaults();
            WriteConfiguration();
        }

        private void SetDefaults()
        {
            ServerPortNumber = DefaultServerPort;
            ProjectPortNumber = DefaultProjectPort;
            ServerStreamingPortNumber = DefaultStreamingPort;
            UseDynamicPortNumbers = false;
            UseServiceLocatorForStaticPortNumbers = true;
        }

        private static int ReadInt(XElement root, string name, int fallback) =>
            int.TryParse((string)root?.Element(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : fallback;
    }
}

using System.Linq;
using System.Xml.Linq;
using NationalInstruments.CommonModel;
using NationalInstruments.DynamicProperties;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand;
using NationalInstruments.VeriStand.SourceModel;

namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    /// A setting that provides a cache for MD5 hashes of a specified file.
    /// </summary>
    internal class MD5CacheSetting : UserSetting
    {
        /// <summary>
        /// The property symbol for <see cref="Path"/>
        /// </summary>
        public static readonly PropertySymbol PathPropertySymbol = Element.ExposeStaticProperty<MD5CacheSetting>("Path", 
            obj => obj.Path,
            (obj, value) => obj.Path = (string)value, 
            PropertySerializers.StringSerializer, "NO SAVED PATH");

        /// <summary>
        /// The property symbol for <see cref="MD5"/>
        /// </summary>
        public static readonly PropertySymbol MD5PropertySymbol = Element.ExposeStaticProperty<MD5CacheSetting>("MD5", 
            obj => obj.MD5,
            (obj, value) => obj.MD5 = (string)value, 
            PropertySerializers.StringSerializer, "NO SAVED HASH");

        /// <summary>
        /// The property symbol for <see cref="Revision"/>
        /// </summary>
        public static readonly PropertySymbol RevisionPropertySymbol = Element.ExposeStaticProperty<MD5CacheSetting>("Revision", 
            obj => obj.Revision, 
            (obj, value) => obj.Revision = (RevisionToken)value, 
            RevisionTokenSerializer.Instance, RevisionToken.Invalid);

        /// <summary>
        /// The element name for this user setting.
        /// </summary>
        public const string ElementName = "MD5CacheSetting";

        private string _md5;
        /// <summary>
        /// Starts invalid, matching the symbol's default, so a new setting carries no valid
        /// revision until Save is called.
        /// </summary>
        private RevisionToken _revision = RevisionToken.Invalid;
        /// <summary>
        /// Starts from the property symbol's declared default, so an unset path equals that
        /// default.
        /// </summary>
        private string _path = (string)PathPropertySymbol.DefaultMetadata.DefaultValue;

        public override XName XmlElementName => XName.Get(ElementName, VeriStandSourceModelConstants.ConfigurationNamespace);

        /// <summary>
        /// Creation method for an <see cref="MD5CacheSetting"/> when loading from the xml parser.
        /// </summary>
        [XmlParserFactoryMethod(ElementName, VeriStandSourceModelConstants.ConfigurationNamespaceString)]
        public static MD5CacheSetting CreateViaXmlParser(IElementCreateInfo elementCreateInfo)
        {
            var setting = new MD5CacheSetting();
            setting.Initialize(elementCreateInfo);
            return setting;
        }

        /// <summary>
        /// Default constructor. Keeps the DynamicPropertyLoader happy.
        /// </summary>
        public MD5CacheSetting()
        {
        }

        /// <summary>
        /// Constructor that properly initializes this setting's path
        /// </summary>
        public MD5CacheSetting(string path)
        {
            Path = path;
        }

        /// <summary>
        /// Determines if there is already a properly initialized setting in the provided manager's cache and returns it if so.
        /// Otherwise, creates a new instance to return and adds it to the cache within the manager.
        /// </summary>
        /// <param name="userSettingsManager">Container of user settings to search through</param>
        /// <param name="path">The path we will be searching for or setting for our new instance</param>
        public static MD5CacheSetting GetOrCreate(IUserSettingsManager userSettingsManager, string path)
        {
            // Paths are matched by exact, case-sensitive string equality. If several settings
            // share a path, the first returned is used.
            var setting = userSettingsManager.GetUserSettings(ElementName).OfType<MD5CacheSetting>()
                    .FirstOrDefault(s => s.Path == path);
            if (setting == null)
            {
                // Runs only on a miss. The new setting is added and committed inside one silent
                // transaction.
                using (var transaction = userSettingsManager.TransactionManager.BeginTransaction("Create MD5 cache", TransactionPurpose.Silent))
                {
                    setting = new MD5CacheSetting(path);
                    userSettingsManager.SetUserSetting(setting);
                    transaction.Commit();
                }
            }

            return setting;
        }

        /// <summary>
        /// Hash and revision are written in one transaction so they commit together. A value equal
        /// to the current one enlists no change.
        /// </summary>
        public void Save(string md5, RevisionToken revision)
        {
            using (var transaction = TransactionManager.BeginTransaction("Cache MD5", TransactionPurpose.Silent))
            {
                MD5 = md5;
                Revision = revision;
                transaction.Commit();
            }
        }
        /// <summary>
        /// The path of the file to cache the md5 of. This value should not change once set.
        /// </summary>
        public string Path
        {
            get => _path;
            private set
            {
                // The equality guard means assigning the current value enlists no property change.
                if (_path != value)
                {
                    _path = value;
                    TransactionRecruiter.EnlistPropertyChanged(this, nameof(Path));
                }
            }
        }

        /// <summary>
        /// The saved MD5 of the file.
        /// </summary>
        public string MD5
        {
            get => _md5;
            private set
            {
                if (_md5 != value)
                {
                    _md5 = value;
                    TransactionRecruiter.EnlistPropertyChanged(this, nameof(MD5));
                }
            }
        }

        /// <summary>
        /// The associated RevisionToken for the saved MD5.
        /// </summary>
        public RevisionToken Revision
        {
            get => _revision;
            private set
            {
                if (_revision != value)
                {
                    _revision = value;
                    TransactionRecruiter.EnlistPropertyChanged(this, nameof(Revision));
                }
            }
        }

        public override string ToString()
        {
            // For Path "a.txt" and MD5 "h" this yields "a.txt::h::" followed by the revision's
            // text. A null MD5 prints as nothing between the separators.
            return $"{Path}::{MD5}::{Revision}";
        }
    }
}

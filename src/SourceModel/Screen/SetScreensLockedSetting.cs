/*
 * Stores a per-project boolean user setting that records whether screens are locked, and reads and
 * writes it through extension methods on Project. The setting element is created on the first
 * write and registered with the project; reads fall back to false when the project, settings
 * manager or setting is absent.
 */
using NationalInstruments.DynamicProperties;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.SourceModel.Persistence;
using System.Xml.Linq;

namespace NationalInstruments.VeriStand.SourceModel.Screen
{
    internal class ScreensLockedSetting : UserSetting
    {
        public const string ElementName = "ScreensLockedSetting";

        /// <summary>
        /// Factory method used to create instances of <see cref="ScreensLockedSetting"/> when loading the model from a file.
        /// </summary>
        /// <param name="elementCreateInfo">Specification object with information to create the model.</param>
        /// <returns>A new instance of a model with the properties from the created model.</returns>
        [XmlParserFactoryMethod(ElementName, "http://www.vendor.example/VeriStand")]
        public static ScreensLockedSetting Create(IElementCreateInfo elementCreateInfo)
        {
            var result = new ScreensLockedSetting();
            result.Initialize(elementCreateInfo);
            return result;
        }

        /// <summary>
        /// Private so that instances come only from Create, which also runs Initialize.
        /// </summary>
        private ScreensLockedSetting() { }

        /// <summary>
        /// The XML element name for the user setting model.
        /// </summary>
        public override XName XmlElementName
        {
            get
            {
                return XName.Get(ElementName, "http://www.vendor.example/VeriStand");
            }
        }

        /// <summary>
        /// Exposes Locked as a serializable property, written with the boolean serializer and
        /// defaulting to false.
        /// </summary>
        public static readonly PropertySymbol LockedPropertySymbol = Element.ExposeStaticProperty<ScreensLockedSetting>(
            nameof(Locked),
            getter: obj => obj.Locked,
            setter: (obj, value) => obj.Locked = (bool) value,
            serializer: PropertySerializers.BooleanSerializer,
            defaultValueOverride: false);

        private bool _locked;

        public bool Locked
        {
            get { return _locked; }

            set
            {
                // Unchanged values are ignored, so setting the same value enlists no property
                // change.
                if (_locked != value)
                {
                    _locked = value;
                    TransactionRecruiter.EnlistPropertyChanged(this, nameof(Locked));
                }
            }
        }
    }

    internal static class ScreensLockedExtensions
    {
        public static void SetScreensLockedSetting(this Project project, bool locked)
        {
            ScreensLockedSetting screenslockedsetting = GetFrom(project);

            if (screenslockedsetting == null)
            {
                // The first write creates the setting and registers it on the project, so later
                // reads find it by element name.
                screenslockedsetting = ScreensLockedSetting.Create(ElementCreateInfo.ForNew);
                project.SetUserSetting(screenslockedsetting);
            }

            screenslockedsetting.Locked = locked;
        }

        public static bool GetScreensLockedSetting(this Project project)
        {
            // Missing project, manager or setting all read as unlocked.
            return GetFrom(project)?.Locked ?? false;
        }

        private static ScreensLockedSetting GetFrom(Project project)
        {
            IUserSettingsManager settingsManager = project?.GetUserSettingsManager();

            // A setting stored under this name but of another type also yields null.
            return settingsManager?.GetUserSetting(ScreensLockedSetting.ElementName) as ScreensLockedSetting;
        }

    }

}

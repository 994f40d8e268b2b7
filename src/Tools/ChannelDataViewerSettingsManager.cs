using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using NationalInstruments.Composition;
using NationalInstruments.DynamicProperties;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.SourceModel.Persistence;

using NationalInstruments.VeriStand.Shell;

namespace NationalInstruments.VeriStand.Tools
{
	/// <summary>
	/// Parent class of channel data viewer setting parametrs.
	/// </summary>
	public class ChannelDataViewerSettingsManager : UserSetting
	{
		/// <summary>
		/// Must match the factory attribute and XmlElementName so a saved element parses back into
		/// this type.
		/// </summary>
		public const string ElementName = "ChannelDataViewerSettingsManager";
		/// <summary>
		/// Held only by SetChannels and SetFilter, so a remove-then-add sequence cannot interleave
		/// with another caller's.
		/// </summary>
		readonly object _componentCollectionLock = new object();

		public override XName XmlElementName => XName.Get(ElementName, Namespaces.VeriStand);

		OwnerComponentCollection _components;

		[XmlParserFactoryMethod(ElementName, Namespaces.VeriStand)]
		public static ChannelDataViewerSettingsManager Create(IElementCreateInfo elementCreateInfo)
		{
			// The parameterless constructor has already built the component collection before the
			// parser's Initialize overload runs.
			var element = new ChannelDataViewerSettingsManager();
			element.Initialize(elementCreateInfo);

			return element;
		}

		void Initialize()
		{
			this._components = new OwnerComponentCollection(this);
		}

		public ChannelDataViewerSettingsManager()
		{
			this.Initialize();
		}

		public ChannelDataViewerSettingsManager(Project project) : base(project)
		{
			this.Initialize();
		}

		/// <summary>
		/// Returns project where channel data viewer setting parameters are saved.
		/// </summary>
		public Project Project => Element as Project;

		/// <summary>
		/// Returns a list of channels.
		/// </summary>
		public IEnumerable<ChannelUserSetting> Channels => _components.OfType<ChannelUserSetting>();

		/// <summary>
		/// Returns a filter type.
		/// </summary>
		public IEnumerable<SerializableChannelFilterType> FilterType => _components.OfType<SerializableChannelFilterType>();

		/// <summary>
		/// Returns a components, a list of channels and a filter type.
		/// </summary>
		public override IEnumerable<Element> Components => _components;

		/// <summary>
		/// Return TRUE if there are no components.
		/// </summary>
		/// <param name="options"></param>
		/// <returns></returns>
		public override bool DoNotGenerateThisElement(ElementGenerationOptions options)
		{
			// An empty manager is left out of the generated output instead of writing an empty
			// element.
			return !this.ComponentsForGenerate(options).Any();
		}

		/// <summary>
		/// Always returns false.
		/// </summary>
		public override bool MultipleAllowed => false;

		/// <summary>
		/// Returns an instance of channel data viewer settings manager.
		/// </summary>
		/// <param name="host">Composition host.</param>
		/// <returns>Channel data viewer settings manager.</returns>
		public static ChannelDataViewerSettingsManager GetChannelDataViewerSettingsManager(ICompositionHost host)
		{
			var activeProject = host.GetSharedExportedValue<IDocumentManager>().ActiveProject;
			ChannelDataViewerSettingsManager instance = null;

			// Returns null when no project is active or the active project is the default one, so
			// callers must handle null.
			if ((activeProject != null) && !activeProject.IsDefault)
			{
				instance = activeProject.GetUserSetting(ElementName) as ChannelDataViewerSettingsManager;

				if (instance == null)
				{
					// Created and registered on first use, so later calls find this same instance
					// under ElementName.
					instance = new ChannelDataViewerSettingsManager(activeProject);
					activeProject.SetUserSetting(instance);
				}
			}

			return instance;
		}

		/// <summary>
		/// Adds channels to components.
		/// </summary>
		/// <param name="channels">Channels to be added.</param>
		public void SetChannels(ChannelUserSetting[] channels)
		{
			lock (_componentCollectionLock)
			{
				// Copied first because Channels enumerates the live collection that
				// RemoveComponent changes.
				foreach (var channel in new List<ChannelUserSetting>(this.Channels))
				{
					this.RemoveComponent(channel);
				}

				// An empty array leaves no channels; a null array throws here after the old
				// channels are already removed.
				foreach (var channel in channels)
				{
					this.AddParsedComponent(channel);
				}
			}
		}

		/// <summary>
		/// Sets filter type.
		/// </summary>
		/// <param name="filterType">Filter type.</param>
		public void SetFilter(SerializableChannelFilterType filterType)
		{
			lock (_componentCollectionLock)
			{
				// Copied for the same reason as in SetChannels; afterwards the given filter is the
				// only filter component.
				foreach (var oldFilter in new List<SerializableChannelFilterType>(this.FilterType))
				{
					this.RemoveComponent(oldFilter);
				}

				this.AddParsedComponent(filterType);
			}
		}
	}
}

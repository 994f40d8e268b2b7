using System;

using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Hmi.Core.Controls.Mapping;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.SystemStorageUI;

namespace NationalInstruments.VeriStand.Design
{
    /// <summary>
    /// Class holding options for SystemDefinitionMappingControl
    /// </summary>
    public class SystemDefinitionMappingControlOptions : MappingControlOptions
    {
        /// <summary>
        /// Each backing field is written before its change notification is raised, so listeners
        /// that read the property see the new value.
        /// </summary>
        private bool _hideAliases;

        private bool _hideParameters;

        private BaseNode _rootFilter;

        private BaseNode _root;

        private Action<StorageChannelAndAliasBrowser> _customConfigurator;

        /// <summary>
        /// Gets or sets a value indicating whether or not to hide parameters
        /// </summary>
        public bool HideParameters
        {
            get
            {
                return _hideParameters;
            }
            
            set
            {
                // Unlike the palette view model, these setters notify on every assignment, even
                // when the value is unchanged.
                _hideParameters = value;
                // The option name string must stay identical to the property name for listeners
                // that match on it.
                NotifyMappingControlOptionChanged("HideParameters", value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not to hide aliases
        /// </summary>
        public bool HideAliases
        {
            get
            {
                return _hideAliases;
            }

            set
            {
                _hideAliases = value;
                NotifyMappingControlOptionChanged("HideAliases", value);
            }
        }

        /// <summary>
        /// Gets or sets the root filter for the control
        /// </summary>
        public BaseNode RootFilter
        {
            get
            {
                return _rootFilter;
            }

            set
            {
                _rootFilter = value;
                // Null is passed through to listeners as the new filter.
                NotifyMappingControlOptionChanged("RootFilter", value);
            }
        }

        /// <summary>
        /// Gets or sets the root for the control
        /// </summary>
        public BaseNode Root
        {
            get
            {
                return _root;
            }

            set
            {
                _root = value;
                NotifyMappingControlOptionChanged("Root", value);
            }
        }

        /// <summary>
        /// Gets or sets the custom configuration
        /// </summary>
        public Action<StorageChannelAndAliasBrowser> CustomConfigurator
        {
            get
            {
                return _customConfigurator;
            }

            set
            {
                _customConfigurator = value;
                // The delegate is stored and forwarded as given, including null.
                NotifyMappingControlOptionChanged("CustomConfigurator", value);
            }
        }
    }
}

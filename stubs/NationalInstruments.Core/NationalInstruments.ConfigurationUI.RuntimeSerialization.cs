// Stand-in for NI's configuration UI (namespace NationalInstruments.ConfigurationUI.RuntimeSerialization): written from the plug-in's callers; not NI code.
using System;
using System.Threading.Tasks;
using NationalInstruments.Composition;
using NationalInstruments.Hmi.Core.Services;

namespace NationalInstruments.ConfigurationUI.RuntimeSerialization
{
    public enum TagRegistrationType
    {
        Register,
        Unregister,
        Reregister,
    }

    /// Registers (or unregisters) a channel for value updates with the run-time tag service and reports the outcome.
    public partial class TagRegistrationAction
    {
        private readonly ICompositionHost _host;
        private readonly Action<ITagValue> _valueCallback;
        private readonly Action<TagRegistrationType, string, string> _onSuccess;
        private readonly Action<Exception, string> _onFailure;

        public TagRegistrationAction(ICompositionHost host, TagRegistrationType registrationType, string tag, Action<ITagValue> valueCallback,
            Action<TagRegistrationType, string, string> onSuccess, Action<Exception, string> onFailure)
        {
            _host = host;
            RegistrationType = registrationType;
            Tag = tag;
            _valueCallback = valueCallback;
            _onSuccess = onSuccess;
            _onFailure = onFailure;
        }

        public TagRegistrationType RegistrationType { get; }

        public string Tag { get; }

        public async Task ExecuteAsync()
        {
            try
            {
                var tagService = _host.GetRunTimeService<ITagService>();
                string unregistered = null;
                string registered = null;
                if (RegistrationType != TagRegistrationType.Register)
                {
                    await tagService.UnregisterTagAsync(Tag, _valueCallback);
                    unregistered = Tag;
                }
                if (RegistrationType != TagRegistrationType.Unregister)
                {
                    await tagService.RegisterTagAsync(Tag, _valueCallback);
                    registered = Tag;
                }
                _onSuccess?.Invoke(RegistrationType, unregistered, registered);
            }
            catch (Exception e)
            {
                _onFailure?.Invoke(e, Tag);
            }
        }
    }
}

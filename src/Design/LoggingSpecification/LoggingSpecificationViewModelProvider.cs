/*
 * Maps two logging-specification model types to their view models: LoggingConfigurationModel to
 * LoggingConfigurationViewModel, and SerializableChannelModel to SerializableChannelViewModel. The
 * class attributes export it for NewLoggingSpecificationControl and tie it to
 * LoggingSpecDesignContainer.
 */
using System.ComponentModel.Composition;
using NationalInstruments.Design;
using NationalInstruments.Shell;
using NationalInstruments.VeriStand.Shell;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SourceModel.LoggingSpecification;

namespace NationalInstruments.VeriStand.Design.LoggingSpecification
{
    /// <summary>
    /// Custom LoggingSpecPVM so that we can associate the constructor with anything contained in the LoggingSpecDesignContainer
    /// </summary>
    [PartMetadata("RootContainer", typeof(LoggingSpecDesignContainer))]
    [ExportProvideViewModels(typeof(NewLoggingSpecificationControl), "NationalInstruments.VeriStand.SourceModel")]
    public class LoggingSpecificationViewModelProvider :
        ViewModelProvider
    {
        protected override void AddSupportedModels()
        {
            // Each lambda takes the model instance and builds a new view model that wraps it, so
            // every call gets its own view model.
            base.AddSupportedModel<LoggingConfigurationModel>(e => new LoggingConfigurationViewModel(e));
            base.AddSupportedModel<SerializableChannelModel>(e => new SerializableChannelViewModel(e));
        }
    }
}

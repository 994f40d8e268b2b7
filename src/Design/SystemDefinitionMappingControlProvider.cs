/*
 * Exports a factory through MEF that builds SystemDefinitionMappingControl with the imported
 * composition host, and supplies the mapping adorners: none for hard selection and a mapping
 * button for soft selection.
 */
using System.ComponentModel.Composition;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Design;
using NationalInstruments.Hmi.Core.Controls.Mapping;

namespace NationalInstruments.VeriStand.Design
{
  /// <summary>
  /// Factory for creating <see cref="T:NationalInstruments.VeriStand.Design.SystemDefinitionMappingControl" /> instantiations.
  /// </summary>
  [Export(typeof (IMappingControlProvider))]
  public class SystemDefinitionMappingControlProvider : IMappingControlProvider
  {
    /// <summary>
    /// Gets and sets the <see cref="T:NationalInstruments.Composition.ICompositionHost" /> to use when interacting with the VeriStand instances.
    /// </summary>
    [Import]
    public ICompositionHost Host { get; set; }

    public IMappingControl CreateMappingControl(
      GetSelectedNodesHandler selectedNodesHandler,
      IMappingControlOptions options)
    {
      // Host must already be imported; it is passed into the control, which uses it to resolve
      // shared services.
      return (IMappingControl) new SystemDefinitionMappingControl(Host, selectedNodesHandler, options);
    }

    public ControlAdorner CreateMappingHardSelectAdorner(
      PlatformVisual visual,
      Placement placement,
      IMappingControl control,
      IElementViewModel viewModel)
    {
      // Hard selection gets no adorner.
      return (ControlAdorner) null;
    }

    /// <inheritdoc />
    public ControlAdorner CreateMappingSoftSelectAdorner(
      PlatformVisual visual,
      Placement placement,
      IMappingControl control,
      IElementViewModel viewModel)
    {
      // The button sits at the left center, while the adorner itself uses the caller's placement.
      return (ControlAdorner) new MappingButtonAdorner((PlatformVisual) visual, new MappingButton(control, Placement.LeftCenter, viewModel), placement);
    }
  }
}

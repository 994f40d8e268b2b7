using NationalInstruments.SourceModel;
using NationalInstruments.Design;
using NationalInstruments.MocCommon.Design;
using NationalInstruments.Core;
using System.Windows;
using System.ComponentModel.Composition;
using NationalInstruments.Search;
using NationalInstruments.VeriStand.Resources;

namespace NationalInstruments.VeriStand.Design.Screen
{
    /// <summary>
    /// ViewModel for a decoration that doesnt need to add any behaviors.
    /// </summary>
    public abstract class DecorationViewModel : VisualViewModel
	{
		/// <summary>Initializes a new instance of the <see cref="DecorationViewModel" /> class.</summary>
		protected DecorationViewModel(NationalInstruments.SourceModel.Element model)
			: base(model)
		{
		}
	}
}

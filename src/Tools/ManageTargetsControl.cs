/*
 * Declares a WPF control with no code of its own that takes its look from a default style keyed to
 * its own type.
 */
using System.Windows;
using System.Windows.Controls;
namespace NationalInstruments.VeriStand.Tools
{
public class ManageTargetsControl : Control
{
	static ManageTargetsControl()
	{
		DefaultStyleKeyProperty.OverrideMetadata(typeof(ManageTargetsControl), new FrameworkPropertyMetadata(typeof(ManageTargetsControl)));
	}
}
}

// Stand-in for NI's editor framework (namespace NationalInstruments.Controls.Shell): written from the plug-in's callers;
// not NI code. The plug-in's XAML names these controls under assembly NationalInstruments.PlatformFramework; they live in
// NationalInstruments.Core and are forwarded from here.
using System.Runtime.CompilerServices;
using NationalInstruments.Controls.Shell;

[assembly: TypeForwardedTo(typeof(ShellButton))]
[assembly: TypeForwardedTo(typeof(ShellComboBox))]
[assembly: TypeForwardedTo(typeof(ShellTextBox))]
[assembly: TypeForwardedTo(typeof(ShellNumericTextBox))]
[assembly: TypeForwardedTo(typeof(DialogNumericTextBoxUInt16))]
[assembly: TypeForwardedTo(typeof(DialogNumericTextBoxDouble))]

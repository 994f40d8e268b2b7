// Stand-in for NI's editor framework (namespace NationalInstruments.Controls.Shell): written from the plug-in's callers;
// not NI code. The plug-in's XAML names ShellButton under assembly NationalInstruments.Controls; it lives in
// NationalInstruments.Core and is forwarded from here.
using System.Runtime.CompilerServices;
using NationalInstruments.Controls.Shell;

[assembly: TypeForwardedTo(typeof(ShellButton))]

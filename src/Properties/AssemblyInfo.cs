using System.Windows;

// The default styles of the plug-in's controls that set DefaultStyleKey are in this assembly's Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

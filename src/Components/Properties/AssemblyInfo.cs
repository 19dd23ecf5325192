using System.Windows;

// The default styles of this assembly's controls are in its Themes/Generic.xaml; there are no
// theme-specific dictionaries.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

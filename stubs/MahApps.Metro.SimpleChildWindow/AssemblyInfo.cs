// Stand-in for MahApps.Metro.SimpleChildWindow: the XAML namespace the callers use, and the theme that
// styles the child window.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/simplechildwindow", "MahApps.Metro.SimpleChildWindow")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

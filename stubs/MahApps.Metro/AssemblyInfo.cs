// Stand-in for MahApps.Metro: the XAML namespace the callers use, and the theme that styles its controls.
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
// The child window stand-in shows itself through the same overlay as the dialogs here.
[assembly: InternalsVisibleTo("MahApps.Metro.SimpleChildWindow")]

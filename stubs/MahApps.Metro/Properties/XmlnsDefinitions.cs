// Stand-in for the MahApps.Metro package: maps its XAML namespace to the controls.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

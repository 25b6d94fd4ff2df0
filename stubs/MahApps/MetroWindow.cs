// Stand-in for MahApps.Metro.Controls.MetroWindow of the MahApps.Metro library: a plain WPF window
// with the transitions switch, mapped to the library's XAML namespace.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
        public bool WindowTransitionsEnabled { get; set; }
    }
}

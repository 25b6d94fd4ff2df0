// Stand-in for EO.Wpf.WebControl of the EO.WebBrowser.Wpf library: a WPF control holding the view
// it shows. It draws nothing, since no engine can start.
using System.Windows.Controls;
using EO.WebBrowser;

namespace EO.Wpf
{
    public class WebControl : Control
    {
        public WebView WebView { get; set; }
    }
}

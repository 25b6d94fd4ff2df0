using EO.WebBrowser;
using RenriRix.Enums;

namespace RenriRix.Interfaces
{
    /// <summary>
    /// The host side of the portal browser: it takes the page's function calls and shows messages
    /// in the open window.
    /// </summary>
    public interface IDalneNexBrowserClient
    {
        void FunctionInvoker(object sender, JSExtInvokeArgs args);

        bool ShowMessage(string msg, ErrorLevel lvl);
    }
}

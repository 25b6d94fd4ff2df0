/*
 * Pairs a plugin platform with a version string and maps the platform to a short zip name. It also
 * runs an install or uninstall progress dialog on its own thread. Show first ends any earlier
 * dialog thread. It then starts a new thread that builds the dialog from the resource strings,
 * shows it and pumps messages until that thread is aborted. Hide and Dispose both end the thread
 * in the same way.
 */
using RaltaNor;
using System;
using System.Threading;
using System.Windows.Forms;

namespace ElbeTix
{
    internal class PluginPlatformVersion
    {
        internal SupportedPluginPlatform Platform { get; set; } = SupportedPluginPlatform.Autocad;
        internal string Version { get; set; } = string.Empty;

        internal PluginPlatformVersion( SupportedPluginPlatform platform, string version )
        {
            this.Platform = platform;
            this.Version = version;
        }

        internal string PlatformZipName
        {
            get
            {
                // Any platform other than Autocad maps to "revit".
                return this.Platform == SupportedPluginPlatform.Autocad ? "acad" : "revit";
            }
        }

    }
    
    
    internal class InstallDlgShower : IDisposable
    {
        /// <summary>
        /// This is static, so every instance shares it; each Show replaces it and nothing clears
        /// it.
        /// </summary>
        private static Installing DlgInstalling { get; set; }
        private Thread UIThread { get; set; } = null;
        public InstallDlgShower()
        {
        }

        public void Show( bool isInstalling )
        {
            var strInstalling = Properties.Resources.str_Installing;
            var strUninstalling = Properties.Resources.str_Uninstalling;
            var strDalneNex = Properties.Resources.str_DalneNex;
            var strPleaseWait = Properties.Resources.str_Description_DalneNex_please_wait;
            this.KillUIThread();
            this.UIThread = new Thread( () =>
            {
                InstallDlgShower.DlgInstalling = new Installing( strInstalling, strUninstalling, strDalneNex, strPleaseWait ) { IsInstalling = isInstalling };
                InstallDlgShower.DlgInstalling.Show();
                InstallDlgShower.DlgInstalling.Activate();
                // Runs a message loop with no main form, so the thread stays alive until
                // KillUIThread aborts it.
                System.Windows.Forms.Application.Run();
            } );
            this.UIThread.Start();
        }

        public void Hide()
        {
            this.KillUIThread();
        }

        public void Dispose()
        {
            this.KillUIThread();
        }

        private void KillUIThread()
        {
            if( this.UIThread != null ) { this.UIThread.Abort(); this.UIThread = null; }
        }
    }
}

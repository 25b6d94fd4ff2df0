using System.Drawing;
using System.Windows.Forms;

namespace ElbeTix
{
    /// <summary>
    /// The "please wait" window shown while the app is installed or uninstalled. IsInstalling
    /// picks which of the two texts heads it.
    /// </summary>
    internal class Installing : Form
    {
        private string StrInstalling { get; set; }
        private string StrUninstalling { get; set; }
        private Label Heading { get; set; }
        private bool isInstalling = true;

        internal Installing( string strInstalling, string strUninstalling, string strDalneNex, string strPleaseWait )
        {
            this.StrInstalling = strInstalling;
            this.StrUninstalling = strUninstalling;
            this.Heading = new Label { Text = strInstalling, Dock = DockStyle.Top, Height = 36, Padding = new Padding( 12, 12, 12, 0 ), Font = new Font( Font.FontFamily, 12, FontStyle.Bold ) };
            var description = new Label { Text = strPleaseWait, Dock = DockStyle.Fill, Padding = new Padding( 12 ) };

            Text = strDalneNex;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size( 420, 100 );
            // The description is added first, so it fills what the heading leaves.
            Controls.Add( description );
            Controls.Add( this.Heading );
        }

        internal bool IsInstalling
        {
            get { return this.isInstalling; }
            set
            {
                this.isInstalling = value;
                this.Heading.Text = value ? this.StrInstalling : this.StrUninstalling;
            }
        }
    }
}

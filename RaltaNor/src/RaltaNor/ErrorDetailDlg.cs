using System.Drawing;
using System.Windows.Forms;
using RaltaNor.Properties;

namespace RaltaNor
{
    /// <summary>
    /// Shows the table view of an error report, read-only, until it is closed.
    /// </summary>
    public class ErrorDetailDlg : Form
    {
        public ErrorDetailDlg(MagiErrorReport report)
        {
            var closeButton = new Button { Text = Resources.str_Close, DialogResult = DialogResult.OK, AutoSize = true };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            buttons.Controls.Add(closeButton);
            var details = new TextBox { Text = report.GetTableView(), Multiline = true, ReadOnly = true, WordWrap = false, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill };

            Text = Resources.str_Error_technical_details;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(560, 300);
            CancelButton = closeButton;
            Controls.Add(details);
            Controls.Add(buttons);
            // Focus starts on the button, so Enter closes too and the report's text is not shown
            // selected.
            ActiveControl = closeButton;
        }
    }
}

// Stand-in for the host program: its preferences dialog, which shows an options page with OK,
// Cancel and Defaults.
using System.Drawing;
using System.Windows.Forms;
using DXP;

namespace Run
{
    internal class OptionsDialog : Form
    {
        /// <summary>
        /// Defaults puts the page's default state in its controls; OK and Cancel close the dialog.
        /// </summary>
        public OptionsDialog(OptionsForm page)
        {
            Text = "Preferences";
            page.TopLevel = false;
            page.FormBorderStyle = FormBorderStyle.None;
            page.Dock = DockStyle.Fill;
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var defaults = new Button { Text = "Defaults" };
            defaults.Click += delegate { page.SetDefaultState(); };
            buttons.Controls.AddRange(new Control[] { cancel, ok, defaults });
            Controls.Add(page);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new Size(page.ClientSize.Width, page.ClientSize.Height + buttons.PreferredSize.Height);
            page.Show();
            Shown += delegate { page.Enabled = true; };
        }
    }
}

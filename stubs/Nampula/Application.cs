// Stand-in for the Nampula add-on framework's application (the host over the SAP Business One
// client, which cannot be had here): one plain WinForms main window with a menu and a status bar.
using System.Drawing;
using System.Windows.Forms;
using Nampula.Framework.Globals.Constants;

namespace Nampula.UI
{
    public class Application
    {
        private static Application _instance;
        private Form _mainForm;
        private ToolStripStatusLabel _statusLabel;

        public static Application GetInstance()
        {
            return _instance ?? (_instance = new Application());
        }

        public Form MainForm()
        {
            if (_mainForm != null && !_mainForm.IsDisposed)
                return _mainForm;

            _mainForm = new Form { Text = "SAP Business One", Width = 900, Height = 600 };
            var menu = new MenuStrip();
            var statusStrip = new StatusStrip();
            _statusLabel = new ToolStripStatusLabel();
            statusStrip.Items.Add(_statusLabel);
            _mainForm.Controls.Add(menu);
            _mainForm.Controls.Add(statusStrip);
            _mainForm.MainMenuStrip = menu;
            return _mainForm;
        }

        public void MessageBox(string message)
        {
            System.Windows.Forms.MessageBox.Show(MainForm(), message);
        }

        public void SetTextOnStatusBar(string text, BoMessageTime messageTime, BoStatusBarMessageType messageType)
        {
            MainForm();
            _statusLabel.Text = text;
            _statusLabel.ForeColor = messageType == BoStatusBarMessageType.smt_Error ? Color.Red
                : messageType == BoStatusBarMessageType.smt_Warning ? Color.DarkOrange
                : Color.Green;
        }
    }
}

// Stand-in for the Nampula framework's menu item: an entry of the main window's menu.
using System;
using System.Windows.Forms;
using Nampula.Framework.Globals.Constants;

namespace Nampula.UI
{
    public class MenuItem
    {
        private readonly ToolStripMenuItem _item;

        public MenuItem(MenuItem parent, BoMenuType type, string caption)
        {
            _item = new ToolStripMenuItem(caption);
            _item.Click += (sender, args) => OnAfterClick?.Invoke(this, args);
            if (parent == null)
                Application.GetInstance().MainForm().MainMenuStrip.Items.Add(_item);
            else
                parent._item.DropDownItems.Add(_item);
        }

        public event EventHandler OnAfterClick;
    }
}

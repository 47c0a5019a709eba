/*
 * Drives the licence UI through the application's main form. CreateMenu refuses a null base menu
 * and otherwise adds a single administration entry beneath the base menu it is given. LicenseForm
 * shows a no-licence label after Start has set up a freshly seeded database.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using LicenseControlLib.Forms;
using Nampula.Framework.Globals.Constants;
using Xunit;
using MenuItem = Nampula.UI.MenuItem;

namespace LicenseControlLib.Tests
{
    public class MenuAndFormTests
    {
        [Fact]
        public void CreateMenuNeedsABaseMenu()
        {
            var error = Assert.Throws<Exception>(() => LicenseService.Instance.CreateMenu(null));

            Assert.Equal("O menu base da licença não pode ser nula.", error.Message);
        }

        [Fact]
        public void CreateMenuAddsTheLicenseAdministrationUnderTheBaseMenu()
        {
            LicenseService.Instance.CreateMenu(new MenuItem(null, BoMenuType.mt_POPUP, "Add-on de teste"));

            // Last picks the most recently added top-level menu with this text, in case the shared
            // main form holds several.
            var menu = Nampula.UI.Application.GetInstance().MainForm().MainMenuStrip.Items.OfType<ToolStripMenuItem>()
                .Last(item => item.Text == "Add-on de teste");
            Assert.Equal(new[] { "Administração de Licença" }, menu.DropDownItems.Cast<ToolStripItem>().Select(item => item.Text));
        }

        [Fact]
        public void TheLicenseFormShowsThatNoLicenseIsStored()
        {
            TestEnvironment.Start();
            using (var form = new LicenseForm())
            {
                form.Show();
                // DoEvents lets the shown form process its pending messages before its labels are
                // read.
                System.Windows.Forms.Application.DoEvents();

                Assert.Contains(form.Controls.OfType<Label>(), label => label.Text == "Nenhuma licença cadastrada.");
            }
        }
    }
}

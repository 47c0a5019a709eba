// Stand-in for the Nampula framework's exception dialog.
using System;
using System.Windows.Forms;

namespace Nampula.UI.Helpers
{
    public static class MessageExceptionForm
    {
        public static void Show(Exception exception)
        {
            MessageBox.Show(exception.Message, "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}

using System;
using System.Configuration;
using System.IO;
using LicenseControlLib;
using LicenseControlLib.Enums;
using LicenseControlLib.Models;
using LicenseControlLib.Repositorio;
using Nampula.Framework.Globals.Constants;
using Nampula.UI;

namespace Example
{
    /// <summary>
    /// An add-on's start: main window, licence service, menu, then the licence check once the
    /// window shows.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            // The data folder of the connection string lies beside the program.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            var settings = ConfigurationManager.AppSettings;
            var sbo = ConfigurationManager.ConnectionStrings["SBO"];
            var connectionString = new DbConnectionString
            {
                ServerType = DbServerType.SqlServer2008,
                ConnectionString = sbo.ConnectionString,
                ProviderName = sbo.ProviderName
            };
            var dadosDoAmbiente = new DadosDoAmbiente
            {
                ProductName = settings["ProductName"],
                LoggedUser = settings["LoggedUser"],
                HardwareKey = settings["HardwareKey"],
                SystemNumber = settings["SystemNumber"],
                InstallNumber = settings["InstallNumber"],
                DataBase = settings["DataBase"],
                AddOnVersion = "1.0"
            };

            var mainForm = Nampula.UI.Application.GetInstance().MainForm();
            LicenseService.Instance.Init(settings["DataBase"], null, dadosDoAmbiente, connectionString);
            LicenseService.Instance.CreateMenu(new MenuItem(null, BoMenuType.mt_POPUP, "Add-on de exemplo"));
            mainForm.Shown += (sender, args) => LicenseService.Instance.CheckExpiration(new LicenseParameters());
            // Under Mono, Application.DoEvents takes the quit message that the library's close
            // posts, so the host ends the add-on when its main window closes.
            mainForm.FormClosed += (sender, args) => Environment.Exit(0);
            System.Windows.Forms.Application.Run(mainForm);
        }
    }
}

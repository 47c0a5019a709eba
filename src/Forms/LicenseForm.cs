/*
 * Builds a fixed WinForms window whose buttons call LicenseService.Instance to register online,
 * install a key or install a file, and then redisplay the stored licence. Every action, and the
 * Load event too, runs through Executar, which shows any exception in MessageExceptionForm and
 * refreshes the licence label only after success. Controls docked Top are added in reverse of
 * their on-screen order, because each later Top control docks above the earlier ones.
 */
using System;
using System.Windows.Forms;
using Nampula.UI.Helpers;

namespace LicenseControlLib.Forms
{
    /// <summary>
    /// "Administração de Licença": shows the stored licence and installs one by key, by file or
    /// by online registration.
    /// </summary>
    public class LicenseForm : Form
    {
        private readonly Label _licencaAtual = new Label { Dock = DockStyle.Top, Height = 90 };
        private readonly TextBox _chave = new TextBox { Dock = DockStyle.Top, Multiline = true, Height = 60 };
        /// <summary>
        /// DropDownList limits Text to the listed items; selecting index 0 in the constructor means
        /// the registration never sends an empty type.
        /// </summary>
        private readonly ComboBox _tipoSistema = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 60 };
        private readonly TextBox _cpf = new TextBox { Width = 120 };
        private readonly TextBox _cnpj = new TextBox { Width = 140 };
        /// <summary>
        /// The country starts as "BR" and is sent as typed, without trimming.
        /// </summary>
        private readonly TextBox _pais = new TextBox { Width = 60, Text = "BR" };

        public LicenseForm()
        {
            Text = "Administração de Licença";
            Width = 640;
            Height = 360;
            _tipoSistema.Items.AddRange(new object[] { "P", "H" });
            _tipoSistema.SelectedIndex = 0;

            var registro = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 60 };
            registro.Controls.AddRange(new Control[]
            {
                new Label { Text = "Tipo", AutoSize = true }, _tipoSistema,
                new Label { Text = "CPF", AutoSize = true }, _cpf,
                new Label { Text = "CNPJ", AutoSize = true }, _cnpj,
                new Label { Text = "País", AutoSize = true }, _pais,
                Botao("Registrar online", () => LicenseService.Instance.OnlineRegister(_tipoSistema.Text, _cpf.Text, _cnpj.Text, _pais.Text))
            });

            var botoes = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 40 };
            // Only the key is trimmed; the registration fields go to OnlineRegister exactly as
            // typed.
            botoes.Controls.Add(Botao("Instalar chave", () => LicenseService.Instance.AddKey(_chave.Text.Trim())));
            botoes.Controls.Add(Botao("Instalar arquivo", InstalarArquivo));

            // On screen, from top to bottom: current licence, key label, key box, key buttons,
            // registration label, registration row.
            Controls.Add(registro);
            Controls.Add(new Label { Text = "Registro online", Dock = DockStyle.Top, Height = 20 });
            Controls.Add(botoes);
            Controls.Add(_chave);
            Controls.Add(new Label { Text = "Chave da licença", Dock = DockStyle.Top, Height = 20 });
            Controls.Add(_licencaAtual);
            // Nothing to run on load but showing the licence as stored.
            Load += (sender, args) => Executar(() => { });
        }

        private Button Botao(string texto, Action acao)
        {
            var botao = new Button { Text = texto, AutoSize = true };
            // Routing every click through Executar gives each button the same error display and
            // licence refresh.
            botao.Click += (sender, args) => Executar(acao);
            return botao;
        }

        private void InstalarArquivo()
        {
            using (var dialogo = new OpenFileDialog { Title = "Arquivo de licença" })
            {
                // Cancelling the dialog installs nothing, but Executar still refreshes the label
                // afterwards.
                if (dialogo.ShowDialog(this) == DialogResult.OK)
                    LicenseService.Instance.AddFile(dialogo.FileName);
            }
        }

        /// <summary>
        /// Runs the action, shows its error, then shows the licence as stored.
        /// </summary>
        private void Executar(Action acao)
        {
            try
            {
                // If the action throws, the licence is not read again and the label keeps its
                // previous text.
                acao();
                var licenca = LicenseService.Instance.GetLicenseInfo();
                // An empty ProductName means no licence is stored. The :d format prints the expiry
                // as a short date in the current culture.
                _licencaAtual.Text = string.IsNullOrWhiteSpace(licenca.ProductName)
                    ? "Nenhuma licença cadastrada."
                    : $"Produto: {licenca.ProductName}\nTipo: {licenca.LicenceType}\nExpira em: {licenca.DateExpiration:d}\n" +
                      $"Hardware key: {licenca.HardwareKey}\nSistema: {licenca.SystemNumber}  Instalação: {licenca.InstallNumber}";
            }
            catch (Exception exception)
            {
                MessageExceptionForm.Show(exception);
            }
        }
    }
}

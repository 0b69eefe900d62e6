/*
 * Runs an installer window loaded from a XAML resource. The constructor finds the named controls.
 * When foto is false and an installation already exists, it switches to update wording and
 * pre-checks the shortcut boxes from the current icons. The main button first calls Instalar,
 * which disables the controls and runs the work on a background thread that sends progress text
 * back through the dispatcher. Terminou then sets Codigo and either shows an error dialog or calls
 * MostrarFim, after which the same button closes the window and can open the app.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Controls;

namespace OrganizadorDeArquivos
{
    public class JanelaDoInstalador
    {
        public readonly System.Windows.Window Janela;
        /// <summary>
        /// True only when foto is false and an installation already exists; it selects the update
        /// texts in the constructor, the error dialog title and the finish title.
        /// </summary>
        private readonly bool atualizacao;
        private readonly CheckBox chkAreaDeTrabalho, chkDownloads, chkAbrir;
        private readonly Button btPrincipal, btCancelar;
        private readonly TextBlock txtStatus;
        /// <summary>
        /// trabalhando blocks closing while the worker thread runs; instalou switches the main
        /// button from installing to finishing.
        /// </summary>
        private bool trabalhando, instalou;

        /// <summary>0 se instalou, 1 se deu erro, 1602 se o usuário cancelou.</summary>
        public int Codigo = 1602;

        public JanelaDoInstalador(bool foto)
        {
            Janela = (System.Windows.Window)Recursos.Xaml("Instalador.xaml");
            BarraEscura.Aplicar(Janela);

            chkAreaDeTrabalho = (CheckBox)Janela.FindName("ChkAreaDeTrabalho");
            chkDownloads = (CheckBox)Janela.FindName("ChkDownloads");
            chkAbrir = (CheckBox)Janela.FindName("ChkAbrir");
            btPrincipal = (Button)Janela.FindName("BtPrincipal");
            btCancelar = (Button)Janela.FindName("BtCancelar");
            txtStatus = (TextBlock)Janela.FindName("TxtStatus");

            atualizacao = !foto && Instalacao.Instalado;
            ((System.Windows.Documents.Run)Janela.FindName("TxtVersao")).Text = "v" + Marca.Versao;
            var txtPasta = (TextBlock)Janela.FindName("TxtPasta");
            txtPasta.Text = "Pasta: " + Locais.CaminhoCurto(Instalacao.Pasta);
            txtPasta.ToolTip = Instalacao.Pasta;

            if (atualizacao)
            {
                ((System.Windows.Documents.Run)Janela.FindName("TxtTipo")).Text = " · atualização";
                Janela.Title = "Atualizar o NL Organiza";
                btPrincipal.Content = "Atualizar";
                chkAreaDeTrabalho.IsChecked = Instalacao.TemIcone(Instalacao.AtalhoAreaDeTrabalho);
                chkDownloads.IsChecked = Instalacao.TemIcone(Instalacao.AtalhoDownloads);
            }

            // One handler serves both stages: before MostrarFim sets instalou it installs,
            // afterwards it optionally opens the app and closes.
            btPrincipal.Click += (s, e) =>
            {
                if (!instalou) Instalar();
                else
                {
                    if (chkAbrir.IsChecked == true) Instalador.AbrirApp();
                    Janela.Close();
                }
            };
            btCancelar.Click += (s, e) => Janela.Close();
            // Closing is refused while trabalhando is set, so the window stays open until Terminou
            // reports back; closing before any install leaves Codigo at its initial 1602.
            Janela.Closing += (s, e) => { if (trabalhando) e.Cancel = true; };
        }

        private void Instalar()
        {
            trabalhando = true;
            Habilitar(false);
            txtStatus.Visibility = System.Windows.Visibility.Visible;
            txtStatus.Text = "Preparando…";
            // The checkbox values are read here on the UI thread, because WPF controls may not be
            // touched from the worker thread.
            bool areaDeTrabalho = chkAreaDeTrabalho.IsChecked == true, downloads = chkDownloads.IsChecked == true;
            var t = new Thread(() =>
            {
                Exception erro = null;
                try
                {
                    using (Stream carga = Instalador.Carga())
                        Instalacao.Instalar(carga, areaDeTrabalho, downloads, texto => Janela.Dispatcher.BeginInvoke(new Action(() => txtStatus.Text = texto)));
                }
                catch (Exception e) { erro = e; Instalador.Registrar(e); }
                // Posted after both success and a caught failure, so the controls are restored
                // either way; erro stays null on success.
                Janela.Dispatcher.BeginInvoke(new Action(() => Terminou(erro, areaDeTrabalho, downloads)));
            });
            t.SetApartmentState(ApartmentState.STA);
            // As a background thread it does not keep the process running if the application
            // exits.
            t.IsBackground = true;
            t.Start();
        }

        private void Terminou(Exception erro, bool areaDeTrabalho, bool downloads)
        {
            trabalhando = false;
            txtStatus.Visibility = System.Windows.Visibility.Collapsed;
            if (erro != null)
            {
                Codigo = 1;
                Habilitar(true);
                // For exceptions raised through reflection invocation, the dialog shows the inner
                // exception's message, which describes the actual failure.
                var msg = erro is TargetInvocationException && erro.InnerException != null ? erro.InnerException : erro;
                Dialogo.Mostrar(Janela, atualizacao ? "Não deu para atualizar" : "Não deu para instalar", msg.Message, TipoAviso.Atencao, "OK");
                return;
            }
            Codigo = 0;
            MostrarFim(areaDeTrabalho, downloads);
        }

        /// <summary>
        /// Marks the run as finished, swaps the start panel for the finish panel and hides Cancel,
        /// so only the main button remains.
        /// </summary>
        public void MostrarFim(bool areaDeTrabalho, bool downloads)
        {
            instalou = true;
            ((System.Windows.FrameworkElement)Janela.FindName("PainelInicio")).Visibility = System.Windows.Visibility.Collapsed;
            ((System.Windows.FrameworkElement)Janela.FindName("PainelFim")).Visibility = System.Windows.Visibility.Visible;
            ((TextBlock)Janela.FindName("TxtFimTitulo")).Text = atualizacao ? "Atualização concluída!" : "Instalação concluída!";
            // Example: areaDeTrabalho true and downloads false gives the desktop-and-Start-menu
            // phrase; the Start menu is named in all four cases.
            string onde = areaDeTrabalho && downloads ? "na Área de Trabalho, na pasta Downloads e no menu Iniciar"
                : areaDeTrabalho ? "na Área de Trabalho e no menu Iniciar"
                : downloads ? "na pasta Downloads e no menu Iniciar" : "no menu Iniciar";
            ((TextBlock)Janela.FindName("TxtFimTexto")).Text = "O ícone do NL Organiza está " + onde + ".";
            btPrincipal.Content = "Concluir";
            btCancelar.Visibility = System.Windows.Visibility.Collapsed;
            Habilitar(true);
        }

        /// <summary>
        /// Toggles both buttons and the two shortcut checkboxes; chkAbrir is not changed here.
        /// </summary>
        private void Habilitar(bool sim)
        {
            btPrincipal.IsEnabled = sim;
            btCancelar.IsEnabled = sim;
            chkAreaDeTrabalho.IsEnabled = sim;
            chkDownloads.IsEnabled = sim;
        }
    }

    public enum Modo { Tipo, Extensao, Data, Tamanho, Letra, TudoJunto }
    public enum TipoAviso { Sucesso, Info, Atencao, Pergunta }
}

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;

namespace OrganizadorDeArquivos
{
    /// <summary>
    /// Instalador do SELSATIX Organiza: um executável só, com o programa embutido.
    /// Não pede administrador — instala para o usuário em %LOCALAPPDATA%\Programs\SELSATIX Organiza.
    ///
    ///   instalador            janela
    ///   instalador /S         silencioso (mantém os ícones que já havia; na primeira instalação, cria todos)
    ///   instalador /S --abrir silencioso e abre o programa no fim
    /// </summary>
    public static class Instalador
    {
        [STAThread]
        public static int Main(string[] args)
        {
            // --screenshot foto.png grava uma fotografia da janela.
            if (Tem(args, "/S") || Tem(args, "--silent"))
            {
                try
                {
                    // Computed before installing, because Instalar makes Instalado true.
                    bool eraPrimeira = !Instalacao.Instalado;
                    // A silent update keeps the user's choices. A shortcut is recreated only if it
                    // still points at our exe, while a first install creates both.
                    bool temDesktop   = eraPrimeira || Instalacao.TemIcone(Instalacao.AtalhoAreaDeTrabalho);
                    bool temDownloads = eraPrimeira || Instalacao.TemIcone(Instalacao.AtalhoDownloads);

                    using (Stream pacote = Carga())
                        Instalacao.Instalar(pacote, iconeAreaDeTrabalho: temDesktop, iconeDownloads: temDownloads, progresso: null);

                    if (Tem(args, "--abrir")) AbrirApp();
                    return 0;
                }
                catch (Exception ex) { Registrar(ex); return 1; }
            }

            Application app = Programa.IniciarApp();
            // The window gets capture mode whenever --screenshot is present. The image is written
            // only if a file name follows it.
            int pos = Array.FindIndex(args, a => a.Equals("--screenshot", StringComparison.OrdinalIgnoreCase));
            var janela = new JanelaDoInstalador(pos >= 0);

            if (pos >= 0 && pos + 1 < args.Length)
            {
                // --fim fotografa a tela de término.
                if (Tem(args, "--fim")) janela.MostrarFim(true, true);
                // This only sets up the capture; it happens once the window has rendered inside
                // Run.
                Fotografar(janela.Janela, args[pos + 1]);
            }

            app.ShutdownMode = ShutdownMode.OnMainWindowClose;
            app.Run(janela.Janela);
            return janela.Codigo;
        }

        static bool Tem(string[] args, string opcao) =>
            args.Any(a => a.Equals(opcao, StringComparison.OrdinalIgnoreCase));

        public static Stream Carga()
        {
            // The resource name must match the embedded name exactly. A missing payload gives a
            // readable error instead of a null stream.
            Stream s = typeof(Instalador).Assembly.GetManifestResourceStream("payload.exe");
            if (s == null)
                throw new InvalidOperationException("O instalador está incompleto: o programa não está dentro dele.");
            return s;
        }

        public static void AbrirApp()
        {
            // Failures are ignored, since the install has already finished.
            try { Process.Start(new ProcessStartInfo(Instalacao.Exe) { UseShellExecute = true, WorkingDirectory = Instalacao.Pasta }); }
            catch (Exception) { }
        }

        public static void Registrar(Exception ex) => Instalacao.Anotar(ex);

        /// <summary>
        /// Grava a janela renderizada em PNG, com o dobro da resolução. A janela fica fora da tela
        /// e fora da barra de tarefas; a imagem vem do renderizador, não de uma captura da tela.
        /// </summary>
        static void Fotografar(Window w, string png)
        {
            w.WindowStartupLocation = WindowStartupLocation.Manual;
            // -32000 puts the window off-screen.
            w.Left = -32000; w.ShowInTaskbar = false; w.ShowActivated = false;

            // ApplicationIdle waits until layout and first rendering have settled.
            w.ContentRendered += (s, e) => w.Dispatcher.BeginInvoke(new Action(() =>
            {
                var raiz = (FrameworkElement)System.Windows.Media.VisualTreeHelper.GetChild(w, 0);
                const double zoom = 2;
                // Zoom 2 at 192 DPI doubles the pixels. For example, 400x300 content gives an
                // 800x600 image.
                var bmp = new RenderTargetBitmap((int)(raiz.ActualWidth * zoom), (int)(raiz.ActualHeight * zoom),
                                                 96 * zoom, 96 * zoom, System.Windows.Media.PixelFormats.Pbgra32);
                bmp.Render(w);
                var enc = new PngBitmapEncoder(); enc.Frames.Add(BitmapFrame.Create(bmp));
                using (var f = File.Create(png)) enc.Save(f);
                // Closing the main window ends Run, since the shutdown mode is set to the main
                // window before Run.
                w.Close();
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }
    }
}

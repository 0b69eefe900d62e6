using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace OrganizadorDeArquivos
{
    /// <summary>Nome, site e versão do aplicativo.</summary>
    public static class Marca
    {
        public const string Nome = "SELSATIX Organiza";
        public const string Site = "apps-projetos.example";
        public const string BotaoAbrir = "Abrir o SELSATIX Organiza";

        /// <summary>Só número, sem o "v ": maior, menor e build.</summary>
        public static string Versao { get { Version v = typeof(Marca).Assembly.GetName().Version; return v.Major + "." + v.Minor + "." + v.Build; } }

        /// <summary>A mesma versão, encurtada: só maior e menor.</summary>
        public static string VersaoCurta { get { Version v = typeof(Marca).Assembly.GetName().Version; return v.Major + "." + v.Minor; } }
    }

    /// <summary>Extrai as fontes da marca para o AppData e as aponta, sem precisar instalar nada.</summary>
    public static class Fontes
    {
        private static readonly string[] Arquivos =
        {
            "Poppins-Regular.ttf", "Poppins-SemiBold.ttf", "Poppins-Bold.ttf", "ShareTechMono-Regular.ttf"
        };

        public static void Aplicar(ResourceDictionary recursos)
        {
            // Any failure leaves the font resources as they were and startup carries on.
            try
            {
                string pasta = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Organizador de Arquivos", "fontes");
                Directory.CreateDirectory(pasta);
                foreach (string f in Arquivos) Extrair(f, Path.Combine(pasta, f));

                // The trailing backslash makes "./" resolve inside the fonts folder rather than
                // its parent.
                Uri uri = new Uri(pasta + "\\");
                // The names after the comma are fallbacks used when the embedded family cannot be
                // loaded.
                recursos["FonteUI"] = new FontFamily(uri, "./#Poppins, Segoe UI");
                recursos["FonteMono"] = new FontFamily(uri, "./#Share Tech Mono, Consolas");
            }
            catch (Exception) { }
        }

        private static void Extrair(string recurso, string destino)
        {
            using (Stream entrada = typeof(Fontes).Assembly.GetManifestResourceStream(recurso))
            {
                // A font that is not embedded is simply skipped.
                if (entrada == null) return;
                // Equal length is taken as already extracted, so a file of the same size is never
                // rewritten.
                if (File.Exists(destino) && new FileInfo(destino).Length == entrada.Length) return;
                // The process id keeps two running instances from writing the same temporary file.
                string temp = destino + "." + System.Diagnostics.Process.GetCurrentProcess().Id + ".tmp";
                try
                {
                    using (FileStream saida = File.Create(temp)) entrada.CopyTo(saida);
                    // Overwrite is needed when a file of a different size is already there.
                    File.Copy(temp, destino, true);
                }
                catch (IOException) { /* outra instância já está usando: serve do mesmo jeito */ }
                finally { try { File.Delete(temp); } catch (Exception) { } }
            }
        }
    }
    /// <summary>
    /// Barra de título escura, pedida ao Windows.
    /// </summary>
    public static class BarraEscura
    {
        [System.Runtime.InteropServices.DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int atributo, ref int valor, int tamanho);

        /// <summary>Aplica quando a janela ganha handle. DWMWA_USE_IMMERSIVE_DARK_MODE = 20.</summary>
        public static void Aplicar(Window janela)
        {
            // The handle only exists from SourceInitialized on, so this must be called before the
            // window is shown.
            janela.SourceInitialized += (s, e) =>
            {
                try
                {
                    IntPtr hwnd = new System.Windows.Interop.WindowInteropHelper(janela).Handle;
                    int escura = 1;
                    // 20 é o pedido certo; a 19 é o mesmo pedido no Windows 10 antigo. O erro é
                    // ignorado: sem a cor, a janela só perde o tom e continua funcionando.
                    if (DwmSetWindowAttribute(hwnd, 20, ref escura, 4) != 0)
                        DwmSetWindowAttribute(hwnd, 19, ref escura, 4);

                    // Cores da barra e da borda, aceitas no Windows 11. Cores BBGGRR:
                    // fundo escuro, texto claro, borda cinza discreta.
                    int fundo = 0x120F0F, texto = 0xEDEDED, borda = 0x312A2A;
                    DwmSetWindowAttribute(hwnd, 35, ref fundo, 4);  // DWMWA_CAPTION_COLOR
                    DwmSetWindowAttribute(hwnd, 36, ref texto, 4);  // DWMWA_TEXT_COLOR
                    DwmSetWindowAttribute(hwnd, 34, ref borda, 4);  // DWMWA_BORDER_COLOR
                }
                catch (Exception) { }
            };
        }
    }

    /// <summary>
    /// Recursos visuais: XAML embutido, pincéis e a fonte de glifos.
    /// </summary>
    public static class Recursos
    {
        /// <summary>FontFamily de glifo do Windows: o 11 tem Segoe Fluent Icons, o 10 só o MDL2.</summary>
        public static readonly FontFamily Glifos = new FontFamily("Segoe Fluent Icons, Segoe MDL2 Assets");

        public static object Xaml(string nome)
        {
            using (Stream s = typeof(Recursos).Assembly.GetManifestResourceStream(nome))
                return XamlReader.Load(s);
        }

        public static Brush Pincel(string hex)
        {
            // Freezing makes the brush read-only, so it can be shared and reused without change
            // tracking.
            SolidColorBrush pincel = (SolidColorBrush)new BrushConverter().ConvertFrom(hex);
            pincel.Freeze();
            return pincel;
        }

        /// <summary>A cor do aviso com um alfa: fundo, borda e glifo do ícone.</summary>
        public static Brush Tingir(Color c, byte alfa)
        {
            // Alpha is out of 255. Dialogo uses 36 (about 14%) for the fill, 89 (about 35%) for
            // the border and 255 for the glyph.
            SolidColorBrush pincel = new SolidColorBrush(Color.FromArgb(alfa, c.R, c.G, c.B));
            pincel.Freeze();
            return pincel;
        }
    }

    /// <summary>
    /// Mensagem do programa com a cara do app: faixa da marca no topo, ícone do tipo de aviso
    /// e botões com o mesmo estilo do resto. Substitui o MessageBox.
    /// </summary>
    public static class Dialogo
    {
        /// <summary>O primeiro botão é o principal. Devolve o texto escolhido, ou nulo se fechou sem escolher.</summary>
        public static string Mostrar(Window dono, string titulo, string mensagem, TipoAviso tipo, params string[] botoes)
        {
            string escolhido = null;
            // ShowDialog blocks until the window closes, and the callback sets escolhido before
            // Close. Esc or the close box leave it null.
            Criar(dono, titulo, mensagem, tipo, botoes, texto => escolhido = texto).ShowDialog();
            return escolhido;
        }

        /// <summary>
        /// Monta a janela sem mostrá-la, para quem precisa controlar quando ela aparece.
        /// </summary>
        public static Window Criar(Window dono, string titulo, string mensagem, TipoAviso tipo, string[] botoes, Action<string> escolheu)
        {
            Window janela = new Window
            {
                Title = Marca.Nome, Width = 560, SizeToContent = SizeToContent.Height,
                ResizeMode = ResizeMode.NoResize, Background = Recursos.Pincel("#121216"), FontSize = 13,
                UseLayoutRounding = true, WindowStartupLocation = WindowStartupLocation.CenterScreen
            };
            janela.SetResourceReference(Control.FontFamilyProperty, "FonteUI");
            janela.SetResourceReference(Control.ForegroundProperty, "Texto");
            TextOptions.SetTextFormattingMode(janela, TextFormattingMode.Display);
            BarraEscura.Aplicar(janela);
            // WPF refuses an Owner that has not been shown yet, so an unloaded owner falls back to
            // centering on screen. Only a dialog with an owner leaves the taskbar, so an ownerless
            // one can still be found there.
            if (dono != null && dono.IsLoaded) { janela.Owner = dono; janela.ShowInTaskbar = false; janela.WindowStartupLocation = WindowStartupLocation.CenterOwner; }

            // These defaults apply to any TipoAviso value not matched below.
            string glifo = "\uE946"; string cor = "#5CC0C4";
            if (tipo == TipoAviso.Sucesso) { glifo = "\uE73E"; cor = "#5BD17A"; }
            else if (tipo == TipoAviso.Atencao) { glifo = "\uE7BA"; cor = "#FAB327"; }
            else if (tipo == TipoAviso.Pergunta) { glifo = "\uE897"; cor = "#FAB327"; }
            Color destaque = (Color)ColorConverter.ConvertFromString(cor);

            StackPanel raiz = new StackPanel();
            // A faixa de 2 px da marca, por cima de tudo.
            raiz.Children.Add(new Border { Height = 2, Background = (Brush)Application.Current.FindResource("FaixaNL") });

            DockPanel corpo = new DockPanel { Margin = new Thickness(26, 22, 26, 22) };
            Border icone = new Border
            {
                Width = 42, Height = 42, CornerRadius = new CornerRadius(11),
                Background = Recursos.Tingir(destaque, 36), BorderBrush = Recursos.Tingir(destaque, 89), BorderThickness = new Thickness(1),
                VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(0, 0, 16, 0),
                Child = new TextBlock { Text = glifo, FontFamily = Recursos.Glifos, FontSize = 20, Foreground = Recursos.Tingir(destaque, 255), HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center }
            };
            DockPanel.SetDock(icone, Dock.Left);
            corpo.Children.Add(icone);

            StackPanel textos = new StackPanel();
            textos.Children.Add(new TextBlock { Text = titulo, FontSize = 17, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap, Foreground = Recursos.Pincel("#EDEDED") });
            TextBlock texto = new TextBlock { Text = mensagem, TextWrapping = TextWrapping.Wrap, LineHeight = 20, Foreground = Recursos.Pincel("#C8C8CE") };
            texto.SetResourceReference(TextBlock.FontFamilyProperty, "FonteTexto");
            // Long messages scroll past 400 px instead of growing the window.
            textos.Children.Add(new ScrollViewer { MaxHeight = 400, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Margin = new Thickness(0, 8, 0, 0), Content = texto });
            corpo.Children.Add(textos);
            raiz.Children.Add(corpo);

            DockPanel rodape = new DockPanel();
            StackPanel marca = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            marca.Children.Add(new Border { Width = 2, Height = 9, Background = Recursos.Pincel("#FAB327"), Margin = new Thickness(0, 0, 8, 0) });
            TextBlock rotuloMarca = new TextBlock { Text = Marca.Nome.ToUpperInvariant(), FontSize = 10.5, Foreground = Recursos.Pincel("#6B6B75") };
            rotuloMarca.SetResourceReference(TextBlock.FontFamilyProperty, "FonteMono");
            marca.Children.Add(rotuloMarca);
            DockPanel.SetDock(marca, Dock.Left);
            rodape.Children.Add(marca);

            // Botões em ordem natural: o primeiro é o principal e fica à direita.
            StackPanel barra = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            for (int i = botoes.Length - 1; i >= 0; i--)
            {
                string rotulo = botoes[i];
                // IsDefault puts Enter on the main button.
                Button botao = new Button { Content = rotulo, Style = (Style)Application.Current.FindResource(i == 0 ? "BotaoPrincipal" : "BotaoSecundario"), Margin = new Thickness(8, 0, 0, 0), MinWidth = 90, IsDefault = i == 0 };
                // The choice is reported before Close, so Mostrar can read it as soon as
                // ShowDialog returns.
                botao.Click += (s, e) => { escolheu(rotulo); janela.Close(); };
                barra.Children.Add(botao);
            }
            rodape.Children.Add(barra);
            raiz.Children.Add(new Border { Background = Recursos.Pincel("#0F0F12"), BorderBrush = Recursos.Pincel("#17FFFFFF"), BorderThickness = new Thickness(0, 1, 0, 0), Padding = new Thickness(20, 12, 20, 12), Child = rodape });
            janela.Content = raiz;

            // Escape closes without calling escolheu, so it counts as no choice.
            janela.PreviewKeyDown += (s, e) => { if (e.Key == System.Windows.Input.Key.Escape) janela.Close(); };
            return janela;
        }
    }
}

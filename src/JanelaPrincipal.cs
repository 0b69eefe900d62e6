/*
 * Builds the main window from a XAML resource, looks up its named controls, and ties their events
 * to a settings object, a category list and a plan computed for the chosen folder. Changing the
 * folder, a mode or a checkbox saves the settings and calls Atualizar, which replans and rebuilds
 * the preview cards, the empty-state panel, the summary and the Organize button. The montando flag
 * is raised while the code itself sets controls or shows result dialogs, so Checked and Activated
 * handlers ignore those moments. Organizar and Desfazer run the executor under a wait cursor, then
 * refresh the preview and the undo button.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

namespace OrganizadorDeArquivos
{
    public class JanelaPrincipal
    {
        // Ícones Segoe MDL2.
        private const string IconePasta = "\uE8B7";     // Folder
        private const string IconeFica = "\uE718";      // Pin
        private const string IconeData = "\uE787";      // Mês

        /// <summary>
        /// Every glyph the window can show: the category icons followed by the three fixed ones.
        /// Repeated values are not removed.
        /// </summary>
        public static IEnumerable<string> IconesUsados
        {
            get { return IconeDaCategoria.Values.Concat(new[] { IconePasta, IconeFica, IconeData }); }
        }

        public Window Janela { get; private set; }
        private readonly Configuracao cfg;
        /// <summary>
        /// Not readonly because it is reloaded from storage after the category editor reports a
        /// change.
        /// </summary>
        private List<Categoria> categorias;
        /// <summary>
        /// Lets the constructor check the saved mode's button by direct lookup instead of by name.
        /// </summary>
        private readonly Dictionary<Modo, RadioButton> modos = new Dictionary<Modo, RadioButton>();

        // Elementos nomeados no Principal.xaml e já buscados no construtor.
        private readonly RadioButton opDesktop;
        private readonly RadioButton opDownloads;
        private readonly TextBlock txtNomePasta;
        private readonly TextBlock txtCaminho;
        private readonly TextBlock txtResumo;
        private readonly TextBlock txtOrganizar;
        private readonly ItemsControl cartoes;
        private readonly FrameworkElement vazio;
        private readonly Border vazioCirculo;
        private readonly TextBlock vazioGlifo;
        private readonly TextBlock vazioTitulo;
        private readonly TextBlock vazioTexto;
        private readonly Button btCategorias;
        private readonly Button btOrganizar;
        private readonly Button btDesfazer;
        private readonly CheckBox chkPastas;
        private readonly CheckBox chkOutros;

        private string pasta;
        private Plano plano;
        /// <summary>
        /// Starts true so the Checked handlers that fire while the constructor sets the initial
        /// state are ignored; it is lowered just before the first DefinirPasta.
        /// </summary>
        private bool montando = true;

        public JanelaPrincipal(Configuracao cfg, string pastaInicial)
        {
            this.cfg = cfg;
            // Categories must be loaded before any planning, since the first DefinirPasta plans
            // with them.
            categorias = Categorias.Carregar();
            Janela = (Window)Recursos.Xaml("Principal.xaml");
            BarraEscura.Aplicar(Janela);
            // Runs after loading the XAML so the sizes it declares are clamped to the screen.
            CaberNaTela(Janela);

            ((System.Windows.Documents.Run)Achar("TxtVersao")).Text = Marca.VersaoCurta;
            ((TextBlock)Achar("TxtAssinatura")).Text = "SELSATIX Organiza " + Marca.Versao + " · arquivos-exemplo.example";
            vazioCirculo = (Border)Achar("VazioCirculo");
            vazioGlifo = (TextBlock)Achar("VazioGlifo");
            vazioTitulo = (TextBlock)Achar("TxtVazioTitulo");
            vazioTexto = (TextBlock)Achar("TxtVazioTexto");

            opDesktop = (RadioButton)Achar("OpDesktop");
            opDownloads = (RadioButton)Achar("OpDownloads");
            txtNomePasta = (TextBlock)Achar("TxtNomePasta");
            txtCaminho = (TextBlock)Achar("TxtCaminho");
            txtResumo = (TextBlock)Achar("TxtResumo");
            txtOrganizar = (TextBlock)Achar("TxtOrganizar");
            cartoes = (ItemsControl)Achar("Cartoes");
            vazio = (FrameworkElement)Achar("Vazio");
            btCategorias = (Button)Achar("BtCategorias");
            btOrganizar = (Button)Achar("BtOrganizar");
            btDesfazer = (Button)Achar("BtDesfazer");
            chkPastas = (CheckBox)Achar("ChkPastas");
            chkOutros = (CheckBox)Achar("ChkOutros");

            // Um evento só, para os quatro modos.
            foreach (Modo m in Enum.GetValues(typeof(Modo)))
            {
                // Each handler captures its own copy, so each radio button sets the mode it
                // belongs to.
                Modo modo = m;
                // Buttons are named "Modo" plus the enum name, such as ModoTipo. Every enum value
                // needs a matching element: FindName gives null otherwise and the += below throws
                // NullReferenceException.
                var r = (RadioButton)Achar("Modo" + m);
                modos[m] = r;
                // Only Checked is handled; the Unchecked event of the previous mode's button needs
                // no handling because the newly checked one sets the mode.
                r.Checked += (s, e) => { if (!montando) { this.cfg.Modo = modo; MudouOpcao(); } };
            }
            // DefinirPasta raises montando while it syncs these buttons, so these handlers never
            // call it back recursively.
            opDesktop.Checked += (s, e) => { if (!montando) DefinirPasta(Locais.AreaDeTrabalho); };
            opDownloads.Checked += (s, e) => { if (!montando) DefinirPasta(Locais.Downloads); };
            ((Button)Achar("BtOutraPasta")).Click += (s, e) => EscolherPasta();
            ((Button)Achar("BtAbrirPasta")).Click += (s, e) => AbrirNoExplorador(pasta);
            btCategorias.Click += (s, e) =>
            {
                // Only when the editor reports true is the list reloaded and the preview rebuilt.
                if (EditorDeCategorias.Mostrar(Janela)) { categorias = Categorias.Carregar(); Atualizar(); }
            };
            // Click, unlike Checked, is raised only by user interaction, so setting IsChecked in
            // the constructor does not reach these handlers and no montando check is needed.
            chkPastas.Click += (s, e) => { this.cfg.IncluirPastas = chkPastas.IsChecked == true; MudouOpcao(); };
            chkOutros.Click += (s, e) => { this.cfg.SemCategoriaParaOutros = chkOutros.IsChecked == true; MudouOpcao(); };
            btOrganizar.Click += (s, e) => Organizar();
            btDesfazer.Click += (s, e) => Desfazer();
            ((Button)Achar("BtAtalho")).Click += (s, e) => CriarAtalho();
            ((Button)Achar("BtAjuda")).Click += (s, e) =>
                Dialogo.Mostrar(Janela, "Como funciona?",
                    "Como usar o SELSATIX Organiza, em 3 passos:\n\n" +
                    "1. Escolha a pasta: Área de Trabalho, Downloads ou qualquer outra.\n" +
                    "2. Escolha como organizar. A prévia à direita mostra para qual pasta cada arquivo vai, antes de qualquer mudança.\n" +
                    "3. Clique em \"Organizar\". Os arquivos só são movidos para as pastas. Nada é apagado.\n\n" +
                    "Não gostou? \"Desfazer última organização\" devolve tudo para o lugar. Dá para desfazer várias vezes, da mais recente para a mais antiga.\n\n" +
                    "Dicas\n" +
                    "• \"Editar categorias\" deixa você criar seus próprios tipos. Exemplo: uma pasta \"Revit\" só com rvt, rfa, rte.\n" +
                    "• \"Criar ícone de 1 clique\" põe um ícone na Área de Trabalho que organiza na hora, sem abrir esta janela, com as escolhas atuais.\n" +
                    "• Lixeira e Este Computador não são arquivos, então não mudam de lugar.\n" +
                    "• Downloads que ainda não terminaram e arquivos abertos em outro programa ficam onde estão." +
                    "\n\nMais aplicativos da Oficina Modelo: arquivos-exemplo.example",
                    TipoAviso.Info, "Entendi");

            // A lista de categorias pode ter mudado em outra janela aberta.
            Janela.Activated += (s, e) => { if (!montando) Atualizar(); };

            // Os cartões dividem a largura em colunas. Recalcula ao mudar a largura ou o DPI.
            var rolagem = (ScrollViewer)Achar("Rolagem");
            // ScrollChanged also fires on scrolling; only a change in viewport width recomputes
            // the columns.
            rolagem.ScrollChanged += (s, e) =>
            {
                if (e.ViewportWidthChange != 0) AjustarLarguraDosCartoes(rolagem.ViewportWidth);
            };

            // As etapas 3 e 4 podem ficar abaixo da área visível. A flecha mostra que há mais conteúdo abaixo.
            var passos = (ScrollViewer)Achar("RolagemPassos");
            var maisAbaixo = (FrameworkElement)Achar("MaisAbaixo");
            // The one-pixel margin keeps the arrow hidden when a fractional offset leaves the view
            // a hair short of the bottom.
            passos.ScrollChanged += (s, e) => maisAbaixo.Visibility =
                passos.VerticalOffset < passos.ScrollableHeight - 1 ? Visibility.Visible : Visibility.Collapsed;

            // Estado inicial sem disparar eventos.
            modos[cfg.Modo].IsChecked = true;
            chkPastas.IsChecked = cfg.IncluirPastas;
            chkOutros.IsChecked = cfg.SemCategoriaParaOutros;
            // Called directly because MudouOpcao is never reached while montando is true.
            AjustarOpcoesDoModo();

            // A folder passed in wins over the saved one; the saved value may be a token such as
            // "desktop" and goes through Locais.Resolver. A null or missing folder falls back to
            // the desktop.
            string p = pastaInicial ?? Locais.Resolver(cfg.Pasta);
            if (p == null || !Directory.Exists(p)) p = Locais.AreaDeTrabalho;
            // From here on, user changes to the controls take effect.
            montando = false;
            DefinirPasta(p);
            AtualizarDesfazer();
        }

        /// <summary>
        /// FindName returns null for an unknown name, and callers cast the result directly.
        /// </summary>
        private object Achar(string nome) { return Janela.FindName(nome); }

        /// <summary>Mantém a janela dentro da área de trabalho.</summary>
        public static void CaberNaTela(Window w)
        {
            // WorkArea leaves out the taskbar. Each size is capped at the work area minus 40; on a
            // 1366-wide area a 1400-wide window becomes 1326. The minimums are lowered first
            // because in WPF MinWidth and MinHeight take precedence over Width and Height.
            Rect area = SystemParameters.WorkArea;
            w.MinWidth = Math.Min(w.MinWidth, area.Width - 40);
            w.MinHeight = Math.Min(w.MinHeight, area.Height - 40);
            w.Width = Math.Min(w.Width, area.Width - 40);
            w.Height = Math.Min(w.Height, area.Height - 40);
        }

        // --- estado -------------------------------------------------------

        private void DefinirPasta(string caminho)
        {
            pasta = caminho;
            // Folders matching the desktop or Downloads are stored as the tokens "desktop" and
            // "downloads"; any other folder is stored as its full path.
            cfg.Pasta = Locais.Mesma(caminho, Locais.AreaDeTrabalho) ? "desktop"
                      : Locais.Mesma(caminho, Locais.Downloads) ? "downloads" : caminho;

            // With montando raised, checking these buttons does not call DefinirPasta again. For
            // any other folder both end up unchecked.
            montando = true;
            opDesktop.IsChecked = cfg.Pasta == "desktop";
            opDownloads.IsChecked = cfg.Pasta == "downloads";
            montando = false;

            // The folder name line is shown only for a custom folder; the path line and window
            // title are always set.
            bool eDePreSet = cfg.Pasta == "desktop" || cfg.Pasta == "downloads";
            txtNomePasta.Text = Locais.NomeAmigavel(caminho);
            txtNomePasta.Visibility = eDePreSet ? Visibility.Collapsed : Visibility.Visible;
            txtCaminho.Text = Locais.CaminhoCurto(caminho);
            txtCaminho.ToolTip = caminho;
            Janela.Title = "SELSATIX Organiza — " + Locais.NomeAmigavel(caminho);

            // Saved before replanning so the choice is kept even if planning throws.
            cfg.Salvar();
            Atualizar();
        }

        private void MudouOpcao()
        {
            AjustarOpcoesDoModo();
            cfg.Salvar();
            Atualizar();
        }

        /// <summary>Categorias e "fiquem na pasta" só valem ordenando por tipo.</summary>
        private void AjustarOpcoesDoModo()
        {
            // Only sorting by type shows the category editor button and the "others" checkbox.
            Visibility v = cfg.Modo == Modo.Tipo ? Visibility.Visible : Visibility.Collapsed;
            btCategorias.Visibility = v;
            chkOutros.Visibility = v;
        }

        public void Atualizar()
        {
            // Replans from disk on every call, including each time the window is activated, so
            // files added outside the program appear.
            plano = Planejador.Planejar(pasta, cfg, categorias);
            var lista = MontarCartoes(plano);
            cartoes.ItemsSource = lista;
            vazio.Visibility = lista.Count == 0 ? Visibility.Visible : Visibility.Collapsed;

            bool existe = Directory.Exists(pasta);
            // Whether the folder still exists decides the empty-state glyph, texts and brushes.
            vazioGlifo.Text = existe ? "\uE73E" : "\uE7BA";   // CheckMark / ErrorBadge
            vazioTitulo.Text = existe ? "Nada para organizar aqui" : "Pasta não encontrada";
            vazioTexto.Text = existe ? "Esta pasta está vazia." : "Ela foi apagada, renomeada ou o disco foi desconectado. Escolha outra no Passo 1.";
            vazioCirculo.Background = (Brush)Janela.FindResource(existe ? "TealFundo" : "Painel2");
            vazioCirculo.BorderBrush = (Brush)Janela.FindResource(existe ? "TealBorda" : "BordaForte");
            vazioGlifo.Foreground = (Brush)Janela.FindResource(existe ? "TealClaro" : "TextoSuave");

            int mover = plano.Mover.Count;
            int ficam = plano.Ficam.Count;
            // Pastas distintas de verdade, sem contar maiúsculas/minúsculas.
            int pastasDistintas = plano.Mover.Select(i => i.Destino).Distinct(StringComparer.OrdinalIgnoreCase).Count();
            // Three cases: the folder is gone, nothing moves (empty or everything stays), or a
            // count of items and folders plus, when some stay, how many.
            if (!existe)
                txtResumo.Text = "Esta pasta não existe mais. Escolha outra.";
            else if (mover == 0)
                txtResumo.Text = ficam == 0 ? "A pasta está vazia." : "Nada para mover: tudo já está no lugar.";
            else
                txtResumo.Text = Textos.Plural(mover, "item vai", "itens vão") + " para " + Textos.Plural(pastasDistintas, "pasta", "pastas")
                               + (ficam > 0 ? "   ·   " + Textos.Plural(ficam, "fica onde está", "ficam onde estão") : "")
                               + ". Nada muda até você clicar em Organizar.";

            // With nothing to move the button is disabled and its label drops the count.
            btOrganizar.IsEnabled = mover > 0;
            txtOrganizar.Text = mover > 0 ? "Organizar " + Textos.Plural(mover, "item", "itens") : "Organizar agora";
        }

        private List<Cartao> MontarCartoes(Plano p)
        {
            var cartoes = new List<Cartao>();
            // One group per destination, ignoring case; the key keeps the spelling of the first
            // item in the group.
            var grupos = p.Mover.GroupBy(i => i.Destino, StringComparer.OrdinalIgnoreCase).ToList();

            // Pastas: por tipo na ordem da lista de categorias ("Outros" por último); por data, mais novas primeiro;
            // por tamanho, na ordem dos tamanhos; por nome, alfabética.
            IEnumerable<IGrouping<string, ItemPlano>> ordenados;
            switch (p.Modo)
            {
                // By type, the index in the user's category list; "Outros" gets 1000 and unknown
                // names 1001, so they come last. By date, a descending ordinal comparison of the
                // folder name. By size, the index in Planejador.Tamanhos, unknown names 99.
                // Otherwise alphabetical in the current culture.
                case Modo.Tipo: ordenados = grupos.OrderBy(g => OrdemCategoria(g.Key)); break;
                case Modo.Data: ordenados = grupos.OrderByDescending(g => g.Key, StringComparer.Ordinal); break;
                case Modo.Tamanho: ordenados = grupos.OrderBy(g => OrdemTamanho(g.Key)); break;
                default: ordenados = grupos.OrderBy(g => g.Key, StringComparer.CurrentCultureIgnoreCase); break;
            }

            // Advances once per move card, so consecutive cards take successive palette colors;
            // "Outros" and "Pastas" get fixed colors but still use up an index.
            int cor = 0;
            foreach (var g in ordenados)
            {
                // The subtitle tells whether the destination already exists under the root or will
                // be created.
                bool jaExiste = Directory.Exists(Path.Combine(p.Raiz, g.Key));
                cartoes.Add(NovoCartao(Cartao.RotuloVai, g.Key, jaExiste ? "Já existe: os arquivos entram nela." : "Pasta nova, criada na hora.",
                    IconeDoGrupo(p.Modo, g.Key), CorDoGrupo(g.Key, cor++), g.Select(i => new Linha { Texto = NomeVisivel(i), Dica = i.Nome }).ToList()));
            }

            // Items that stay get one gray card per reason, after every move card, in the order
            // each reason first appears.
            foreach (var g in p.Ficam.GroupBy(i => i.Motivo))
                cartoes.Add(NovoCartao(Cartao.RotuloFica, g.Key, Planejador.Explicar(g.Key),
                    IconeFica, Recursos.Pincel("#9A9AA2"), g.Select(i => new Linha { Texto = NomeVisivel(i), Dica = i.Nome }).ToList()));

            return cartoes;
        }

        /// <summary>Ao redimensionar, divide a área em colunas de largura igual.</summary>
        private void AjustarLarguraDosCartoes(double disponivel)
        {
            // The viewport can report zero before layout; dividing by it would give no usable
            // width.
            if (disponivel <= 0) return;
            const double passo = 222;   // o último cartão não precisa do espaço entre colunas
            // With 700 available: (700 + 12) / 222 is 3.2, so 3 columns, and each card is 700 / 3
            // − 12 = 221.33. At 125% scale, floor(276.67) is 276, divided by 1.25 gives 220.8,
            // stored in the Tag of the items control.
            int colunas = Math.Max(1, (int)((disponivel + 12) / passo));
            double dpi = VisualTreeHelper.GetDpi(cartoes).DpiScaleX;
            // Arredonda para baixo à fração que o render usa: arredondar para cima estoura a área.
            cartoes.Tag = Math.Floor((disponivel / colunas - 12) * dpi) / dpi;
        }

        private static Cartao NovoCartao(string rotulo, string titulo, string subtitulo, string icone, Brush cor, List<Linha> linhas)
        {
            var c = new Cartao
            {
                Rotulo = rotulo, Titulo = titulo, Subtitulo = subtitulo,
                Icone = icone, Cor = cor, CorClara = Clarear(cor),
                Quantidade = linhas.Count.ToString(),
                Linhas = linhas
            };
            // More than eight lines shows seven plus a "+ N" line, so exactly eight are shown in
            // full and "+ 1" never appears. With 50 lines: 7 shown, 43 left, the tooltip lists the
            // next 40 followed by "...". Quantidade always holds the full count.
            if (linhas.Count > 8)
            {
                c.Linhas = linhas.Take(7).ToList();
                int faltam = linhas.Count - 7;
                c.Mais = "+ " + Textos.Plural(faltam, "outro", "outros");
                c.MaisDica = string.Join("\n", linhas.Skip(7).Take(40).Select(l => l.Texto)) + (faltam > 40 ? "\n..." : "");
            }
            return c;
        }

        private int OrdemCategoria(string nome)
        {
            // Category names are trimmed and compared ignoring case, so " Imagens " matches the
            // group "imagens".
            int i = categorias.FindIndex(c => c.Nome.Trim().Equals(nome, StringComparison.OrdinalIgnoreCase));
            if (i >= 0) return i;
            return nome == "Outros" ? 1000 : 1001;
        }

        private static int OrdemTamanho(string nome)
        {
            int i = Array.IndexOf(Planejador.Tamanhos, nome);
            return i < 0 ? 99 : i;
        }

        /// <summary>
        /// Nine colors reused by modulo; the tenth card takes the first color again.
        /// </summary>
        private static readonly string[] Paleta =
            { "#5CC0C4", "#5AA9FF", "#E05260", "#A87FE6", "#5BD17A", "#F06EAA", "#9FB4C7", "#B5E06A", "#C7A27A" };

        private static Brush CorDoGrupo(string nome, int indice)
        {
            if (nome == "Outros") return Recursos.Pincel("#B4B4BC");
            if (nome == "Pastas") return Recursos.Pincel("#3F9EA2");
            return Recursos.Pincel(Paleta[indice % Paleta.Length]);
        }

        // Ícones Segoe MDL2: os grupos por tipo usam a família de cada tipo.
        private static readonly Dictionary<string, string> IconeDaCategoria = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Programas", "\uE71D" },                 // Installer
            { "Projetos BIM e CAD", "\uE80F" },        // Library
            { "PDFs", "\uEA90" },
            { "Documentos", "\uE8A5" },
            { "Planilhas", "\uE80A" },                 // GridView
            { "Apresentações", "\uE7F4" },
            { "Imagens", "\uE8B9" },
            { "Vídeos", "\uE714" },
            { "Músicas e Áudios", "\uE8D6" },
            { "Compactados", "\uE7B8" },
            { "Atalhos de Sites", "\uE774" },
            { "E-mails", "\uE715" },
            { "Fontes", "\uE8D2" },
            { "Códigos e Scripts", "\uE943" },
        };

        /// <summary>
        /// Known category names in type mode get their own glyph; date groups other than "Pastas"
        /// get the month glyph; everything else, including unknown categories and size or name
        /// groups, gets the folder glyph.
        /// </summary>
        private static string IconeDoGrupo(Modo modo, string nome)
        {
            string glifo;
            if (modo == Modo.Tipo && IconeDaCategoria.TryGetValue(nome, out glifo)) return glifo;
            if (modo == Modo.Data && nome != "Pastas") return IconeData;
            return IconePasta;
        }

        /// <summary>Brochinha mais clara da mesma cor, para o degrade do ícone.</summary>
        private static Brush Clarear(Brush b)
        {
            // The cast throws InvalidCastException for any brush that is not a SolidColorBrush, so
            // NovoCartao must receive solid brushes only.
            return Recursos.Tingir(((SolidColorBrush)b).Color, 36);
        }

        /// <summary>Atalhos (.lnk e .url) aparecem sem a extensão, como no Windows.</summary>
        private static string NomeVisivel(ItemPlano i)
        {
            // Folders keep their full name. The extension check ignores case, so "Atalho.LNK"
            // shows as "Atalho"; the tooltip keeps the full name.
            if (!i.EhPasta)
            {
                string ext = Path.GetExtension(i.Nome).ToLowerInvariant();
                if (ext == ".lnk" || ext == ".url") return Path.GetFileNameWithoutExtension(i.Nome);
            }
            return i.Nome;
        }

        // --- ações --------------------------------------------------------

        private void EscolherPasta()
        {
            // A janela é WPF e este diálogo é Win32: sem o dono, aparece atrás dela.
            using (var d = new System.Windows.Forms.FolderBrowserDialog())
            {
                d.Description = "Escolha a pasta que você quer organizar";
                d.ShowNewFolderButton = false;
                // The dialog opens at the folder currently shown.
                d.SelectedPath = pasta;
                // Wraps the WPF window's handle so the Forms dialog can take it as owner.
                var dono = new DonoWin32 { Handle = new WindowInteropHelper(Janela).Handle };
                if (d.ShowDialog(dono) == System.Windows.Forms.DialogResult.OK)
                    DefinirPasta(d.SelectedPath);
            }
        }

        private static void AbrirNoExplorador(string caminho)
        {
            // The quotes keep a path with spaces as one argument. A failure to start the process
            // is ignored.
            try { Process.Start("explorer.exe", "\"" + caminho + "\""); }
            catch (Exception) { /* sem Explorador não há o que abrir */ }
        }

        private void Organizar()
        {
            // Recalcula na hora do clique: a prévia pode estar antiga (janela fechada e aberta de novo, categoria editada agora há pouco).
            Atualizar();
            // Replanning may leave nothing to move; then nothing runs and no dialog is shown.
            if (plano.Mover.Count == 0) return;
            Mouse.OverrideCursor = Cursors.Wait;
            Resultado r;
            // finally restores the cursor even if the executor throws; the exception still
            // propagates.
            try { r = Executor.Organizar(plano); }
            finally { Mouse.OverrideCursor = null; }
            // Raised while replanning and during the modal result dialog, so the window's
            // Activated event, raised when the dialog closes, does not trigger yet another replan.
            montando = true;
            Atualizar();
            AtualizarDesfazer();
            TipoAviso aviso = r.Erros.Count > 0 ? TipoAviso.Atencao : TipoAviso.Sucesso;
            string abrir = Dialogo.Mostrar(Janela, Textos.TituloOrganizacao(r, null), Textos.ResumoOrganizacao(r, Locais.NomeAmigavel(pasta)), aviso, "OK", "Abrir a pasta");
            montando = false;
            // Opened only after montando is lowered, using the button text the dialog returns.
            if (abrir == "Abrir a pasta") AbrirNoExplorador(pasta);
        }

        private void Desfazer()
        {
            // The most recent organization record, or null when there is none.
            var registro = Executor.Ultima();
            if (registro == null)
            {
                Dialogo.Mostrar(Janela, "Nada para desfazer", "Ainda não há nenhuma organização para desfazer.", TipoAviso.Info, "OK");
                return;
            }
            // Placeholder {0} is used twice, once for the date and once for the time; a null root
            // becomes an empty name.
            string resumo = string.Format("Desfazer a organização de {0:dd/MM/yyyy} às {0:HH:mm} em \"{1}\"?\n\n{2} voltam para onde estavam, e as pastas criadas naquela vez são removidas se ficarem vazias.",
                registro.Data, Locais.NomeAmigavel(registro.Raiz ?? ""), Textos.Plural(registro.Quantidade, "item", "itens"));
            // Any answer other than the "Desfazer" button cancels without changes.
            if (Dialogo.Mostrar(Janela, "Desfazer?", resumo, TipoAviso.Pergunta, "Desfazer", "Cancelar") != "Desfazer") return;

            Mouse.OverrideCursor = Cursors.Wait;
            Resultado r;
            try { r = Executor.Desfazer(registro); }
            finally { Mouse.OverrideCursor = null; }
            // Same protection as in Organizar, so closing the dialog does not replan again.
            montando = true;
            Atualizar();
            AtualizarDesfazer();

            var msg = new StringBuilder(Textos.Plural(r.Movidos, "item voltou", "itens voltaram") + " para o lugar de antes.");
            Textos.AdicionarErros(msg, r.Erros, "Não consegui devolver");

            TipoAviso aviso = r.Erros.Count > 0 ? TipoAviso.Atencao : TipoAviso.Sucesso;
            Dialogo.Mostrar(Janela, "Desfeito", msg.ToString(), aviso, "OK");
            montando = false;
        }

        /// <summary>
        /// Runs after construction, after organizing and after undoing, so the button and its
        /// tooltip follow the latest record.
        /// </summary>
        private void AtualizarDesfazer()
        {
            var ultima = Executor.Ultima();
            btDesfazer.IsEnabled = ultima != null;
            btDesfazer.ToolTip = ultima == null
                ? "Ainda não há nada para desfazer"
                : string.Format("Última: {0:dd/MM HH:mm}, {1} em \"{2}\"", ultima.Data, Textos.Plural(ultima.Quantidade, "item", "itens"), Locais.NomeAmigavel(ultima.Raiz ?? ""));
        }

        private void CriarAtalho()
        {
            string nomePasta = Locais.NomeAmigavel(pasta);
            // The shortcut goes on the desktop and is named after the friendly name of the current
            // folder.
            string lnk = Path.Combine(Locais.AreaDeTrabalho, "Organizar " + nomePasta + ".lnk");
            string msg = "Vou criar o ícone \"Organizar " + nomePasta + "\" na sua Área de Trabalho.\n\n" +
                "Com dois cliques nele, a pasta \"" + nomePasta + "\" é organizada " + Textos.NomeDoModo(cfg.Modo) +
                " na hora, sem abrir esta janela. Depois aparece um resumo com a opção de desfazer.";
            if (Dialogo.Mostrar(Janela, "Criar ícone de 1 clique?", msg, TipoAviso.Pergunta, "Criar ícone", "Cancelar") != "Criar ícone") return;
            try
            {
                // The desktop and Downloads are passed as their tokens instead of the resolved
                // path.
                string raiz = cfg.Pasta == "desktop" || cfg.Pasta == "downloads" ? cfg.Pasta : pasta;
                // Turns "C:\" into "C:\." so the backslash cannot escape the closing quote.
                if (raiz.EndsWith("\\")) raiz += ".";   // "C:\" dentro de aspas viraria "C:\""
                // For example: /rapido /pasta "downloads" /modo Tipo /pastas 1 /outros 0. The mode
                // is written as the enum name.
                string args = string.Format("/rapido /pasta \"{0}\" /modo {1} /pastas {2} /outros {3}",
                    raiz, cfg.Modo, cfg.IncluirPastas ? 1 : 0, cfg.SemCategoriaParaOutros ? 1 : 0);
                Atalhos.Criar(lnk, Locais.Executavel, args, "Organiza " + nomePasta + " " + Textos.NomeDoModo(cfg.Modo));
                // When the desktop itself is being organized, the new shortcut file enters the
                // plan, so the preview is refreshed.
                Atualizar();
                Dialogo.Mostrar(Janela, "Ícone criado!", "Procure \"Organizar " + nomePasta + "\" na sua Área de Trabalho.", TipoAviso.Sucesso, "OK");
            }
            catch (Exception e) { Dialogo.Mostrar(Janela, "Não consegui criar o ícone", e.Message, TipoAviso.Atencao, "OK"); }
        }

        /// <summary>
        /// Minimal IWin32Window holding a native window handle, so a Windows Forms dialog can be
        /// owned by the WPF window.
        /// </summary>
        private class DonoWin32 : System.Windows.Forms.IWin32Window
        {
            public IntPtr Handle { get; set; }
        }
    }
}

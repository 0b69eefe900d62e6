/*
 * Shows a modal dialog where the user edits the category list in a grid, and reports back only
 * whether the list was saved. Every button handler works on one ObservableCollection bound to the
 * grid. Moving, adding and saving first commit any open cell edit, so typed text reaches the
 * items. Saving runs Validar and writes the list only when it finds no problem. The file also
 * holds two plain data classes for a card: Linha pairs a text with a hint, and Cartao carries
 * labels, brushes, lines and an optional extra note.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace OrganizadorDeArquivos
{
    // Editor das categorias, aberto como diálogo modal (ShowDialog).
    public static class EditorDeCategorias
    {
        // Devolve true se o usuário salvou.
        public static bool Mostrar(Window dono)
        {
            Window janela = (Window)Recursos.Xaml("Categorias.xaml");
            BarraEscura.Aplicar(janela);
            JanelaPrincipal.CaberNaTela(janela);
            // The dialog gets an owner only when dono is already loaded, because WPF does not
            // accept an unshown window as owner; otherwise the dialog opens centred on the screen.
            if (dono != null && dono.IsLoaded) janela.Owner = dono;
            else janela.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            var grade = (DataGrid)janela.FindName("Grade");
            // The loaded categories are copied into an observable collection, so Insert, Move,
            // Remove and Clear show in the grid at once, and nothing is stored until Salvar.
            var lista = new System.Collections.ObjectModel.ObservableCollection<Categoria>(Categorias.Carregar());
            grade.ItemsSource = lista;
            // Only the Salvar handler sets this flag, so closing with Cancelar or the title bar
            // returns false.
            bool salvou = false;

            Action confirmarEdicao = () =>
            {
                // Fecha a caixa de edição se estiver aberta, pra o que foi digitado não sumir.
                grade.CommitEdit(DataGridEditingUnit.Cell, true);
                grade.CommitEdit(DataGridEditingUnit.Row, true);
            };
            Action<int> mover = delta =>
            {
                confirmarEdicao();
                var item = grade.SelectedItem as Categoria;
                if (item == null) return;
                int de = lista.IndexOf(item), para = de + delta;
                // Out-of-range targets are ignored: with 3 rows, moving the first up gives para
                // -1, and moving the last down gives para 3, which equals Count.
                if (para < 0 || para >= lista.Count) return;
                lista.Move(de, para);
                // Move keeps the same object, so selecting it again and scrolling to it keeps the
                // highlight on the row that moved.
                grade.SelectedItem = item;
                grade.ScrollIntoView(item);
            };

            ((Button)janela.FindName("BtAdicionar")).Click += (s, e) =>
            {
                confirmarEdicao();
                var nova = new Categoria("Nova categoria", "");
                // The new row goes to the top. Setting the current cell to the first column and
                // calling BeginEdit opens its name for typing straight away.
                lista.Insert(0, nova);
                grade.SelectedItem = nova;
                grade.ScrollIntoView(nova);
                grade.Focus();
                grade.CurrentCell = new DataGridCellInfo(nova, grade.Columns[0]);
                grade.BeginEdit();
            };
            ((Button)janela.FindName("BtRemover")).Click += (s, e) =>
            {
                var item = grade.SelectedItem as Categoria;
                if (item == null) { Dialogo.Mostrar(janela, "Escolha uma linha", "Clique primeiro na categoria que você quer remover.", TipoAviso.Info, "OK"); return; }
                // An open row edit is discarded, not committed, before the row leaves the list.
                grade.CancelEdit(DataGridEditingUnit.Row);
                lista.Remove(item);
            };
            ((Button)janela.FindName("BtSubir")).Click += (s, e) => mover(-1);
            ((Button)janela.FindName("BtDescer")).Click += (s, e) => mover(1);
            ((Button)janela.FindName("BtPadrao")).Click += (s, e) =>
            {
                // Dialogo.Mostrar returns the label of the clicked button, so any other answer,
                // including closing the dialog, leaves the list unchanged.
                if (Dialogo.Mostrar(janela, "Voltar ao padrão?", "As categorias voltam a ser as originais do app. O que você mudou aqui será perdido.", TipoAviso.Pergunta, "Voltar ao padrão", "Cancelar") != "Voltar ao padrão") return;
                grade.CancelEdit(DataGridEditingUnit.Row);
                lista.Clear();
                foreach (var c in Categorias.Padrao()) lista.Add(c);
            };
            ((Button)janela.FindName("BtCancelar")).Click += (s, e) => janela.Close();
            ((Button)janela.FindName("BtSalvar")).Click += (s, e) =>
            {
                confirmarEdicao();
                string erro = Validar(lista);
                if (erro != null) { Dialogo.Mostrar(janela, "Falta acertar uma coisa", erro, TipoAviso.Atencao, "OK"); return; }
                Categorias.Salvar(lista);
                salvou = true;
                janela.Close();
            };

            janela.ShowDialog();
            return salvou;
        }

        // Devolve a mensagem do primeiro problema, ou null se está tudo certo.
        private static string Validar(IList<Categoria> lista)
        {
            if (lista.Count == 0) return "Deixe pelo menos uma categoria.";
            var vistos = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            char[] invalidos = Path.GetInvalidFileNameChars();
            foreach (var c in lista)
            {
                // Names are trimmed in place on the items themselves, so rows checked before an
                // error stay trimmed even when saving is refused.
                c.Nome = (c.Nome ?? "").Trim();
                if (c.Nome.Length == 0) return "Tem uma categoria sem nome. Dê um nome ou remova a linha.";
                // A name fails on characters Windows forbids in file names, on '=', and on a
                // trailing dot; for example, "Docs." is rejected.
                if (c.Nome.IndexOfAny(invalidos) >= 0 || c.Nome.Contains("=") || c.Nome.EndsWith("."))
                    return "O nome \"" + c.Nome + "\" tem caracteres que não podem ser usados em pastas: \\ / : * ? \" < > | =";
                // The duplicate check runs after trimming and ignores case, so "Fotos" and " fotos
                // " clash.
                if (!vistos.Add(c.Nome)) return "Existem duas categorias chamadas \"" + c.Nome + "\". Junte as extensões numa linha só.";
            }
            return null;
        }
    }

    // --- Uma linhinha do cartão: texto e uma dica pra explicar o que aquilo quer dizer ---
    public class Linha
    {
        public string Texto { get; set; }
        public string Dica { get; set; }
    }

    // --- O que cada cartão mostra ---
    public class Cartao
    {
        // A caixinha sempre diz o que aquela quantidade quer dizer.
        public const string RotuloVai = "VAI PARA A PASTA";
        public const string RotuloFica = "FICAM ONDE ESTÃO";

        public string Rotulo { get; set; }
        public string Titulo { get; set; }
        public string Subtitulo { get; set; }
        public string Quantidade { get; set; }
        public string Icone { get; set; }
        public Brush Cor { get; set; }
        public Brush CorClara { get; set; }
        public List<Linha> Linhas { get; set; }
        public string Mais { get; set; }
        public string MaisDica { get; set; }
        /// <summary>
        /// A null or empty Mais collapses the extra line; any text makes it visible.
        /// </summary>
        public Visibility MaisVisivel { get { return string.IsNullOrEmpty(Mais) ? Visibility.Collapsed : Visibility.Visible; } }
    }
}

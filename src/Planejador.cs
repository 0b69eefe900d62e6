/*
 * Builds a plan for organizing one folder without touching the disk. Planejar reads the folder's
 * top-level entries and skips hidden and system ones. For each entry it asks MotivoParaFicar for a
 * reason to stay; an item with none gets a destination folder name from Destino for the chosen
 * Modo, and a null destination becomes the "Sem categoria" reason. Every folder name Destino can
 * produce is also recognized by EhPastaDoOrganizador, so a later run leaves those folders in
 * place. On the desktop, public desktop entries are added to the plan as staying too.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace OrganizadorDeArquivos
{
    public class ItemPlano
    {
        public string Caminho { get; set; }     // caminho atual
        public string Nome { get; set; }
        public bool EhPasta { get; set; }
        public string Destino { get; set; }     // nome da categoria; null = fica
        public string Motivo { get; set; }      // por que fica, se não é mover
    }

    public class Plano
    {
        public string Raiz { get; set; }
        public Modo Modo { get; set; }
        public List<ItemPlano> Mover { get; set; }
        public List<ItemPlano> Ficam { get; set; }

        public Plano()
        {
            Mover = new List<ItemPlano>();
            Ficam = new List<ItemPlano>();
        }
    }

    // Separa os itens da raiz de uma pasta sem mover nada.
    public static class Planejador
    {
        // Os motivos pelos quais um item fica onde está.
        public const string FicaPasta = "Suas pastas";
        public const string FicaJaOrganizada = "Pastas do SELSATIX Organiza";
        public const string FicaOrganizador = "SELSATIX Organiza";
        public const string FicaPublico = "Atalhos de todos os usuários";
        public const string FicaBaixando = "Ainda baixando";
        public const string FicaTemporario = "Arquivos temporários";
        public const string FicaSemCategoria = "Sem categoria";

        // A explicação de cada motivo, em uma frase.
        private static readonly Dictionary<string, string> Explicacoes =
            new Dictionary<string, string>
        {
            { FicaPasta, "Pastas que já estavam aqui. Ligue \"Mover também as "
                       + "pastas\", no fim do Passo 2, para incluí-las." },
            { FicaJaOrganizada, "Pastas criadas numa organização. "
                              + "Elas nunca são movidas." },
            { FicaOrganizador, "O próprio app e os atalhos dele." },
            { FicaPublico, "Ficam na Área de Trabalho Pública do Windows. "
                         + "Só um administrador pode movê-los." },
            { FicaBaixando, "Downloads que ainda não terminaram. Espere acabar." },
            { FicaTemporario, "Arquivos que o Office ou o Windows usam enquanto "
                            + "algo está aberto." },
            { FicaSemCategoria, "Não combinam com nenhuma categoria. Ligue \"vão "
                              + "para Outros\" ou crie uma categoria." }
        };

        /// <summary>
        /// Any reason not in the table gives an empty string.
        /// </summary>
        public static string Explicar(string motivo)
        {
            string texto;
            return Explicacoes.TryGetValue(motivo, out texto) ? texto : "";
        }

        // As pastas do modo por tamanho.
        public static readonly string[] Tamanhos = new string[]
        {
            "Pequenos (até 1 MB)", "Médios (1 a 50 MB)",
            "Grandes (50 a 500 MB)", "Gigantes (mais de 500 MB)"
        };

        // Os meses em português, independentes do idioma do computador.
        private static readonly string[] Meses = new string[]
        {
            "Janeiro", "Fevereiro", "Março", "Abril", "Maio", "Junho",
            "Julho", "Agosto", "Setembro", "Outubro", "Novembro", "Dezembro"
        };

        /// <summary>
        /// Partial-download suffixes, compared with the lowercased extension including its dot.
        /// </summary>
        private static readonly string[] Baixando = new string[]
        { ".crdownload", ".part", ".partial", ".download", ".opdownload" };

        public static Plano Planejar(string raiz, Configuracao cfg, List<Categoria> categorias)
        {
            Plano plano = new Plano { Raiz = raiz, Modo = cfg.Modo };
            // A missing or empty root, like an unreadable one below, yields a plan with both lists
            // empty.
            if (string.IsNullOrEmpty(raiz) || !Directory.Exists(raiz)) return plano;

            // extensão -> pasta
            Dictionary<string, string> porExtensao = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // The first category to list an extension keeps it; with the defaults, "lnk" therefore
            // maps to Programas. Keys ignore case.
            foreach (Categoria c in categorias)
                foreach (string e in c.ListaExtensoes())
                    if (!porExtensao.ContainsKey(e)) porExtensao[e] = c.Nome.Trim();

            // Nomes das categorias, para reconhecer pastas de uma organização anterior
            HashSet<string> categoriasAtuais = new HashSet<string>(
                categorias.Select(c => c.Nome.Trim()), StringComparer.OrdinalIgnoreCase);

            // O app pode estar na raiz que se organiza; ele nunca se move
            string pastaDoApp = Path.GetDirectoryName(Locais.Executavel);

            FileSystemInfo[] itens;
            try { itens = new DirectoryInfo(raiz).GetFileSystemInfos(); }
            catch (Exception) { return plano; }   // pasta sem permissão: nada a dividir

            // Sorted by name ignoring case in the current culture, so this folder's entries come
            // out alphabetical in both lists.
            foreach (FileSystemInfo e in itens.OrderBy(x => x.Name, StringComparer.CurrentCultureIgnoreCase))
            {
                // ocultos e de sistema ficam quietos e nem aparecem
                if (Escondido(e)) continue;

                ItemPlano item = new ItemPlano
                {
                    Caminho = e.FullName,
                    Nome = e.Name,
                    EhPasta = e is DirectoryInfo
                };

                // A reason to stay is checked first, so protected items never reach Destino. An
                // item that moves always has Destino set and Motivo null.
                item.Motivo = MotivoParaFicar(e, item.EhPasta, cfg, categoriasAtuais, pastaDoApp);
                if (item.Motivo == null)
                {
                    item.Destino = Destino(e, item.EhPasta, cfg, porExtensao);
                    if (item.Destino == null) item.Motivo = FicaSemCategoria;
                }

                (item.Motivo == null ? plano.Mover : plano.Ficam).Add(item);
            }

            // Na Área de Trabalho aparecem também os atalhos públicos, que ficam
            if (Locais.Mesma(raiz, Locais.AreaDeTrabalho))
            {
                try
                {
                    // Public entries go straight into Ficam with no destination and are not
                    // sorted. If that folder can't be read, the plan is returned without them.
                    foreach (FileSystemInfo e in new DirectoryInfo(Locais.AreaDeTrabalhoPublica).GetFileSystemInfos())
                    {
                        if (Escondido(e)) continue;
                        plano.Ficam.Add(new ItemPlano
                        {
                            Caminho = e.FullName,
                            Nome = e.Name,
                            EhPasta = e is DirectoryInfo,
                            Motivo = FicaPublico
                        });
                    }
                }
                catch (Exception) { }
            }

            return plano;
        }

        private static bool Escondido(FileSystemInfo e)
        {
            return (e.Attributes & (FileAttributes.Hidden | FileAttributes.System)) != 0;
        }

        // Nomes de pasta que o próprio organizador pode ter criado numa organização anterior
        public static bool EhPastaDoOrganizador(string nome, HashSet<string> categorias)
        {
            // The set's own comparer decides case here, and the set built in Planejar ignores
            // case. The fixed names and patterns mirror what Destino and PastaDaLetra produce,
            // such as "Arquivos PDF" or "Letra A". The patterns are case-sensitive, so "letra a"
            // does not match.
            if (categorias.Contains(nome)) return true;
            if (NomesFixos.Concat(Tamanhos).Any(n => n.Equals(nome, StringComparison.OrdinalIgnoreCase))) return true;
            return PadroesDePasta.Any(r => r.IsMatch(nome));
        }

        private static readonly string[] NomesFixos = new string[]
        { "Outros", "Pastas", "Atalhos", "Sem extensão", "Números 0-9", "Símbolos" };

        private static readonly Regex[] PadroesDePasta = new Regex[]
        {
            new Regex("^Arquivos [A-Z0-9]{1,10}$"),
            new Regex(@"^\d{4}-\d{2} \p{L}+$"),
            new Regex("^Letra [A-Z]$"),
            new Regex(@"^Arrumado em \d{2}-\d{2}-\d{4}$")
        };

        private static string MotivoParaFicar(FileSystemInfo e, bool ehPasta, Configuracao cfg,
            HashSet<string> categorias, string pastaDoApp)
        {
            if (ehPasta)
            {
                // For folders the order is: the app's folder, then an earlier organizer folder,
                // then the IncluirPastas switch. So organizer folders stay even when folders are
                // being moved.
                if (Locais.Mesma(e.FullName, pastaDoApp)) return FicaOrganizador;
                if (EhPastaDoOrganizador(e.Name, categorias)) return FicaJaOrganizada;
                if (!cfg.IncluirPastas) return FicaPasta;
                return null;    // pasta comum, e o usuário mandou mover as pastas
            }

            // Includes the dot here, unlike in Destino, to match the entries of Baixando.
            string extensao = e.Extension.ToLowerInvariant();

            if (Locais.Mesma(e.FullName, Locais.Executavel)) return FicaOrganizador;

            // A shortcut stays when the value Atalhos.Alvo returns for it names this executable;
            // Mesma gives false for a null or empty value.
            if (extensao == ".lnk" && Locais.Mesma(Atalhos.Alvo(e.FullName), Locais.Executavel))
                return FicaOrganizador;

            if (Baixando.Contains(extensao)) return FicaBaixando;

            // Names starting with "~$" or ending in .tmp stay, whatever the mode.
            if (e.Name.StartsWith("~$") || extensao == ".tmp") return FicaTemporario;

            return null;
        }

        // Para onde vai cada item no modo escolhido; null = não combina com nada
        private static string Destino(FileSystemInfo e, bool ehPasta, Configuracao cfg,
            Dictionary<string, string> porExtensao)
        {
            // Folders get an empty extension; files get theirs without the dot and lowercased, so
            // "Nota.TXT" gives "txt".
            string extensao = ehPasta ? "" : e.Extension.TrimStart('.').ToLowerInvariant();

            switch (cfg.Modo)
            {
                case Modo.Tipo:
                    // Ordinary folders reach Destino only when IncluirPastas is on. In this mode
                    // and in the Extensao and Tamanho modes they all go to "Pastas", while the
                    // Data and Letra modes sort them like files.
                    if (ehPasta) return "Pastas";
                    string cat;
                    if (porExtensao.TryGetValue(extensao, out cat)) return cat;
                    return cfg.SemCategoriaParaOutros ? "Outros" : null;

                case Modo.Extensao:
                    if (ehPasta) return "Pastas";
                    if (extensao == "lnk" || extensao == "url") return "Atalhos";
                    if (extensao.Length == 0) return "Sem extensão";
                    // Only the last extension counts: "copia.tar.gz" gives "gz" and the folder
                    // "Arquivos GZ". Extensions over 10 characters, or with anything outside a-z
                    // and 0-9 as in "c++", go to Outros. This keeps every produced name inside the
                    // ^Arquivos [A-Z0-9]{1,10}$ pattern.
                    if (extensao.Length > 10 || !Regex.IsMatch(extensao, "^[a-z0-9]+$"))
                        return "Outros";
                    return "Arquivos " + extensao.ToUpperInvariant();

                case Modo.Data:
                    // Uses the local last-write time, for folders too. A file changed in March
                    // goes to "yyyy-03 Março", with the month name taken from Meses rather than
                    // the machine culture.
                    DateTime quando = e.LastWriteTime;
                    return quando.ToString("yyyy-MM", CultureInfo.InvariantCulture) + " " + Meses[ quando.Month - 1];

                case Modo.Tamanho:
                    if (ehPasta) return "Pastas";
                    long bytes = ((FileInfo)e).Length;
                    // 1L << 20 is 1,048,576 bytes, so the limits are 1, 50 and 500 MiB, each
                    // inclusive; a file of exactly 52,428,800 bytes goes to Médios.
                    if (bytes <= 1L << 20) return Tamanhos[0];
                    if (bytes <= 50L << 20) return Tamanhos[1];
                    if (bytes <= 500L << 20) return Tamanhos[2];
                    return Tamanhos[3];

                case Modo.Letra:
                    return PastaDaLetra(e.Name);

                default:
                    // Any Modo value without its own case files everything under today's date, as
                    // "Arrumado em" plus dd-MM-yyyy.
                    return "Arrumado em " + DateTime.Now.ToString("dd-MM-yyyy", CultureInfo.InvariantCulture);
            }
        }

        private static string PastaDaLetra(string nome)
        {
            // sem acento: "Álbum" e "Artigos" ficam juntos
            string semAcento = new string(nome.Normalize(NormalizationForm.FormD)
                .Where(ch => CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark).ToArray());
            // FormD splits letters from their accents and the marks are dropped, so "Álbum"
            // becomes "Album" and goes to "Letra A". An empty name falls to '#' and then to
            // Símbolos, as does any letter outside A to Z after this step, such as a Greek one.
            char inicial = semAcento.Length > 0 ? char.ToUpperInvariant(semAcento[0]) : '#';
            if (inicial >= 'A' && inicial <= 'Z') return "Letra " + inicial;
            // char.IsDigit accepts any Unicode decimal digit, not only 0 to 9.
            if (char.IsDigit(inicial)) return "Números 0-9";
            return "Símbolos";
        }
    }
}

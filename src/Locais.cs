/*
 * Resolves the folders the organizer works with: its data and history folders, the user's desktop,
 * the public desktop, Downloads and its own executable. Each of these can be replaced by a
 * settable override, which wins whenever it is not null. Mesma compares paths. NomeAmigavel and
 * CaminhoCurto turn paths into display text, and Resolver turns user input into a path.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace OrganizadorDeArquivos
{
    public static class Locais
    {
        [DllImport("shell32.dll")]
        private static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, out IntPtr pszPath);

        /// <summary>
        /// Each override, when not null, is returned in place of the system folder by the matching
        /// property below.
        /// </summary>
        public static string PastaDadosPersonalizada { get; set; }
        public static string AreaDeTrabalhoPersonalizada { get; set; }
        public static string AreaDeTrabalhoPublicaPersonalizada { get; set; }
        public static string DownloadsPersonalizada { get; set; }

        public static string PastaDados
        {
            get
            {
                string caminho = PastaDadosPersonalizada ?? Path.Combine(Environment.GetFolderPath(
                    Environment.SpecialFolder.ApplicationData), "Organizador de Arquivos");
                // Created on every read, so the config and category files can be written into it
                // without a check; CreateDirectory does nothing if the folder already exists.
                Directory.CreateDirectory(caminho);
                return caminho;
            }
        }

        public static string PastaHistorico
        {
            get
            {
                string caminho = Path.Combine(PastaDados, "historico");
                Directory.CreateDirectory(caminho);
                return caminho;
            }
        }

        // A área de trabalho do usuário, qualquer que seja o idioma do Windows
        public static string AreaDeTrabalho
        {
            get
            {
                return AreaDeTrabalhoPersonalizada ?? Environment.GetFolderPath(
                    Environment.SpecialFolder.DesktopDirectory);
            }
        }

        // Os atalhos de todos os usuários — estes só um administrador pode mexer
        public static string AreaDeTrabalhoPublica
        {
            get
            {
                return AreaDeTrabalhoPublicaPersonalizada ?? Environment.GetFolderPath(
                    Environment.SpecialFolder.CommonDesktopDirectory);
            }
        }

        // A pasta Downloads pode ter sido transferida pelo usuário para outro disco
        public static string Downloads
        {
            get
            {
                if (DownloadsPersonalizada != null) return DownloadsPersonalizada;
                IntPtr caminho;
                Guid downloads = new Guid("374DE290-123F-4565-9164-39C4925E467B");
                // A return of 0 means success. The shell allocates the string, so it is copied
                // into a managed string before FreeCoTaskMem releases it. On failure the fallback
                // is Downloads under the user profile.
                if (SHGetKnownFolderPath(downloads, 0, IntPtr.Zero, out caminho) == 0)
                {
                    string pasta = Marshal.PtrToStringUni(caminho);
                    Marshal.FreeCoTaskMem(caminho);
                    return pasta;
                }
                return Path.Combine(Environment.GetFolderPath(
                    Environment.SpecialFolder.UserProfile), "Downloads");
            }
        }

        // O próprio .exe: atalhos que o apontam nunca são movidos
        public static string Executavel
        {
            get { return typeof(Locais).Assembly.Location; }
        }

        public static bool Mesma(string a, string b)
        {
            if (string.IsNullOrEmpty(a) || string.IsNullOrEmpty(b)) return false;
            try
            {
                // GetFullPath resolves relative parts and trailing backslashes are cut, so
                // "C:\Dados\" and "c:\dados" compare equal ignoring case. Null, empty or invalid
                // paths yield false rather than throwing.
                string fullA = Path.GetFullPath(a).TrimEnd('\\');
                string fullB = Path.GetFullPath(b).TrimEnd('\\');
                return string.Equals(fullA, fullB, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static string NomeAmigavel(string pasta)
        {
            if (Mesma(pasta, AreaDeTrabalho)) return "Área de Trabalho";
            if (Mesma(pasta, Downloads)) return "Downloads";
            // A drive root like "D:\" has no file name once trimmed to "D:", so the full path is
            // shown instead.
            string nome = Path.GetFileName(pasta.TrimEnd('\\'));
            return string.IsNullOrEmpty(nome) ? pasta : nome;
        }

        // Encurta o meio do caminho para caber na coluna, mostrando o fim
        public static string CaminhoCurto(string caminho)
        {
            try
            {
                // Example: "C:\Trabalho\Clientes\Contratos\Assinados\Digitalizados" (54 chars)
                // keeps the root and the last two parts, giving "C:\…\Assinados\Digitalizados".
                // Paths of up to 38 chars, or with at most two parts, come back unchanged. Any
                // exception, a null path included, returns the input.
                if (caminho.Length <= 38) return caminho;
                string raiz = Path.GetPathRoot(caminho) ?? "";
                string[] partes = caminho.Substring(raiz.Length)
                                         .Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                if (partes.Length <= 2) return caminho;
                return raiz.TrimEnd('\\') + "\\…\\" + partes[partes.Length - 2] + "\\" + partes[partes.Length - 1];
            }
            catch (Exception)
            {
                return caminho;
            }
        }

        // Aceita o caminho ou os nomes "desktop" e "downloads"
        public static string Resolver(string valor)
        {
            // Names are matched ignoring case; any other text is returned as given, without
            // checking that the folder exists.
            if (string.IsNullOrWhiteSpace(valor)) return null;
            if (valor.Equals("desktop", StringComparison.OrdinalIgnoreCase)) return AreaDeTrabalho;
            if (valor.Equals("downloads", StringComparison.OrdinalIgnoreCase)) return Downloads;
            return valor;
        }
    }
}

/*
 * Moves the items of a Plano into folders under its root while writing a tab-separated history
 * log, and later reads that log back to undo the moves. Organizar writes one RAIZ header, a PASTA
 * line for each folder it creates, and a MOVEU line with the source and final path for each
 * successful move. Ultima and Ler pick and summarise the newest .log file. Desfazer replays its
 * MOVEU lines in reverse, then either renames the log to .desfeito or rewrites it with only the
 * lines that failed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace OrganizadorDeArquivos
{
    /// <summary>Executa o plano: cria as pastas, move os arquivos e grava o histórico que permite desfazer.</summary>
    public static class Executor
    {
        /// <summary>
        /// Log names use this format, so ordinal sorting of names is also chronological order, and
        /// Ler can parse the date back out of the name.
        /// </summary>
        private const string FormatoNome = "yyyy-MM-dd_HH-mm-ss-fff";

        public static Resultado Organizar(Plano plano)
        {
            Resultado r = new Resultado();
            // An empty plan returns an empty result without creating a history file.
            if (plano.Mover.Count == 0) return r;

            string historico = Path.Combine(Locais.PastaHistorico,
                DateTime.Now.ToString(FormatoNome, CultureInfo.InvariantCulture) + ".log");

            List<string> pastasCriadas = new List<string>();
            using (StreamWriter log = new StreamWriter(historico, false, new UTF8Encoding(false)))
            {
                // Each line reaches the file as soon as it is written, so moves already done are
                // recorded even if a later step stops the process.
                log.AutoFlush = true;
                log.WriteLine("RAIZ\t" + plano.Raiz + "\t" + plano.Modo);

                foreach (ItemPlano item in plano.Mover)
                {
                    try
                    {
                        string destino = Path.Combine(plano.Raiz, item.Destino);
                        // A folder is logged as PASTA only when this run creates it. Folders that
                        // already existed are never candidates for deletion later.
                        if (!Directory.Exists(destino))
                        {
                            Directory.CreateDirectory(destino);
                            pastasCriadas.Add(destino);
                            log.WriteLine("PASTA\t" + destino);
                        }

                        // The final name may gain a " (n)" suffix, and the log records that final
                        // path, so undo returns the item from where it really landed.
                        string final = CaminhoLivre(destino, item.Nome, item.EhPasta);
                        if (item.EhPasta) Directory.Move(item.Caminho, final);
                        else File.Move(item.Caminho, final);

                        log.WriteLine("MOVEU\t" + item.Caminho + "\t" + final);
                        r.Movidos++;
                        // Pastas holds each relative destination once, for the summary text.
                        if (!r.Pastas.Contains(item.Destino)) r.Pastas.Add(item.Destino);
                    }
                    catch (Exception ex)
                    {
                        // A failed item is reported and the loop goes on; it writes no MOVEU line.
                        r.Erros.Add(item.Nome + ": " + Explicar(ex));
                    }
                }
            }

            // Removes folders created in this run that stayed empty, for example because every
            // move into them failed.
            ApagarSeVazias(pastasCriadas);

            // A run that moved nothing leaves no history, so there is nothing for undo to find.
            if (r.Movidos == 0) File.Delete(historico);
            else r.Historico = historico;
            return r;
        }

        /// <summary>Última organização ainda não desfeita, ou nulo se não houver.</summary>
        public static RegistroHistorico Ultima()
        {
            try
            {
                DirectoryInfo pasta = new DirectoryInfo(Locais.PastaHistorico);
                // Only .log files count. Undone logs have been renamed to .desfeito and are
                // skipped, so the newest remaining name is the last organization not yet undone.
                FileInfo mais = pasta.GetFiles("*.log").OrderByDescending(f => f.Name, StringComparer.Ordinal).FirstOrDefault();
                return mais == null ? null : Ler(mais.FullName);
            }
            catch (Exception) { return null; }
        }

        public static RegistroHistorico Ler(string arquivo)
        {
            RegistroHistorico r = new RegistroHistorico { Arquivo = arquivo, Data = File.GetLastWriteTime(arquivo) };
            DateTime d;
            // The date comes from the file name when it parses; otherwise the file's last write
            // time is kept.
            if (DateTime.TryParseExact(Path.GetFileNameWithoutExtension(arquivo), FormatoNome,
                CultureInfo.InvariantCulture, DateTimeStyles.None, out d)) r.Data = d;

            foreach (string linha in File.ReadLines(arquivo, Encoding.UTF8))
            {
                // Only the first tab-separated field after RAIZ is taken as the root. The mode
                // that follows it is ignored.
                if (linha.StartsWith("RAIZ\t")) r.Raiz = linha.Split('\t')[1];
                else if (linha.StartsWith("MOVEU\t")) r.Quantidade++;
            }
            return r;
        }

        /// <summary>Devolve os arquivos ao lugar de onde saíram, na ordem inversa da organização.</summary>
        public static Resultado Desfazer(RegistroHistorico reg)
        {
            Resultado r = new Resultado();
            string[] linhas = File.ReadAllLines(reg.Arquivo, Encoding.UTF8);
            List<string> pastasCriadas = new List<string>();
            List<string> restantes = new List<string>();

            // Walking backwards undoes moves newest first, so an item moved later is put back
            // before an earlier one.
            for (int i = linhas.Length - 1; i >= 0; i--)
            {
                string[] partes = linhas[i].Split('\t');
                if (partes[0] == "PASTA" && partes.Length >= 2) pastasCriadas.Add(partes[1]);
                // Lines that are not MOVEU, or have fewer than three fields, are not moves to
                // undo.
                if (partes[0] != "MOVEU" || partes.Length < 3) continue;

                string origem = partes[1];
                string local = partes[2];
                try
                {
                    bool ehPasta = Directory.Exists(local);
                    if (!ehPasta && !File.Exists(local))
                    {
                        // An item that is no longer at its logged place is reported and dropped
                        // from the log, so it is not retried.
                        r.Erros.Add(Path.GetFileName(local) + ": não foi encontrado (foi movido ou apagado?).");
                        continue;
                    }

                    string pastaOrigem = Path.GetDirectoryName(origem);
                    // Recreates the original folder if it was removed meanwhile.
                    Directory.CreateDirectory(pastaOrigem);
                    // If the original name is taken again, the item comes back as "name (2)" and
                    // so on, and the existing item is left untouched.
                    string final = CaminhoLivre(pastaOrigem, Path.GetFileName(origem), ehPasta);

                    if (ehPasta) Directory.Move(local, final);
                    else File.Move(local, final);
                    r.Movidos++;
                }
                catch (Exception ex)
                {
                    r.Erros.Add(Path.GetFileName(local) + ": " + Explicar(ex));
                    // Errors other than not-found keep the line for a later retry. Inserting at
                    // index 0 while walking backwards restores the original order.
                    if (!(ex is FileNotFoundException) && !(ex is DirectoryNotFoundException)) restantes.Insert(0, linhas[i]);
                }
            }

            ApagarSeVazias(pastasCriadas);

            // With nothing left to retry, the .desfeito extension hides the log from Ultima, so
            // the next undo targets the previous organization.
            if (restantes.Count == 0) File.Move(reg.Arquivo, Path.ChangeExtension(reg.Arquivo, ".desfeito"));
            else
            {
                IEnumerable<string> cabecalho = linhas.Where(l => l.StartsWith("RAIZ\t") || l.StartsWith("PASTA\t"));
                // Keeps the RAIZ and PASTA header lines and only the MOVEU lines that failed, so
                // the next Desfazer retries just those.
                File.WriteAllLines(reg.Arquivo, cabecalho.Concat(restantes), new UTF8Encoding(false));
            }
            return r;
        }

        /// <summary>Sem apagar nada que já exista.</summary>
        private static string CaminhoLivre(string pasta, string nome, bool ehPasta)
        {
            string final = Path.Combine(pasta, nome);
            // Returns the plain name when neither a file nor a folder holds it.
            if (!File.Exists(final) && !Directory.Exists(final)) return final;
            // Folder names are numbered whole; file names keep the extension after the number. For
            // example, with "foto.jpg" taken, the next free name is "foto (2).jpg", then "foto
            // (3).jpg".
            string sem = ehPasta ? nome : Path.GetFileNameWithoutExtension(nome);
            string ext = ehPasta ? "" : Path.GetExtension(nome);
            for (int i = 2; ; i++)
            {
                final = Path.Combine(pasta, sem + " (" + i + ")" + ext);
                if (!File.Exists(final) && !Directory.Exists(final)) return final;
            }
        }

        private static void ApagarSeVazias(IEnumerable<string> pastas)
        {
            // Tenta várias vezes: uma pasta que só tem pastas vazias dentro
            // sai numa rodada seguinte, depois que elas forem apagadas.
            List<string> pendentes = pastas.ToList();
            // At most 50 rounds with 100 ms pauses between them, so roughly five seconds in the
            // worst case. Each round keeps only the folders that TentarApagar says are worth
            // another try.
            for (int tentativa = 0; tentativa < 50 && pendentes.Count > 0; tentativa++)
            {
                if (tentativa > 0) System.Threading.Thread.Sleep(100);
                pendentes = pendentes.Where(p => !TentarApagar(p, pendentes)).ToList();
            }
        }

        /// <summary>True quando não vale tentar de novo: a pasta foi apagada, já não existe ou tem conteúdo do usuário.</summary>
        private static bool TentarApagar(string pasta, List<string> pendentes)
        {
            try
            {
                if (!Directory.Exists(pasta)) return true;
                // Se só há arquivos .tmp ou pastas que ainda esperam a vez nesta lista, elas
                // podem sumir: vale esperar. Qualquer outra coisa é do usuário e a pasta fica.
                List<string> itens = Directory.EnumerateFileSystemEntries(pasta).ToList();
                // Waits (returns false) only when every entry is a .tmp file or a folder still
                // pending in this list. Any other entry counts as the user's content, and the
                // folder is kept.
                if (itens.Count > 0) return !itens.All(p => p.EndsWith(".tmp", StringComparison.OrdinalIgnoreCase) || pendentes.Any(q => Locais.Mesma(p, q)));
                Directory.Delete(pasta);
                return true;
            }
            catch (Exception) { return false; } // ainda tem alguma coisa dentro
        }

        private static string Explicar(Exception ex)
        {
            if (ex is IOException)
            {
                // The two HResult codes below are the ones this method reports as the file being
                // open in another program; other IOExceptions fall through.
                int codigo = ex.HResult;
                if (codigo == unchecked((int)0x80070020) || codigo == unchecked((int)0x80070021))
                    return "está aberto em outro programa. Feche e tente de novo.";
            }
            if (ex is UnauthorizedAccessException) return "o Windows não deu permissão para mover.";
            if (ex is PathTooLongException) return "o caminho ficou longo demais.";
            if (ex is FileNotFoundException || ex is DirectoryNotFoundException) return "não foi encontrado (foi movido ou apagado?).";
            // Any other exception is shown with its own message.
            return ex.Message;
        }
    }
}

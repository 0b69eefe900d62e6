/*
 * Defines the categories used by the by-type mode, each a folder name plus a free-form extension
 * list. They are kept in categorias.txt under Locais.PastaDados as lines "Name = ext, ext".
 * Carregar falls back to the built-in Padrao list when the file is missing, unreadable or holds no
 * valid line. Salvar rewrites the file with normalized extensions, so Carregar can read it back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace OrganizadorDeArquivos
{
    public class Categoria
    {
        public string Nome { get; set; }
        public string Extensoes { get; set; }          // como digitadas: "pdf, png, jpg"

        public Categoria() { }

        public Categoria(string nome, string extensoes)
        {
            Nome = nome;
            Extensoes = extensoes;
        }

        // Normalizadas: minúsculas, sem ponto, sem repetição
        public IEnumerable<string> ListaExtensoes()
        {
            string bruto = Extensoes ?? "";
            var lista = new List<string>();
            foreach (string parte in bruto.Split(new char[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Strips a leading "*" and then "." so "*.PDF", ".pdf" and "PDF" all become "pdf".
                // The split on commas, semicolons and spaces drops empty pieces, and a repeated
                // extension keeps its first position.
                string e = parte.Trim().TrimStart('*').TrimStart('.').ToLowerInvariant();
                if (e.Length > 0 && !lista.Contains(e)) lista.Add(e);
            }
            return lista;
        }
    }

    public static class Categorias
    {
        private static string Arquivo
        {
            get { return Path.Combine(Locais.PastaDados, "categorias.txt"); }
        }

        /// <summary>
        /// Built fresh on each call, so callers may change the returned list. When two categories
        /// share an extension Planejador keeps the first, so the order here matters.
        /// </summary>
        public static List<Categoria> Padrao()
        {
            return new List<Categoria>
            {
                new Categoria("Programas",       "exe, msi, msix, appx, appxbundle, lnk, appref-ms, bat, cmd"),
                new Categoria("Projetos BIM e CAD","rvt, rte, rfa, rft, dwg, dxf, dwt, dws, ifc, nwd, nwc, nwf, skp, 3dm, dgn, pln"),
                new Categoria("PDFs",            "pdf"),
                new Categoria("Documentos",      "doc, docx, docm, odt, rtf, txt, md"),
                new Categoria("Planilhas",       "xls, xlsx, xlsm, xlsb, csv, ods"),
                new Categoria("Apresentações",   "ppt, pptx, pps, ppsx, odp"),
                new Categoria("Imagens",         "jpg, jpeg, png, gif, bmp, webp, heic, tif, tiff, svg, ico, psd, raw, cr2, nef"),
                new Categoria("Vídeos",          "mp4, mkv, avi, mov, wmv, flv, webm, m4v, mpg, mpeg"),
                new Categoria("Músicas e Áudios","mp3, wav, flac, aac, ogg, m4a, wma, opus"),
                new Categoria("Compactados",     "zip, rar, 7z, tar, gz, bz2, xz, iso"),
                new Categoria("Atalhos de Sites","url, website, webloc"),
                new Categoria("E-mails",         "eml, msg"),
                new Categoria("Fontes",          "ttf, otf, woff, woff2"),
                new Categoria("Códigos e Scripts","py, js, ts, html, htm, css, json, xml, java, c, cpp, cs, ps1, sh, sql, ini, cfg, yaml, yml")
            };
        }

        public static List<Categoria> Carregar()
        {
            try
            {
                // O arquivo é editável à mão; se não houver nenhuma categoria válida, vale o padrão.
                if (File.Exists(Arquivo))
                {
                    List<Categoria> lista = new List<Categoria>();
                    foreach (string linha in File.ReadAllLines(Arquivo, Encoding.UTF8))
                    {
                        string l = linha.Trim();
                        if (l.Length == 0 || l.StartsWith("#")) continue;
                        // Only the first '=' splits, and a name is required before it, so "=pdf"
                        // or a line without '=' is skipped rather than failing the load.
                        int igual = l.IndexOf('=');
                        if (igual > 0)
                            lista.Add(new Categoria(l.Substring(0, igual).Trim(), l.Substring(igual + 1).Trim()));
                    }
                    if (lista.Count > 0) return lista;
                }
            }
            catch (Exception) { }
            return Padrao();
        }

        // Grava no formato que o Carregar lê
        public static void Salvar(IEnumerable<Categoria> lista)
        {
            StringBuilder txt = new StringBuilder();
            txt.AppendLine("# SELSATIX Organiza - categorias do modo \"Por tipo de arquivo\"");
            txt.AppendLine("# Cada linha: Nome da pasta = extensões separadas por vírgula");
            foreach (Categoria c in lista)
                txt.AppendLine(c.Nome.Trim() + " = " + string.Join(", ", c.ListaExtensoes()));
            // Written with a byte-order mark, which the UTF-8 read in Carregar accepts; unlike the
            // loader, any write error reaches the caller.
            File.WriteAllText(Arquivo, txt.ToString(), new UTF8Encoding(true));
        }
    }
}

/*
 * Loads and saves the user's settings as key=value lines in config.txt under Locais.PastaDados.
 * Carregar starts from built-in defaults, so a missing, unreadable or partly invalid file still
 * yields a usable Configuracao. Salvar writes the same four keys that Carregar reads.
 */
using System;
using System.IO;

namespace OrganizadorDeArquivos
{
    public class Configuracao
    {
        /// <summary>
        /// Holds a path or a name such as the default "desktop"; Locais.Resolver accepts either
        /// form.
        /// </summary>
        public string Pasta { get; set; }
        public Modo Modo { get; set; }
        public bool IncluirPastas { get; set; }
        public bool SemCategoriaParaOutros { get; set; }

        private static string Arquivo
        {
            get { return Path.Combine(Locais.PastaDados, "config.txt"); }
        }

        public static Configuracao Carregar()
        {
            Configuracao cfg = new Configuracao
            {
                Pasta = "desktop",
                Modo = Modo.Tipo,
                IncluirPastas = false,
                SemCategoriaParaOutros = true
            };
            try
            {
                if (!File.Exists(Arquivo)) return cfg;
                foreach (string linha in File.ReadAllLines(Arquivo, System.Text.Encoding.UTF8))
                {
                    // Splits at the first '=', so "pasta=D:\a=b" keeps "D:\a=b" as the value.
                    // Lines with no '=', or with '=' as the first character, are skipped. Keys
                    // match case-sensitively, unknown keys are ignored, and only "1" turns a flag
                    // on.
                    int igual = linha.IndexOf('=');
                    if (igual <= 0) continue;
                    string chave = linha.Substring(0, igual).Trim();
                    string valor = linha.Substring(igual + 1).Trim();
                    if (chave == "pasta") cfg.Pasta = valor;
                    else if (chave == "modo")
                    {
                        Modo m;
                        // TryParse also accepts numbers, so IsDefined is needed to reject a value
                        // like "99" that names no Modo member; a rejected value keeps the default.
                        if (Enum.TryParse(valor, true, out m) && Enum.IsDefined(typeof(Modo), m))
                            cfg.Modo = m;
                    }
                    else if (chave == "incluirPastas") cfg.IncluirPastas = valor == "1";
                    else if (chave == "outros") cfg.SemCategoriaParaOutros = valor == "1";
                }
            }
            catch (Exception) { }
            return cfg;
        }

        public void Salvar()
        {
            try
            {
                File.WriteAllLines(Arquivo, new string[]
                {
                    "pasta="    + Pasta,
                    "modo="     + Modo,
                    "incluirPastas=" + (IncluirPastas ? "1" : "0"),
                    "outros="   + (SemCategoriaParaOutros ? "1" : "0")
                }, new System.Text.UTF8Encoding(false));
            }
            catch (Exception) { }
        }
    }
}

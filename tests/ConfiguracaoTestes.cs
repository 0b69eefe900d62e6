/*
 * Checks how Configuracao and Categorias are saved to text files in Locais.PastaDados and read
 * back, and how they fall back to defaults. It also checks the private rule that
 * EditorDeCategorias uses to reject a category list. Each test writes through Salvar or through
 * raw File.WriteAllLines and reads back through Carregar, so the lines written here fix the file
 * format.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace OrganizadorDeArquivos.Testes
{
    public class ConfiguracaoTestes : Temporaria
    {
        /// <summary>
        /// Packs the four settings into one array in a fixed order (Pasta, Modo, IncluirPastas,
        /// SemCategoriaParaOutros), so one Assert.Equal compares them all.
        /// </summary>
        static object[] Valores(Configuracao cfg) => new object[] { cfg.Pasta, cfg.Modo, cfg.IncluirPastas, cfg.SemCategoriaParaOutros };

        [Fact]
        public void ConfiguracaoSalvaVoltaIgual()
        {
            new Configuracao { Pasta = "downloads", Modo = Modo.Letra, IncluirPastas = true, SemCategoriaParaOutros = false }.Salvar();

            Configuracao cfg = Configuracao.Carregar();

            Assert.Equal(new object[] { "downloads", Modo.Letra, true, false }, Valores(cfg));
        }

        [Fact]
        public void ConfiguracaoSemArquivoOuComLixoFicaNoPadrao()
        {
            // Expects no config.txt to exist yet, so Carregar gives these defaults.
            Configuracao cfg = Configuracao.Carregar();
            Assert.Equal(new object[] { "desktop", Modo.Tipo, false, true }, Valores(cfg));

            // Each line is key = value. The pasta value is trimmed to "/dados/obra", modo=99 is
            // not accepted so Tipo stays, the unknown key cor is ignored, and "1" turns
            // incluirPastas on.
            File.WriteAllLines(Path.Combine(Locais.PastaDados, "config.txt"), new[] { "pasta =  /dados/obra ", "modo=99", "cor=azul", "incluirPastas = 1" });
            cfg = Configuracao.Carregar();
            Assert.Equal(new object[] { "/dados/obra", Modo.Tipo, true, true }, Valores(cfg));
        }

        [Fact]
        public void CategoriasSalvasVoltamComAsExtensoesArrumadas()
        {
            // Names are trimmed and extensions normalised: "*.PDF; .png png" becomes "pdf, png"
            // once case, the *. or . prefix, the separators and the repeated png are folded away.
            Categorias.Salvar(new[] { new Categoria(" Revit ", "rvt, rfa"), new Categoria("Imagens", "*.PDF; .png png") });

            List<Categoria> lista = Categorias.Carregar();

            Assert.Equal(new[] { "Revit = rvt, rfa", "Imagens = pdf, png" }, lista.Select(c => c.Nome + " = " + c.Extensoes));
        }

        [Fact]
        public void CategoriasPulamComentariosESemLinhaValidaVoltaOPadrao()
        {
            string arquivo = Path.Combine(Locais.PastaDados, "categorias.txt");
            // Lines starting with #, lines with an empty name and lines with no = are skipped.
            // When no valid line is left, Carregar returns Categorias.Padrao().
            File.WriteAllLines(arquivo, new[] { "# Fotos = jpg", "=sem nome", "só texto", "Fotos = jpg" });
            Assert.Equal("Fotos", Assert.Single(Categorias.Carregar()).Nome);

            File.WriteAllLines(arquivo, new[] { "# Fotos = jpg", "=sem nome", "só texto" });
            Assert.Equal(Categorias.Padrao().Select(c => c.Nome), Categorias.Carregar().Select(c => c.Nome));
        }

        [Fact]
        public void EditorRecusaListaVaziaENomesRuins()
        {
            // Validar is private and static, so it is reached by reflection. It returns null to
            // accept the list and a message to reject it.
            MethodInfo validar = typeof(EditorDeCategorias).GetMethod("Validar", BindingFlags.NonPublic | BindingFlags.Static);
            string Validar(params Categoria[] lista) => (string)validar.Invoke(null, new object[] { lista.ToList() });

            Assert.NotNull(Validar());
            Assert.NotNull(Validar(new Categoria("  ", "pdf")));
            Assert.NotNull(Validar(new Categoria("A=B", "pdf")));
            Assert.NotNull(Validar(new Categoria("Fotos.", "jpg")));
            // Names clash without regard to case, so FOTOS counts as a repeat of Fotos.
            Assert.NotNull(Validar(new Categoria("Fotos", "jpg"), new Categoria("FOTOS", "png")));
            var boa = new Categoria(" Fotos ", "jpg");
            Assert.Null(Validar(boa));
            // Accepting the list also trims the name on the Categoria object that was passed in.
            Assert.Equal("Fotos", boa.Nome);
        }
    }
}

/*
 * Checks the wording helpers in Textos and the path helpers in Locais with fixed inputs. Itens
 * builds the entries p1 to pn used in lists and error messages.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace OrganizadorDeArquivos.Testes
{
    public class TextosTestes : Temporaria
    {
        static List<string> Itens(int n) => Enumerable.Range(1, n).Select(i => "p" + i).ToList();

        [Fact]
        public void PluralEListas()
        {
            Assert.Equal("0 itens", Textos.Plural(0, "item", "itens"));
            Assert.Equal("1 item", Textos.Plural(1, "item", "itens"));
            // With a limit of 6, seven items are all listed but eight show six plus "e mais 2", so
            // a single extra item is listed rather than summarised.
            Assert.Equal("p1, p2, p3, p4, p5, p6, p7", Textos.Lista(Itens(7), 6));
            Assert.Equal("p1, p2, p3, p4, p5, p6 e mais 2", Textos.Lista(Itens(8), 6));
        }

        [Fact]
        public void TituloSemNadaMovidoOuComErros()
        {
            var r = new Resultado();
            r.Erros.Add("a.txt: x");
            // Errors with nothing moved give the failure title. Once one item has moved, the title
            // becomes partial success.
            Assert.Equal("Não foi possível organizar", Textos.TituloOrganizacao(r, "pasta"));
            r.Movidos = 1;
            Assert.Equal("Quase tudo organizado em \"pasta\"", Textos.TituloOrganizacao(r, "pasta"));
        }

        [Fact]
        public void ErrosPassandoDeOitoSaoResumidos()
        {
            var sb = new StringBuilder("Feito.");
            Textos.AdicionarErros(sb, Itens(9), "Não consegui mover");

            // A blank line and a count of all 9 come first, then only eight bullets, and the rest
            // are counted.
            Assert.Equal("Feito.\n\nNão consegui mover 9 itens:\n• p1\n• p2\n• p3\n• p4\n• p5\n• p6\n• p7\n• p8\n• ... e mais 1", sb.ToString());
        }

        [Fact]
        public void LocaisResolvemEncurtamEComparam()
        {
            // Blank input resolves to null, known folder names match regardless of case, and any
            // other text comes back unchanged.
            Assert.Null(Locais.Resolver(" "));
            Assert.Equal(Locais.AreaDeTrabalho, Locais.Resolver("Desktop"));
            Assert.Equal(Locais.Downloads, Locais.Resolver("DOWNLOADS"));
            Assert.Equal("obra", Locais.Resolver("obra"));

            Assert.Equal(@"D:\Obras\planta.dwg", Locais.CaminhoCurto(@"D:\Obras\planta.dwg"));
            string curto = Locais.CaminhoCurto(@"D:\Arquivos\Clientes\Obras\Projeto\planta.dwg");
            // A path with one folder stays whole. The longer one keeps its last folder and file
            // after an ellipsis and drops the middle.
            Assert.EndsWith(@"\…\Projeto\planta.dwg", curto);
            Assert.DoesNotContain("Clientes", curto);

            // Mesma ignores a trailing separator and letter case, and null matches nothing.
            Assert.True(Locais.Mesma(Path.Combine(Raiz, @"Dados\"), Path.Combine(Raiz, "dados")));
            Assert.False(Locais.Mesma(null, Raiz));
            Assert.False(Locais.Mesma(Path.Combine(Raiz, "a"), Path.Combine(Raiz, "b")));
        }
    }
}

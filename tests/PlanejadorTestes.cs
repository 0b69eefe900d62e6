/*
 * Checks the plan that Planejador.Planejar builds before anything moves. Mover pairs each item
 * with its destination folder, and Ficam lists the items that stay, each with a reason from
 * Planejador's Fica constants. The tests create real files and folders and compare dictionaries
 * keyed by name, so item order does not matter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace OrganizadorDeArquivos.Testes
{
    public class PlanejadorTestes : Temporaria
    {
        static Dictionary<string, string> Destinos(Plano p) => p.Mover.ToDictionary(i => i.Nome, i => i.Destino);
        static Dictionary<string, string> Motivos(Plano p) => p.Ficam.ToDictionary(i => i.Nome, i => i.Motivo);

        [Fact]
        public void PreviaPorTipoDizOQueVaiEOQueFica()
        {
            string pasta = Pasta("pasta");
            // foto.JPG still lands in Imagens, so extensions match regardless of case.
            foreach (string nome in new[] { "relatorio.pdf", "foto.JPG", "contas.xlsx", "coisa.xyz", "aberto.tmp" }) Arquivo(pasta, nome);
            Pasta("pasta/Projetos");

            // With no config file, Carregar's defaults apply: folders stay with FicaPasta and the
            // unknown .xyz goes to Outros.
            Plano plano = Planejador.Planejar(pasta, Configuracao.Carregar(), Categorias.Padrao());

            Assert.Equal(new Dictionary<string, string> { { "coisa.xyz", "Outros" }, { "contas.xlsx", "Planilhas" }, { "foto.JPG", "Imagens" }, { "relatorio.pdf", "PDFs" } }, Destinos(plano));
            Assert.Equal(new Dictionary<string, string> { { "aberto.tmp", Planejador.FicaTemporario }, { "Projetos", Planejador.FicaPasta } }, Motivos(plano));
        }

        /// <summary>
        /// In Extensao mode only the last extension counts, so copia.tar.gz gives Arquivos GZ. A
        /// name with no extension goes to Sem extensão, and the long and hyphenated extensions go
        /// to Outros. In Tamanho mode, 1 &lt;&lt; 20 = 1,048,576 bytes is still Pequenos and one
        /// more byte is Médios, so the limit is inclusive. A null destination stands for the
        /// TudoJunto folder.
        /// </summary>
        [Theory]
        [InlineData(Modo.Extensao, "atalho.lnk", 1, "Atalhos")]
        [InlineData(Modo.Extensao, "LEIAME", 1, "Sem extensão")]
        [InlineData(Modo.Extensao, "copia.abcdefghijk", 1, "Outros")]
        [InlineData(Modo.Extensao, "app.appref-ms", 1, "Outros")]
        [InlineData(Modo.Extensao, "copia.tar.gz", 1, "Arquivos GZ")]
        [InlineData(Modo.Data, "marco.txt", 1, "2024-03 Março")]
        [InlineData(Modo.Tamanho, "um.bin", 1 << 20, "Pequenos (até 1 MB)")]
        [InlineData(Modo.Tamanho, "mais.bin", (1 << 20) + 1, "Médios (1 a 50 MB)")]
        [InlineData(Modo.Letra, "Álbum.txt", 1, "Letra A")]
        [InlineData(Modo.Letra, "3d.txt", 1, "Números 0-9")]
        [InlineData(Modo.Letra, "_x.txt", 1, "Símbolos")]
        [InlineData(Modo.TudoJunto, "x.txt", 1, null)]
        public void CadaModoDaONomeDaPasta(Modo modo, string nome, int bytes, string destino)
        {
            string pasta = Pasta("pasta");
            // Arquivo returns the new file's path. Setting its last write time is what gives the
            // Data case its year-month folder.
            File.SetLastWriteTime(Arquivo(pasta, nome, bytes), new DateTime(2024, 3, 10));

            Plano plano = Planejador.Planejar(pasta, new Configuracao { Modo = modo }, Categorias.Padrao());

            // The TudoJunto folder is "Arrumado em " followed by the current date in dd-MM-yyyy
            // format.
            Assert.Equal(destino ?? "Arrumado em " + DateTime.Now.ToString("dd-MM-yyyy"), Assert.Single(plano.Mover).Destino);
        }

        [Fact]
        public void MotivosParaFicarEOcultosDeFora()
        {
            string pasta = Pasta("pasta");
            // .oculto.txt is expected in neither dictionary, so the plan leaves it out altogether.
            foreach (string nome in new[] { "~$carta.docx", "video.crdownload", "coisa.xyz", ".oculto.txt" }) Arquivo(pasta, nome);
            // Folders named like a category or like a Data-mode month count as already organised
            // and stay; Projetos does not.
            foreach (string nome in new[] { "PDFs", "Atalhos", "2024-03 Março", "Projetos" }) Pasta("pasta/" + nome);

            // With SemCategoriaParaOutros false, coisa.xyz stays with FicaSemCategoria instead of
            // going to Outros. With IncluirPastas true, Projetos goes to Pastas.
            var cfg = new Configuracao { Modo = Modo.Tipo, IncluirPastas = true, SemCategoriaParaOutros = false };
            Plano plano = Planejador.Planejar(pasta, cfg, Categorias.Padrao());

            Assert.Equal(new Dictionary<string, string> { { "Projetos", "Pastas" } }, Destinos(plano));
            Assert.Equal(new Dictionary<string, string>
            {
                { "~$carta.docx", Planejador.FicaTemporario }, { "video.crdownload", Planejador.FicaBaixando },
                { "coisa.xyz", Planejador.FicaSemCategoria }, { "PDFs", Planejador.FicaJaOrganizada },
                { "Atalhos", Planejador.FicaJaOrganizada }, { "2024-03 Março", Planejador.FicaJaOrganizada }
            }, Motivos(plano));
        }

        [Fact]
        public void ExtensaoRepetidaFicaComACategoriaDeCima()
        {
            string pasta = Pasta("pasta");
            Arquivo(pasta, "nota.txt");
            // Both categories claim txt, and the one earlier in the list wins.
            var categorias = new List<Categoria> { new Categoria("Notas", "txt"), new Categoria("Textos", "txt, md") };

            Plano plano = Planejador.Planejar(pasta, new Configuracao(), categorias);

            Assert.Equal("Notas", Assert.Single(plano.Mover).Destino);
        }

        [Fact]
        public void AreaDeTrabalhoMostraOsAtalhosPublicosQueFicam()
        {
            // When the user's desktop is planned, a shortcut on the public desktop is reported in
            // Ficam with FicaPublico but is never moved.
            Arquivo(Locais.AreaDeTrabalhoPublica, "Navegador.lnk");
            Arquivo(Locais.AreaDeTrabalho, "nota.txt");

            Plano plano = Planejador.Planejar(Locais.AreaDeTrabalho, new Configuracao(), Categorias.Padrao());

            Assert.Equal("Documentos", Assert.Single(plano.Mover).Destino);
            Assert.Equal(new Dictionary<string, string> { { "Navegador.lnk", Planejador.FicaPublico } }, Motivos(plano));
        }
    }
}

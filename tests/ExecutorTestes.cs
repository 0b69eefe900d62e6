/*
 * Runs Executor end to end on real files. Planejador builds a Plano from a folder, Organizar moves
 * its items and writes a history file under Locais.PastaHistorico, and Desfazer reads that record
 * to send the items back. Ultima supplies the newest record, so each undo test needs Organizar to
 * have run earlier in the same test. Some tests build Plano objects by hand to force missing
 * sources and blocked returns.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace OrganizadorDeArquivos.Testes
{
    public class ExecutorTestes : Temporaria
    {
        /// <summary>
        /// Creates four files: three have known categories, and the .tmp file is one the plan
        /// leaves in place.
        /// </summary>
        string PastaComArquivos()
        {
            string pasta = Pasta("pasta");
            foreach (string nome in new[] { "relatorio.pdf", "foto.jpg", "contas.xlsx", "aberto.tmp" }) Arquivo(pasta, nome);
            return pasta;
        }

        /// <summary>
        /// Always uses the built-in categories. When no Configuracao is passed, it uses a new one
        /// with its initial values.
        /// </summary>
        static Plano Planejar(string pasta, Configuracao cfg = null) =>
            Planejador.Planejar(pasta, cfg ?? new Configuracao(), Categorias.Padrao());

        [Fact]
        public void OrganizarMoveEGravaOHistorico()
        {
            string pasta = PastaComArquivos();

            Resultado r = Executor.Organizar(Planejar(pasta));

            Assert.True(File.Exists(Path.Combine(pasta, "PDFs", "relatorio.pdf")));
            Assert.True(File.Exists(Path.Combine(pasta, "Imagens", "foto.jpg")));
            Assert.True(File.Exists(Path.Combine(pasta, "Planilhas", "contas.xlsx")));
            // The .tmp file is still where it was.
            Assert.True(File.Exists(Path.Combine(pasta, "aberto.tmp")));
            Assert.Equal(Locais.PastaHistorico, Path.GetDirectoryName(r.Historico));
            // The history holds one tab-separated line starting with MOVEU for each moved item, so
            // 3 here.
            Assert.Equal(3, File.ReadAllLines(r.Historico).Count(l => l.StartsWith("MOVEU\t")));
            Assert.Equal(3, r.Movidos);
            Assert.Equal("Pronto! A pasta \"pasta\" foi organizada.", Textos.TituloOrganizacao(r, "pasta"));
            Assert.StartsWith("3 itens foram guardados em 3 pastas dentro de \"pasta\": Planilhas, Imagens, PDFs.", Textos.ResumoOrganizacao(r, "pasta"));
        }

        [Fact]
        public void DesfazerDevolveTudoETiraAsPastasCriadas()
        {
            string pasta = PastaComArquivos();
            Executor.Organizar(Planejar(pasta));

            RegistroHistorico ultima = Executor.Ultima();
            Assert.Equal(pasta, ultima.Raiz);
            Assert.Equal(3, ultima.Quantidade);
            Resultado r = Executor.Desfazer(ultima);

            Assert.Equal(3, r.Movidos);
            Assert.Empty(r.Erros);
            Assert.Equal(new[] { "aberto.tmp", "contas.xlsx", "foto.jpg", "relatorio.pdf" },
                Directory.GetFileSystemEntries(pasta).Select(Path.GetFileName).OrderBy(n => n));
            // After an undo, that record is no longer returned as the latest.
            Assert.Null(Executor.Ultima());
        }

        [Fact]
        public void NomeOcupadoGanhaUmNumero()
        {
            string pasta = Pasta("pasta");
            Arquivo(pasta, "nota.txt");
            Arquivo(Pasta("pasta/Documentos"), "nota.txt");
            Pasta("pasta/fotos.antigas");
            Pasta("pasta/Pastas/fotos.antigas");

            Executor.Organizar(Planejar(pasta, new Configuracao { IncluirPastas = true }));

            // Documentos already holds a nota.txt, so the incoming file becomes "nota (2).txt",
            // with the number placed before the extension.
            Assert.True(File.Exists(Path.Combine(pasta, "Documentos", "nota (2).txt")));
            // For a folder the number goes after the whole name, dot included, giving
            // "fotos.antigas (2)".
            Assert.True(Directory.Exists(Path.Combine(pasta, "Pastas", "fotos.antigas (2)")));
        }

        [Fact]
        public void ItemQueNaoMoveDaErroENaoDeixaPastaNemRegistro()
        {
            string pasta = Pasta("pasta");
            var bom = new ItemPlano { Caminho = Arquivo(pasta, "nota.txt"), Nome = "nota.txt", Destino = "Documentos" };
            var sumiu = new ItemPlano { Caminho = Path.Combine(pasta, "sumiu.pdf"), Nome = "sumiu.pdf", Destino = "PDFs" };

            Resultado r = Executor.Organizar(new Plano { Raiz = pasta, Mover = { bom, sumiu } });

            // The missing source counts as an error, not a move, and its destination folder PDFs
            // is never created.
            Assert.Equal(1, r.Movidos);
            Assert.Equal("sumiu.pdf: não foi encontrado (foi movido ou apagado?).", Assert.Single(r.Erros));
            Assert.False(Directory.Exists(Path.Combine(pasta, "PDFs")));
            Assert.Single(File.ReadAllLines(r.Historico), l => l.StartsWith("MOVEU\t"));

            // After the first record is deleted, the empty history folder shows that a run with no
            // successful move writes no file and returns null for Historico.
            File.Delete(r.Historico);
            r = Executor.Organizar(new Plano { Raiz = pasta, Mover = { sumiu } });
            Assert.Null(r.Historico);
            Assert.Empty(Directory.GetFiles(Locais.PastaHistorico));
        }

        [Fact]
        public void DesfazerComFalhasReescreveOHistoricoSoComAsQueFaltam()
        {
            string pasta = Pasta("pasta"), outra = Pasta("outra");
            var daqui = new ItemPlano { Caminho = Arquivo(pasta, "nota.txt"), Nome = "nota.txt", Destino = "Documentos" };
            var dali = new ItemPlano { Caminho = Arquivo(outra, "carta.txt"), Nome = "carta.txt", Destino = "Documentos" };
            // carta.txt comes from a folder outside Raiz, so a plan's sources need not sit under
            // its root.
            Resultado r = Executor.Organizar(new Plano { Raiz = pasta, Mover = { daqui, dali } });
            // A nota some; no lugar da pasta de onde a carta veio, agora há um arquivo.
            File.Delete(Path.Combine(pasta, "Documentos", "nota.txt"));
            Directory.Delete(outra);
            File.WriteAllText(outra, "");

            Resultado volta = Executor.Desfazer(Executor.Ultima());

            // Neither item can go back: nota.txt is gone, and the folder carta.txt came from is
            // now a file.
            Assert.Equal(0, volta.Movidos);
            Assert.Equal(2, volta.Erros.Count);
            Assert.Contains("nota.txt: não foi encontrado (foi movido ou apagado?).", volta.Erros);
            string[] linhas = File.ReadAllLines(r.Historico);
            // The history is rewritten with its RAIZ and PASTA lines but keeps only the MOVEU line
            // for carta.txt, the item still waiting to go back.
            Assert.Equal(new[] { "RAIZ", "PASTA", "MOVEU" }, linhas.Select(l => l.Split('\t')[0]));
            Assert.EndsWith("carta.txt", linhas[2]);
        }
    }
}

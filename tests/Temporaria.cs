using System;
using System.IO;
using Xunit;

// Locais guarda as pastas em propriedades estáticas: um teste de cada vez.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OrganizadorDeArquivos.Testes
{
    /// <summary>Cada teste ganha uma pasta temporária só sua, com os dados, a Área de Trabalho e os Downloads dentro dela.</summary>
    public abstract class Temporaria : IDisposable
    {
        protected readonly string Raiz = Path.Combine(Path.GetTempPath(), "organiza-" + Guid.NewGuid().ToString("N"));

        protected Temporaria()
        {
            Locais.PastaDadosPersonalizada = Pasta("dados");
            Locais.AreaDeTrabalhoPersonalizada = Pasta("desktop");
            Locais.AreaDeTrabalhoPublicaPersonalizada = Pasta("publica");
            Locais.DownloadsPersonalizada = Pasta("downloads");
        }

        protected string Pasta(string nome)
        {
            string caminho = Path.Combine(Raiz, nome);
            Directory.CreateDirectory(caminho);
            return caminho;
        }

        protected string Arquivo(string pasta, string nome, int bytes = 1)
        {
            string caminho = Path.Combine(pasta, nome);
            File.WriteAllBytes(caminho, new byte[bytes]);
            return caminho;
        }

        public virtual void Dispose()
        {
            Directory.Delete(Raiz, true);
        }
    }
}

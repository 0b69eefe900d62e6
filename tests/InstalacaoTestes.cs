using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace OrganizadorDeArquivos.Testes
{
    public class InstalacaoTestes
    {
        [Fact]
        public void InstaladorLevaOProgramaDentro()
        {
            // O Location do próprio teste pode ser uma cópia-sombra; a pasta de saída é a base.
            string pasta = AppDomain.CurrentDomain.BaseDirectory;
            Assembly instalador = Assembly.LoadFrom(Path.Combine(pasta, "SELSATIX Organiza Instalador.exe"));
            using (var carga = (Stream)instalador.GetType("OrganizadorDeArquivos.Instalador").GetMethod("Carga").Invoke(null, null))
            using (var copia = new MemoryStream())
            {
                carga.CopyTo(copia);
                Assert.Equal(File.ReadAllBytes(Path.Combine(pasta, "SELSATIX Organiza.exe")), copia.ToArray());
            }
        }
    }
}

/*
 * Tests installing, updating and removing the program for the current user, against the real
 * registry and files under the test folder. The constructor points XDG_DATA_HOME at a test folder.
 * Dispose restores that variable and deletes the Instalacao.Chave key, so every test leaves the
 * environment and registry as it found them. Private members are called through reflection.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using Xunit;

namespace OrganizadorDeArquivos.Testes
{
    public class InstalacaoTestes : Temporaria
    {
        /// <summary>
        /// Per-user Windows key whose values list programs started at logon.
        /// </summary>
        const string Run = @"Software\Microsoft\Windows\CurrentVersion\Run";
        /// <summary>
        /// Companion key that holds a binary value under the same names as Run, so removal has to
        /// clear both keys.
        /// </summary>
        const string RunAprovado = @"Software\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\Run";
        /// <summary>
        /// Field initialisers run before the constructor body replaces the variable, so this holds
        /// the earlier value, even null, for Dispose to put back.
        /// </summary>
        readonly string dadosAntes = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        // O Mono lê XDG_DATA_HOME a cada LocalApplicationData: Instalacao.Pasta fica na pasta do teste.
        public InstalacaoTestes() { Environment.SetEnvironmentVariable("XDG_DATA_HOME", Pasta("local")); }

        public override void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dadosAntes);
            // Passing false avoids an exception when the key was never created, as in tests that
            // do not install.
            Registry.CurrentUser.DeleteSubKeyTree(Instalacao.Chave, false);
            base.Dispose();
        }

        [Fact]
        public void InstaladorLevaOProgramaDentro()
        {
            // O Location do próprio teste pode ser uma cópia-sombra; a pasta de saída é a base.
            string pasta = AppDomain.CurrentDomain.BaseDirectory;
            // Loads the installer assembly from the output folder. Its public static Carga method
            // must return a stream whose bytes equal the program exe exactly.
            Assembly instalador = Assembly.LoadFrom(Path.Combine(pasta, "SELSATIX Organiza Instalador.exe"));
            using (var carga = (Stream)instalador.GetType("OrganizadorDeArquivos.Instalador").GetMethod("Carga").Invoke(null, null))
            using (var copia = new MemoryStream())
            {
                carga.CopyTo(copia);
                Assert.Equal(File.ReadAllBytes(Path.Combine(pasta, "SELSATIX Organiza.exe")), copia.ToArray());
            }
        }

        [Fact]
        public void InstalarEAtualizarEmSilencio()
        {
            byte[] programa = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SELSATIX Organiza.exe"));

            Instalacao.Instalar(new MemoryStream(programa), false, false, null);

            // The install folder must fall under Raiz, which shows the XDG_DATA_HOME redirect took
            // effect.
            Assert.StartsWith(Raiz, Instalacao.Pasta);
            Assert.Equal(programa, File.ReadAllBytes(Instalacao.Exe));
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(Instalacao.Chave))
            {
                Assert.Equal("SELSATIX Organiza", k.GetValue("DisplayName"));
                Assert.Equal(Marca.Versao, k.GetValue("DisplayVersion"));
                Assert.EndsWith(" --desinstalar", (string)k.GetValue("UninstallString"));
            }

            // A second install over the first acts as an update, and the folder must end up
            // holding only the exe, with no leftover file.
            Instalacao.Instalar(new MemoryStream(programa), false, false, null);
            Assert.Equal(new[] { Instalacao.NomeExe }, Directory.GetFiles(Instalacao.Pasta).Select(Path.GetFileName));
        }

        [Fact]
        public void DesinstalarTiraSoANossaEntradaDoInicio()
        {
            string exe = Path.Combine(Raiz, "SELSATIX Organiza.exe");
            // GUID suffixes make the value names unique so they cannot collide with real startup
            // entries.
            string nossa = "organiza-" + Guid.NewGuid().ToString("N"), outra = "outra-" + Guid.NewGuid().ToString("N");
            using (RegistryKey run = Registry.CurrentUser.CreateSubKey(Run))
            using (RegistryKey aprovado = Registry.CurrentUser.CreateSubKey(RunAprovado))
            {
                // Our entry quotes the exe path and adds an argument, so TirarDoInicio must find
                // the exe inside a full command line. The other entry points elsewhere and must
                // survive.
                run.SetValue(nossa, "\"" + exe + "\" /rapido");
                run.SetValue(outra, "\"/outro/programa.exe\"");
                aprovado.SetValue(nossa, new byte[] { 2 });
                aprovado.SetValue(outra, new byte[] { 2 });
            }
            try
            {
                typeof(Instalacao).GetMethod("TirarDoInicio", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { exe });

                using (RegistryKey run = Registry.CurrentUser.OpenSubKey(Run))
                using (RegistryKey aprovado = Registry.CurrentUser.OpenSubKey(RunAprovado))
                {
                    Assert.Null(run.GetValue(nossa));
                    Assert.Null(aprovado.GetValue(nossa));
                    Assert.NotNull(run.GetValue(outra));
                    Assert.NotNull(aprovado.GetValue(outra));
                }
            }
            finally
            {
                // Removes both names from both keys whatever happened. With false, DeleteValue
                // does not throw when a value is already gone.
                foreach (string chave in new[] { Run, RunAprovado })
                    using (RegistryKey k = Registry.CurrentUser.OpenSubKey(chave, true))
                        foreach (string nome in new[] { nossa, outra }) k.DeleteValue(nome, false);
            }
        }
    }
}

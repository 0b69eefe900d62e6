using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;

namespace OrganizadorDeArquivos
{
    /// <summary>
    /// Instalador e desinstalador, juntos no mesmo executável.
    /// Não depende de Windows Installer: o .NET Framework 4.x já vem no Windows 10/11.
    /// O programa instala só para quem está logado (em %LOCALAPPDATA%), sem pedir administrador.
    /// </summary>
    public static class Instalacao
    {
        public const string NomeExe = "SELSATIX Organiza.exe";
        public static readonly string[] ArquivosAtualizador = { "nl-atualiza.exe", "nl-versao.txt" };
        /// <summary>
        /// The key is under HKCU, so registering needs no admin rights and the entry shows only for
        /// this user.
        /// </summary>
        public const string Chave        = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\NLOrganiza";
        public const string Publicador   = "SELSATIX Engenharia";
        public const string Pagina       = "https://programa.example/SELSATIX-Organiza/";
        const string ChaveRun         = @"Software\Microsoft\Windows\CurrentVersion\Run";
        const string ChaveRunAprovado = @"Software\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\Run";
        public const string ProdutoAtualizador = "nl-organiza";

        // ---------------------------------------------------------------------------- caminhos

        static string AppDataLocal => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        public static string Pasta      => Path.Combine(AppDataLocal, "Programs", "SELSATIX Organiza");
        public static string Exe        => Path.Combine(Pasta, NomeExe);
        public static string PastaAntiga => Path.Combine(AppDataLocal, "Programs", "Organizador de Arquivos");
        public static string ExeAntigo   => Path.Combine(PastaAntiga, "Organizador de Arquivos.exe");
        public static string PastaCache => Path.Combine(AppDataLocal, @"Organizador de Arquivos", "fontes");

        public static string AtalhoMenu           => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "SELSATIX Organiza.lnk");
        public static string AtalhoAreaDeTrabalho => Path.Combine(Locais.AreaDeTrabalho, "SELSATIX Organiza.lnk");
        public static string AtalhoDownloads      => Path.Combine(Locais.Downloads, "SELSATIX Organiza.lnk");

        static bool AntigoEhNosso
        {
            // Confere pelo CompanyName do executável, não só pelo nome da pasta.
            get { try { return File.Exists(ExeAntigo) && FileVersionInfo.GetVersionInfo(ExeAntigo).CompanyName == Publicador; }
                  catch (Exception) { return false; } }
        }

        /// <summary>
        /// Either the current exe or a confirmed old install counts as installed. The installer
        /// uses this to tell a first install from an update.
        /// </summary>
        public static bool Instalado => File.Exists(Exe) || AntigoEhNosso;

        /// <summary>O ícone ainda aponta para o programa — o antigo, no caso de quem vem da v1.4.</summary>
        public static bool TemIcone(string lnk)
        {
            if (!File.Exists(lnk)) return false;
            string aponta = Atalhos.Alvo(lnk);
            // A shortcut to the old exe counts only while that exe is still ours.
            return Locais.Mesma(aponta, Exe) || (Locais.Mesma(aponta, ExeAntigo) && AntigoEhNosso);
        }

        // ---------------------------------------------------------------------------- instalar

        public static void Instalar(Stream programa, bool iconeAreaDeTrabalho, bool iconeDownloads,
                                    Action<string> progresso)
        {
            // Read before anything changes, because the old exe is deleted further down.
            bool eraDaV14 = AntigoEhNosso;

            Avisar(progresso, "Fechando o SELSATIX Organiza, se estiver aberto…");
            // Both copies must close, since their files are replaced or deleted below. Each gets
            // up to 8000 ms.
            if (!FecharAbertos(Exe, 8000) || (eraDaV14 && !FecharAbertos(ExeAntigo, 8000)))
                throw new InvalidOperationException("O SELSATIX Organiza está aberto e não fechou sozinho. Feche a janela dele e tente de novo.");

            Avisar(progresso, "Copiando o programa…");
            Directory.CreateDirectory(Pasta);

            // Restos de uma troca que não deu certo antes.
            foreach (string resto in Directory.GetFiles(Pasta, "*.velho"))
                Apagar(resto);

            string novo  = Exe + ".novo";
            // The process id in the name keeps two installers apart. Leftovers from earlier runs
            // were removed just above.
            string velho = Exe + "." + Process.GetCurrentProcess().Id + ".velho";
            // The new exe is written in full under a temporary name first, so a failed copy never
            // leaves a truncated exe in place.
            using (var fora = File.Create(novo))
                programa.CopyTo(fora);

            // Tira o executável que está aí e põe o novo; se algo segurar a troca
            // (o explorador lendo o ícone, um instante de antivírus), tenta de novo algumas vezes.
            Exception falhou = null;
            // Up to 30 attempts with 300 ms pauses, about 9 seconds in all.
            for (int tentativa = 0; tentativa < 30; tentativa++)
            {
                try
                {
                    if (File.Exists(Exe)) File.Move(Exe, velho);
                    File.Move(novo, Exe);
                    // Cleared on success, so a failure from an earlier attempt is not reported.
                    falhou = null;
                }
                catch (Exception e)
                {
                    falhou = e;
                    // O original pode ter saído sem o novo ter chegado. Traz o original de volta.
                    if (!File.Exists(Exe) && File.Exists(velho))
                    {
                        // If this restore also fails, the next attempt finds no exe and simply
                        // moves the new one in.
                        try { File.Move(velho, Exe); } catch (Exception) { }
                    }
                    Thread.Sleep(300);
                    continue;
                }
                break;
            }
            if (falhou != null)
            {
                // The temporary copy is removed so the next install starts fresh.
                Apagar(novo);
                throw new IOException("Não consegui trocar o programa (ele ainda está aberto?). " +
                                      falhou.Message, falhou);
            }

            // Apaga o exe que saiu (se o Windows ainda o segurar, a próxima instalação o apaga).
            Apagar(velho);

            // O atualizador mora aqui e é ele quem avisa de versão nova.
            // Sem isto não há atualização nenhuma.
            try { GravarAtualizador(Pasta); } catch (Exception e) { Anotar(e); }

            Avisar(progresso, "Registrando no Windows…");
            // Registrar reads the size of the installed exe, so it must come after the swap.
            Registrar();

            Avisar(progresso, "Criando os ícones…");
            if (eraDaV14)
            {
                // Antes de apagar o antigo: os ícones passam a abrir o programa novo, no mesmo
                // lugar em que ficaram.
                foreach (string lnk in AtalhosDe(ExeAntigo))
                    try { Atalhos.Redirecionar(lnk, Exe); } catch (Exception e) { Anotar(e); }
                Apagar(ExeAntigo);
                // Without the recursive flag this removes the folder only when empty. Anything
                // else left there stays.
                try { Directory.Delete(PastaAntiga); } catch (Exception) { }
            }
            // The Start-menu shortcut is always created. Desktop and Downloads shortcuts are
            // created or removed per choice, and their arguments pick the folder.
            Icone(AtalhoMenu,           true,                 "",             "Organiza a Área de Trabalho e a pasta Downloads em pastas");
            Icone(AtalhoAreaDeTrabalho, iconeAreaDeTrabalho,  "/pasta desktop", "Organiza a Área de Trabalho em pastas");
            Icone(AtalhoDownloads,      iconeDownloads,       "/pasta downloads", "Organiza a pasta Downloads em pastas");
        }

        static void Icone(string lnk, bool quer, string argumentos, string descricao)
        {
            try
            {
                if (quer)
                {
                    // Skipped when the shortcut's folder does not exist.
                    if (Directory.Exists(Path.GetDirectoryName(lnk)))
                        Atalhos.Criar(lnk, Exe, argumentos, descricao);
                }
                else if (TemIcone(lnk))
                {
                    Apagar(lnk);
                }
            }
            catch (Exception e) { Anotar(e); }
        }

        /// <summary>Anota o erro onde dá para achar, para suporte. Nunca lança.</summary>
        public static void Anotar(Exception ex)
        {
            try { File.AppendAllText(Path.Combine(Locais.PastaDados, "erros.log"),
                  DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  SELSATIX Organiza " + Marca.Versao + "\r\n" + ex + "\r\n\r\n"); }
            catch (Exception) { }
        }

        // --------------------------------------------------------------------------- registro

        static void Registrar()
        {
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(Chave))
            {
                k.SetValue("DisplayName",         "SELSATIX Organiza");
                k.SetValue("DisplayVersion",      Marca.Versao);
                k.SetValue("Publisher",           Publicador);
                // ",0" selects the first icon inside the exe.
                k.SetValue("DisplayIcon",         Exe + ",0");
                k.SetValue("InstallLocation",     Pasta);
                k.SetValue("UninstallString",     "\"" + Exe + "\" --desinstalar");
                k.SetValue("QuietUninstallString","\"" + Exe + "\" --desinstalar --quiet");
                k.SetValue("URLInfoAbout",        Pagina);
                k.SetValue("HelpLink",            Pagina);
                // These hide the modify and repair actions in Programs and Features, leaving only
                // uninstall.
                k.SetValue("NoModify",            1, RegistryValueKind.DWord);
                k.SetValue("NoRepair",            1, RegistryValueKind.DWord);
                // The size is in KB, and a file under 1 KB still reports 1. For example, 2,500,000
                // bytes gives 2441.
                k.SetValue("EstimatedSize",       (int)Math.Max(1, new FileInfo(Exe).Length / 1024), RegistryValueKind.DWord);
                k.SetValue("InstallDate",         DateTime.Now.ToString("yyyyMMdd"));
                k.SetValue("Comments",            "Organiza a Área de Trabalho e a pasta Downloads em pastas, com prévia e desfazer");
            }
        }

        /// <summary>
        /// Grava o atualizador (e o <c>nl-versao.txt</c> que diz o que está instalado),
        /// a partir dos recursos embutidos neste executável.
        /// </summary>
        public static void GravarAtualizador(string pasta)
        {
            Assembly assem = typeof(Instalacao).Assembly;
            // One suffix per call, so every file set aside in this run shares it.
            string sobra = ".antigo-" + DateTime.Now.ToString("yyyyMMddHHmmss");

            foreach (string nome in ArquivosAtualizador)
            {
                // Sem o recurso no pacote, o programa segue funcionando, só sem atualizações.
                using (Stream res = assem.GetManifestResourceStream(nome))
                {
                    if (res == null) continue;

                    string dest = Path.Combine(pasta, nome), tmp = dest + ".novo";
                    using (var fora = File.Create(tmp)) res.CopyTo(fora);

                    // Coloca no lugar do que já existe. Se não der para apagar o que está
                    // (o atualizador rodando, por exemplo), renomeia-o; as sobras saem no fim.
                    try
                    {
                        if (File.Exists(dest))
                        {
                            try { File.Delete(dest); }
                            catch (Exception) { File.Move(dest, dest + sobra); }
                        }
                        File.Move(tmp, dest);
                    }
                    catch (Exception)
                    {
                        // The temporary copy is removed before rethrowing. Files already replaced
                        // in earlier iterations stay replaced.
                        Apagar(tmp);
                        throw;
                    }
                }
            }
            // Set-aside copies still in use are left for a later call.
            try { foreach (string v in Directory.GetFiles(pasta, "*.antigo-*")) Apagar(v); }
            catch (Exception) { }
        }

        /// <summary>Tira o atualizador daqui e o estado que ele deixou na sua pasta à parte.</summary>
        static void RemoverAtualizador(string pasta)
        {
            // The updater is stopped first so its file can be deleted.
            foreach (Process p in Abertos(Path.Combine(pasta, ArquivosAtualizador[0])))
            {
                try { p.Kill(); p.WaitForExit(3000); } catch (Exception) { }
            }
            foreach (string nome in ArquivosAtualizador) Apagar(Path.Combine(pasta, nome));
            try { foreach (string v in Directory.GetFiles(pasta, "*.antigo-*")) Apagar(v); }
            catch (Exception) { }

            // O que o atualizador guardou sobre este produto, se tiver ficado para trás.
            foreach (Environment.SpecialFolder local in new[] { Environment.SpecialFolder.ApplicationData,
                                                                Environment.SpecialFolder.LocalApplicationData })
            {
                string pastaAt = Path.Combine(Environment.GetFolderPath(local), Publicador, "Atualizacao");
                try
                {
                    if (!Directory.Exists(pastaAt)) continue;
                    // Only entries named "nl-organiza.*" are removed. State of other products in
                    // the same folder stays.
                    foreach (string arquivo in Directory.GetFiles(pastaAt, "nl-organiza.*")) Apagar(arquivo);
                    foreach (string dir in Directory.GetDirectories(pastaAt, "nl-organiza.*"))
                        try { Directory.Delete(dir, true); } catch (Exception) { }
                }
                catch (Exception) { }
            }
        }

        // -------------------------------------------------------------------------- desinstalar

        /// <summary>Chamado pela barra «Programas e Recursos». Retorna 0, ou 1602 se o usuário recusar.</summary>
        public static int Desinstalar(bool silencioso)
        {
            // This may be the current or the old location, so shortcuts to both are removed below.
            string exe = Locais.Executavel;

            if (!silencioso)
            {
                Programa.IniciarApp();
                string escolha = Dialogo.Mostrar(null, "Desinstalar o SELSATIX Organiza?",
                    "Saem o programa, os ícones dele (inclusive os de 1 clique) e o registro no Windows.\n\n" +
                    "Seus arquivos e as pastas que ele criou continuam onde estão.",
                    TipoAviso.Pergunta, "Desinstalar", "Cancelar");
                // 1602 is the Windows code for an install or uninstall cancelled by the user.
                if (escolha != "Desinstalar") return 1602;
            }

            // Processes that ignore the close request for 8 s are killed.
            if (!FecharAbertos(exe, 8000))
                foreach (Process p in Abertos(exe)) { try { p.Kill(); } catch (Exception) { } }

            // Union drops duplicates, case-insensitively, when both paths are the same exe.
            foreach (string lnk in AtalhosDe(exe).Union(AtalhosDe(Exe), StringComparer.OrdinalIgnoreCase).ToList())
                Apagar(lnk);

            TirarDoInicio(exe);

            // A missing key is not an error, so uninstalling twice is harmless.
            try { Registry.CurrentUser.DeleteSubKeyTree(Chave, throwOnMissingSubKey: false); } catch (Exception) { }

            if (!silencioso)
                Dialogo.Mostrar(null, "SELSATIX Organiza desinstalado", "Pronto. Obrigado por usar o SELSATIX Organiza!", TipoAviso.Sucesso, "OK");

            // O próprio executável ainda segura a pasta algum tempo: apaga depois que sair.
            var pastas = new List<string> { PastaCache };
            // The install folder is scheduled for deletion only when running from it. From the old
            // location, only the cache is.
            if (Locais.Mesma(Path.GetDirectoryName(exe), Pasta))
            {
                // Instalação nova: tira aqui também o atualizador e o que ele já baixou/preparou,
                // para não ficar nada do programa escondido na pasta Programs.
                RemoverAtualizador(Pasta);
                pastas.Add(Pasta);
            }
            // The cache's parent folder goes only if it ends up empty.
            ApagarDepoisDeFechar(pastas, seFicarVazia: Path.GetDirectoryName(PastaCache));
            return 0;
        }

        /// <summary>
        /// Tira a entrada do «Iniciar com o Windows». Sem isto a chave CurrentVersion\Run
        /// continua apontando para o executável que está sendo removido, e o Windows tenta
        /// (e falha toda vez) abri-lo no próximo login.
        /// </summary>
        static void TirarDoInicio(string exe)
        {
            try
            {
                using (RegistryKey run = Registry.CurrentUser.OpenSubKey(ChaveRun, writable: true))
                {
                    if (run == null) return;
                    foreach (string nome in run.GetValueNames())
                    {
                        if (!(run.GetValue(nome) is string v)) continue;
                        // A substring match also catches entries that wrap the path in quotes or
                        // add arguments.
                        if (v.IndexOf(exe, StringComparison.OrdinalIgnoreCase) < 0) continue;
                        run.DeleteValue(nome, throwOnMissingValue: false);
                        // StartupApproved keeps the enabled or disabled state under the same value
                        // name, so both are removed together.
                        using (RegistryKey ok = Registry.CurrentUser.OpenSubKey(ChaveRunAprovado, writable: true))
                            ok?.DeleteValue(nome, throwOnMissingValue: false);
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Apaga uma ou mais pastas num cmd à parte, que continua depois que este programa fecha.
        /// <para>
        /// Para cada pasta, até 10 tentativas, com uma pausa de <c>ping -n 3</c> antes de cada
        /// <c>rmdir /s /q</c>, até a pasta sumir.
        /// </para>
        /// No fim tenta apagar <c>seFicarVazia</c>, que só sai se tiver ficado vazia.
        /// </summary>
        static void ApagarDepoisDeFechar(IEnumerable<string> pastas, string seFicarVazia)
        {
            // Cada "for /l" usa a sua própria letra de variável.
            IEnumerable<string> tentativas = pastas.Select((p, i) =>
                "(for /l %" + (char)('a' + i) + " in (1,1,10) do @if exist \"" + p + "\" " +
                "(ping 127.0.0.1 -n 3 > nul & rmdir /s /q \"" + p + "\"))");

            // Each ping -n 3 waits about 2 seconds, so each folder gets roughly 20 seconds at
            // most. The 2>nul hides the error when the parent is not empty.
            string comando = "/c " + string.Join(" & ", tentativas) + " & rmdir \"" + seFicarVazia + "\" 2>nul";
            try
            {
                // The working directory is the temp folder, so cmd does not hold open a folder it
                // is deleting.
                Process.Start(new ProcessStartInfo("cmd.exe", comando)
                {
                    CreateNoWindow = true, UseShellExecute = false, WorkingDirectory = Path.GetTempPath()
                });
            }
            catch (Exception) { }
        }

        /// <summary>Atalhos .lnk que apontam para o exe, nas pastas dos ícones e nas subpastas delas.</summary>
        public static List<string> AtalhosDe(string exe)
        {
            var atalhos = new List<string>();
            foreach (string pai in new[] { Locais.AreaDeTrabalho, Locais.Downloads,
                                Environment.GetFolderPath(Environment.SpecialFolder.Programs) }.Distinct(StringComparer.OrdinalIgnoreCase))
            {
                if (string.IsNullOrEmpty(pai) || !Directory.Exists(pai)) continue;
                var onde = new List<string> { pai };
                // Only one level of subfolders is searched.
                try { onde.AddRange(Directory.GetDirectories(pai)); } catch (Exception) { }
                foreach (string pasta in onde)
                {
                    string[] links;
                    try { links = Directory.GetFiles(pasta, "*.lnk"); } catch (Exception) { continue; }
                    atalhos.AddRange(links.Where(l => Locais.Mesma(Atalhos.Alvo(l), exe)));
                }
            }
            return atalhos;
        }

        /// <summary>Processos em execução que rodam o executável indicado.</summary>
        public static List<Process> Abertos(string exe)
        {
            var lista = new List<Process>();
            // The current process is excluded, so a running installer or uninstaller never waits
            // on itself.
            int eu = Process.GetCurrentProcess().Id;
            // Processes are found by file name and then confirmed by full path, so a same-named
            // program elsewhere is left alone.
            foreach (Process p in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(exe)))
            {
                // MainModule throws for processes of other users or ones that already exited.
                // These are skipped.
                try { if (p.Id != eu && Locais.Mesma(p.MainModule.FileName, exe)) lista.Add(p); }
                catch (Exception) { /* acesso negado ou já encerrado */ }
            }
            return lista;
        }

        /// <summary>Pede para fechar e confere, porque <c>CloseMainWindow</c> pode ser ignorado.</summary>
        public static bool FecharAbertos(string exe, int esperarMs)
        {
            List<Process> ps = Abertos(exe);
            if (ps.Count == 0) return true;
            foreach (Process p in ps) { try { p.CloseMainWindow(); } catch (Exception) { } }

            DateTime fim = DateTime.UtcNow.AddMilliseconds(esperarMs);
            // Checks every 200 ms. With 8000 ms that is about 40 checks.
            while (DateTime.UtcNow < fim)
            {
                Thread.Sleep(200);
                if (Abertos(exe).Count == 0) return true;
            }
            return false;
        }

        static void Apagar(string arquivo) { try { File.Delete(arquivo); } catch (Exception) { } }
        static void Avisar(Action<string> progresso, string texto) { if (progresso != null) progresso(texto); }
    }
    /// <summary>
    /// Manda o nl-atualiza.exe conferir se tem versão nova. É silencioso de propósito e não trava nada:
    /// se ele não estiver ali ou não abrir, o programa segue sem atualizar.
    /// </summary>
    internal static class NLAtualizaChamada
    {
        /// <summary>O <c>pasta</c> padrão é a do próprio executável; outros programas passam a deles.</summary>
        public static void Conferir(bool forcar = false, string pasta = null)
        {
            try
            {
                if (pasta == null) pasta = AppDomain.CurrentDomain.BaseDirectory;
                string exe = Path.Combine(pasta, "nl-atualiza.exe");
                // Só chama com o atualizador e o nl-versao.txt presentes.
                if (!File.Exists(exe) || !File.Exists(Path.Combine(pasta, "nl-versao.txt"))) return;

                // The updater receives our process id. Dispose only releases the handle, and the
                // updater keeps running.
                Process.Start(new ProcessStartInfo(exe,
                    "--pid " + Process.GetCurrentProcess().Id + (forcar ? " --forcar" : ""))
                {
                    UseShellExecute = false, CreateNoWindow = true, WorkingDirectory = pasta
                }).Dispose();
            }
            catch (Exception) { }
        }
    }

}

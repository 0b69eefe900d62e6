using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;

namespace OrganizadorDeArquivos
{
    /// <summary>
    /// Ponto de entrada do SELSATIX Organiza.
    ///
    ///   .\SELSATIX Organiza.exe                      → entra na janela
    ///   .\SELSATIX Organiza.exe /rapido              → organiza da pasta padrão e mostra o resultado
    ///   .\SELSATIX Organiza.exe /pasta C:\x          → escolhe a pasta
    ///   .\SELSATIX Organiza.exe /modo X              → escolhe o modo de organização
    ///   .\SELSATIX Organiza.exe /pastas 1            → inclui as pastas
    ///   .\SELSATIX Organiza.exe /outros 1            → o que não tem categoria vai para "outros"
    ///   .\SELSATIX Organiza.exe --desinstalar        → remove o programa do computador (--quiet: sem perguntar)
    /// </summary>
    public static class Programa
    {
        [STAThread]
        public static int Main(string[] args)
        {
            // Uninstall is checked first, so it runs without the update check and without loading
            // the configuration. A --quiet anywhere in the arguments skips the confirmation.
            if (args.Any(a => a.Equals("--desinstalar", StringComparison.OrdinalIgnoreCase)))
                return Instalacao.Desinstalar(silencioso: args.Any(a => a.Equals("--quiet", StringComparison.OrdinalIgnoreCase)));

            // Antes de qualquer diálogo: pede ao atualizador que confira se há versão nova.
            NLAtualizaChamada.Conferir();

            // The options below override values of the loaded configuration for this run.
            var cfg = Configuracao.Carregar();
            bool rapido = false;
            string pasta = null;

            for (int i = 0; i < args.Length; i++)
            {
                string a = args[i].ToLowerInvariant();
                // An option given last with no value gets "" instead of reading past the array.
                // The i++ after it then just ends the loop.
                string proximo = i + 1 < args.Length ? args[i + 1] : "";

                if      (a == "/rapido")                     rapido = true;
                else if (a == "/pasta")                      { pasta = proximo; i++; }
                else if (a == "/modo")                       { if (Enum.TryParse(proximo, true, out Modo m) && Enum.IsDefined(typeof(Modo), m)) cfg.Modo = m; i++; }
                else if (a == "/pastas")                     { cfg.IncluirPastas = proximo == "1"; i++; }
                else if (a == "/outros")                     { cfg.SemCategoriaParaOutros = proximo == "1"; i++; }
            }

            var app = IniciarApp();
            string raiz = Locais.Resolver(pasta);

            // Without /pasta, quick mode falls back to the configured folder. A false result ends
            // the program without opening the window.
            if (rapido && !ModoRapido(raiz ?? Locais.Resolver(cfg.Pasta), cfg))
                return 0;

            var janela = new JanelaPrincipal(cfg, raiz);
            // Closing is tied to the main window only here. Until now IniciarApp keeps explicit
            // shutdown, so closing the quick-mode dialogs cannot end the application.
            app.ShutdownMode = ShutdownMode.OnMainWindowClose;
            app.Run(janela.Janela);
            return 0;
        }

        /// <summary>Aplicação única, já com os estilos e as fontes aplicados.</summary>
        public static Application IniciarApp()
        {
            // Reuses an existing Application, since only one may exist per AppDomain. The
            // installer calls this too.
            var app = Application.Current ?? new Application();
            app.ShutdownMode = ShutdownMode.OnExplicitShutdown;

            // Styles, fonts and the error handler are added only on the first call.
            if (app.Resources.MergedDictionaries.Count == 0)
            {
                app.Resources.MergedDictionaries.Add((ResourceDictionary)Recursos.Xaml("Estilos.xaml"));
                Fontes.Aplicar(app.Resources);
                app.DispatcherUnhandledException += (s, e) =>
                {
                    MessageBox.Show("Aconteceu um erro inesperado:\n\n" + e.Exception.Message,
                        "SELSATIX Organiza", MessageBoxButton.OK, MessageBoxImage.Error);
                    // Marking the exception handled keeps the program running after the message.
                    e.Handled = true;
                };
            }
            return app;
        }

        /// <summary>Organiza, avisa o quanto mexeu, pergunta se quer desfazer e abre a janela.</summary>
        private static bool ModoRapido(string pasta, Configuracao cfg)
        {
            if (string.IsNullOrEmpty(pasta) || !Directory.Exists(pasta))
            {
                Dialogo.Mostrar(null, "Pasta não encontrada", "Não achei a pasta \"" + pasta + "\".",
                    TipoAviso.Atencao, "OK");
                return false;
            }

            string nome = Locais.NomeAmigavel(pasta);
            var plano   = Planejador.Planejar(pasta, cfg, Categorias.Carregar());

            // With nothing to move, the window opens only if the user picks that button.
            if (plano.Mover.Count == 0)
                return Dialogo.Mostrar(null, "Já está tudo arrumado!", "Não há nada para organizar em \"" + nome + "\".",
                           TipoAviso.Sucesso, "OK", Marca.BotaoAbrir) == Marca.BotaoAbrir;

            Resultado r = Executor.Organizar(plano);
            // Undo is offered only when something was actually moved.
            string[] botoes = r.Movidos > 0 ? new[] { "OK", "Desfazer", Marca.BotaoAbrir } : new[] { "OK", Marca.BotaoAbrir };
            string escolha = Dialogo.Mostrar(null, Textos.TituloOrganizacao(r, nome),
                Textos.ResumoOrganizacao(r, nome), r.Erros.Count > 0 ? TipoAviso.Atencao : TipoAviso.Sucesso, botoes);

            if (escolha == "Desfazer")
            {
                Resultado volta = Executor.Desfazer(Executor.Ler(r.Historico));
                var texto = new System.Text.StringBuilder(Textos.Plural(volta.Movidos, "item voltou", "itens voltaram") + " para o lugar de antes.");
                Textos.AdicionarErros(texto, volta.Erros, "Não consegui devolver");
                Dialogo.Mostrar(null, "Desfeito", texto.ToString(), volta.Erros.Count > 0 ? TipoAviso.Atencao : TipoAviso.Info, "OK");
            }
            // "OK" and "Desfazer" both end the program. Only the open button leads to the window.
            return escolha == Marca.BotaoAbrir;
        }
    }
}

/*
 * Reads and writes Windows shortcut files through the WScript.Shell COM object, reached only by
 * late-bound reflection calls. Each public method first gets a shortcut object for the path from
 * Abrir, then reads or sets its properties, and the two writers finish with Save. Alvo keeps a
 * process-wide cache of targets keyed by path plus last-write time.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace OrganizadorDeArquivos
{
    /// <summary>Lê e grava atalhos do Windows sem usar nenhuma biblioteca de terceiros.</summary>
    public static class Atalhos
    {
        /// <summary>
        /// One WScript.Shell instance per thread, created lazily on first use and then reused by
        /// every later call on that thread.
        /// </summary>
        [ThreadStatic] private static object shell;

        private static object Abrir(string caminho)
        {
            if (shell == null) shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
            // CreateShortcut returns a shortcut object bound to the given path; nothing is written
            // to disk until Save is invoked on it.
            return shell.GetType().InvokeMember("CreateShortcut", System.Reflection.BindingFlags.InvokeMethod,
                null, shell, new object[] { caminho });
        }

        /// <summary>Para onde o atalho aponta. Nulo se não conseguir ler. Guarda o resultado por arquivo.</summary>
        public static string Alvo(string lnk)
        {
            // The key joins path and last-write ticks, so editing the .lnk produces a new key and
            // forces a fresh read. Old keys are never removed.
            string chave = lnk + "|" + File.GetLastWriteTimeUtc(lnk).Ticks;
            string alvo;
            // A cached null is returned as well, so a shortcut that failed to read is not retried
            // until its write time changes.
            if (cache.TryGetValue(chave, out alvo)) return alvo;
            try
            {
                object l = Abrir(lnk);
                alvo = (string)l.GetType().InvokeMember("TargetPath", System.Reflection.BindingFlags.GetProperty, null, l, null);
            }
            catch (Exception) { alvo = null; }
            // Stores the result even when it is null after a failure.
            cache[chave] = alvo;
            return alvo;
        }

        /// <summary>A data de gravação entra na chave: se o atalho mudar, ele é lido de novo.</summary>
        private static readonly Dictionary<string, string> cache = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static void Criar(string lnk, string alvo, string argumentos, string descricao)
        {
            object l = Abrir(lnk);
            Type t = l.GetType();
            t.InvokeMember("TargetPath", System.Reflection.BindingFlags.SetProperty, null, l, new object[] { alvo });
            t.InvokeMember("Arguments", System.Reflection.BindingFlags.SetProperty, null, l, new object[] { argumentos });
            // The working directory is the target's own folder, taken from the target path.
            t.InvokeMember("WorkingDirectory", System.Reflection.BindingFlags.SetProperty, null, l, new object[] { Path.GetDirectoryName(alvo) });
            // The ",0" suffix selects the first icon inside the target file.
            t.InvokeMember("IconLocation", System.Reflection.BindingFlags.SetProperty, null, l, new object[] { alvo + ",0" });
            t.InvokeMember("Description", System.Reflection.BindingFlags.SetProperty, null, l, new object[] { descricao });
            t.InvokeMember("Save", System.Reflection.BindingFlags.InvokeMethod, null, l, null);
        }

        /// <summary>Repoint the shortcut to another executable without touching its arguments.</summary>
        public static void Redirecionar(string lnk, string alvo)
        {
            // Arguments and Description are not set here, so the values the shortcut object
            // already holds for them are saved back unchanged.
            object l = Abrir(lnk);
            Type t = l.GetType();
            t.InvokeMember("TargetPath", System.Reflection.BindingFlags.SetProperty, null, l, new object[] { alvo });
            t.InvokeMember("WorkingDirectory", System.Reflection.BindingFlags.SetProperty, null, l, new object[] { Path.GetDirectoryName(alvo) });
            t.InvokeMember("IconLocation", System.Reflection.BindingFlags.SetProperty, null, l, new object[] { alvo + ",0" });
            t.InvokeMember("Save", System.Reflection.BindingFlags.InvokeMethod, null, l, null);
        }
    }
}

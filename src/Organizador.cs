/*
 * Plain data holders: Resultado sums up one organizing run, and RegistroHistorico describes one
 * saved history entry.
 */
using System;
using System.Collections.Generic;

namespace OrganizadorDeArquivos
{
    public class Resultado
    {
        public int Movidos { get; set; }
        public List<string> Pastas { get; set; }
        public List<string> Erros { get; set; }
        public string Historico { get; set; }

        /// <summary>
        /// The lists start empty so callers can add to them without null checks.
        /// </summary>
        public Resultado()
        {
            Pastas = new List<string>();
            Erros = new List<string>();
        }
    }

    // Um registro de organização guardado no histórico.
    public class RegistroHistorico
    {
        public string Arquivo { get; set; }
        public DateTime Data { get; set; }
        public string Raiz { get; set; }
        public int Quantidade { get; set; }
    }
}

/*
 * Builds the Portuguese strings shown to the user: the help text, mode names, and the title and
 * summary of an organization result. Plural, Lista and AdicionarErros are the small helpers the
 * summary is assembled from, turning counts and lists into readable text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace OrganizadorDeArquivos
{
    /// <summary>Textos mostrados ao usuário.</summary>
    public static class Textos
    {
        /// <summary>
        /// Static help text shown as is, with line breaks and bullets written into the string.
        /// </summary>
        public const string Ajuda =
            "Como usar o SELSATIX Organiza, em 3 passos:\n\n" +
            "1. Escolha a pasta: Área de Trabalho, Downloads ou qualquer outra.\n" +
            "2. Escolha como organizar. A prévia à direita mostra para qual pasta cada arquivo vai, antes de qualquer mudança.\n" +
            "3. Clique em \"Organizar\". Os arquivos só são movidos para as pastas. Nada é apagado.\n\n" +
            "Não gostou? \"Desfazer última organização\" devolve tudo para o lugar. " +
            "Dá para desfazer várias vezes, da mais recente para a mais antiga.\n\n" +
            "Dicas\n" +
            "• \"Editar categorias\" deixa você criar seus próprios tipos. Exemplo: uma pasta \"Revit\" só com rvt, rfa, rte.\n" +
            "• \"Criar ícone de 1 clique\" põe um ícone na Área de Trabalho que organiza na hora, sem abrir esta janela, com as escolhas atuais.\n" +
            "• Lixeira e Este Computador não são arquivos, então não mudam de lugar.\n" +
            "• Downloads que ainda não terminaram e arquivos abertos em outro programa ficam onde estão.\n\n" +
            "Mais aplicativos da SELSATIX Engenharia: apps-projetos.example";

        public static string Plural(int n, string um, string varios)
        {
            // The count comes first and the singular is used only for exactly 1. For example,
            // Plural(1, "pasta", "pastas") gives "1 pasta", while 0 or 2 give "0 pastas" or "2
            // pastas".
            return n + " " + (n == 1 ? um : varios);
        }

        /// <summary>Descrição do modo de organização, para mostrar ao usuário.</summary>
        public static string NomeDoModo(Modo m)
        {
            switch (m)
            {
                case Modo.Tipo: return "por tipo de arquivo";
                case Modo.Extensao: return "por extensão";
                case Modo.Data: return "por mês";
                case Modo.Tamanho: return "por tamanho";
                case Modo.Letra: return "por letra inicial";
                // Any mode not listed above is described as everything going into a single folder.
                default: return "com tudo em uma pasta só";
            }
        }

        public static string Lista(List<string> itens, int max)
        {
            // The full list is shown when at most one item would be hidden, which avoids an "e
            // mais 1" suffix. With max 6, seven items are all listed, while nine items show six
            // followed by "e mais 3".
            if (itens.Count <= max + 1) return string.Join(", ", itens);
            return string.Join(", ", itens.Take(max)) + " e mais " + (itens.Count - max);
        }

        /// <summary>
        /// Título da tela de resultado. Nunca "Pronto" quando nada foi movido.
        /// </summary>
        public static string TituloOrganizacao(Resultado r, string nomePasta)
        {
            // Zero moves always gives the failure title, even with no errors listed.
            if (r.Movidos == 0) return "Não foi possível organizar";
            // Some moved and some failed gives the "quase tudo" title; the folder name is added
            // only when known.
            if (r.Erros.Count > 0) return nomePasta != null ? "Quase tudo organizado em \"" + nomePasta + "\"" : "Quase tudo organizado";
            return nomePasta != null ? "Pronto! A pasta \"" + nomePasta + "\" foi organizada." : "Pronto, tudo organizado!";
        }

        public static string ResumoOrganizacao(Resultado r, string nomePasta)
        {
            StringBuilder extra = new StringBuilder();
            // With nothing moved this part is skipped, and the text holds only the error section,
            // or is empty when there are no errors either.
            if (r.Movidos > 0)
                extra.Append(Plural(r.Movidos, "item foi guardado", "itens foram guardados"))
                     .Append(" em ").Append(Plural(r.Pastas.Count, "pasta", "pastas"))
                     .Append(" dentro de \"").Append(nomePasta).Append("\": ")
                     .Append(Lista(r.Pastas, 6))
                     .Append(".\n\nNada foi apagado. Se não gostar, é só desfazer.");
            AdicionarErros(extra, r.Erros, "Não consegui mover");
            return extra.ToString();
        }

        public static void AdicionarErros(StringBuilder sb, List<string> erros, string titulo)
        {
            if (erros.Count == 0) return;
            // The blank-line separator is added only when something was written before, so an
            // error-only summary does not start with empty lines.
            if (sb.Length > 0) sb.Append("\n\n");
            sb.Append(titulo).Append(" ").Append(Plural(erros.Count, "item", "itens")).Append(":\n• ")
              .Append(string.Join("\n• ", erros.Take(8)));
            // At most eight errors are listed. With eleven errors, eight bullets are followed by
            // "... e mais 3".
            if (erros.Count > 8) sb.Append("\n• ... e mais ").Append(erros.Count - 8);
        }
    }
}

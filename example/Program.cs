/*
 * Runs every export against one school year and two id lists taken from the command line, printing
 * each result under a "== name" header: text results go out as they are, line lists one line each.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace selneLor.Exemplo
{
    /// <summary>
    /// The library's start: runs the ten exports as a caller would and prints each one's lines
    /// under a header naming it. Arguments: year, student ids and guardian ids (e.g. 2023 1,2 10,11).
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            // All three arguments are positional and required; a missing one throws
            // IndexOutOfRangeException and a non-numeric one throws FormatException before any
            // header prints.
            int ano = int.Parse(args[0]);
            List<int> alunos = Ids(args[1]);
            List<int> encarregados = Ids(args[2]);

            Escreve("Alunos", new Alunos(alunos).GetCVS());
            Escreve("EncarregadosEducacao", new EncarregadosEducacao(encarregados).GetCSV());
            Escreve("EncarregadosEducacaoPro", new EncarregadosEducacaoPro(encarregados).GetCSV());
            Escreve("FaltasRegular", new FaltasRegular().GetCSV(ano));
            Escreve("FaltasProfissional", new FaltasProfissional().GetCSV(ano));
            Escreve("AssiduidadeRelativaRegular", new AssiduidadeRelativaRegular().GetCSV(ano));
            Escreve("AssiduidadeRelativaProfissional", new AssiduidadeRelativaProfissional().GetCSV(ano));
            Escreve("ClassificacoesRegular", new ClassificacoesRegular().GetCSV(ano));
            Escreve("ClassificacoesProfissional", new ClassificacoesProfissional().GetCSV(ano));
            Escreve("ClassificacoesProfissionalPorModulo", new ClassificacoesProfissionalPorModulo().GetCSV(ano));
        }

        static List<int> Ids(string texto)
        {
            // Empty entries are dropped, so "1,,2" gives 1 and 2, and an empty argument gives an
            // empty list.
            return texto.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
        }

        static void Escreve(string nome, string csv)
        {
            Console.WriteLine("== " + nome);
            // Write rather than WriteLine, so any line breaks come from the text itself.
            Console.Write(csv);
        }

        static void Escreve(string nome, List<string> linhas)
        {
            Console.WriteLine("== " + nome);
            // A null list prints the header with nothing under it.
            if (linhas != null)
                linhas.ForEach(Console.WriteLine);
        }
    }
}

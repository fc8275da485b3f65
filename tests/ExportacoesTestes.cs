using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xunit;

namespace selneLor.Testes
{
    /// <summary>
    /// One test an export, each on the data set of BdTestes, through the stand-in.
    /// </summary>
    [Collection("bd")]
    public class ExportacoesTestes
    {
        /// <summary>
        /// A CSV line as the exports write it: every field quoted.
        /// </summary>
        static string L(params object[] campos) => "\"" + string.Join("\",\"", campos) + "\"";

        static string[] Linhas(string csv) => csv.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);

        /// <summary>
        /// The queries have no order by, so lines are compared as sets.
        /// </summary>
        static void Iguais(IEnumerable<string> esperadas, IEnumerable<string> linhas) =>
            Assert.Equal(esperadas.OrderBy(l => l, StringComparer.Ordinal), linhas.OrderBy(l => l, StringComparer.Ordinal));

        [Fact]
        public void Alunos_ExportaCadaAlunoEPreencheOsDadosEmFalta()
        {
            string[] pais = { "3", "Licenciatura", "20", "Professor", "2", "Especialistas", "1", "Empregado" };
            string[] semDados = { "99999", "SEM DADOS", "999999", "SEM DADOS", "99999", "SEM DADOS", "99999", "SEM DADOS" };

            Iguais(new[] {
                L(new object[] { 1, 100, "Ana Silva", "123456789", "F", "2008-05-04", 1, "Portuguesa", "Rua A", "4700-123", "Braga", "", "",
                    "ana@escola.pt", "910000000", 1, "Segurança Social", "555" }.Concat(pais).Concat(pais).ToArray()),
                L(new object[] { 2, 101, "Rui Costa", "987654321", "M", "2009-01-02", 1, "Portuguesa", "Rua B", "0000-000", "", "", "",
                    "", "", "", "", "" }.Concat(semDados).Concat(semDados).ToArray()) },
                Linhas(new Alunos(new List<int> { 1, 2 }).GetCVS()));
        }

        [Fact]
        public void FaltasRegular_DescreveOTipoEUmaFaltaSemTipoComo0()
        {
            Iguais(new[] {
                    L("REG_1", 1, 2023, "REG_1", "Português", "2023-10-10", "08:15", 1, "Injustificada", ""),
                    L("REG_2", 2, 2023, "REG_1", "Português", "2023-11-11", "10:00", "", "0", "") },
                new FaltasRegular().GetCSV(2023));
        }

        [Fact]
        public void AssiduidadeRelativaRegular_ContaOsSumariosNoPeriodoDasDatasDoAno()
        {
            Iguais(new[] { 1, 2 }.SelectMany(aluno => new[] {
                    L(aluno, "REG_1", "REG_1", 1, 2023, 2, "1P"),
                    L(aluno, "REG_1", "REG_1", 1, 2023, 1, "2P"),
                    L(aluno, "REG_1", "REG_1", 1, 2023, 3, "3P") }),
                new AssiduidadeRelativaRegular().GetCSV(2023));
        }

        [Fact]
        public void ClassificacoesProfissional_NotaFinalEPapFctNcComOsMesmosCampos()
        {
            object[] nf = { "NF_1", 1, 2023, "", "", "NF", "Nota Final", "NF", "Nota Final", "2024-03-01", "PROF_1", "Programação", 14, 1, "Passou" };
            Func<string, string, int, string> habilitacao = (cod, nome, nota) =>
                L(cod + "_15", 1, 2023, "", "", "CI", "Classificação Interna", cod, nome, "2024-07-15", "", "", nota, 1, "Passou", "", "N", "", "", "");

            Iguais(new[] {
                    L(nf.Concat(new object[] { 700, "N", "", 1, 0 }).ToArray()),
                    L(nf.Concat(new object[] { 701, "N", "", 1, 0 }).ToArray()),
                    habilitacao("PAP", "PAP", 16), habilitacao("FCT", "FCT", 17), habilitacao("NC", "Nota Curso", 15) },
                new ClassificacoesProfissional().GetCSV(2023));
        }
    }
}

/*
 * Checks each of the ten exports against the fixture's data. Expected lines are built with L in
 * the exports' quoting, and results are split back into lines and fields with Linhas and Campos.
 * Iguais compares both sides after sorting, because row order is not fixed. Some tests compare
 * only chosen fields.
 */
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
        internal static string L(params object[] campos) => "\"" + string.Join("\",\"", campos) + "\"";

        /// <summary>
        /// Empty entries are dropped, so the line break after the last line adds no empty line.
        /// </summary>
        static string[] Linhas(string csv) => csv.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);

        /// <summary>
        /// Strips the outer quotes and splits on quote-comma-quote; doubled inner quotes stay
        /// doubled.
        /// </summary>
        static string[] Campos(string linha) => linha.Trim('"').Split("\",\"");

        /// <summary>
        /// The queries have no order by, so lines are compared as sets.
        /// </summary>
        static void Iguais(IEnumerable<string> esperadas, IEnumerable<string> linhas) =>
            Assert.Equal(esperadas.OrderBy(l => l, StringComparer.Ordinal), linhas.OrderBy(l => l, StringComparer.Ordinal));

        [Fact]
        public void Alunos_ExportaCadaAlunoEPreencheOsDadosEmFalta()
        {
            // pais is written twice per line for the first student; semDados is the placeholder
            // set expected in both places when those columns are null.
            string[] pais = { "3", "Licenciatura", "20", "Professor", "2", "Especialistas", "1", "Empregado" };
            string[] semDados = { "99999", "SEM DADOS", "999999", "SEM DADOS", "99999", "SEM DADOS", "99999", "SEM DADOS" };

            // A null postal code comes out as 0000-000, and other missing texts come out as empty
            // fields.
            Iguais(new[] {
                L(new object[] { 1, 100, "Ana Silva", "123456789", "F", "2008-05-04", 1, "Portuguesa", "Rua A", "4700-123", "Braga", "", "",
                    "ana@escola.pt", "910000000", 1, "Segurança Social", "555" }.Concat(pais).Concat(pais).ToArray()),
                L(new object[] { 2, 101, "Rui Costa", "987654321", "M", "2009-01-02", 1, "Portuguesa", "Rua B", "0000-000", "", "", "",
                    "", "", "", "", "" }.Concat(semDados).Concat(semDados).ToArray()) },
                Linhas(new Alunos(new List<int> { 1, 2 }).GetCVS()));
        }

        [Fact]
        public void EncarregadosEducacao_ParentescoDeU_ParentescoESexoDoTipo()
        {
            // Only the first five fields of each line are compared, matching the five in the
            // expected lines.
            Iguais(new[] { L(10, "João Silva", "111", "Pai", "M"), L(11, "Maria Costa", "222", "Mãe", "F") },
                Linhas(new EncarregadosEducacao(new List<int> { 10, 11 }).GetCSV()).Select(l => L(Campos(l).Take(5).ToArray())));
        }

        [Fact]
        public void EncarregadosEducacaoPro_ParentescoDeD_ParentescoMISIDoProfissional()
        {
            Iguais(new[] { L(20, "Carlos Pinto", "333", "Pai", "M"), L(21, "Rosa Dias", "444", "Avó", "F") },
                Linhas(new EncarregadosEducacaoPro(new List<int> { 20, 21 }).GetCSV()).Select(l => L(Campos(l).Take(5).ToArray())));
        }

        [Fact]
        public void FaltasRegular_DescreveOTipoEUmaFaltaSemTipoComo0()
        {
            // This export returns a list of lines, compared without splitting.
            Iguais(new[] {
                    L("REG_1", 1, 2023, "REG_1", "Português", "2023-10-10", "08:15", 1, "Injustificada", ""),
                    L("REG_2", 2, 2023, "REG_1", "Português", "2023-11-11", "10:00", "", "0", "") },
                new FaltasRegular().GetCSV(2023));
        }

        [Fact]
        public void FaltasProfissional_TempoEmHoraETipoDescritoUmaLinhaPorProfessor()
        {
            // Invariant culture keeps number and date text independent of the machine; the setting
            // stays on the thread for later tests.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

            // Each absence is expected once per teacher of the shift, including 701, whose date
            // range doesn't cover the absences.
            Iguais(new[] { 700, 701 }.SelectMany(professor => new[] {
                    L("PROF_1", 1, 2023, "PROF_1", "Programação", "2023-10-05", "10:30", 4, "Justificada", professor),
                    L("PROF_2", 2, 2023, "PROF_1", "Programação", "2023-10-06", "09:00", 2, "Material", professor) }),
                new FaltasProfissional().GetCSV(2023));
        }

        [Fact]
        public void AssiduidadeRelativaRegular_ContaOsSumariosNoPeriodoDasDatasDoAno()
        {
            // Both students get the same three lines, so the counts don't depend on the student.
            Iguais(new[] { 1, 2 }.SelectMany(aluno => new[] {
                    L(aluno, "REG_1", "REG_1", 1, 2023, 2, "1P"),
                    L(aluno, "REG_1", "REG_1", 1, 2023, 1, "2P"),
                    L(aluno, "REG_1", "REG_1", 1, 2023, 3, "3P") }),
                new AssiduidadeRelativaRegular().GetCSV(2023));
        }

        [Fact]
        public void AssiduidadeRelativaProfissional_ContaOsSumariosNoPeriodoDasDatasDoAno()
        {
            // No 3P line is expected, as the professional data has no summary in the third term.
            Iguais(new[] { 1, 2 }.SelectMany(aluno => new[] {
                    L(aluno, "PROF_1", "PROF_1", 1, 2023, 1, "1P"),
                    L(aluno, "PROF_1", "PROF_1", 1, 2023, 2, "2P") }),
                new AssiduidadeRelativaProfissional().GetCSV(2023));
        }

        [Fact]
        public void ClassificacoesRegular_ExamesFinalEPeriodosPorEssaOrdem()
        {
            var linhas = new ClassificacoesRegular().GetCSV(2023);

            // Unlike the set comparison below, this checks order: exams first, then the final
            // grade, then terms; EX1F_2, for example, splits to EX1F.
            Assert.Equal(new[] { "EX1F", "EX1F", "EX2F", "CF", "1P", "1P", "2P", "3P", "3P" }, linhas.Select(l => Campos(l)[0].Split('_')[0]));
            // Key, grade, result code and name, positive and negative flags.
            Iguais(new[] {
                    L("EX1F_1", 4, 1, "Passou", 1, 0), L("EX1F_2", 2, 0, "Reprovou", 0, 1), L("EX2F_2", 3, 1, "Passou", 1, 0),
                    L("CF_1", 15, "", "", 1, 0),
                    L("1P_1", 3, "", "", 1, 0), L("1P_2", 2, "", "", 0, 1), L("2P_1", 4, "", "", 1, 0),
                    L("3P_1", 5, 1, "Passou", 1, 0), L("3P_2", 2, 0, "Reprovou", 0, 1) },
                linhas.Select(l => { var c = Campos(l); return L(c[0], c[12], c[13], c[14], c[18], c[19]); }));
        }

        [Fact]
        public void ClassificacoesProfissional_NotaFinalEPapFctNcComOsMesmosCampos()
        {
            object[] nf = { "NF_1", 1, 2023, "", "", "NF", "Nota Final", "NF", "Nota Final", "2024-03-01", "PROF_1", "Programação", 14, 1, "Passou" };
            // Builds one habilitation line in which only code, name and grade vary.
            Func<string, string, int, string> habilitacao = (cod, nome, nota) =>
                L(cod + "_15", 1, 2023, "", "", "CI", "Classificação Interna", cod, nome, "2024-07-15", "", "", nota, 1, "Passou", "", "N", "", "", "");

            // The final-grade line repeats once per teacher, and habilitation row 15 yields three
            // lines, PAP, FCT and NC, with grades 16, 17 and 15.
            Iguais(new[] {
                    L(nf.Concat(new object[] { 700, "N", "", 1, 0 }).ToArray()),
                    L(nf.Concat(new object[] { 701, "N", "", 1, 0 }).ToArray()),
                    habilitacao("PAP", "PAP", 16), habilitacao("FCT", "FCT", 17), habilitacao("NC", "Nota Curso", 15) },
                new ClassificacoesProfissional().GetCSV(2023));
        }

        [Fact]
        public void ClassificacoesProfissionalPorModulo_ProfessorDoPeriodoDaNotaSemNotasZero()
        {
            // Grade 1 falls in teacher 700's range and grade 3 in 701's; module row 2, graded 0,
            // is absent.
            Iguais(new[] {
                    L("NFM_1", 1, 2023, "PROF_1", "Programação", "M1", 1, "Algoritmos", 700, 15, "2023-11-20", 0),
                    L("NFM_3", 2, 2023, "PROF_1", "Programação", "M1", 1, "Algoritmos", 701, 12, "2024-02-15", 1) },
                new ClassificacoesProfissionalPorModulo().GetCSV(2023));
        }
    }
}

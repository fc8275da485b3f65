/*
 * Builds a fresh PostgreSQL database for the tests and fills it with a small fixed data set. The
 * constructor drops and recreates escola_testes over a maintenance connection, runs schema.sql in
 * it, and then points SELNELOR_BD at it so that later queries in the process go there. xUnit
 * creates this fixture once for the "bd" collection and shares it with every class in that
 * collection. The data is therefore loaded once, and the shown tests only read it.
 */
using System;
using System.IO;
using Npgsql;
using Xunit;

namespace selneLor.Testes
{
    /// <summary>
    /// Recreates database escola_testes from schema.sql, points the stand-in at it and puts in the
    /// data set that every test reads.
    /// </summary>
    public class BdTestes
    {
        public BdTestes()
        {
            // Starts from the connection string the queries use, so host and credentials carry
            // over and only the database name changes.
            var ligacao = new NpgsqlConnectionStringBuilder(Environment.GetEnvironmentVariable("SELNELOR_BD")
                ?? "Host=localhost;Username=postgres;Password=postgres;Database=escola");
            // A database can't be dropped or created from a connection to itself; the force option
            // also ends any sessions still open on it.
            ligacao.Database = "postgres";
            Executa(ligacao, "drop database if exists escola_testes with (force)");
            Executa(ligacao, "create database escola_testes");
            ligacao.Database = "escola_testes";
            // schema.sql is read from the output directory, so the build must copy it there; the
            // whole file runs as one command.
            Executa(ligacao, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")));
            // SQL.Q reads this variable on every call, so each query from here on opens its
            // connection on escola_testes.
            Environment.SetEnvironmentVariable("SELNELOR_BD", ligacao.ConnectionString);

            using (var con = new NpgsqlConnection(ligacao.ConnectionString))
            {
                con.Open();
                // Inserts one row by position: Insere("T", 1, "x") runs insert into T values (@p0,
                // @p1), so the argument order must follow the table's column order in schema.sql.
                void Insere(string tabela, params object[] valores)
                {
                    var cmd = new NpgsqlCommand("", con);
                    for (int i = 0; i < valores.Length; i++)
                        cmd.Parameters.AddWithValue("p" + i, valores[i] ?? DBNull.Value);
                    cmd.CommandText = "insert into " + tabela + " values (@p" + string.Join(", @p", System.Linq.Enumerable.Range(0, valores.Length)) + ")";
                    cmd.ExecuteNonQuery();
                }

                #region Alunos
                Insere("Comum.Nacionalidade_MISI", 1, "Portuguesa");
                Insere("Comum.T_CODIGOS_POSTAIS", 1, "4700", "123", "Braga");
                Insere("Comum.TipoAbonoFamilia", 1, "Segurança Social");
                Insere("Comum.FormacaoAcademica_MISI", 3, "Licenciatura");
                Insere("Comum.Profissao_MISI", 20, "Professor", 5);
                Insere("Comum.ClasseProfissao_MISI", 5, 2, "Especialistas");
                Insere("Comum.SituacaoEmprego_MISI", 1, 11, "Empregado");
                // The first student fills every optional column, while the second leaves them
                // null, so the export test checks both looked-up texts and the defaults written
                // for missing data.
                Insere("Identidade.I_IdentAluno", 1, 100, "Ana Silva", "123456789", "F", new DateTime(2008, 5, 4), 1,
                    "Rua A", 1, "ana@escola.pt", "910000000", 1, "555", 3, 20, 1, 3, 20, 1);
                Insere("Identidade.I_IdentAluno", 2, 101, "Rui Costa", "987654321", "M", new DateTime(2009, 1, 2), 1,
                    "Rua B", null, null, null, null, null, null, null, null, null, null, null);
                #endregion

                #region Encarregados de educação
                Insere("Identidade.U_Parentesco", 1, "Pai");
                Insere("Identidade.U_Parentesco", 2, "Mãe");
                Insere("Identidade.D_EncarregadoEducacao", 10, "João Silva", "111", 1, 1, 1, "Rua A", 1, "joao@escola.pt", "920000000", 3, 20, 1);
                Insere("Identidade.D_EncarregadoEducacao", 11, "Maria Costa", "222", 2, 1, 1, "Rua B", null, null, null, null, null, null);
                Insere("Profissional.D_ParentescoMISI", 1, "Pai");
                Insere("Profissional.D_ParentescoMISI", 4, "Avó");
                Insere("Profissional.D_EncarregadoEducacao", 20, "Carlos Pinto", "333", 1, 1, 1, "Rua C", 1, null, null, null, null, null);
                Insere("Profissional.D_EncarregadoEducacao", 21, "Rosa Dias", "444", 4, 1, 1, "Rua D", 1, null, null, null, null, null);
                #endregion

                #region Ano letivo 2023: períodos
                // Both schemas get the same year row, so regular and professional queries count
                // summaries against the same term boundaries.
                foreach (string bd in new[] { "Identidade", "Profissional" })
                    Insere(bd + ".D_AnoLectivo", 2023, new DateTime(2023, 12, 15), new DateTime(2024, 1, 3), new DateTime(2024, 3, 22),
                        new DateTime(2024, 4, 8), new DateTime(2024, 6, 14));
                #endregion

                #region Ensino regular: turma 1, Português (turno 1) e Matemática (turno 2)
                Insere("Aluno.M_Turma", 1, 2023);
                Insere("Aluno.C_Disciplina", 1, "Português");
                Insere("Aluno.C_Disciplina", 2, "Matemática");
                for (int i = 1; i <= 2; i++)
                {
                    Insere("Aluno.C_MatrizCurricular", i, i);
                    Insere("Aluno.M_OfertaCurricular", i, 1, i);
                    Insere("Aluno.M_OfertaTurno", i, i, 1);
                    Insere("Aluno.M_Matricula", i, i, 1);
                }
                Insere("Aluno.M_LinhaMatricula", 1, 1, 1, 1);
                Insere("Aluno.M_LinhaMatricula", 2, 2, 1, 0);
                Insere("Aluno.M_LinhaMatricula", 3, 1, 2, 1);
                Insere("Aluno.M_OfertaProfessor", 1, 500);
                Insere("Aluno.M_MatriculaFalta", 1, 1, new DateTime(2023, 10, 10), "08:15", 1);
                // This absence has no type, and the test expects an empty type code with 0 in the
                // description field.
                Insere("Aluno.M_MatriculaFalta", 2, 2, new DateTime(2023, 11, 11), "10:00", null);
                // Two summaries in the first term, one between terms, one in the second, three in the third.
                int sumario = 1;
                // The attendance test expects counts of 2, 1 and 3, so the summary that falls
                // between terms is counted in no term.
                foreach (var dia in new[] { new DateTime(2023, 10, 1), new DateTime(2023, 11, 1), new DateTime(2023, 12, 20), new DateTime(2024, 2, 1),
                    new DateTime(2024, 5, 1), new DateTime(2024, 5, 2), new DateTime(2024, 5, 3) })
                    Insere("Aluno.P_ProfessorSumario", sumario++, 1, 1, 1, dia);
                Insere("Aluno.M_LinhaMatriculaNotas", 1, 1, "3", "4", "5", 1, 1, 1);
                // This row's second-term grade is an empty string, and the test expects no 2P line
                // for it.
                Insere("Aluno.M_LinhaMatriculaNotas", 2, 2, "2", "", "2", 0, null, 0);
                Insere("Aluno.M_LinhaMatriculaNotasSecundario", 1, "15");
                // A grade of "0" yields no CF line; the test expects CF only for row 1.
                Insere("Aluno.M_LinhaMatriculaNotasSecundario", 2, "0");
                Insere("Aluno.D_RegistoExames", 1, 1, 2023, new DateTime(2024, 6, 20), 2, 4, 0);
                // Unlike the first exam row, this one has a nonzero last value, and the test
                // expects an EX2F line only for key 2.
                Insere("Aluno.D_RegistoExames", 2, 2, 2023, new DateTime(2024, 6, 20), 2, 2, 3);
                #endregion

                #region Ensino profissional: turma 1, Programação, professores 700 (1.º período) e 701 (depois)
                Insere("Profissional.M_Turma", 1, 2023);
                Insere("Profissional.C_Disciplina", 1, "Programação");
                Insere("Profissional.C_MatrizCurricular", 1, 1);
                Insere("Profissional.C_DistribuicaoCurricular", 1, 1);
                Insere("Profissional.M_OfertaCurricular", 1, 1, 1);
                Insere("Profissional.M_OfertaTurno", 1, 1, 1);
                Insere("Profissional.M_Matricula", 1, 1);
                Insere("Profissional.M_Matricula", 2, 2);
                Insere("Profissional.M_LinhaMatricula", 1, 1, 1, 14);
                Insere("Profissional.M_LinhaMatricula", 2, 2, 1, 0);
                // Both rows hold shift 1 over split date ranges: per-module grades take the
                // teacher whose range holds the grade date, while absences and final grades get a
                // line per teacher.
                Insere("Profissional.M_ProfessorTurno", 1, 700, new DateTime(2023, 9, 1), new DateTime(2023, 12, 31));
                Insere("Profissional.M_ProfessorTurno", 1, 701, new DateTime(2024, 1, 1), new DateTime(2024, 6, 30));
                Insere("Profissional.M_LinhaMatriculaFalta", 1, 1, new DateTime(2023, 10, 5));
                Insere("Profissional.M_TempoTipoFalta", 1, 3, 4);
                Insere("Profissional.M_LinhaMatriculaFalta", 2, 2, new DateTime(2023, 10, 6));
                Insere("Profissional.M_TempoTipoFalta", 2, 1, 2);
                Insere("Profissional.P_ProfessorSumario", 1, 1, 1, 1, new DateTime(2023, 10, 2));
                Insere("Profissional.P_ProfessorSumario", 2, 1, 1, 1, new DateTime(2024, 1, 10));
                Insere("Profissional.P_ProfessorSumario", 3, 1, 1, 1, new DateTime(2024, 2, 10));
                Insere("Profissional.C_ModuloCurricular", 1, "M1", 1, "Algoritmos");
                Insere("Profissional.C_ModuloCurricular", 2, "M2", 2, "Bases de Dados");
                Insere("Profissional.M_DistribuicaoModulo", 1, 1, 1);
                Insere("Profissional.M_DistribuicaoModulo", 2, 1, 2);
                Insere("Profissional.M_LinhaMatriculaModulo", 1, 1, 1, 15, new DateTime(2023, 11, 20), 0);
                // A module grade of 0 is expected to be left out, so the per-module test lists
                // only rows 1 and 3.
                Insere("Profissional.M_LinhaMatriculaModulo", 2, 1, 2, 0, new DateTime(2024, 3, 1), 0);
                Insere("Profissional.M_LinhaMatriculaModulo", 3, 2, 1, 12, new DateTime(2024, 2, 15), 1);
                Insere("Profissional.M_Habilitacao", 15, 1, 16, 17, 15, new DateTime(2024, 7, 15), 2023);
                // This row has no date, and the test expects habilitation lines only for row 15.
                Insere("Profissional.M_Habilitacao", 16, 2, 12, 13, 12, null, 2023);
                #endregion
            }
        }

        /// <summary>
        /// Each statement runs on its own connection with no explicit transaction, which drop and
        /// create database require.
        /// </summary>
        static void Executa(NpgsqlConnectionStringBuilder ligacao, string sql)
        {
            using (var con = new NpgsqlConnection(ligacao.ConnectionString))
            {
                con.Open();
                new NpgsqlCommand(sql, con).ExecuteNonQuery();
            }
        }
    }

    /// <summary>
    /// Classes marked [Collection("bd")] share one BdTestes instance and don't run in parallel with
    /// each other.
    /// </summary>
    [CollectionDefinition("bd")]
    public class ColecaoBd : ICollectionFixture<BdTestes> { }
}

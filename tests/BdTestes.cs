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
            var ligacao = new NpgsqlConnectionStringBuilder(Environment.GetEnvironmentVariable("SELNELOR_BD")
                ?? "Host=localhost;Username=postgres;Password=postgres;Database=escola");
            ligacao.Database = "postgres";
            Executa(ligacao, "drop database if exists escola_testes with (force)");
            Executa(ligacao, "create database escola_testes");
            ligacao.Database = "escola_testes";
            Executa(ligacao, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")));
            Environment.SetEnvironmentVariable("SELNELOR_BD", ligacao.ConnectionString);

            using (var con = new NpgsqlConnection(ligacao.ConnectionString))
            {
                con.Open();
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
                Insere("Identidade.I_IdentAluno", 1, 100, "Ana Silva", "123456789", "F", new DateTime(2008, 5, 4), 1,
                    "Rua A", 1, "ana@escola.pt", "910000000", 1, "555", 3, 20, 1, 3, 20, 1);
                Insere("Identidade.I_IdentAluno", 2, 101, "Rui Costa", "987654321", "M", new DateTime(2009, 1, 2), 1,
                    "Rua B", null, null, null, null, null, null, null, null, null, null, null);
                #endregion
            }
        }

        static void Executa(NpgsqlConnectionStringBuilder ligacao, string sql)
        {
            using (var con = new NpgsqlConnection(ligacao.ConnectionString))
            {
                con.Open();
                new NpgsqlCommand(sql, con).ExecuteNonQuery();
            }
        }
    }

    [CollectionDefinition("bd")]
    public class ColecaoBd : ICollectionFixture<BdTestes> { }
}

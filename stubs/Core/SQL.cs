// Stand-in for the core library that the files import, backed by PostgreSQL: runs the exporters'
// SQL Server queries, as written, on the database that the environment variable SELNELOR_BD names
// (an Npgsql connection string), rewriting only what PostgreSQL can't parse.
using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using InovarMais.Core.Shared;
using Npgsql;

namespace InovarMais.Core
{
    public static class SQL
    {
        const string LigacaoPorOmissao = "Host=localhost;Username=postgres;Password=postgres;Database=escola";

        // Words after which a string literal is a value, not a column alias.
        static readonly string[] PalavrasChave = { "select", "distinct", "all", "then", "else", "when", "like",
            "and", "or", "not", "in", "is", "case", "where", "on", "having" };

        /// <summary>
        /// Each database is a schema of one PostgreSQL database. The files read the same tables
        /// under two names, so two items share each schema.
        /// </summary>
        public static string GetBdName(BdItem bd)
        {
            switch (bd)
            {
                case BdItem.Main:
                case BdItem.Identidade:
                    return "Identidade";
                case BdItem.ParametrosMoodle:
                case BdItem.Comum:
                    return "Comum";
                case BdItem.Aluno:
                case BdItem.BaseRegular:
                    return "Aluno";
                default:
                    return "Profissional";
            }
        }

        public static DataTable Q(BdItem bd, string sql)
        {
            string ligacao = Environment.GetEnvironmentVariable("SELNELOR_BD") ?? LigacaoPorOmissao;
            using (var con = new NpgsqlConnection(ligacao))
            {
                con.Open();
                // Unqualified names resolve in bd's schema, as they do on that database's connection.
                using (var cmd = new NpgsqlCommand("set search_path to " + GetBdName(bd) + ", public", con))
                    cmd.ExecuteNonQuery();

                // Fill, unlike DataTable.Load, leaves the columns writable.
                var dt = new DataTable();
                using (var da = new NpgsqlDataAdapter(Traduz(sql), con))
                    da.Fill(dt);
                return dt;
            }
        }

        static string Traduz(string sql)
        {
            sql = Regex.Replace(sql, @"\.dbo\.", ".", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"convert\s*\(\s*datetime\s*,\s*((?:[^()]|\([^()]*\))*?)\s*,\s*102\s*\)",
                "cast($1 as timestamp)", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"varchar\s*\(\s*max\s*\)", "varchar", RegexOptions.IgnoreCase);

            // A literal is a column alias when it follows ')', a number, another literal or an
            // identifier that is not a keyword: NOME 'NOME_ALUNO', '' 'E', end 'X', 1 'X'.
            string anterior = "";
            return Regex.Replace(sql, @"'(?:[^']|'')*'|[A-Za-z_]\w*|\d+(?:\.\d+)?|\S", m =>
            {
                string antes = anterior;
                anterior = m.Value;
                if (m.Value[0] != '\'' || antes == "")
                    return m.Value;
                bool alias = antes == ")" || antes[0] == '\'' || char.IsDigit(antes[0])
                    || ((char.IsLetter(antes[0]) || antes[0] == '_') && !PalavrasChave.Contains(antes.ToLowerInvariant()));
                return alias ? "AS \"" + m.Value.Substring(1, m.Value.Length - 2) + "\"" : m.Value;
            });
        }
    }
}

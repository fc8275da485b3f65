/*
 * Tests the shared helpers directly: situation codes from level and result text, enum lookup, CSV
 * from a query or a DataTable, the IN-list builder and the file timestamp. The "bd" collection
 * gives the query test the fixture database, and L comes from the export tests.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using InovarMais.Core.Shared;
using Xunit;
using static selneLor.Testes.ExportacoesTestes;

namespace selneLor.Testes
{
    [Collection("bd")]
    public class UtilsTestes
    {
        /// <summary>
        /// The same text maps to different codes by level: aprovado gives 1 at level 11, 3 at 13
        /// and 9 at 16; case is ignored.
        /// </summary>
        [Theory]
        [InlineData(8, "transita", 3, "Aprovado")]
        [InlineData(10, "Não Transita", 4, "Não Aprovado")]
        [InlineData(13, "aprovado", 3, "Aprovado")]
        [InlineData(16, "aprovado", 9, "Concluiu")]
        [InlineData(16, "não transita", 10, "Não Concluiu")]
        [InlineData(11, "aprovado", 1, "Transita")]
        [InlineData(11, "não aprovado", 2, "Não Transita")]
        [InlineData(8, "pendente", 6, "Pendente")]
        public void CalculaSituacao_PeloNivelEPeloTexto(int nivel, string texto, int codigo, string descricao)
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

            Situacao situacao = Utils.CalculaSituacao(texto, nivel);

            Assert.Equal(codigo, situacao.Codigo);
            // Value 10 has two members, "Não Concluiu" and "Não concluiu".
            Assert.Equal(descricao, situacao.Descricao, ignoreCase: true);
        }

        [Fact]
        public void CalculaSituacao_TextoDesconhecidoLancaExcecao()
        {
            // Unknown text throws ArgumentException instead of falling back to a default.
            Assert.Throws<ArgumentException>(() => Utils.CalculaSituacao("Talvez", 11));
        }

        [Fact]
        public void GetCodigoEnum_PeloNomeOuPelaDescricao()
        {
            Assert.Equal(TipoFaltas.FJ, Utils.GetCodigoEnum<TipoFaltas>("FJ"));
            // Either the member name or its description text finds the member.
            Assert.Equal(TipoFaltas.TPC, Utils.GetCodigoEnum<TipoFaltas>("Trabalho para casa"));
        }

        [Fact]
        public void GetCSV_LinhasDaConsultaEUmErroComoVazio()
        {
            const string sql = "select PK_Turma, AnoLectivo from M_Turma";

            Assert.Equal(L(1, 2023) + Environment.NewLine, Utils.GetCSV(BdItem.Aluno, sql));
            Assert.Equal(new[] { L(1, 2023) }, Utils.GetCSV2(BdItem.Aluno, sql));
            // A failing query gives an empty string from GetCSV and null from GetCSV2, with no
            // exception.
            Assert.Equal("", Utils.GetCSV(BdItem.Aluno, "select * from NaoExiste"));
            Assert.Null(Utils.GetCSV2(BdItem.Aluno, "select * from NaoExiste"));
        }

        [Fact]
        public void CriaCSV_CortaColunasFinaisEscreveDatasSoComODiaEDobraAsAspas()
        {
            DataTable Tabela(bool comLinha)
            {
                var dt = new DataTable();
                dt.Columns.Add("a", typeof(int));
                dt.Columns.Add("d", typeof(DateTime));
                dt.Columns.Add("c", typeof(string));
                if (comLinha)
                    dt.Rows.Add(1, new DateTime(2024, 2, 3, 10, 30, 0), "diz \"sim\"");
                return dt;
            }

            // The second argument drops that many columns from the end, so 1 leaves a and d; dates
            // keep only the day, and inner quotes are doubled.
            Assert.Equal(L(1, "2024-02-03") + Environment.NewLine, Utils.CriaCSV(Tabela(true), 1));
            Assert.Equal(new[] { L(1, "2024-02-03") }, Utils.CriaCVS2(Tabela(true), 1));
            Assert.Equal(L(1, "2024-02-03", "diz \"\"sim\"\"") + Environment.NewLine, Utils.CriaCSV(Tabela(true)));
            Assert.Equal(new[] { L(1, "2024-02-03", "diz \"\"sim\"\"") }, Utils.CriaCVS2(Tabela(true)));
            // A table with no rows gives an empty string and a null list.
            Assert.Equal("", Utils.CriaCSV(Tabela(false)));
            Assert.Null(Utils.CriaCVS2(Tabela(false)));
        }

        [Fact]
        public void BuildIn_ListaVaziaOuNulaDa_Menos1()
        {
            // An empty or null list still gives a syntactically valid IN list.
            Assert.Equal("(-1)", Utils.BuildIn(new List<int>()));
            Assert.Equal("(-1)", Utils.BuildIn(null));
        }

        [Fact]
        public void DaDataParaFicheiro_14AlgarismosDeAgora()
        {
            DateTime antes = DateTime.Now;
            string texto = Utils.DaDataParaFicheiro();

            Assert.Matches("^[0-9]{14}$", texto);
            // The text drops fractions of a second, so the lower bound allows one second before
            // the call.
            Assert.InRange(DateTime.ParseExact(texto, "yyyyMMddHHmmss", CultureInfo.InvariantCulture), antes.AddSeconds(-1), DateTime.Now);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace selneLor.Testes
{
    [Collection("bd")]
    public class ExportacoesTestes
    {
        static string[] Linhas(string csv) => csv.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);

        [Fact]
        public void Alunos_ExportaCadaAlunoEPreencheOsDadosEmFalta()
        {
            var linhas = Linhas(new Alunos(new List<int> { 1, 2 }).GetCVS());

            Assert.Equal(2, linhas.Length);
            Assert.Contains("\"1\",\"100\",\"Ana Silva\",\"123456789\",\"F\",\"2008-05-04\",\"1\",\"Portuguesa\",\"Rua A\",\"4700-123\",\"Braga\",\"\",\"\","
                + "\"ana@escola.pt\",\"910000000\",\"1\",\"Segurança Social\",\"555\",\"3\",\"Licenciatura\",\"20\",\"Professor\",\"2\",\"Especialistas\",\"1\",\"Empregado\","
                + "\"3\",\"Licenciatura\",\"20\",\"Professor\",\"2\",\"Especialistas\",\"1\",\"Empregado\"", linhas);
            string rui = linhas.Single(l => l.StartsWith("\"2\""));
            Assert.Contains("\"0000-000\"", rui);
            Assert.EndsWith("\"99999\",\"SEM DADOS\",\"999999\",\"SEM DADOS\",\"99999\",\"SEM DADOS\",\"99999\",\"SEM DADOS\"", rui);
        }
    }
}

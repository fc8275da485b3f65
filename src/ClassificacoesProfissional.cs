/*
 * Builds evaluation records for the professional-course database for one school year. GetCSV joins
 * two sources: final subject grades from GetSQL, turned into CSV lines by Utils.GetCSV2, and three
 * hand-built lines per completed course (PAP, FCT and course average) from
 * GetCSV_AvaliacoesPAP_FCT_NC. Both queries use the dbProf prefix set in the constructor.
 * RetornaAvaliacao writes its fields in the same order as the column aliases of GetSQL, so the two
 * sources share one layout.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using InovarMais.Core.Shared;

using InovarMais.Core.Extensions.Data;
using System.Collections;

namespace selneLor
{
    public class ClassificacoesProfissional
    {
        /// <summary>
        /// Database name plus ".dbo.", set once in the constructor and used to qualify every table
        /// in both queries.
        /// </summary>
        private string dbProf { get; set; }

        public ClassificacoesProfissional()
        {
            dbProf = InovarMais.Core.SQL.GetBdName(BdItem.BaseProf) + ".dbo.";
        }

        /// <summary>
        /// Either source may be null or empty and only non-empty ones are appended, so the result
        /// is never null but may be empty. Subject grades come first, then course completion
        /// records.
        /// </summary>
        public List<string> GetCSV(int anoLetivo)
        {
            List<string> ret = new List<string>();
            var s = Utils.GetCSV2(BdItem.BaseProf, GetSQL(anoLetivo));
            var sAval = GetCSV_AvaliacoesPAP_FCT_NC(anoLetivo);
            if ((s != null) && (s.Any()))
                ret.AddRange(s);
            if ((sAval != null) && (sAval.Any()))
                ret.AddRange(sAval);
            return ret;
        }

        private string GetSQL(int anoLetivo)
        {
            string sql = $@"
select   
    distinct 'NF_' + cast(lM.PK_LinhaMatricula as varchar) 'ERPPK_AVALIACAO',  
    M.FK_Aluno 'ERPPK_ALUNO',  
    T.AnoLectivo 'ANO_LECTIVO_MATRICULA',  
    '' 'COD_PERIODO',  
    '' 'NOME_PERIODO', 
    'NF' 'COD_TIPO_AVALIACAO',  
    'Nota Final' 'NOME_TIPO_AVALIACAO',  
    'NF' 'COD_AVALIACAO',  
    'Nota Final' 'NOME_AVALIACAO',  
    (select convert(datetime,max(DataNota),102) from {dbProf}M_LinhaMatriculaModulo LMM Where LM.PK_LinhaMatricula = LMM.FK_LinhaMatricula) 'DATA_AVALIACAO',  
    'PROF_' + cast(D.PK_Disciplina as varchar) 'COD_DISCIPLINA',  
    d.NomeExtenso 'NOME_DISCIPLINA',  
    lm.ClassificacaoFinal 'RESULTADO_AVALIACAO',  
    1  'COD_RESULTADO_AVALIACAO',  
    'Passou' 'NOME_RESULTADO_AVALIACAO',  
    PT.FK_Professor 'ERPPK_PROF_AVALIACAO',  
    'N' 'AVALIACAO_OFICIAL',  
    ''  'OBS_AVALIACAO',  
    1 'NOTA_POSITIVA',  
    0 'NOTA_NEGATIVA' 
from {dbProf}M_Matricula M  
    join {dbProf}M_LinhaMatricula LM on LM.FK_Matricula = M.PK_Matricula  
    join {dbProf}M_OfertaTurno OT on OT.PK_OfertaTurno = lm.FK_OfertaTurno  
    join {dbProf}M_OfertaCurricular OC on Oc.PK_OfertaCurricular = OT.FK_OfertaCurricular  
    join {dbProf}M_Turma T on OC.FK_Turma = T.PK_Turma  
    join {dbProf}C_DistribuicaoCurricular DC on OC.FK_DistribuicaoCurricular = PK_DistribuicaoCurricular 
    join {dbProf}C_MatrizCurricular MC on MC.PK_MatrizCurricular = DC.FK_MatrizCurricular  
    join {dbProf}C_Disciplina D on D.PK_Disciplina = MC.FK_Disciplina  
    left join {dbProf}M_ProfessorTurno PT on PT.FK_OfertaTurno = OT.PK_OfertaTurno
    join (
        select FK_Disciplina, fk_aluno, min(PK_LinhaMatricula) pk_linhamatricula
        from {dbProf}M_Matricula M  
            join {dbProf}M_LinhaMatricula LM on LM.FK_Matricula = M.PK_Matricula  
            join {dbProf}M_OfertaTurno OT on OT.PK_OfertaTurno = lm.FK_OfertaTurno  
            join {dbProf}M_OfertaCurricular OC on Oc.PK_OfertaCurricular = OT.FK_OfertaCurricular  
            join {dbProf}M_Turma T on OC.FK_Turma = T.PK_Turma  
            join {dbProf}C_DistribuicaoCurricular DC on OC.FK_DistribuicaoCurricular = PK_DistribuicaoCurricular 
            join {dbProf}C_MatrizCurricular MC on MC.PK_MatrizCurricular = DC.FK_MatrizCurricular  
        where t.AnoLectivo = {anoLetivo} and ClassificacaoFinal > 0
        group by FK_Disciplina, fk_aluno) as GRP 
    on GRP.FK_Aluno = m.FK_Aluno and grp.FK_Disciplina = d.PK_Disciplina and grp.pk_linhamatricula = lm.PK_LinhaMatricula
    where t.AnoLectivo = {anoLetivo} and ClassificacaoFinal > 0";

            return sql;
        }

        /// <summary>
        /// Selects course completions whose certificate date is set and whose completion year
        /// equals anoLetivo. It returns null when there are none, otherwise three lines per
        /// completion in the order PAP, FCT, NC.
        /// </summary>
        private List<string> GetCSV_AvaliacoesPAP_FCT_NC(int anoLetivo)
        {
            string sql = $@"
select PK_Habilitacao, pap, fct, MediaCurso, DataCartaCurso, AnoLectivoConclusao, M_Matricula.FK_Aluno 
from {dbProf}M_Habilitacao  
    join {dbProf}M_Matricula on PK_Matricula = FK_Matricula
where DataCartaCurso is not null AND AnoLectivoConclusao = {anoLetivo} ";
            var dt = InovarMais.Core.SQL.Q(BdItem.BaseProf, sql);
            if (dt.Rows.Count == 0)
                return null;
            List<string> ret = new List<string>();
            foreach (DataRow dr in dt.Rows)
            {
                ret.Add(RetornaAvaliacao("PAP", "PAP", dr));
                ret.Add(RetornaAvaliacao("FCT", "FCT", dr));
                ret.Add(RetornaAvaliacao("NC", "Nota Curso", dr));
            }
            return ret;
        }

        private string RetornaAvaliacao(string CodAvaliacao, string DescricaoAvaliacao, DataRow dr)
        {
            // Collects 20 fields, each wrapped in double quotes, in the column order of GetSQL.
            // The key joins code and PK_Habilitacao, so 'PAP' with key 7 gives "PAP_7". The date
            // is DataCartaCurso as yyyy-MM-dd. Period, subject and teacher fields stay empty, and
            // the type is always 'CI'.
            ArrayList lDados = new ArrayList();
            // 'Nota Curso' takes its grade from MediaCurso; any other call reads the column named
            // by the code, so "PAP" reads the pap value selected above.
            string nomeCampoNota = (DescricaoAvaliacao == "Nota Curso") ? "MediaCurso" : CodAvaliacao;

            //ERPPK_AVALIACAO
            lDados.Add(@"""" + CodAvaliacao + @"_" + dr.Try("PK_Habilitacao", 0).ToString() + @"""");

            //ERPPK_ALUNO,
            lDados.Add(@"""" + dr.Try("FK_Aluno", "") + @"""");

            //ANO_LECTIVO_MATRICULA,
            lDados.Add(@"""" + dr.Try("AnoLectivoConclusao") + @"""");

            //COD_PERIODO	
            lDados.Add(@""""+ @"""");

            //NOME_PERIODO
            lDados.Add(@"""" + @"""");

            //COD_TIPO_AVALIACAO
            lDados.Add(@"""" + "CI"+ @"""");

            //NOME_TIPO_AVALIACAO
            lDados.Add(@"""" + "Classificação Interna" + @"""");

            //COD_AVALIACAO
            lDados.Add(@"""" + CodAvaliacao + @"""");

            //NOME_AVALIACAO
            lDados.Add(@"""" + DescricaoAvaliacao + @"""");

            //DATA_AVALIACAO
            lDados.Add(@"""" + dr.Try("DataCartaCurso", new DateTime()).ToString("yyyy-MM-dd") + @"""");

            //COD_DISCIPLINA
            lDados.Add(@""""+ @"""");

            //NOME_DISCIPLINA
            lDados.Add(@""""+ @"""");

            //RESULTADO_AVALIACAO
            lDados.Add(@"""" + dr.Try(nomeCampoNota, 0) + @"""");

            //COD_RESULTADO_AVALIACAO
            lDados.Add(@"""" + "1"+ @"""");

            //NOME_RESULTADO_AVALIACAO
            lDados.Add(@"""" + "Passou"+ @"""");

            //ERPPK_PROF_AVALIACAO
            lDados.Add(@"""" + @"""");

            //AVALIACAO_OFICIAL
            lDados.Add(@"""" + "N"+ @"""");

            //OBS_AVALIACAO,
            lDados.Add(@"""" + @"""");

            //NOTA_POSITIVA
            lDados.Add(@""""+ @"""");

            //NOTA_NEGATIVA
            lDados.Add(@""""+ @"""");


            // Field values are concatenated inside quotes without escaping, so a value holding a
            // double quote or comma alters the line's field layout.
            return String.Join(",", lDados.ToArray());
        }
    }
}

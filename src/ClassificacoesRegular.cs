/*
 * Gathers the regular-course assessments of one school year as CSV lines: first- and second-phase
 * exams, final subject grades, and the internal grade for each of the three periods. GetCSV runs
 * each query built here through Utils.GetCSV2 under BdItem.Aluno and joins the results into one
 * list. Every query names its tables through the two database prefixes set in the constructor.
 */
using System.Collections.Generic;
using InovarMais.Core;
using InovarMais.Core.Shared;

namespace selneLor
{
	public class ClassificacoesRegular
	{
		#region private

		/// <summary>
		/// Database name plus '.dbo.' prefixes, built once in the constructor. Every table in the
		/// three queries is qualified with one of them, so the queries do not rely on the
		/// connection's current database.
		/// </summary>
		private string dbAluno { set; get; }
		private string dbIdent { set; get; }

		#endregion

		#region public
		public ClassificacoesRegular()
		{
			dbAluno = SQL.GetBdName(BdItem.Aluno) + ".dbo.";
			dbIdent = SQL.GetBdName(BdItem.Identidade) + ".dbo.";
		}

		/// <summary>
		/// Rows are gathered in a fixed order: exams, then final grades, then periods 1, 2 and 3.
		/// All three query builders emit the same twenty columns in the same order, so their lines
		/// can share one list.
		/// </summary>
		public List<string> GetCSV(int anoLetivo)
		{
			List<string> lRetorno = new List<string>();
            List<string> lRes = Utils.GetCSV2(BdItem.Aluno, GetSQLExames(anoLetivo));
            // A non-null exam result becomes the list itself, and later results are appended to
            // it.
            if (lRes != null)
                lRetorno = lRes;

            lRes = Utils.GetCSV2(BdItem.Aluno, GetSQLAvalicaoFinal(anoLetivo));
            if (lRes != null)
                lRetorno.AddRange(lRes);

            // i runs from 1 to 3, one query per school period.
            for (int i = 1; i < 4; i++)
            {
                lRes = Utils.GetCSV2(BdItem.Aluno, GetSQLPeriodos(i, anoLetivo));
                if (lRes != null)
                    lRetorno.AddRange(lRes);
            }

            return lRetorno;
		}


		private string GetSQLPeriodos(int periodo, int anoLetivo)
		{
			// For periodo 2, pxp is '2P' and px is 'P2'. The query then reads Nota2P,
			// Nota2PPositiva and P2DataFim and builds keys such as '2P_15'.
			string pxp = periodo + "P";
			string px = "P" + periodo;

			string sql = " select  distinct    '" + pxp + "_' + cast(lN.PK_LinhaMatriculaNota as varchar) 'ERPPK_AVALIACAO'," +
					 "    m.FK_Aluno 'ERPPK_ALUNO'," +
                            "    t.AnoLectivo 'ANO_LECTIVO_MATRICULA'," +
                            "    '" + px + "' 'COD_PERIODO'," +
                            "    '" + periodo + "º Periodo' 'NOME_PERIODO'," +
                            "    'CI' 'COD_TIPO_AVALIACAO'," +
                            "    'Classificação Interna' 'NOME_TIPO_AVALIACAO'," +
                            "    'CI' 'COD_AVALIACAO'," +
                            "    'Classificação Interna' 'NOME_AVALIACAO'," +
                            "    convert(datetime," + px + "DataFim, 102) 'DATA_AVALIACAO'," +
                            "    'REG_' + cast(D.PK_Disciplina as varchar) 'COD_DISCIPLINA'," +
                            "    d.NomeExtenso 'NOME_DISCIPLINA'," +
                            "    ln.Nota" + pxp + " 'RESULTADO_AVALIACAO', ";


			// Only the third period carries the TransitaAno result, as '1'/'0' with
			// 'Passou'/'Reprovou'. Periods 1 and 2 send empty strings so the column layout stays
			// the same.
			if (periodo == 3)
				sql += " cast(lm.TransitaAno as varchar(max)) 'COD_RESULTADO_AVALIACAO',  " +
				"CASE lm.TransitaAno WHEN 1 THEN 'Passou' WHEN 0 THEN 'Reprovou' END 'NOME_RESULTADO_AVALIACAO', ";

			else
				sql += "   ''  'COD_RESULTADO_AVALIACAO',    ''  'NOME_RESULTADO_AVALIACAO', ";

			// NOTA_NEGATIVA is the inverse of the positive flag: 1 gives '0' and 0 gives '1'.
			sql += "   OP.FK_Professor 'ERPPK_PROF_AVALIACAO',    'N' 'AVALIACAO_OFICIAL'," +
                            "    ''  'OBS_AVALIACAO'," +
                            "    cast(ln.Nota" + pxp + "Positiva as varchar) 'NOTA_POSITIVA'," +
                            "    case ln.Nota" + pxp + "Positiva when 1 then '0' " +
                                            " when null then null " +
                                            "when 0 then '1' end 'NOTA_NEGATIVA'  ";
   			// OfertaProfessor is left-joined, so a grade with no teacher still appears, with a
   			// null teacher. A shift with several teachers yields one row per teacher, and distinct
   			// only removes fully identical rows. The join to D_AnoLectivo keeps only years listed
   			// there. Grades that are null, empty or end in ')' are skipped.
   			sql +=
			"from " + dbAluno + "M_Matricula M" +
	"    inner join " + dbAluno + "M_LinhaMatricula LM on LM.FK_Matricula = M.PK_Matricula" +
	"    inner join " + dbAluno + "M_Turma T on M.FK_Turma = T.PK_Turma" +
	"    inner join " + dbAluno + "M_LinhaMatriculaNotas LN on ln.FK_LinhaMatricula = LM.PK_LinhaMatricula" +
	"    inner join " + dbAluno + "M_OfertaTurno OT on OT.PK_OfertaTurno = lm.FK_OfertaTurno" +
	"    inner join " + dbAluno + "M_OfertaCurricular OC on Oc.PK_OfertaCurricular = OT.FK_OfertaCurricular" +
	"    inner join " + dbAluno + "C_MatrizCurricular MC on MC.PK_MatrizCurricular = OC.FK_MatrizCurricular" +
	"    inner join " + dbAluno + "C_Disciplina D on D.PK_Disciplina = MC.FK_Disciplina" +
	"    left join " + dbAluno + "M_OfertaProfessor OP on OP.FK_OfertaTurno = OT.PK_OfertaTurno" +
	"    inner join " + dbIdent + "D_AnoLectivo AL on t.AnoLectivo = AL.Ano" +
"  where t.AnoLectivo = " + anoLetivo + " and ln.Nota" + pxp + " is not null and ln.Nota" + pxp + " not like '%)' and ln.Nota" + pxp + " <> ''";

			return sql;
		}
		/// <summary>
		/// Final grades come from Nota_CFD in M_LinhaMatriculaNotasSecundario, and the subquery
		/// drops null, '0' and empty values. Unlike the period query, M_OfertaProfessor is an inner
		/// join, so a grade whose shift has no teacher row is left out, and no distinct is applied.
		/// Period, date and result columns are empty strings, and NOTA_POSITIVA is always '1'.
		/// </summary>
		private string GetSQLAvalicaoFinal(int anoLetivo)
		{
			return string.Format(@"
select 
    'CF_' + cast(lN.PK_LinhaMatriculaNota as varchar) 'ERPPK_AVALIACAO',
    m.FK_Aluno 'ERPPK_ALUNO',
    t.AnoLectivo 'ANO_LECTIVO_MATRICULA',
    '' 'COD_PERIODO',
    '' 'NOME_PERIODO',
    'CF' 'COD_TIPO_AVALIACAO',
    'Classificação Final' 'NOME_TIPO_AVALIACAO',
    'CF' 'COD_AVALIACAO',
    'Classificação Final' 'NOME_AVALIACAO',
    '' 'DATA_AVALIACAO',
    'REG_' + cast(D.PK_Disciplina as varchar) 'COD_DISCIPLINA',
    d.NomeExtenso 'NOME_DISCIPLINA',
    LMNS.Nota_CFD 'RESULTADO_AVALIACAO',
    '' 'COD_RESULTADO_AVALIACAO',
    '' 'NOME_RESULTADO_AVALIACAO',
    OP.FK_Professor 'ERPPK_PROF_AVALIACAO',
    'N' 'AVALIACAO_OFICIAL',
    '' 'OBS_AVALIACAO',
    '1' 'NOTA_POSITIVA',
    '0' 'NOTA_NEGATIVA'
from {0}M_Matricula M
    join {0}M_LinhaMatricula LM on LM.FK_Matricula = M.PK_Matricula
    join {0}M_OfertaTurno OT on OT.PK_OfertaTurno = lm.FK_OfertaTurno
    join {0}M_Turma T on M.FK_Turma = T.PK_Turma
    join {0}M_LinhaMatriculaNotas LN on ln.FK_LinhaMatricula = LM.PK_LinhaMatricula
    join (
        select FK_LinhaMatriculaNotas, Nota_CFD 
        from {0}M_LinhaMatriculaNotasSecundario 
        where Nota_CFD is not null and nota_cfd <> '0' and nota_cfd <> '') LMNS 
        on LMNS.FK_LinhaMatriculaNotas = LN.PK_LinhaMatriculaNota
    join {0}M_OfertaCurricular OC on Oc.PK_OfertaCurricular = OT.FK_OfertaCurricular
    join {0}C_MatrizCurricular MC on MC.PK_MatrizCurricular = OC.FK_MatrizCurricular
    join {0}C_Disciplina D on D.PK_Disciplina = MC.FK_Disciplina
    join {0}M_OfertaProfessor OP on OP.FK_OfertaTurno = OT.PK_OfertaTurno
where t.AnoLectivo = {1}", dbAluno, anoLetivo);
		}

		/// <summary>
		/// Two halves joined by union all, one per exam phase, both reading the same
		/// D_RegistoExames row; the 'EX1F_' and 'EX2F_' prefixes keep their keys apart. A phase
		/// appears only when its grade is above 0, and a grade above 2 counts as passed. So 3 gives
		/// 'Passou' with NOTA_POSITIVA 1, while 2 gives 'Reprovou' with NOTA_NEGATIVA 1. Exams are
		/// marked official ('S') and carry no teacher.
		/// </summary>
		private string GetSQLExames(int anoLetivo)
		{
			return string.Format(@"
select distinct 
    'EX1F_' + cast(re.pk_registoExames2_3Ciclo as varchar) 'ERPPK_AVALIACAO',
    RE.FK_Aluno 'ERPPK_ALUNO',
    RE.AnoLectivo 'ANO_LECTIVO_MATRICULA',
    'EX1F' 'COD_PERIODO',
    'Exame 1ª Fase' 'NOME_PERIODO',
    'EX' 'COD_TIPO_AVALIACAO',
    'Exame' 'NOME_TIPO_AVALIACAO',
    'EX' 'COD_AVALIACAO',
    'Exame' 'NOME_AVALIACAO',
    convert(datetime, DataExame, 102) 'DATA_AVALIACAO',
    'REG_' + cast(FK_Disciplina as varchar) 'COD_DISCIPLINA',
    d.NomeExtenso 'NOME_DISCIPLINA',
    NotaExame1Fase 'RESULTADO_AVALIACAO',
    case when NotaExame1Fase > 2 then 1 else 0 end  'COD_RESULTADO_AVALIACAO',
    case when NotaExame1Fase > 2 then 'Passou' else 'Reprovou' end  'NOME_RESULTADO_AVALIACAO',
    '' 'ERPPK_PROF_AVALIACAO',
    'S' 'AVALIACAO_OFICIAL',
    ''  'OBS_AVALIACAO',
    case when NotaExame1Fase > 2 then 1 else 0 end 'NOTA_POSITIVA',
    case when NotaExame1Fase > 2 then 0 else 1 end 'NOTA_NEGATIVA'
from {0}D_RegistoExames RE
    join {0}C_Disciplina D on PK_Disciplina = FK_Disciplina
where AnoLectivo = {1} and NotaExame1Fase > 0

union all

select distinct 
    'EX2F_' + cast(re.pk_registoExames2_3Ciclo as varchar) 'ERPPK_AVALIACAO',
    RE.FK_Aluno 'ERPPK_ALUNO',
    RE.AnoLectivo 'ANO_LECTIVO_MATRICULA',
    'EX2F' 'COD_PERIODO',
    'Exame 2ª Fase' 'NOME_PERIODO',
    'EX' 'COD_TIPO_AVALIACAO',
    'Exame' 'NOME_TIPO_AVALIACAO',
    'EX' 'COD_AVALIACAO',
    'Exame' 'NOME_AVALIACAO',
    convert(datetime, DataExame, 102) 'DATA_AVALIACAO',
    'REG_' + cast(FK_Disciplina as varchar) 'COD_DISCIPLINA',
    d.NomeExtenso 'NOME_DISCIPLINA',
    NotaExame2Fase 'RESULTADO_AVALIACAO',
    case when NotaExame2Fase > 2 then 1 else 0 end  'COD_RESULTADO_AVALIACAO',
    case when NotaExame2Fase > 2 then 'Passou' else 'Reprovou' end  'NOME_RESULTADO_AVALIACAO',
    '' 'ERPPK_PROF_AVALIACAO',
    'S' 'AVALIACAO_OFICIAL',
    ''  'OBS_AVALIACAO',
    case when NotaExame2Fase > 2 then 1 else 0 end 'NOTA_POSITIVA',
    case when NotaExame2Fase > 2 then 0 else 1 end 'NOTA_NEGATIVA'
from {0}D_RegistoExames RE
    join {0}C_Disciplina D on PK_Disciplina = FK_Disciplina
where AnoLectivo = {1} and NotaExame2Fase > 0", dbAluno, anoLetivo);
		}
		#endregion
	}
}

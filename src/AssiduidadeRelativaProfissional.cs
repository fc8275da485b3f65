/*
 * Counts the lessons given per student, class, subject and shift in the professional-course
 * database for each of three terms of a school year. GetSQL builds a single statement of three
 * SELECTs joined by UNION ALL, labelled '1P', '2P' and '3P'. Each SELECT pairs a student's
 * enrolment in a class shift with the number of lesson summary records counted for that shift,
 * class and subject inside the term's dates. GetCSV runs the statement on the professional
 * database and converts the table with Utils.CriaCVS2.
 */
using System.Collections.Generic;

using InovarMais.Core.Shared;

namespace selneLor
{
    public class AssiduidadeRelativaProfissional
    {
        /// <summary>
        /// Returns null rather than an empty list when no rows come back, so callers have to test
        /// for null before iterating.
        /// </summary>
        public List<string> GetCSV(int anoLetivo)
        {
            var dt = InovarMais.Core.SQL.Q(BdItem.BaseProf, GetSQL(anoLetivo));
            if (dt.Rows.Count == 0)
                return null;
            return Utils.CriaCVS2(dt);
        }

        /// <summary>
        /// The three branches differ only in the date filter and the period label. The first counts
        /// summaries up to P1DataFim with no lower bound. The second and third use inclusive ranges
        /// from P2DataInicio to P2DataFim and from P3DataInicio to P3DataFim, read from
        /// D_AnoLectivo for the year. Class and subject codes get the prefix 'PROF_', so class 42
        /// becomes 'PROF_42', unlike the 'REG_' codes of the regular export. The summary subquery
        /// is an inner join, so an enrolment with no summaries in a term has no row for that term.
        /// DISTINCT works inside each branch only, and UNION ALL keeps every branch's rows.
        /// </summary>
        public string GetSQL(int anoLetivo)
        {
            // Every table, the subquery's included, is qualified with this prefix, so the
            // statement reads from the professional database by name.
            string dbProf = InovarMais.Core.SQL.GetBdName(BdItem.BaseProf) + ".dbo.";
            string sql = $@"
SELECT DISTINCT M.FK_Aluno 'ERPPK_ALUNO', 'PROF_' + CAST(OC.FK_Turma AS VARCHAR) 'COD_TURMA', 'PROF_' + cast(MC.FK_Disciplina as varchar) 'COD_DISCIPLINA', OT.Numero 'Turno', tm.AnoLectivo, PS.Total 'AulasDadas', '1P' 'PeriodoLetivo'
FROM {dbProf}M_Matricula M  
    JOIN {dbProf}M_LinhaMatricula LM ON M.PK_Matricula = LM.FK_Matricula 
    JOIN {dbProf}M_OfertaTurno OT ON OT.PK_OfertaTurno = LM.FK_OfertaTurno 
    JOIN {dbProf}M_OfertaCurricular OC ON OC.PK_OfertaCurricular = OT.FK_OfertaCurricular 
    JOIN {dbProf}C_DistribuicaoCurricular DC ON DC.PK_DistribuicaoCurricular = OC.FK_DistribuicaoCurricular 
    JOIN {dbProf}C_MatrizCurricular MC ON MC.PK_MatrizCurricular = DC.FK_MatrizCurricular 
    JOIN {dbProf}M_Turma TM ON TM.PK_Turma = OC.FK_Turma
    JOIN (
        SELECT FK_OfertaTurno, FK_Turma, FK_Disciplina, COUNT(PK_ProfessorSumario) Total 
        FROM {dbProf}P_ProfessorSumario PS 
            JOIN {dbProf}M_Turma T ON T.PK_Turma = PS.FK_Turma
            JOIN {dbProf}D_AnoLectivo AN ON AN.Ano = T.AnoLectivo 
        WHERE T.AnoLectivo = {anoLetivo} AND PS.DataSumario <= P1DataFim 
        GROUP BY FK_Turma, FK_OfertaTurno,  FK_Disciplina) as PS 
    ON PS.FK_Disciplina = MC.FK_Disciplina and ps.FK_Turma = OC.FK_Turma and ps.FK_OfertaTurno = OT.PK_OfertaTurno 

UNION ALL

SELECT DISTINCT M.FK_Aluno 'ERPPK_ALUNO', 'PROF_' + CAST(OC.FK_Turma AS VARCHAR) 'COD_TURMA', 'PROF_' + cast(MC.FK_Disciplina as varchar) 'COD_DISCIPLINA', OT.Numero 'Turno', tm.AnoLectivo, PS.Total 'AulasDadas', '2P' 'PeriodoLetivo'
FROM {dbProf}M_Matricula M  
    JOIN {dbProf}M_LinhaMatricula LM ON M.PK_Matricula = LM.FK_Matricula 
    JOIN {dbProf}M_OfertaTurno OT ON OT.PK_OfertaTurno = LM.FK_OfertaTurno 
    JOIN {dbProf}M_OfertaCurricular OC ON OC.PK_OfertaCurricular = OT.FK_OfertaCurricular 
    JOIN {dbProf}C_DistribuicaoCurricular DC ON DC.PK_DistribuicaoCurricular = OC.FK_DistribuicaoCurricular 
    JOIN {dbProf}C_MatrizCurricular MC ON MC.PK_MatrizCurricular = DC.FK_MatrizCurricular 
    JOIN {dbProf}M_Turma TM ON TM.PK_Turma = OC.FK_Turma
    JOIN (
        SELECT FK_OfertaTurno, FK_Turma, FK_Disciplina, COUNT(PK_ProfessorSumario) Total 
        FROM {dbProf}P_ProfessorSumario PS 
            JOIN {dbProf}M_Turma T ON T.PK_Turma = PS.FK_Turma
            JOIN {dbProf}D_AnoLectivo AN ON AN.Ano = T.AnoLectivo 
        WHERE T.AnoLectivo = {anoLetivo} AND ( PS.DataSumario >= P2DataInicio AND PS.DataSumario <= P2DataFim)
        GROUP BY FK_Turma, FK_OfertaTurno,  FK_Disciplina) as PS 
    ON PS.FK_Disciplina = MC.FK_Disciplina and ps.FK_Turma = OC.FK_Turma and ps.FK_OfertaTurno = OT.PK_OfertaTurno 

UNION ALL

SELECT DISTINCT M.FK_Aluno 'ERPPK_ALUNO', 'PROF_' + CAST(OC.FK_Turma AS VARCHAR) 'COD_TURMA', 'PROF_' + cast(MC.FK_Disciplina as varchar) 'COD_DISCIPLINA', OT.Numero 'Turno', tm.AnoLectivo, PS.Total 'AulasDadas', '3P' 'PeriodoLetivo'
FROM {dbProf}M_Matricula M  
    JOIN {dbProf}M_LinhaMatricula LM ON M.PK_Matricula = LM.FK_Matricula 
    JOIN {dbProf}M_OfertaTurno OT ON OT.PK_OfertaTurno = LM.FK_OfertaTurno 
    JOIN {dbProf}M_OfertaCurricular OC ON OC.PK_OfertaCurricular = OT.FK_OfertaCurricular 
    JOIN {dbProf}C_DistribuicaoCurricular DC ON DC.PK_DistribuicaoCurricular = OC.FK_DistribuicaoCurricular 
    JOIN {dbProf}C_MatrizCurricular MC ON MC.PK_MatrizCurricular = DC.FK_MatrizCurricular 
    JOIN {dbProf}M_Turma TM ON TM.PK_Turma = OC.FK_Turma
    JOIN (
        SELECT FK_OfertaTurno, FK_Turma, FK_Disciplina, COUNT(PK_ProfessorSumario) Total 
        FROM {dbProf}P_ProfessorSumario PS 
            JOIN {dbProf}M_Turma T ON T.PK_Turma = PS.FK_Turma
            JOIN {dbProf}D_AnoLectivo AN ON AN.Ano = T.AnoLectivo 
        WHERE T.AnoLectivo = {anoLetivo} AND ( PS.DataSumario >= P3DataInicio AND PS.DataSumario <= P3DataFim)
        GROUP BY FK_Turma, FK_OfertaTurno,  FK_Disciplina) as PS 
    ON PS.FK_Disciplina = MC.FK_Disciplina and ps.FK_Turma = OC.FK_Turma and ps.FK_OfertaTurno = OT.PK_OfertaTurno ";

            return sql;
        }
    }
}

/*
 * Counts the lessons given per student, class, subject and shift in the regular-course database
 * for each of three terms of a school year. The statement has the same three-branch UNION ALL
 * shape as the professional export, labelled '1P', '2P' and '3P'. Term dates come from
 * D_AnoLectivo in the main database. GetCSV runs the statement on the regular database and
 * converts the rows with Utils.CriaCVS2.
 */
using System.Collections.Generic;

using InovarMais.Core.Shared;

namespace selneLor
{
    public class AssiduidadeRelativaRegular
    {
        /// <summary>
        /// Returns null rather than an empty list when no rows come back, so callers have to test
        /// for null.
        /// </summary>
        public List<string> GetCSV(int anoLetivo)
        {
            var dt = InovarMais.Core.SQL.Q(BdItem.BaseRegular, GetSQL(anoLetivo));
            if (dt.Rows.Count == 0)
                return null;
            return Utils.CriaCVS2(dt);
        }

        /// <summary>
        /// The curricular matrix is joined straight from OC.FK_MatrizCurricular, with no
        /// distribution table in between, and TM is reached through the enrolment's own M.FK_Turma.
        /// The TM join names M_Turma without a database prefix, so SQL Server resolves it in the
        /// connection's current database. The first term counts summaries up to AN.P1DataFim; the
        /// other two use inclusive start and end dates. Codes are prefixed 'REG_', so subject 7
        /// becomes 'REG_7'. An enrolment with no summaries in a term drops out of that term's
        /// branch.
        /// </summary>
        public string GetSQL(int anoLetivo)
        {
            // Prefix for the regular database's tables, shared by all three branches and their
            // subqueries.
            string dbRegular = InovarMais.Core.SQL.GetBdName(BdItem.BaseRegular) + ".dbo.";
            // Prefix for the main database, used only to reach D_AnoLectivo and its term date
            // columns.
            string dbAdmin = InovarMais.Core.SQL.GetBdName(BdItem.Main) + ".dbo.";
            string sql = $@"
SELECT DISTINCT M.FK_Aluno 'ERPPK_ALUNO', 'REG_' + CAST(OC.FK_Turma AS VARCHAR) 'COD_TURMA', 'REG_' + cast(MC.FK_Disciplina as varchar) 'COD_DISCIPLINA', OT.Numero 'Turno', tm.AnoLectivo, PS.Total 'AulasDadas', '1P' 'PeriodoLetivo' 
FROM {dbRegular}M_Matricula M 
    JOIN {dbRegular}M_LinhaMatricula LM ON M.PK_Matricula = LM.FK_Matricula 
    JOIN {dbRegular}M_OfertaTurno OT ON OT.PK_OfertaTurno = LM.FK_OfertaTurno 
    JOIN {dbRegular}M_OfertaCurricular OC ON OC.PK_OfertaCurricular = OT.FK_OfertaCurricular 
    JOIN {dbRegular}C_MatrizCurricular MC ON MC.PK_MatrizCurricular = OC.FK_MatrizCurricular 
    JOIN M_Turma TM ON TM.PK_Turma = M.FK_Turma
    JOIN (
        SELECT FK_OfertaTurno, FK_Turma, FK_Disciplina, COUNT(PK_ProfessorSumario) Total 
        FROM {dbRegular}P_ProfessorSumario PS 
            JOIN {dbRegular}M_Turma T ON T.PK_Turma = PS.FK_Turma 
            JOIN {dbAdmin}D_AnoLectivo AN on AN.Ano = T.AnoLectivo
        WHERE T.AnoLectivo = {anoLetivo} AND PS.DataSumario <= AN.P1DataFim
        GROUP BY FK_Turma, FK_OfertaTurno, FK_Disciplina) as PS 
    ON PS.FK_Disciplina = MC.FK_Disciplina and ps.FK_Turma = OC.FK_Turma and ps.FK_OfertaTurno = OT.PK_OfertaTurno 

UNION ALL

SELECT DISTINCT M.FK_Aluno 'ERPPK_ALUNO', 'REG_' + CAST(OC.FK_Turma AS VARCHAR) 'COD_TURMA', 'REG_' + cast(MC.FK_Disciplina as varchar) 'COD_DISCIPLINA', OT.Numero 'Turno', tm.AnoLectivo, PS.Total 'AulasDadas', '2P' 'PeriodoLetivo' 
FROM {dbRegular}M_Matricula M 
    JOIN {dbRegular}M_LinhaMatricula LM ON M.PK_Matricula = LM.FK_Matricula 
    JOIN {dbRegular}M_OfertaTurno OT ON OT.PK_OfertaTurno = LM.FK_OfertaTurno 
    JOIN {dbRegular}M_OfertaCurricular OC ON OC.PK_OfertaCurricular = OT.FK_OfertaCurricular 
    JOIN {dbRegular}C_MatrizCurricular MC ON MC.PK_MatrizCurricular = OC.FK_MatrizCurricular 
    JOIN M_Turma TM ON TM.PK_Turma = M.FK_Turma
    JOIN (
        SELECT FK_OfertaTurno, FK_Turma, FK_Disciplina, COUNT(PK_ProfessorSumario) Total 
        FROM {dbRegular}P_ProfessorSumario PS 
            JOIN {dbRegular}M_Turma T ON T.PK_Turma = PS.FK_Turma 
            JOIN {dbAdmin}D_AnoLectivo AN on AN.Ano = T.AnoLectivo
        WHERE T.AnoLectivo = {anoLetivo} AND (PS.DataSumario >= AN.P2DataInicio AND PS.DataSumario <= AN.P2DataFim)
        GROUP BY FK_Turma, FK_OfertaTurno, FK_Disciplina) as PS 
    ON PS.FK_Disciplina = MC.FK_Disciplina and ps.FK_Turma = OC.FK_Turma and ps.FK_OfertaTurno = OT.PK_OfertaTurno

UNION ALL

SELECT DISTINCT M.FK_Aluno 'ERPPK_ALUNO', 'REG_' + CAST(OC.FK_Turma AS VARCHAR) 'COD_TURMA', 'REG_' + cast(MC.FK_Disciplina as varchar) 'COD_DISCIPLINA', OT.Numero 'Turno', tm.AnoLectivo, PS.Total 'AulasDadas', '3P' 'PeriodoLetivo' 
FROM {dbRegular}M_Matricula M 
    JOIN {dbRegular}M_LinhaMatricula LM ON M.PK_Matricula = LM.FK_Matricula 
    JOIN {dbRegular}M_OfertaTurno OT ON OT.PK_OfertaTurno = LM.FK_OfertaTurno 
    JOIN {dbRegular}M_OfertaCurricular OC ON OC.PK_OfertaCurricular = OT.FK_OfertaCurricular 
    JOIN {dbRegular}C_MatrizCurricular MC ON MC.PK_MatrizCurricular = OC.FK_MatrizCurricular 
    JOIN M_Turma TM ON TM.PK_Turma = M.FK_Turma
    JOIN (
        SELECT FK_OfertaTurno, FK_Turma, FK_Disciplina, COUNT(PK_ProfessorSumario) Total 
        FROM {dbRegular}P_ProfessorSumario PS 
            JOIN {dbRegular}M_Turma T ON T.PK_Turma = PS.FK_Turma 
            JOIN {dbAdmin}D_AnoLectivo AN on AN.Ano = T.AnoLectivo
        WHERE T.AnoLectivo = {anoLetivo} AND (PS.DataSumario >= AN.P3DataInicio AND PS.DataSumario <= AN.P3DataFim)
        GROUP BY FK_Turma, FK_OfertaTurno, FK_Disciplina) as PS 
    ON PS.FK_Disciplina = MC.FK_Disciplina and ps.FK_Turma = OC.FK_Turma and ps.FK_OfertaTurno = OT.PK_OfertaTurno";

            return sql;
        }
    }
}

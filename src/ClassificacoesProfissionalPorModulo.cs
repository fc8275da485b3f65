/*
 * Exports the module grades of professional-course students for one school year as CSV lines.
 * GetCSV passes the query from GetSQL to Utils.GetCSV2 under BdItem.Professional. It copies
 * whatever comes back into a fresh list, so callers get an empty list, not null, when nothing
 * matches.
 */
using System.Collections.Generic;
using System.Linq;
using InovarMais.Core;
using InovarMais.Core.Shared;

namespace selneLor
{		
    #region ClassificacoesPorModulo

    public class ClassificacoesProfissionalPorModulo
    {
        #region private
        private string dbProf { set; get; }

        #endregion
        #region public
        public ClassificacoesProfissionalPorModulo()
        {
            dbProf = SQL.GetBdName(BdItem.Professional) + ".dbo.";
        }

        public List<string> GetCSV(int anoLetivo)
        {
            List<string> lRetorno = new List<string>();
            // GetCSV2 may return null; a null or empty result leaves lRetorno empty.
            List<string> lRes = Utils.GetCSV2(BdItem.Professional, GetSQL(anoLetivo));
            if (lRes != null && lRes.Any())
                lRetorno.AddRange(lRes);

            return lRetorno;
        }

        private string GetSQL(int anoLetivo)
        {
            // {0} is the identity database name, used only for I_IdentAluno, and {1} is anoLetivo.
            // The teacher comes from a left join to the M_ProfessorTurno row whose Inicio..Fim
            // window holds DataNota. With no such row the teacher column is null; with two
            // overlapping shifts the same grade comes out twice, once per teacher. The group by
            // collapses repeats made by the joins, and the having clause drops grades equal to 0.
            // Keys get the 'NFM_' prefix, so row 57 becomes 'NFM_57'.
            return string.Format(@"
select 
    'NFM_' + cast(PK_LinhaMatriculaModulo as varchar) 'ERPPK_AVALIACAO_MODULO',  
    PK_IdentAluno 'ERPPK_ALUNO',  
    AnoLectivo 'ANO_LECTIVO_AVALIACAO',  
    'PROF_' + cast(PK_Disciplina as varchar) 'COD_DISCIPLINA',  
    C_Disciplina.NomeExtenso 'NOME_DISCIPLINA',  
	C_ModuloCurricular.Codigo 'CODIGO_MODULO', 
	C_ModuloCurricular.Numero 'ORDEM_MODULO', 
	C_ModuloCurricular.Designacao 'NOME_MODULO', 
    PT.FK_Professor 'ERPPK_PROF_AVALIACAO',
    M_LinhaMatriculaModulo.Nota 'RESULTADO_AVALIACAO',  
    convert(datetime, M_LinhaMatriculaModulo.DataNota, 102) 'DATA_AVALIACAO',
	M_LinhaMatriculaModulo.NotaPorEquivalencia 'POR_EQUIVALENCIA'
from M_LinhaMatriculaModulo 
	join M_LinhaMatricula on FK_LinhaMatricula = PK_LinhaMatricula 
	join M_Matricula on FK_Matricula = PK_Matricula 
	join M_OfertaTurno on FK_OfertaTurno = PK_OfertaTurno 
	join M_OfertaCurricular on M_OfertaTurno.FK_OfertaCurricular = PK_OfertaCurricular 
	join M_Turma on PK_Turma = FK_Turma
	join M_DistribuicaoModulo on 
		FK_DistribuicaoModulo = PK_DistribuicaoModulo
		and PK_OfertaCurricular = M_DistribuicaoModulo.FK_OfertaCurricular 
	join C_DistribuicaoCurricular on FK_DistribuicaoCurricular = PK_DistribuicaoCurricular 
	join C_MatrizCurricular on PK_MatrizCurricular = FK_MatrizCurricular 
	join C_Disciplina on FK_Disciplina = PK_Disciplina 	
	join C_ModuloCurricular on FK_ModuloCurricular = PK_ModuloCurricular 
	join {0}.dbo.I_IdentAluno on PK_IdentAluno = FK_Aluno 
	left join M_ProfessorTurno PT on PT.FK_OfertaTurno = PK_OfertaTurno
        and DataNota >= PT.Inicio and DataNota <= PT.Fim
where AnoLectivo = {1}
group by
	PK_LinhaMatriculaModulo,  
    PK_IdentAluno,  
    AnoLectivo,  
    PK_Disciplina,  
    C_Disciplina.NomeExtenso,  
	C_ModuloCurricular.Codigo, 
	C_ModuloCurricular.Numero, 
	C_ModuloCurricular.Designacao, 
    PT.FK_Professor,
	M_LinhaMatriculaModulo.Nota,  
    M_LinhaMatriculaModulo.DataNota,
	M_LinhaMatriculaModulo.NotaPorEquivalencia
having M_LinhaMatriculaModulo.Nota <> 0", SQL.GetBdName(BdItem.Identidade), anoLetivo);
        }

        #endregion
    }
    #endregion
}

/*
 * Exports pupils' absences for one school year as CSV lines, with one class for professional
 * courses and one for regular courses. Each GetCSV runs its GetSQL query and returns null when
 * nothing matches. It then fills each row's absence type name from the TipoFaltas enum using the
 * numeric code and hands the table to Utils.CriaCVS2. The professional version also turns the
 * lesson number into a clock time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using InovarMais.Core;
using InovarMais.Core.Shared;

namespace selneLor
{
	public class FaltasProfissional
	{
		#region public
		public List<string> GetCSV(int ano)
		{
			DataTable tbl = SQL.Q(BdItem.Professional, GetSQL(ano));
			if (tbl.Rows.Count == 0)
				return null;
			
			#region preenche o tipo de falta e converte o tempo

			// The query returns NOME_TIPO_FALTA as the literal '', so the column is opened for
			// writing and given room for 100 characters. HORA_FALTA is opened too because its text
			// is replaced.
			tbl.Columns["NOME_TIPO_FALTA"].ReadOnly = false;
			tbl.Columns["NOME_TIPO_FALTA"].MaxLength = 100;  
			tbl.Columns["HORA_FALTA"].ReadOnly = false;

			foreach (DataRow row in tbl.Rows)
			{
				int tpIndex = 0;
				// A code that does not parse leaves tpIndex at 0, which is cast to TipoFaltas as
				// it is.
				int.TryParse(row["COD_TIPO_FALTA"].ToString(), out tpIndex);

				row["NOME_TIPO_FALTA"] = Utils.GetEnumDescription((TipoFaltas)tpIndex);

				int numTempo = 0;
				int.TryParse(row["HORA_FALTA"].ToString(), out numTempo);
				// Same fallback here: an unreadable lesson number becomes 0 and maps to 08:15.
				row["HORA_FALTA"] = CalculaTempo(numTempo);				
			}

			#endregion

			return Utils.CriaCVS2(tbl, 0);
		}
		public string GetSQL(int ano)
		{
			string dbt = SQL.GetBdName(BdItem.Professional) + ".dbo.";

			// M_ProfessorTurno is an inner join with no date condition. So absences in a shift
			// without a teacher are dropped, and a shift with two teachers gives two rows for the
			// same absence. Distinct only removes fully identical rows.
			return string.Format(@"
select distinct    
    'PROF_' + cast(PK_LinhaMatriculaFalta as varchar) 'ERPPK_FALTA', 
    FK_Aluno 'ERPPK_ALUNO',
    T.AnoLectivo 'ANO_LECTIVO_MATRICULA', 
    'PROF_' + cast(PK_Disciplina as varchar) 'COD_DISCIPLINA', 
    D.NomeExtenso 'NOME_DISCIPLINA', 
    convert(datetime, DataFalta, 102)'DATA_FALTA', 
    cast(Tempo as varchar) 'HORA_FALTA', 
    Fk_TipoFalta 'COD_TIPO_FALTA', 
    '' 'NOME_TIPO_FALTA', 
    PT.FK_Professor 'ERPPK_PROF_FALTA' 
from {0}M_LinhaMatriculaFalta 
    join {0}M_LinhaMatricula LM on PK_LinhaMatricula = FK_LinhaMatricula 
    join {0}M_Matricula on PK_Matricula = FK_Matricula 
    join {0}M_TempoTipoFalta TP on FK_LinhaMatriculaFalta = PK_LinhaMatriculaFalta 
    join {0}M_OfertaTurno on PK_OfertaTurno = LM.FK_OfertaTurno 
    join {0}M_OfertaCurricular OC on PK_OfertaCurricular = FK_OfertaCurricular 
    join {0}C_DistribuicaoCurricular on PK_DistribuicaoCurricular = FK_DistribuicaoCurricular 
    join {0}C_MatrizCurricular on PK_MatrizCurricular = FK_MatrizCurricular 
    join {0}M_Turma T on OC.FK_Turma = PK_Turma 
    join {0}C_Disciplina D on PK_Disciplina = FK_Disciplina  
    join {0}M_ProfessorTurno PT on PK_OfertaTurno = PT.FK_OfertaTurno
where AnoLectivo = {1} ", dbt, ano);
		}
		#endregion

		#region metodos auxiliares
		/// <summary>
		/// Lesson numbers are counted in 45-minute steps from 08:15, so 3 gives 08:15 plus 135
		/// minutes, which is 10:30. A value of 0 or a negative number stays at 08:15.
		/// ToShortTimeString formats with the current culture.
		/// </summary>
		private string CalculaTempo(int numTempo)
		{
			DateTime dt = new DateTime(1, 1, 1, 8, 15, 00);
			for (int i = 1; i <= numTempo; i++)
				dt = dt.AddMinutes(45);

			return dt.ToShortTimeString();
			
		}
		#endregion
	}

	public class FaltasRegular
	{
		#region public
		public List<string> GetCSV(int anoLetivo)
		{
			 DataTable tbl = SQL.Q(BdItem.Aluno, GetSQL(anoLetivo));
			 if (tbl.Rows.Count == 0)
				 return null;

			#region preenche o tipo de falta

		    tbl.Columns["NOME_TIPO_FALTA"].ReadOnly = false;
		    tbl.Columns["NOME_TIPO_FALTA"].MaxLength = 100;  

			foreach (DataRow row in tbl.Rows)
			{
				int tpIndex = 0;
				int.TryParse(row["COD_TIPO_FALTA"].ToString(), out tpIndex);

				row["NOME_TIPO_FALTA"] = Utils.GetEnumDescription((TipoFaltas)tpIndex);
			}

			#endregion

			return Utils.CriaCVS2(tbl, 0);
		}
		public string GetSQL(int anoLetivo)
		{
			string dbt = SQL.GetBdName(BdItem.Aluno) + ".dbo.";

			// Here HORA_FALTA is HoraInicio as stored, the teacher column is empty, and no
			// distinct is applied.
			return string.Format(@"
select 'REG_' + cast(PK_MatriculaFalta as varchar) 'ERPPK_FALTA', 
    FK_Aluno 'ERPPK_ALUNO', 
    t.AnoLectivo 'ANO_LECTIVO_MATRICULA', 
    'REG_' + cast(cm.FK_Disciplina as varchar) 'COD_DISCIPLINA',
    d.NomeExtenso 'NOME_DISCIPLINA', 
    convert(datetime, mf.DataFalta, 102) 'DATA_FALTA', 
    mf.HoraInicio 'HORA_FALTA', 
    mf.FK_TipoFalta 'COD_TIPO_FALTA', 
    ''  'NOME_TIPO_FALTA', 
    ''  'ERPPK_PROF_FALTA' 
from {0}M_MatriculaFalta MF 
    join {0}M_LinhaMatricula on PK_LinhaMatricula = FK_LinhaMatricula 
    join {0}M_Matricula M on PK_Matricula = FK_Matricula 
    join {0}M_Turma T on T.PK_Turma = M.FK_Turma 
    join {0}M_OfertaTurno on FK_OfertaTurno= PK_OfertaTurno 
    join {0}M_OfertaCurricular oc on oc.PK_OfertaCurricular = FK_OfertaCurricular 
    join {0}C_MatrizCurricular cm on cm.PK_MatrizCurricular = FK_MatrizCurricular 
    join {0}C_Disciplina D on PK_Disciplina = FK_Disciplina 
where AnoLectivo = {1} ", dbt, anoLetivo);
		}
		#endregion
	}
}

/*
 * Exports guardian records for a given set of guardian keys as one CSV string. Two classes do this
 * with nearly the same query. EncarregadosEducacaoPro queries under BdItem.Professional with the
 * guardian and kinship tables unqualified, while EncarregadosEducacao reads them from the identity
 * database. Both resolve nationality, postal code, education, profession and employment through
 * tables in the common database. The key list is turned into the IN clause once, in the
 * constructor, and GetCSV runs GetSQL and returns an empty string when no row matches.
 */
using System.Collections.Generic;
using System.Data;
using InovarMais.Core;
using InovarMais.Core.Shared;

namespace selneLor
{
	#region EncarregadosEducacaoPro

	public class EncarregadosEducacaoPro
	{
		#region private

		/// <summary>
		/// Output of Utils.BuildIn for the keys given to the constructor, placed directly after IN
		/// in the query.
		/// </summary>
		private string strIds { set; get; }

		#endregion

		#region public

		public EncarregadosEducacaoPro(List<int> lPKEE)
		{
			strIds = Utils.BuildIn(lPKEE);
		}

		public string GetCSV()
		{
			// D_EncarregadoEducacao and D_ParentescoMISI are unqualified in the query, so they are
			// read through this BdItem.Professional query.
			DataTable data = SQL.Q(BdItem.Professional, GetSQL());

			if (data.Rows.Count == 0) return "";

			return Utils.CriaCSV(data, 0);
		}

		public string GetSQL()
		{
			string db = SQL.GetBdName(BdItem.Comum) + ".dbo.";

			// {0} is the key list and {1} the common-database prefix. Tipo serves as both the
			// kinship key and the sex code: odd values 1 to 7 give 'M', even values 2 to 8 give
			// 'F', 9 gives '', and any other value gives null. The postal code joins Codigo and
			// CP3, using '000' when CP3 is null, so '1000' with no CP3 becomes '1000-000'. Missing
			// education, profession, profession-class and employment lookups fall back to fixed
			// codes and the text 'SEM DADOS'.
			return string.Format(@"
SELECT  
    PK_EncarregadoEducacao 'ERPPK_EE',
    Nome 'NOME_EE', 
    NIF 'NIF_EE', 
    p.Parentesco 'PARENTESCO_EE', 
    CASE Tipo WHEN 1 THEN 'M' WHEN 2 THEN 'F' WHEN 3 THEN 'M' WHEN 4 THEN 'F' WHEN 5 THEN  'M' WHEN 6 THEN 'F' WHEN 7 THEN 'M' WHEN 8 THEN 'F' WHEN 9 THEN '' END 'SEXO_EE', 
    '' 'DATA_NASC_EE', 
    FK_Naturalidade 'NATURALIDADE_COD_PAIS_EE', 
    N.Nacionalidade 'NATURALIDADE_NOME_PAIS_EE', 
    Residencia 'MORADA_EE', 
    CP.Codigo + '-' + ISNULL(CP.CP3,'000')  'MORADA_CPOSTAL_EE', 
    CP.Localidade 'MORADA_CPOSTAL_DESC_EE', 
    '' 'MORADA_COD_PAIS_EE', 
    '' 'MORADA_NOME_PAIS_EE',
    EMAIL 'MAIL_EE', 
    Telefone 'TELEFONE_EE', 
    isnull(FK_FormacaoProfissional, 99999) 'COD_FORM_ACADEMICA_EE', 
    isnull(FA.FormacaoAcademica, 'SEM DADOS') 'NOME_FORM_ACADEMICA_EE', 
    isnull(FK_Profissao, 999999) 'COD_EMPREGO_EE', 
    isnull(PF.Profissao,'SEM DADOS') 'NOME_EMPREGO_EE', 
    isnull(PC.CodClasseProf, 99999) 'COD_AREA_PROFISSIONAL_EE', 
    isnull(PC.Classe_Profissao, 'SEM DADOS') 'NOME_AREA_PROFISSIONAL_EE', 
    isnull(SE.CodSitEmp, 99999) 'COD_STATUS_EMPREGO_EE', 
    isnull(SE.SituacaoEmp, 'SEM DADOS') 'NOME_STATUS_EMPREGO_EE' 
FROM D_EncarregadoEducacao  
    LEFT JOIN D_ParentescoMISI P on P.ID = Tipo 
    LEFT JOIN {1}Nacionalidade_MISI N ON PK_NacionalidadeMISI = FK_Nacionalidade 
    LEFT JOIN {1}T_CODIGOS_POSTAIS CP ON cp.ID = FK_CodigoPostal 
    LEFT JOIN {1}FormacaoAcademica_MISI FA ON FA.PK_FormacaoAcademicaMISI  = FK_FormacaoProfissional 
    LEFT JOIN {1}Profissao_MISI PF ON PF.PK_ProfissaoMISI = FK_Profissao 
    LEFT JOIN {1}ClasseProfissao_MISI PC ON PC.PK_ClasseProfissaoMISI = PF.Classe_id 
    LEFT JOIN {1}SituacaoEmprego_MISI SE ON SE.PK_SituacaoEmpregoMISI = FK_SituacaoEmprego 
WHERE PK_EncarregadoEducacao IN {0}", strIds, db);
		}

		#endregion
	}

	#endregion
	#region EncarregadosEducacao

	public class EncarregadosEducacao
	{
		#region private

		private string strIds { set; get; }

		#endregion

		#region public

		public EncarregadosEducacao(List<int> lPKEE)
		{
			strIds = Utils.BuildIn(lPKEE);
		}

		public string GetCSV()
		{
			DataTable data = SQL.Q(BdItem.Identidade, GetSQL());

			if (data.Rows.Count == 0) return "";

			return Utils.CriaCSV(data, 0);
		}

		public string GetSQL()
		{
			string dbI = SQL.GetBdName(BdItem.Identidade) + ".dbo.";
			string dbC = SQL.GetBdName(BdItem.Comum) + ".dbo.";

			// Same columns as EncarregadosEducacaoPro.GetSQL, but the guardian table and kinship
			// come from the identity database ({1}), with the kinship name taken from
			// U_Parentesco.Descricao; {2} is the common-database prefix.
			return string.Format(@"
SELECT  
    PK_EncarregadoEducacao 'ERPPK_EE',
    Nome 'NOME_EE', 
    NIF 'NIF_EE', 
    p.Descricao 'PARENTESCO_EE', 
    CASE Tipo WHEN 1 THEN 'M' WHEN 2 THEN 'F' WHEN 3 THEN 'M' WHEN 4 THEN 'F' WHEN 5 THEN  'M' WHEN 6 THEN 'F' WHEN 7 THEN 'M' WHEN 8 THEN 'F' WHEN 9 THEN '' END 'SEXO_EE', 
    '' 'DATA_NASC_EE', 
    FK_Naturalidade 'NATURALIDADE_COD_PAIS_EE', 
    N.Nacionalidade 'NATURALIDADE_NOME_PAIS_EE', 
    Residencia 'MORADA_EE', 
    CP.Codigo + '-' + ISNULL(CP.CP3,'000')  'MORADA_CPOSTAL_EE', 
    CP.Localidade 'MORADA_CPOSTAL_DESC_EE', 
    '' 'MORADA_COD_PAIS_EE', 
    '' 'MORADA_NOME_PAIS_EE',
    EMAIL 'MAIL_EE', 
    Telefone 'TELEFONE_EE', 
    isnull(FK_FormacaoProfissional, 99999) 'COD_FORM_ACADEMICA_EE', 
    isnull(FA.FormacaoAcademica, 'SEM DADOS') 'NOME_FORM_ACADEMICA_EE', 
    isnull(FK_Profissao, 999999) 'COD_EMPREGO_EE', 
    isnull(PF.Profissao,'SEM DADOS') 'NOME_EMPREGO_EE', 
    isnull(PC.CodClasseProf, 99999) 'COD_AREA_PROFISSIONAL_EE', 
    isnull(PC.Classe_Profissao, 'SEM DADOS') 'NOME_AREA_PROFISSIONAL_EE', 
    isnull(SE.CodSitEmp, 99999) 'COD_STATUS_EMPREGO_EE', 
    isnull(SE.SituacaoEmp, 'SEM DADOS') 'NOME_STATUS_EMPREGO_EE' 
FROM {1}D_EncarregadoEducacao  
    LEFT JOIN {1}U_Parentesco P on P.PK_Parentesco = Tipo 
    LEFT JOIN {2}Nacionalidade_MISI N ON PK_NacionalidadeMISI = FK_Nacionalidade 
    LEFT JOIN {2}T_CODIGOS_POSTAIS CP ON cp.ID = FK_CodigoPostal 
    LEFT JOIN {2}FormacaoAcademica_MISI FA ON FA.PK_FormacaoAcademicaMISI  = FK_FormacaoProfissional 
    LEFT JOIN {2}Profissao_MISI PF ON PF.PK_ProfissaoMISI = FK_Profissao 
    LEFT JOIN {2}ClasseProfissao_MISI PC ON PC.PK_ClasseProfissaoMISI = PF.Classe_id 
    LEFT JOIN {2}SituacaoEmprego_MISI SE ON SE.PK_SituacaoEmpregoMISI = FK_SituacaoEmprego 
WHERE PK_EncarregadoEducacao IN {0}", strIds, dbI, dbC);
		}

		#endregion
	}
	#endregion
}

/*
 * Builds a CSV export of student records for a fixed set of student keys. The constructor turns
 * the key list into SQL list text, GetCVS runs the statement from GetSQL against the main
 * database, and Utils.CriaCSV converts the resulting table. The statement reads students from the
 * main database. It resolves nationality, postal code, family allowance entity and each parent's
 * education, profession, profession class and employment status through left joins into the
 * parameter database, so a student with no matching lookup row is still returned.
 */
using System.Collections.Generic;
using System.Linq;

using InovarMais.Core.Shared;

namespace selneLor
{
    public class Alunos
    {
        /// <summary>
        /// List text built once in the constructor and pasted into the WHERE clause by GetSQL; it
        /// is the only state an instance keeps.
        /// </summary>
        private string strIds { get; set; }

        public Alunos(List<int> lPkAlunos)
        {
            // GetSQL places this text directly after "in", so Utils.BuildIn has to yield a list
            // SQL Server accepts there.
            strIds = Utils.BuildIn(lPkAlunos);
        }


        /// <summary>
        /// Runs the query synchronously on the main database; no matching students gives an empty
        /// string instead of calling CriaCSV.
        /// </summary>
        public string GetCVS()
        {
            var dt = InovarMais.Core.SQL.Q(BdItem.Main, GetSQL());
            if (dt.Rows.Count == 0)
                return "";

            return Utils.CriaCSV(dt, 0);
        }


        /// <summary>
        /// Tables are qualified with database name plus ".dbo.", so one statement can join across
        /// the main and parameter databases. Missing data becomes placeholders: 99999 or 999999 for
        /// codes and 'SEM DADOS' for names. Postal code parts default to '0000' and '000', so a
        /// student without a postal code gets '0000-000'.
        /// </summary>
        private string GetSQL()
        {
            string dbIdent = InovarMais.Core.SQL.GetBdName(BdItem.Main) + ".dbo.";

            string dbParam = InovarMais.Core.SQL.GetBdName(BdItem.ParametrosMoodle) + ".dbo.";

            string sql = $@"
select 
    PK_IdentAluno 'ERPPK_ALUNO', 
    NumeroProcesso 'NR_ALUNO', 
    NOME 'NOME_ALUNO', 
    NFiscal 'NIF_ALUNO', 
    SEXO 'SEXO_ALUNO', 
    CONVERT(datetime, NASCIMENTO, 102) 'DATA_NASC_ALUNO', 
    ID_Nacionalidade 'NATURALIDADE_COD_PAIS_ALUNO', 
    N.Nacionalidade 'NATURALIDADE_NOME_PAIS_ALUNO', 
    RESIDENCIA 'MORADA_ALUNO', 
    isnull(CP.Codigo,'0000') +'-' + isnull(cp.CP3, '000') 'MORADA_CPOSTAL_ALUNO', 
    CP.Localidade 'MORADA_CPOSTAL_DESC_ALUNO', 
    '' 'MORADA_COD_PAIS_ALUNO', 
    '' 'MORADA_NOME_PAIS_ALUNO', 
    EMAIL 'MAIL_ALUNO', 
    TELEFONE1 'TELEFONE_ALUNO', 
    SubsidioEntidade 'COD_SEG_SOCIAL', 
    AF.Descricao 'NOME_SEG_SOCIAL', 
    isnull(SubsidioNumero, '') 'NR_SEG_SOCIAL',
    
    isnull(Codigo_Nivel_Mae, 99999) 'COD_FORM_ACADEMICA_MAE', 
    isnull(FAM.FormacaoAcademica, 'SEM DADOS') 'NOME_FORM_ACADEMICA_MAE', 
    isnull(Codigo_Socio_Mae, 999999) 'COD_EMPREGO_MAE', 
    isnull(PFM.Profissao,'SEM DADOS') 'NOME_EMPREGO_MAE', 
    isnull(PCM.CodClasseProf, 99999) 'COD_AREA_PROFISSIONAL_MAE', 
    isnull(PCM.Classe_Profissao, 'SEM DADOS') 'NOME_AREA_PROFISSIONAL_MAE', 
    isnull(ID_SituacaoEmp_Mae, 99999) 'COD_STATUS_EMPREGO_MAE', 
    isnull(SEM.SituacaoEmp, 'SEM DADOS') 'NOME_STATUS_EMPREGO_MAE',

	isnull(Codigo_Nivel_Pai, 99999) 'COD_FORM_ACADEMICA_PAI', 
    isnull(FAP.FormacaoAcademica, 'SEM DADOS') 'NOME_FORM_ACADEMICA_PAI', 
    isnull(Codigo_Socio_Pai, 999999) 'COD_EMPREGO_PAI', 
    isnull(PFP.Profissao,'SEM DADOS') 'NOME_EMPREGO_PAI', 
    isnull(PCP.CodClasseProf, 99999) 'COD_AREA_PROFISSIONAL_PAI', 
    isnull(PCP.Classe_Profissao, 'SEM DADOS') 'NOME_AREA_PROFISSIONAL_PAI', 
    isnull(ID_SituacaoEmp_Pai, 99999) 'COD_STATUS_EMPREGO_PAI', 
    isnull(SEP.SituacaoEmp, 'SEM DADOS') 'NOME_STATUS_EMPREGO_PAI' 
from {dbIdent}I_IdentAluno  
    left join {dbParam}Nacionalidade_MISI N ON PK_NacionalidadeMISI = ID_Nacionalidade 
    left join {dbParam}T_CODIGOS_POSTAIS CP ON cp.ID = ID_Codigo_Postal 
    left join {dbParam}TipoAbonoFamilia AF ON AF.PK_TipoAbonoFamilia = SubsidioEntidade 
    
    left join {dbParam}FormacaoAcademica_MISI FAM ON FAM.PK_FormacaoAcademicaMISI  = Codigo_Nivel_Mae 
    left join {dbParam}Profissao_MISI PFM ON PFM.PK_ProfissaoMISI = Codigo_Socio_Mae 
    left join {dbParam}ClasseProfissao_MISI PCM ON PCM.PK_ClasseProfissaoMISI = PFM.Classe_id 
    left join {dbParam}SituacaoEmprego_MISI SEM ON SEM.PK_SituacaoEmpregoMISI = ID_SituacaoEmp_Mae 

	left join {dbParam}FormacaoAcademica_MISI FAP ON FAP.PK_FormacaoAcademicaMISI  = Codigo_Nivel_Pai 
    left join {dbParam}Profissao_MISI PFP ON PFP.PK_ProfissaoMISI = Codigo_Socio_Pai 
    left join {dbParam}ClasseProfissao_MISI PCP ON PCP.PK_ClasseProfissaoMISI = PFP.Classe_id 
    left join {dbParam}SituacaoEmprego_MISI SEP ON SEP.PK_SituacaoEmpregoMISI = ID_SituacaoEmp_Pai 

where PK_IdentAluno in {strIds}";
            return sql;
        }
    }
}

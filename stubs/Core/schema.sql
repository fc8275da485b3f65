-- Stand-in schema for the core library the files import (SQL.Q runs on PostgreSQL here): the four
-- databases it names become four schemas, with just the tables and columns the given SQL reads.
create schema Identidade;
create schema Comum;
create schema Aluno;
create schema Profissional;

create function public.isnull(anycompatible, anycompatible) returns anycompatible
    language sql immutable as 'select coalesce($1, $2)';
create operator public.+ (leftarg = text, rightarg = text, function = textcat);

create table Identidade.I_IdentAluno (PK_IdentAluno int, NumeroProcesso int, NOME varchar, NFiscal varchar,
    SEXO varchar, NASCIMENTO timestamp, ID_Nacionalidade int, RESIDENCIA varchar, ID_Codigo_Postal int,
    EMAIL varchar, TELEFONE1 varchar, SubsidioEntidade int, SubsidioNumero varchar,
    Codigo_Nivel_Mae int, Codigo_Socio_Mae int, ID_SituacaoEmp_Mae int,
    Codigo_Nivel_Pai int, Codigo_Socio_Pai int, ID_SituacaoEmp_Pai int);
create table Identidade.D_AnoLectivo (Ano int, P1DataFim timestamp, P2DataInicio timestamp, P2DataFim timestamp,
    P3DataInicio timestamp, P3DataFim timestamp);
create table Identidade.D_EncarregadoEducacao (PK_EncarregadoEducacao int, Nome varchar, NIF varchar, Tipo int,
    FK_Naturalidade int, FK_Nacionalidade int, Residencia varchar, FK_CodigoPostal int, EMAIL varchar,
    Telefone varchar, FK_FormacaoProfissional int, FK_Profissao int, FK_SituacaoEmprego int);
create table Identidade.U_Parentesco (PK_Parentesco int, Descricao varchar);

create table Comum.Nacionalidade_MISI (PK_NacionalidadeMISI int, Nacionalidade varchar);
create table Comum.T_CODIGOS_POSTAIS (ID int, Codigo varchar, CP3 varchar, Localidade varchar);
create table Comum.TipoAbonoFamilia (PK_TipoAbonoFamilia int, Descricao varchar);
create table Comum.FormacaoAcademica_MISI (PK_FormacaoAcademicaMISI int, FormacaoAcademica varchar);
create table Comum.Profissao_MISI (PK_ProfissaoMISI int, Profissao varchar, Classe_id int);
create table Comum.ClasseProfissao_MISI (PK_ClasseProfissaoMISI int, CodClasseProf int, Classe_Profissao varchar);
create table Comum.SituacaoEmprego_MISI (PK_SituacaoEmpregoMISI int, CodSitEmp int, SituacaoEmp varchar);

create table Aluno.M_Matricula (PK_Matricula int, FK_Aluno int, FK_Turma int);
create table Aluno.M_LinhaMatricula (PK_LinhaMatricula int, FK_Matricula int, FK_OfertaTurno int, TransitaAno int);
create table Aluno.M_Turma (PK_Turma int, AnoLectivo int);
create table Aluno.M_OfertaTurno (PK_OfertaTurno int, FK_OfertaCurricular int, Numero int);
create table Aluno.M_OfertaCurricular (PK_OfertaCurricular int, FK_Turma int, FK_MatrizCurricular int);
create table Aluno.C_MatrizCurricular (PK_MatrizCurricular int, FK_Disciplina int);
create table Aluno.C_Disciplina (PK_Disciplina int, NomeExtenso varchar);
create table Aluno.M_MatriculaFalta (PK_MatriculaFalta int, FK_LinhaMatricula int, DataFalta timestamp,
    HoraInicio varchar, FK_TipoFalta int);
create table Aluno.P_ProfessorSumario (PK_ProfessorSumario int, FK_OfertaTurno int, FK_Turma int,
    FK_Disciplina int, DataSumario timestamp);
create table Aluno.M_LinhaMatriculaNotas (PK_LinhaMatriculaNota int, FK_LinhaMatricula int,
    Nota1P varchar, Nota2P varchar, Nota3P varchar, Nota1PPositiva int, Nota2PPositiva int, Nota3PPositiva int);
create table Aluno.M_LinhaMatriculaNotasSecundario (FK_LinhaMatriculaNotas int, Nota_CFD varchar);
create table Aluno.M_OfertaProfessor (FK_OfertaTurno int, FK_Professor int);
create table Aluno.D_RegistoExames (pk_registoExames2_3Ciclo int, FK_Aluno int, AnoLectivo int,
    DataExame timestamp, FK_Disciplina int, NotaExame1Fase int, NotaExame2Fase int);

create table Profissional.M_Matricula (PK_Matricula int, FK_Aluno int);
create table Profissional.M_LinhaMatricula (PK_LinhaMatricula int, FK_Matricula int, FK_OfertaTurno int,
    ClassificacaoFinal int);
create table Profissional.M_Turma (PK_Turma int, AnoLectivo int);
create table Profissional.M_OfertaTurno (PK_OfertaTurno int, FK_OfertaCurricular int, Numero int);
create table Profissional.M_OfertaCurricular (PK_OfertaCurricular int, FK_Turma int, FK_DistribuicaoCurricular int);
create table Profissional.C_DistribuicaoCurricular (PK_DistribuicaoCurricular int, FK_MatrizCurricular int);
create table Profissional.C_MatrizCurricular (PK_MatrizCurricular int, FK_Disciplina int);
create table Profissional.C_Disciplina (PK_Disciplina int, NomeExtenso varchar);
create table Profissional.M_ProfessorTurno (FK_OfertaTurno int, FK_Professor int, Inicio timestamp, Fim timestamp);
create table Profissional.M_LinhaMatriculaFalta (PK_LinhaMatriculaFalta int, FK_LinhaMatricula int, DataFalta timestamp);
create table Profissional.M_TempoTipoFalta (FK_LinhaMatriculaFalta int, Tempo int, FK_TipoFalta int);
create table Profissional.P_ProfessorSumario (PK_ProfessorSumario int, FK_OfertaTurno int, FK_Turma int,
    FK_Disciplina int, DataSumario timestamp);
create table Profissional.D_AnoLectivo (Ano int, P1DataFim timestamp, P2DataInicio timestamp, P2DataFim timestamp,
    P3DataInicio timestamp, P3DataFim timestamp);
create table Profissional.M_LinhaMatriculaModulo (PK_LinhaMatriculaModulo int, FK_LinhaMatricula int,
    FK_DistribuicaoModulo int, Nota int, DataNota timestamp, NotaPorEquivalencia int);
create table Profissional.M_DistribuicaoModulo (PK_DistribuicaoModulo int, FK_OfertaCurricular int,
    FK_ModuloCurricular int);
create table Profissional.C_ModuloCurricular (PK_ModuloCurricular int, Codigo varchar, Numero int, Designacao varchar);
create table Profissional.M_Habilitacao (PK_Habilitacao int, FK_Matricula int, PAP int, FCT int, MediaCurso int,
    DataCartaCurso timestamp, AnoLectivoConclusao int);
create table Profissional.D_EncarregadoEducacao (PK_EncarregadoEducacao int, Nome varchar, NIF varchar, Tipo int,
    FK_Naturalidade int, FK_Nacionalidade int, Residencia varchar, FK_CodigoPostal int, EMAIL varchar,
    Telefone varchar, FK_FormacaoProfissional int, FK_Profissao int, FK_SituacaoEmprego int);
create table Profissional.D_ParentescoMISI (ID int, Parentesco varchar);

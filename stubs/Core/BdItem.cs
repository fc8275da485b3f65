// Stand-in for the core library that the files import, backed by PostgreSQL: the databases that
// the exporters name. SQL.GetBdName maps them onto the schemas of stubs/Core/schema.sql.
namespace InovarMais.Core.Shared
{
    public enum BdItem
    {
        Main,
        ParametrosMoodle,
        Professional,
        Comum,
        Identidade,
        Aluno,
        BaseRegular,
        BaseProf
    }
}

// Stand-in for the core library that the files import, backed by PostgreSQL: the DataRow
// extensions. Column names are looked up ignoring case, as PostgreSQL hands back unaliased names
// in lower case.
using System;
using System.Data;
using System.Globalization;

namespace InovarMais.Core.Extensions.Data
{
    public static class DataRowExtensions
    {
        /// <summary>
        /// The column's value as T, or padrao when the column is missing, null or not convertible.
        /// </summary>
        public static T Try<T>(this DataRow dr, string coluna, T padrao)
        {
            object valor = dr.Try(coluna);
            if (valor == null)
                return padrao;
            try
            {
                return (T)Convert.ChangeType(valor, typeof(T), CultureInfo.InvariantCulture);
            }
            catch
            {
                return padrao;
            }
        }

        /// <summary>
        /// The column's value, or null when the column is missing or null.
        /// </summary>
        public static object Try(this DataRow dr, string coluna)
        {
            if (!dr.Table.Columns.Contains(coluna) || dr.IsNull(coluna))
                return null;
            return dr[coluna];
        }
    }
}

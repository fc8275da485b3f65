/*
 * Converts enum members to and from their Description text, turns query results into quoted CSV
 * text, and builds a Situacao from a result text and a level. CalculaSituacao title-cases the text
 * and picks one of three mapping methods by level. Each of those methods resolves the text to a
 * ResultadoMatricula code through GetCodigoEnum and names the folded result through
 * GetEnumDescription. GetCSV and GetCSV2 run a query and hand the table to CriaCSV or CriaCVS2,
 * which take ownership of it. The remaining helpers build a SQL IN list and a compact local
 * timestamp.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Data;
using InovarMais.Core.Shared;
using System.Globalization;

namespace selneLor {
public class Utils {

  /// <summary>
  /// Tests each field's name first and then its Description, in the order GetFields returns them,
  /// so both "NaoTransita" and "Não Transita" give NaoTransita. Matching is exact and
  /// case-sensitive, and text that matches nothing throws ArgumentException, which the
  /// CalculaSituacao methods pass on to their callers.
  /// </summary>
  public static T GetCodigoEnum<T>(string Descricao)  {
    
        Type type       = typeof(T);
        Type dattribute = typeof(DescriptionAttribute);

        // A non-enum T is rejected before any field is examined.
        if (!type.IsEnum) {
            throw new InvalidOperationException();
        }

        foreach (FieldInfo field in type.GetFields()) {
            if (field.Name == Descricao) {
                return (T)field.GetValue(null);
            }
            // A field without a DescriptionAttribute can still match by name in the check above,
            // but it is skipped here.
            var attribute = Attribute.GetCustomAttribute(field, dattribute) as DescriptionAttribute;
            if (attribute == null) {
                continue;
            }
            if (attribute.Description == Descricao) {
                return (T)field.GetValue(null);
            }
        }

        throw new ArgumentException("Invalid parameter '" + Descricao + "' for function Utils.GetCodigoEnum.", "Descricao");
  }

    /// <summary>
    /// Looks up the member named by value.ToString() and returns its first DescriptionAttribute
    /// text, or that name when the member has no attribute.
    /// </summary>
    public static String GetEnumDescription(Enum value)
    {
      FieldInfo fi = value.GetType().GetField(value.ToString());

      // A value that no member has, such as TipoFaltas 0, has no field: it falls back to ToString.
      if (fi == null)
        return value.ToString();

      DescriptionAttribute[] attributes = (DescriptionAttribute[]) fi.GetCustomAttributes(typeof (DescriptionAttribute),false);

      if (attributes != null && attributes.Length > 0)

        return attributes[0].Description;

      else

        return value.ToString();
    }


    /// <summary>
    /// Quotes every cell and writes dates as yyyy-MM-dd. The last ind columns are dropped. Database
    /// nulls become "" because DBNull.ToString() is empty. The table is disposed here, so callers
    /// must not use it afterwards.
    /// A quote inside a cell is doubled.
    /// </summary>
    static public String CriaCSV(DataTable dt, int ind=0) {
      
      // cria csv
      StringBuilder sb = new StringBuilder();
 
      if (dt.Rows.Count == 0)
          return sb.ToString();
      
      foreach (DataRow dr in dt.Rows) {
        var campos = new ArrayList();
        var valores = dr.ItemArray;
        // With ind 2 and five columns, only the first three are written. When ind is at least the
        // column count, the loop does nothing and the check below leaves the row out, so no blank
        // line appears.
        for (int i=0;i<valores.Length-ind;i++)
        {
            // The type is matched by its short name, so only System.DateTime values get the date
            // format. Every other value, DBNull included, goes through ToString.
            if (valores[i].GetType().Name == "DateTime") { 
                campos.Add('"' + ((DateTime)valores[i]).ToString("yyyy-MM-dd") + '"');
            } else {
                campos.Add('"' + valores[i].ToString().Replace("\"", "\"\"") + '"');
            }
        }
        if (campos.Count > 0 ) 
            sb.AppendLine(string.Join(",",campos.ToArray()));
      }
      dt.Dispose();
      return sb.ToString();
    }

    /// <summary>
    /// Same as CriaCSV, but returns one string per row. The last ind columns are dropped.
    /// </summary>
    static public List<String> CriaCVS2(DataTable dt, int ind = 0)
    {
        List<String> linhas = new List<string>();

        // Unlike CriaCSV, which returns "", an empty table gives null rather than an empty list,
        // so callers must test for null.
        if (dt.Rows.Count == 0)
            return null;

        foreach (DataRow dr in dt.Rows)
        {
            var campos = new ArrayList();
            var valores = dr.ItemArray;
            for (int i = 0; i < valores.Length - ind; i++)
            {
                if (valores[i].GetType().Name == "DateTime")
                {
                    campos.Add('"' + ((DateTime)valores[i]).ToString("yyyy-MM-dd") + '"');
                } else {
                    campos.Add('"' + valores[i].ToString().Replace("\"", "\"\"") + '"');
                }
            }
            if (campos.Count > 0)
                linhas.Add(string.Join(",", campos.ToArray()));
        }
        dt.Dispose();

        return linhas;
    }

    /// <summary>
    /// Turns {3, 7} into "(3,7)". A null or empty sequence gives "(-1)", so the text is never an
    /// empty "()" list.
    /// </summary>
    public static String BuildIn(IEnumerable<int> lst)
    {
        if (lst == null || lst.Count() == 0)
            return "(-1)";
        else
            return "(" + string.Join(",", lst.ToArray()) + ")";
    }

    /// <summary>
    /// A failed query, a formatting exception and an empty result all give "", so the caller cannot
    /// tell them apart.
    /// </summary>
    public static string GetCSV(BdItem bd, string _sql)
    {
      try {
        // arranca com a info
        var dtx = InovarMais.Core.SQL.Q(bd,_sql);
        if (dtx.Rows.Count == 0) return "";
        return Utils.CriaCSV(dtx,0);
      }
      catch {
        return "";
      }   

    }

    /// <summary>
    /// Follows the same flow as GetCSV, but null stands for both no rows and any exception.
    /// </summary>
    public static List<string> GetCSV2(BdItem bd, string _sql)
    {
        try
        {
            // arranca com a info
            var dtx = InovarMais.Core.SQL.Q(bd, _sql);
            if (dtx.Rows.Count == 0) return null;
            return Utils.CriaCVS2(dtx, 0);
        }
        catch
        {
            return null;
        }

    }



    /// <summary>
    /// Builds yyyyMMddHHmmss from a single reading of the clock, so the parts always belong to the
    /// same second. DoisDigitos pads month, day, hour, minute and second, turning month 3 into
    /// "03"; the year is written as it is.
    /// </summary>
    public static String DaDataParaFicheiro() {
      DateTime dt = DateTime.Now;
      return dt.Year + DoisDigitos(dt.Month) + DoisDigitos(dt.Day) + DoisDigitos(dt.Hour) + DoisDigitos(dt.Minute) + DoisDigitos(dt.Second);
    } 

    public static Situacao CalculaSituacao( string situacaoMatricula, int nivel)
    {
      // ToTitleCase uses the current culture and turns "não transita" into "Não Transita",
      // matching the descriptions' capitals, including the capital A of "Admitido A Exame". Words
      // already all in capitals are left as they are, and a null text throws.
      TextInfo textInfo = CultureInfo.CurrentCulture.TextInfo;
      string situacaoCapitalizada = textInfo.ToTitleCase(situacaoMatricula);
      
      // Levels 8, 10 and 13 use the Aprovado/NaoAprovado folding, 16 uses the Concluiu/NaoConcluiu
      // one, and any other level uses the Transita/NaoTransita one. In all three, text that no
      // member matches throws from GetCodigoEnum.
      switch (nivel) {
        case 13: 
        case 10:
        case 8:
            return Utils.CalculaSituacaoFinalCiclo(situacaoCapitalizada);
        default:
            if (nivel == 16)  // o 12 ano e tratado de forma diferente
                return Utils.CalculaSituacaoFinal12Ano(situacaoCapitalizada);
            else
                return Utils.CalculaSituacaoFinalRestantes(situacaoCapitalizada);
      }
    }

    static string DoisDigitos(int num) {
        if (num < 10) return "0" + num.ToString();
        return num.ToString();
    }

    /// <summary>
    /// Folds Transita and Aprovado into Aprovado, and their negatives into NaoAprovado. Any other
    /// member keeps its code and the title-cased input as Descricao, so "pendente" gives code 6
    /// with "Pendente".
    /// </summary>
    public static Situacao CalculaSituacaoFinalCiclo(string situacaoMatricula)
    {
        Situacao situacao = new Situacao();
        int codigo = (int)GetCodigoEnum<ResultadoMatricula>(situacaoMatricula);

        if (codigo == (int)ResultadoMatricula.Transita || codigo == (int)ResultadoMatricula.Aprovado)
        {
            situacao.Codigo = (int)ResultadoMatricula.Aprovado;
            situacao.Descricao = Utils.GetEnumDescription(ResultadoMatricula.Aprovado);
        }
        else if (codigo == (int)ResultadoMatricula.NaoTransita || codigo == (int)ResultadoMatricula.NaoAprovado)
        {
            situacao.Codigo = (int)ResultadoMatricula.NaoAprovado;
            situacao.Descricao = Utils.GetEnumDescription(ResultadoMatricula.NaoAprovado);
        }
        else
        {
            situacao.Codigo = codigo;
            situacao.Descricao = situacaoMatricula;
        }

        return situacao;
    }

    /// <summary>
    /// Uses the same folding as CalculaSituacaoFinalCiclo, but the positive and negative outcomes
    /// become Concluiu (9) and NaoConcluiu (10).
    /// </summary>
    public static Situacao CalculaSituacaoFinal12Ano(string situacaoMatricula)
    {
        Situacao situacao = new Situacao();

        int codigo = (int)GetCodigoEnum<ResultadoMatricula>(situacaoMatricula);

        if (codigo == (int)ResultadoMatricula.Transita || codigo == (int)ResultadoMatricula.Aprovado)
        {
            situacao.Codigo = (int)ResultadoMatricula.Concluiu;
            situacao.Descricao = GetEnumDescription(ResultadoMatricula.Concluiu);
        }
        else if (codigo == (int)ResultadoMatricula.NaoTransita || codigo == (int)ResultadoMatricula.NaoAprovado)
        {
            situacao.Codigo = (int)ResultadoMatricula.NaoConcluiu;
            situacao.Descricao = GetEnumDescription(ResultadoMatricula.NaoConcluiu);
        }
        else
        {
            situacao.Codigo = codigo;
            situacao.Descricao = situacaoMatricula;
        }
        return situacao;
    }

    /// <summary>
    /// Folds the four outcomes onto Transita (1) and NaoTransita (2), so "Aprovado" gives code 1
    /// with "Transita".
    /// </summary>
    public static Situacao CalculaSituacaoFinalRestantes(string situacaoMatricula)
    {
        Situacao situacao = new Situacao();

        int codigo = (int)GetCodigoEnum<ResultadoMatricula>(situacaoMatricula);

        if (codigo == (int)ResultadoMatricula.Transita || codigo == (int)ResultadoMatricula.Aprovado)
        {
            situacao.Codigo = (int)ResultadoMatricula.Transita;
            situacao.Descricao = GetEnumDescription(ResultadoMatricula.Transita);
        }
        else if (codigo == (int)ResultadoMatricula.NaoTransita || codigo == (int)ResultadoMatricula.NaoAprovado)
        {
            situacao.Codigo = (int)ResultadoMatricula.NaoTransita;
            situacao.Descricao = GetEnumDescription(ResultadoMatricula.NaoTransita);
        }
        else
        {
            situacao.Codigo = codigo;
            situacao.Descricao = situacaoMatricula;
        }
        return situacao;
    }

}

/// <summary>
/// Holds the pair returned by the CalculaSituacao methods; Codigo carries a ResultadoMatricula
/// value as an int.
/// </summary>
public class Situacao
{
    public int Codigo { get; set; }
    public string Descricao { get; set; }

}
/// <summary>
/// Several members share a value: AE, Pendente, SitPendente and NAE are all 6, and NaoConcluiu and
/// Naoconcluiu are both 10. GetCodigoEnum can reach 6 from any of four texts, and the pass-through
/// branches keep the input text as Descricao, so only that text tells them apart.
/// </summary>
public enum ResultadoMatricula
{
    [Description("Transita")] Transita = 1,
    [Description("Não Transita")] NaoTransita = 2,
    [Description("Aprovado")] Aprovado = 3,
    [Description("Não Aprovado")] NaoAprovado = 4,
    [Description("N/A")] NA = 5,
    [Description("Admitido A Estágio")] AE = 6,
    [Description("Pendente")] Pendente = 6,
    [Description("Em Proc. Avaliação")] EPA = 7,
    [Description("Certificado Escolar")] CE = 8,
    [Description("Concluiu")] Concluiu = 9,
    [Description("Não Concluiu")] NaoConcluiu = 10,
    [Description("Admitido A Exame")] AdmitidoExame = 11,
    [Description("Não concluiu")] Naoconcluiu = 10,
    [Description("Situação Pendente")] SitPendente = 6,
    [Description("Não Admitido A Estágio")] NAE = 6,
}

/// <summary>
/// GetCodigoEnum&lt;TipoFaltas&gt; accepts either a short name such as "FJ" or a description such
/// as "Justificada".
/// </summary>
public enum TipoFaltas
{
    [Description("Injustificada")] FI = 1,
    [Description("Material")] MT = 2,
    [Description("Disciplinar")] FD = 3,
    [Description("Justificada")] FJ = 4, 
    [Description("Pontualidade")] FP = 5,
    [Description("Trabalho para casa")] TPC = 6
}

}

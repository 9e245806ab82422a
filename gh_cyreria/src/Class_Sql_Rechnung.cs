/*
 * Builds the query for the USTBASIS amount of the invoice with a given project number; single
 * quotes in the number are doubled and null becomes an empty literal, e.g. O'1 gives PROJNR =
 * 'O''1'.
 */
using System.Text;

namespace gh_cyreria
{
    class Class_Sql_Rechnung
    {
        public const string kTAB_RECHNUNG = "dbo.Rechnung";

        public const string kPROJNR = "PROJNR";
        public const string kUSTBASIS = "USTBASIS";

        private Class_Sql_Rechnung() {}
         
        public static string getSqlUstbasis(string strProjNr)
        {
            StringBuilder buf = new StringBuilder("select ");
            buf.Append(kUSTBASIS);
            buf.Append(" from ").Append(kTAB_RECHNUNG);
            buf.Append(" WHERE ").Append(kPROJNR).Append(" = '").Append((strProjNr ?? string.Empty).Replace("'", "''")).Append("'");

            return buf.ToString();
        }
    }
}

/*
 * Builds the source query for addresses: address number, name, first name and street of every row
 * in dbo.adrAdressen except the firm-head entry. The order import checks for the same kFIRMENKOPF
 * value, so it knows which missing customers to skip silently.
 */
using System.Text;

namespace gh_cyreria
{
    class Class_Sql_Adressen
    {
        public const string kTAB_ADRESSEN = "dbo.adrAdressen";

        public const string kADRNRGES = "AdrNrGes";
        public const string kADR_NAME = "Name";
        public const string kADR_VORNAME = "Vorname";
        public const string kADR_STRASSE = "Strasse";

        public const string kFIRMENKOPF = "_FIRMENKOPF1";

        private Class_Sql_Adressen() { }

        public static string getSqlQry()
        {
            StringBuilder buf = new StringBuilder("select ");
            buf.Append(kADRNRGES);
            buf.Append(", ").Append(kADR_NAME);
            buf.Append(", ").Append(kADR_VORNAME);
            buf.Append(", ").Append(kADR_STRASSE);
            buf.Append(" from ").Append(kTAB_ADRESSEN);
            // Produces the filter WHERE AdrNrGes <> '_FIRMENKOPF1'; rows with a NULL AdrNrGes also
            // fail this comparison and are not returned.
            buf.Append(" WHERE ").Append(kADRNRGES).Append(" <> '").Append(kFIRMENKOPF).Append("'");

            return buf.ToString();
        }
    }
}

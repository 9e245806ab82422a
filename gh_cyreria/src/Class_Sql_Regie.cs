/*
 * Describes the source order table dbo.Regie: its column names, the row struct that the order
 * import fills, a select of seven columns and a year filter that is appended to that select. The
 * importer reads values by these column names, so renaming a constant changes both the query and
 * the lookup.
 */
using System;
using System.Text;

namespace gh_cyreria
{
    class Class_Sql_Regie
    {
        public const string kTAB_REGIE = "dbo.Regie";

        public const string kPROJNR = "ProjNr";
        public const string kPROJANLAGE = "ProjAnlage";
        public const string kPROJBEZEICHNUNG = "ProjBezeichnung";
        public const string kRECHNUNGGEDRUCKT = "RechnungGedruckt";
        public const string kAUFTRAGGEBER = "Auftraggeber";
        public const string kCREATEDATE = "Createdate";
        public const string kPROJADR = "ProjAdr";

        private Class_Sql_Regie() { }

        /// <summary>
        /// Holds one converted Regie row; the order import reuses a single instance across all
        /// rows.
        /// </summary>
        public struct s_satz
        {
            public string strProjNr;
            public string strProjAnlage;
            public string strProjBezeichnung;
            public DateTime dtRechnungGedruckt;
            public string strAuftraggeber;
            public string strProjAdr;
            public DateTime dtCreatedate;
        }

        /// <summary>
        /// The column order does not matter to the importer, which reads each value by column name.
        /// </summary>
        public static string getSqlQry()
        {
            StringBuilder buff = new StringBuilder("select ");
            buff.Append(kPROJNR);
            buff.Append(", ").Append(kPROJANLAGE);
            buff.Append(", ").Append(kPROJBEZEICHNUNG);
            buff.Append(", ").Append(kRECHNUNGGEDRUCKT);
            buff.Append(", ").Append(kAUFTRAGGEBER);
            buff.Append(", ").Append(kPROJADR);
            buff.Append(", ").Append(kCREATEDATE);
            buff.Append(" from ").Append(kTAB_REGIE);
            return buff.ToString();
        }

        private static string strJahrAb = "2016"; 
        /// <summary>
        /// Returns a clause that starts with a space, so it can be appended directly to getSqlQry.
        /// With strJahrAb "2016" it reads " where DATEPART(YEAR,  Createdate ) &gt;= ' 2016'", and
        /// rows with a NULL Createdate fail the comparison.
        /// </summary>
        public static string getSqlWhereAuftrag_Ab_2016()
        {
            StringBuilder buff = new StringBuilder(" where DATEPART(YEAR,  ");
            buff.Append(kCREATEDATE).Append(" ) >= ' ").Append(strJahrAb).Append("'");

            return buff.ToString();
        }
    }
}

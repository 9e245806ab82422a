using System;
using System.Data.OleDb;
using System.Globalization;
using System.Reflection;

namespace gh_lib
{
    /// <summary>
    /// Hilfsmethoden für die lokale ZeWi-Datenbank (OleDb): Scalar-Abfragen, Insert/Update im
    /// Rahmen einer Transaktion und Datumswerte im Access-Format.
    /// </summary>
    public class ClassMyLib
    {
        private string strLogMsg = string.Empty;

        /// <summary>
        /// ExecuteScalar innerhalb der Transaktion; keine Zeile oder NULL liefert 0 (= nicht gefunden)
        /// </summary>
        public long doGetScalarLong(OleDbConnection fcon, OleDbTransaction trans, string sqlQry)
        {
            try
            {
                OleDbCommand myCommand = new OleDbCommand(sqlQry, fcon);
                myCommand.Transaction = trans;

                object x = myCommand.ExecuteScalar();
                if (x == null || x == DBNull.Value)
                {
                    return 0;
                }
                return Convert.ToInt64(x);
            }
            catch (Exception ex) { strLogMsg = MethodBase.GetCurrentMethod().Name + " / " + ex.Message; throw new Exception(strLogMsg); }
        }

        /// <summary>
        /// Führt INSERT oder UPDATE innerhalb der Transaktion aus. Wirft nicht: ohne betroffene Zeile
        /// oder bei einem Fehler kommt db_error zurück, der Fehler steht dann in exp.
        /// </summary>
        public myRC doDbUpdate(OleDbConnection fcon, OleDbTransaction trans, string strSelect, string strSql, mySQLfunction function, ref Exception exp)
        {
            try
            {
                OleDbCommand myCommand = new OleDbCommand(strSql, fcon);
                myCommand.Transaction = trans;

                if (myCommand.ExecuteNonQuery() < 1)
                {
                    exp = new Exception(MethodBase.GetCurrentMethod().Name + " / keine Zeile betroffen: " + strSql);
                    return myRC.db_error;
                }

                switch (function)
                {
                    case mySQLfunction.qry_insert: return myRC.db_inserted;
                    case mySQLfunction.qry_delete: return myRC.db_deleted;
                    default: return myRC.db_changed;
                }
            }
            catch (Exception ex) { exp = ex; return myRC.db_error; }
        }

        /// <summary>
        /// Datum als Access-Literal (#yyyy-MM-dd HH:mm:ss#), unabhängig von der Kultur
        /// </summary>
        public string doGetDbDate(DateTime dtDatum)
        {
            return dtDatum.ToString("#yyyy-MM-dd HH:mm:ss#", CultureInfo.InvariantCulture);
        }

        #region - enum -
        public enum mySQLfunction
        {
            qry_insert,
            qry_delete,
            qry_update
        }

        public enum myRC
        {
            db_changed,
            db_deleted,
            db_error,
            db_inserted,
            db_ok
        }
        #endregion
    }
}

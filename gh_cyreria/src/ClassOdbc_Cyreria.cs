/*
 * Serves as the ODBC source for ClassCyreriaLib when it is constructed with bOdbcJa true. It opens
 * the connection from the stored ODBC string, fills DataTables and reads single decimal values on
 * the connection and transaction the caller passes in. The connection string is logged without its
 * PWD key, and errors are wrapped with the method name before being rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Reflection;

namespace gh_cyreria
{
    /// <summary>
    /// ODBC counterpart of ClassDB_Cyreria with the same lifecycle: the connection is created
    /// lazily, opened on demand and logged into the shared list.
    /// </summary>
    class ClassOdbc_Cyreria
    {
        private const string kCONN_STRING_FEHLT = "Odbc Connection String fehlt in der ";
        private const string kLOG_ODBC_NAME = "Odbc Connection: ";

        /// <summary>
        /// The caller's list object itself, so entries appear in ClassCyreriaLib's log.
        /// </summary>
        private List<string> listLog;
        private string strOdbcConnString;
        private string strLogMsg = string.Empty;

        /// <summary>
        /// null until doGetOdbcConnection runs, and null again after doCloseConnOdbc, so the next
        /// request creates a fresh connection.
        /// </summary>
        private OdbcConnection fconOdbc = null;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="lstLog"></param>
        /// <param name="strOdbcConnString"></param>
        public ClassOdbc_Cyreria(ref List<string> lstLog, string strOdbcConnString)
        {
            try
            {
                listLog = lstLog;
                this.strOdbcConnString = strOdbcConnString;
            }
            catch (Exception ex)
            { strLogMsg = "ClassOdbc_Cyreria() / " + ex.Message; listLog.Add(strLogMsg); throw new Exception(strLogMsg); }
        }

        /// <summary>
        /// leerer Destruktor
        /// </summary>
        ~ClassOdbc_Cyreria()
        {
        }

        /// <summary>
        /// Liefert die geöffnete Odbc-Connection
        /// </summary>
        /// <returns></returns>
        public OdbcConnection doGetOdbcConnection()
        {
            try
            {
                if (fconOdbc == null)
                {
                    fconOdbc = doCreateOdbcConnection();
                }

                // Only a Closed connection is opened; an Open one is returned unchanged, and other
                // states are left alone.
                if (fconOdbc.State == ConnectionState.Closed)
                {
                    fconOdbc.Open();
                    listLog.Add(kLOG_ODBC_NAME + fconOdbc.State.ToString());
                }
            }
            catch (Exception ex) { strLogMsg = MethodBase.GetCurrentMethod().Name + " / " + ex.Message; throw new Exception(strLogMsg); }
            finally
            {
                // Der Connection String kommt ohne Passwort ins Log
                OdbcConnectionStringBuilder csb = new OdbcConnectionStringBuilder();
                // The PWD key is removed before logging, and a string the builder cannot parse is
                // not logged in raw form. This also runs when opening fails.
                try { csb.ConnectionString = strOdbcConnString; csb.Remove("PWD"); } catch (ArgumentException) { }
                listLog.Add(csb.ConnectionString);
            }

            return fconOdbc;
        }

        /// <summary>
        /// Erstellt die Odbc-Connection
        /// </summary>
        /// <returns>
        /// OdbcConnection-Handle
        /// </returns>
        private OdbcConnection doCreateOdbcConnection()
        {
            try
            {
                // Only stores the string; opening happens in doGetOdbcConnection, and a failure
                // here clears the field before rethrowing.
                fconOdbc = new OdbcConnection();
                fconOdbc.ConnectionString = strOdbcConnString;
                return fconOdbc;
            }
            catch (Exception exp)
            {
                fconOdbc = null;
                strLogMsg = MethodBase.GetCurrentMethod().Name + " / Odbc Connection string falsch? Verbindung offline? / " + exp.Message;
                throw new Exception(strLogMsg);
            }
        }

        /// <summary>
        /// Odbc-Connection schließen
        /// </summary>
        public void doCloseConnOdbc()
        {
            try
            {
                if (fconOdbc != null)
                {
                    // Closes and disposes only an Open connection, then logs the resulting state
                    // and clears the field.
                    if (fconOdbc.State == System.Data.ConnectionState.Open)
                    {
                        fconOdbc.Close();
                        fconOdbc.Dispose();
                    }
                    listLog.Add(kLOG_ODBC_NAME + fconOdbc.State.ToString());
                    fconOdbc = null;
                }
            }
            catch (Exception ex) { strLogMsg = MethodBase.GetCurrentMethod().Name + " / " + ex.Message; listLog.Add(strLogMsg); throw new Exception(strLogMsg); }
        }

        public DataTable doFillDataTable(OdbcConnection fcon, OdbcTransaction trans, string strSelect, int iMinimumCapacity)
        {
            try
            {
                DataTable datTable = new DataTable();
                datTable.MinimumCapacity = iMinimumCapacity;
                using OdbcCommand myCommand = new OdbcCommand(strSelect, fcon);
                using OdbcDataAdapter myAdapter = new OdbcDataAdapter(myCommand);
                // The command needs the caller's transaction, because the ODBC provider rejects
                // commands without one while a transaction is pending on the connection. Command
                // and adapter are also disposed by their using declarations when the method ends.
                myAdapter.SelectCommand.Transaction = trans;
                myAdapter.Fill(datTable);
                myAdapter.Dispose();
                return datTable;
            }
            catch (Exception ex) { strLogMsg = MethodBase.GetCurrentMethod().Name + " / " + ex.Message; listLog.Add(strLogMsg); throw new Exception(strLogMsg); }
        }

        /// <summary>
        /// ExecuteScalar request
        /// </summary>
        /// <param name="sqlQry"></param>
        /// <returns></returns>
        public decimal doGetScalarDecimal(OdbcConnection fcon, OdbcTransaction trans, string sqlQry)
        {
            decimal tval = new decimal();

            using OdbcCommand myCommand = new OdbcCommand(sqlQry, fcon);
            myCommand.Transaction = trans;

            try
            {
                // NULL and no row both give 0, through the DBNull check and through
                // Convert.ToDecimal(null); conversion errors propagate unchanged and are not
                // logged here.
                var x = myCommand.ExecuteScalar();

                if (x == System.DBNull.Value)
                {
                    return Decimal.Zero;
                }
                else
                {
                    tval = Convert.ToDecimal(x);
                }
            }
            catch (Exception)
            {
                throw;
            }

            return tval;
        }

        #region - Parameterlist and enum -
        public enum myEnumProvider
        {
            ole_db_4,
            ole_db_12
        }

        public enum myEnumSQLfunction
        {
            qry_insert,
            qry_delete,
            qry_update
        }

        public enum myEnumRC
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

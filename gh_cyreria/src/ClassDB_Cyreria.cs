/*
 * Wraps one SQL Server source connection for ClassCyreriaLib. The connection is created from the
 * stored string on first request, opened when found closed, and reused until doCloseConnSqlServer
 * closes it and clears the field. doFillDataTable and doGetScalarDecimal run their reads on the
 * connection and transaction the caller passes in. Status lines and errors go into the log list
 * handed over in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;

namespace gh_cyreria
{
    class ClassDB_Cyreria
    {
        private const string kCONN_STRING_FEHLT = "SQL Server Connection String fehlt in der ";
        private const string kLOG_SQLSERVER_NAME = "MS SQL Server Connection: ";

        /// <summary>
        /// The caller's list object itself, so entries added here appear in ClassCyreriaLib's log.
        /// </summary>
        private List<string> listLog;
        private string strSQLServerConnString;
        private string strLogMsg = string.Empty;

        /// <summary>
        /// Created lazily by doGetSqlConnection and set back to null by doCloseConnSqlServer, so a
        /// later request builds a new connection.
        /// </summary>
        private SqlConnection fconSqlServer = null;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="lstLog"></param>
        /// <param name="strSQLServerConnString"></param>
        public ClassDB_Cyreria(ref List<string> lstLog, string strSQLServerConnString)
        {
            try
            {
                listLog = lstLog;
                this.strSQLServerConnString = strSQLServerConnString;
            }
            catch (Exception ex)
            { strLogMsg = "ClassDB_Cyreria() / " + ex.Message; listLog.Add(strLogMsg); throw new Exception(strLogMsg); }
        }

        /// <summary>
        /// leerer Destruktor
        /// </summary>
        ~ClassDB_Cyreria()
        {
        }

        /// <summary>
        /// Liefert die geöffnete Connection zum SQL-Server
        /// </summary>
        /// <returns></returns>
        public SqlConnection doGetSqlConnection()
        {
            try
            {
                if (fconSqlServer == null)
                {
                    fconSqlServer = doCreateSQLConnection();
                }

                // Only a Closed connection is opened; an Open one is returned as is, and other
                // states are neither opened nor logged.
                if (fconSqlServer.State == ConnectionState.Closed)
                {
                    fconSqlServer.Open();
                    listLog.Add(kLOG_SQLSERVER_NAME + fconSqlServer.State.ToString());
                }
            }
            catch (Exception ex) { strLogMsg = MethodBase.GetCurrentMethod().Name + " / " + ex.Message; throw new Exception(strLogMsg); }
            finally
            {
                // Der Connection String kommt ohne Passwort ins Log
                SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder();
                // Only the parsed form without the Password key reaches the log, and a string the
                // builder cannot parse is not logged in raw form. This also runs when opening
                // fails, so the log still shows which server was addressed.
                try { csb.ConnectionString = strSQLServerConnString; csb.Remove("Password"); } catch (ArgumentException) { }
                listLog.Add(csb.ConnectionString);
            }

            return fconSqlServer;
        }

        /// <summary>
        /// Erstellt die Connection zum SQL-Server
        /// </summary>
        /// <returns>
        /// SqlConnection-Handle
        /// </returns>
        private SqlConnection doCreateSQLConnection()
        {
            try
            {
                // Setting ConnectionString checks its syntax and throws on a malformed string; the
                // connection is opened later, in doGetSqlConnection.
                fconSqlServer = new System.Data.SqlClient.SqlConnection();
                fconSqlServer.ConnectionString = strSQLServerConnString;
                return fconSqlServer;
            }
            catch (Exception exp)
            {
                fconSqlServer = null;
                strLogMsg = MethodBase.GetCurrentMethod().Name + " / Connection string falsch? Verbindung offline? / " + exp.Message;
                throw new Exception(strLogMsg);
            }
        }

        /// <summary>
        /// SQL-Connection schließen
        /// </summary>
        public void doCloseConnSqlServer()
        {
            try
            {
                if (fconSqlServer != null)
                {
                    // Only an Open connection is closed and disposed; in every case the resulting
                    // state is logged and the field cleared.
                    if (fconSqlServer.State == System.Data.ConnectionState.Open)
                    {
                        fconSqlServer.Close();
                        fconSqlServer.Dispose();
                    }
                    listLog.Add(kLOG_SQLSERVER_NAME + fconSqlServer.State.ToString());
                    fconSqlServer = null;
                }
            }
            catch (Exception ex) { strLogMsg = MethodBase.GetCurrentMethod().Name + " / " + ex.Message; listLog.Add(strLogMsg); throw new Exception(strLogMsg); }
        }

        /// <summary>
        /// DataTable füllen für den MS SQL-Server
        /// </summary>
        /// <param name="fcon"></param>
        /// <param name="trans"></param>
        /// <param name="strSelect"></param>
        /// <param name="iMinimumCapacity"></param>
        /// <returns></returns>
        public DataTable doFillDataTable(SqlConnection fcon, SqlTransaction trans, string strSelect, int iMinimumCapacity)
        {
            try
            {
                DataTable datTable = new DataTable();
                // MinimumCapacity only reserves room for that many rows; larger results still load
                // completely.
                datTable.MinimumCapacity = iMinimumCapacity;
                SqlCommand myCommand = new SqlCommand(strSelect, fcon);
                SqlDataAdapter myAdapter = new SqlDataAdapter(myCommand);
                // The command must carry the caller's transaction, because SqlClient rejects a
                // command on a connection with a pending local transaction whose Transaction
                // property is not set.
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
        public decimal doGetScalarDecimal(SqlConnection fcon, SqlTransaction trans, string sqlQry)
        {
            decimal tval = new decimal();

            SqlCommand myCommand = new SqlCommand(sqlQry, fcon);
            myCommand.Transaction = trans;

            try
            {
                // A NULL value yields 0 through the DBNull check, and no row at all makes
                // ExecuteScalar return null, which Convert.ToDecimal also turns into 0. A value
                // that cannot be converted, such as text, throws unchanged and without a log
                // entry.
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

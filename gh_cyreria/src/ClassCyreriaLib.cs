/*
 * Imports customers and orders from a source database into a target database. The source is
 * reached through SQL Server or through ODBC, and the target through an OleDb connection that the
 * caller supplies. doImportKdUndAuft drives one run: it creates the matching connection helper,
 * opens the source connection, starts a transaction on the source and on the target, then imports
 * addresses before orders, because each order needs the customer number that the address import
 * writes into TmpAdr. Rows with unreadable data are logged and skipped, while an exception from a
 * lookup, insert or update aborts the run and rolls back the target transaction. Every step
 * appends to one log list, which each run replaces and doGetLog returns; the source connection is
 * closed at the end, but the target connection stays with the caller.
 */
using gh_lib;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Reflection;

namespace gh_cyreria
{
    public class ClassCyreriaLib
    {
        /// <summary>
        /// Written as the first log line of each run.
        /// </summary>
        private const string kVERSION = "V5.00 - Schnittstelle zum Vaillant Winsoft MS SQL Server";

        /// <summary>
        /// Appended by the finally blocks of both public methods, so it closes the log on success
        /// and on failure.
        /// </summary>
        private const string kENDE_LOG = "--- Ende des Logs ---";

        private const string kMsgInsertFehler = "Fehler beim Insert";
        private const string kMsgUpdateFehler = "Fehler beim Update";
        private const string kMsgConnectionFehler = "Fehler beim Verbindungsaufbau";
        /// <summary>
        /// Stored instead of a null or empty name, first name, street, order text or client, so
        /// these target fields receive at least one character.
        /// </summary>
        private const string kLEER = " ";
        /// <summary>
        /// Project number whose rows are dropped without a log entry when their conversion fails;
        /// see the loop in doAuftragImport.
        /// </summary>
        private const string kMUSTER = "Muster";

        /// <summary>
        /// Only one of the two helpers is ever created, because bSqlServerVerbindung is fixed by
        /// the constructor; each run replaces it with a new instance bound to that run's log list.
        /// </summary>
        private ClassDB_Cyreria mySqlDb_Cyreria = null;
        private ClassOdbc_Cyreria myOdbcDb_Cyreria = null;

        private ClassMyLib myLib = new ClassMyLib();
        /// <summary>
        /// Replaced by a new list at the start of each run and handed to the helper, so the
        /// helper's entries and this class's entries land in the same list; null until the first
        /// run.
        /// </summary>
        private List<string> listLog = null;
        private string strLogMsg = string.Empty;

        //SQL-Server und Odbc-Connections
        private SqlConnection fconSQL = null;
        /// <summary>
        /// The source transactions only wrap reads and are rolled back in doImportKdUndAuft's
        /// finally block; transZeWi alone carries the writes and is the only one committed.
        /// </summary>
        private SqlTransaction transSQL = null;
        private OdbcConnection fconOdbc = null;
        private OdbcTransaction transOdbc = null;
        /// <summary>
        /// Target connection owned by the caller; this class starts a transaction on it but never
        /// opens or closes it.
        /// </summary>
        private OleDbConnection fconZeWi = null;
        private OleDbTransaction transZeWi = null;

        /// <summary>
        /// true selects the SQL Server helper, false the ODBC helper; set only in the constructor.
        /// </summary>
        private bool bSqlServerVerbindung = true;

        /// <summary>
        /// bOdbcJa true routes every source access of this instance through ClassOdbc_Cyreria, and
        /// false routes it through ClassDB_Cyreria.
        /// </summary>
        public ClassCyreriaLib(bool bOdbcJa)
        {
            if (bOdbcJa)
            {
                bSqlServerVerbindung = false;
            }
            else
            {
                bSqlServerVerbindung = true;
            }
        }

        /// <summary>
        /// Runs one full import and returns true only if both imports finished without an exception
        /// and the target transaction was committed. fconZeWi must already be open, because
        /// BeginTransaction is called on it directly; strConnString is the source connection string
        /// for the provider chosen in the constructor. False means the target transaction was
        /// rolled back, and the reason is in doGetLog().
        /// </summary>
        public bool doImportKdUndAuft(OleDbConnection fconZeWi, string strConnString)
        {
            try
            {
                listLog = new List<string>();
                listLog.Add(kVERSION);
                listLog.Add(string.Empty);
                this.fconZeWi = fconZeWi;
                // Die Transaktionen eines früheren Laufs sind beendet und werden hier weder
                // zurückgerollt noch bestätigt.
                transSQL = null; transOdbc = null; transZeWi = null;
                if (bSqlServerVerbindung)
                {
                    // The source connection has to be open before a transaction can be started on
                    // it, so doGetConnections runs between creating the helper and
                    // BeginTransaction.
                    mySqlDb_Cyreria = new ClassDB_Cyreria(ref listLog, strConnString);
                    doGetConnections();
                    transSQL = fconSQL.BeginTransaction();
                }
                else
                {
                    myOdbcDb_Cyreria = new ClassOdbc_Cyreria(ref listLog, strConnString);
                    doGetConnections();
                    transOdbc = fconOdbc.BeginTransaction();
                }
                // If starting this transaction throws, transZeWi is still null from the reset
                // above, and the catch skips the rollback.
                transZeWi = fconZeWi.BeginTransaction();

                // Addresses must come first: doAuftragImport looks up each order's customer in
                // TmpAdr, and the rows inserted here are visible to it because both use the same
                // transZeWi.
                doAdressenImport();
                doAuftragImport();

                // Reached only if neither import threw; records whose insert or update returned
                // false were logged and do not prevent the commit.
                transZeWi.Commit();
                return true;
            }
            catch (Exception ex)
            { if (transZeWi != null) { transZeWi.Rollback(); } strLogMsg = "doImportKdUndAuft() / " + ex.Message; listLog.Add(strLogMsg); return false; }
            finally
            {
                // The source transaction is rolled back after success too, since nothing was
                // written through it; this happens before the connection is closed.
                if (transSQL != null) { transSQL.Rollback(); }
                if (transOdbc != null) { transOdbc.Rollback(); }
                // Closes only the source connection; an exception from closing propagates to the
                // caller instead of the true or false result.
                doCloseConnections();
                listLog.Add(kENDE_LOG);
            }
        }

        /// <summary>
        /// Opens and closes the source connection to check strConnString, without transactions or
        /// target access. Returns false if opening failed, with kMsgConnectionFehler and the error
        /// message in the log.
        /// </summary>
        public bool doConnectionTest(string strConnString)
        {
            try
            {
                listLog = new List<string>();
                listLog.Add(kVERSION);
                if (bSqlServerVerbindung)
                {
                    mySqlDb_Cyreria = new ClassDB_Cyreria(ref listLog, strConnString);
                }
                else
                {
                    myOdbcDb_Cyreria = new ClassOdbc_Cyreria(ref listLog, strConnString);
                }
                doGetConnections();
                return true;
            }
            catch (Exception ex) { listLog.Add(kMsgConnectionFehler); strLogMsg = ex.Message; listLog.Add(strLogMsg); return false; }
            finally 
            { 
                // Close errors are swallowed so that a result is still returned and the log still
                // ends with kENDE_LOG.
                try { doCloseConnections(); } 
                catch (Exception) { }
                listLog.Add(kENDE_LOG);
            }
        }

        /// <summary>
        /// Returns the list of the most recent run, or null before any run; the next run creates a
        /// new list instead of clearing this one, so a list the caller already holds is not changed
        /// afterwards.
        /// </summary>
        public List<string> doGetLog()
        {
            return listLog;
        }

        /// <summary>
        /// Stores the helper's open connection in fconSQL or fconOdbc; errors are rethrown with
        /// this method's name but not logged here, because both callers log the message they catch.
        /// </summary>
        private void doGetConnections()
        {
            try
            {

                if (bSqlServerVerbindung)
                {
                    fconSQL = mySqlDb_Cyreria.doGetSqlConnection();
                }
                else
                {
                    fconOdbc = myOdbcDb_Cyreria.doGetOdbcConnection();
                }
            }
            catch (Exception ex) { strLogMsg = MethodBase.GetCurrentMethod().Name + " / " + ex.Message; throw new Exception(strLogMsg); }
        }
        /// <summary>
        /// Reads every address except the firm-head row from the source and mirrors each into the
        /// target. An address number with no TmpAdr row yet is inserted, and one that already has a
        /// row is updated. The result is always true; failure is signalled only by the exception,
        /// which aborts the import.
        /// </summary>
        private bool doAdressenImport()
        {
            DataTable datAdresse = null;
            int iInserted = 0;
            int iUpdated = 0;

            try
            {
                // One struct is reused for all rows; if a row fails partway, the log message shows
                // whatever the fields still hold, which may be the previous row's values.
                Class_Sql_TmpAdr.s_satz s_tmpAdrSatz = new Class_Sql_TmpAdr.s_satz();

                if (bSqlServerVerbindung)
                {
                    datAdresse = mySqlDb_Cyreria.doFillDataTable(fconSQL, transSQL, Class_Sql_Adressen.getSqlQry(), 800);
                }
                else
                {
                    datAdresse = myOdbcDb_Cyreria.doFillDataTable(fconOdbc, transOdbc, Class_Sql_Adressen.getSqlQry(), 800);
                }

                for (int i = 0; i < datAdresse.Rows.Count; i++)
                {
                    DataRow sqlrow = datAdresse.Rows[i];
                    // A missing column or another read error logs the row and skips it without
                    // aborting; NULL values turn into empty strings through DBNull.ToString and
                    // are replaced by kLEER when written.
                    try
                    {
                        s_tmpAdrSatz.strAdrNrGes = sqlrow[Class_Sql_Adressen.kADRNRGES].ToString().Trim();
                        s_tmpAdrSatz.strName = sqlrow[Class_Sql_Adressen.kADR_NAME].ToString().Trim();
                        s_tmpAdrSatz.strVorname = sqlrow[Class_Sql_Adressen.kADR_VORNAME].ToString().Trim();
                        s_tmpAdrSatz.strStrasse = sqlrow[Class_Sql_Adressen.kADR_STRASSE].ToString().Trim();
                    }
                    catch (Exception ex) { strLogMsg = "Datenfehler in dbo.adrAdressen: " + s_tmpAdrSatz.strAdrNrGes + " / " + s_tmpAdrSatz.strName + " / " + ex.Message; listLog.Add(strLogMsg); continue; }

                    // TmpAdr lesen
                    string strQry = Class_Sql_TmpAdr.getSqlQryKdNr(s_tmpAdrSatz.strAdrNrGes);
                    // lID is the TmpAdr ID stored for this address number: 0 means no row was
                    // found and selects the insert path, and any other value is the customer key
                    // that the update uses.
                    s_tmpAdrSatz.lID = myLib.doGetScalarLong(fconZeWi, transZeWi, strQry);

                    if (s_tmpAdrSatz.lID == 0)
                    {
                        // The return value only decides the counters; a false result has already
                        // been logged inside the called method.
                        if (doInsertKunden(ref s_tmpAdrSatz)) { iInserted++; }
                    }
                    else
                    {
                        if (doUpdateKunden(ref s_tmpAdrSatz)) { iUpdated++; }
                    }
                }

                // Counts only records whose insert or update returned true; skipped and failed
                // rows appear in neither number.
                listLog.Add("Anzahl Kunden neu: " + iInserted.ToString() + ", Anzahl geändert: " + iUpdated.ToString());
            }
            catch (Exception ex) { strLogMsg = MethodBase.GetCurrentMethod().Name + " / " + ex.Message; listLog.Add(strLogMsg); throw new Exception(strLogMsg); }
            finally 
            {
                if (datAdresse != null)
                {
                    datAdresse.Dispose();
                }
            }

            return true;
        }

        /// <summary>
        /// Inserts the address into TmpAdr, then creates the customer master record in TKnd, keyed
        /// by the new TmpAdr identity, so TmpAdr links the source address number to the customer
        /// ID. Returns false and logs if either insert does not report db_inserted; if only the
        /// TKnd insert fails, the TmpAdr row stays in the transaction. Exceptions are logged and
        /// rethrown with this method's name.
        /// </summary>
        private bool doInsertKunden(ref Class_Sql_TmpAdr.s_satz satz)
        {
            try
            {
                Exception exp = new Exception();

                // Satz in TmpAdr schreiben
                string sqlInsert = Class_Sql_TmpAdr.getSqlInsert(ref satz);

                //Insert TmpAdr
                ClassMyLib.myRC rc = myLib.doDbUpdate(fconZeWi, transZeWi, Class_Sql_TmpAdr.getSqlQry(), sqlInsert, ClassMyLib.mySQLfunction.qry_insert, ref exp);
                if (rc != ClassMyLib.myRC.db_inserted)
                {
                    listLog.Add(satz.strAdrNrGes + " / " + satz.lID.ToString() + " / " + satz.strName + " / " + satz.strVorname);
                    strLogMsg = MethodBase.GetCurrentMethod().Name + " / TmpAdr " + kMsgInsertFehler;
                    listLog.Add(strLogMsg);
                    return false;
                }
                else
                {
                    //Rückübergabe eingebaut damit kein Rückgriff auf die Tabelle TmpAdr notwendig ist
                    Class_Sql_TKnd.s_satz sCustSatz = new Class_Sql_TKnd.s_satz();

                    // @@IDENTITY returns the last identity value generated on this connection,
                    // which at this point is the TmpAdr row inserted just above.
                    OleDbCommand cmd = new OleDbCommand("SELECT @@IDENTITY", fconZeWi);
                    cmd.Transaction = transZeWi;
                    // This ID becomes the customer key, so a later run's TmpAdr lookup for the
                    // same address number returns it and doUpdateKunden targets the same TKnd row.
                    sCustSatz.lID = (int)cmd.ExecuteScalar();

                    //Kunden-Stammsatz
                    if (string.IsNullOrEmpty(satz.strName))
                    {
                        sCustSatz.strName = kLEER;
                    }
                    else
                    {
                        sCustSatz.strName = satz.strName;
                    }

                    if (string.IsNullOrEmpty(satz.strVorname))
                    {
                        sCustSatz.strVorname = kLEER;
                    }
                    else
                    {
                        sCustSatz.strVorname = satz.strVorname;
                    }

                    if (string.IsNullOrEmpty(satz.strStrasse))
                    {
                        sCustSatz.strStrasse = kLEER;
                    }
                    else
                    {
                        sCustSatz.strStrasse = satz.strStrasse;
                    }

                    // Keeps the source address number in the remark field; doUpdateKunden does not
                    // fill strBemerkung.
                    sCustSatz.strBemerkung = satz.strAdrNrGes;

                    //Je nach Benennung des TKunden-Primärschlüssels!!!
                    sqlInsert = Class_Sql_TKnd.getSqlInsert(ref sCustSatz);
                    rc = myLib.doDbUpdate(fconZeWi, transZeWi, Class_Sql_TKnd.getSqlQry(), sqlInsert, ClassMyLib.mySQLfunction.qry_insert, ref exp);
                    if (rc != ClassMyLib.myRC.db_inserted)
                    {
                        listLog.Add(satz.lID.ToString() + " / " + satz.strName + " / " + satz.strVorname);
                        strLogMsg = MethodBase.GetCurrentMethod().Name + " / " + kMsgInsertFehler;
                        listLog.Add(strLogMsg);
                        return false;
                    }
                }
            }
            catch (Exception ex) { strLogMsg = MethodBase.GetCurrentMethod().Name + " / " + ex.Message; listLog.Add(strLogMsg); throw new Exception(strLogMsg); }

            return true;
        }

        /// <summary>
        /// Rewrites the name, first name and street of the customer whose ID the TmpAdr lookup
        /// placed in satz.lID. Any result other than db_changed is logged and returns false;
        /// exceptions are logged and rethrown.
        /// </summary>
        private bool doUpdateKunden(ref Class_Sql_TmpAdr.s_satz satz)
        {
            try
            {
                Class_Sql_TKnd.s_satz sCustSatz = new Class_Sql_TKnd.s_satz();
                Exception exp = new Exception();
                sCustSatz.lID = satz.lID;

                //Kunden-Stammsatz
                if (string.IsNullOrEmpty(satz.strName))
                {
                    sCustSatz.strName = kLEER;
                }
                else
                {
                    sCustSatz.strName = satz.strName;
                }

                if (string.IsNullOrEmpty(satz.strVorname))
                {
                    sCustSatz.strVorname = kLEER;
                }
                else
                {
                    sCustSatz.strVorname = satz.strVorname;
                }

                if (string.IsNullOrEmpty(satz.strStrasse))
                {
                    sCustSatz.strStrasse = kLEER;
                }
                else
                {
                    sCustSatz.strStrasse = satz.strStrasse;
                }

                string sqlUpdate = Class_Sql_TKnd.getSqlUpdate(ref sCustSatz);
                ClassMyLib.myRC rc = myLib.doDbUpdate(fconZeWi, transZeWi, Class_Sql_TKnd.getSqlQry(), sqlUpdate, ClassMyLib.mySQLfunction.qry_update, ref exp);
                if (rc != ClassMyLib.myRC.db_changed)
                {
                    strLogMsg = MethodBase.GetCurrentMethod().Name + " / " + kMsgUpdateFehler;
                    listLog.Add(strLogMsg);
                    return false;
                }
            }
            catch (Exception ex) { strLogMsg = MethodBase.GetCurrentMethod().Name + " / " + ex.Message; listLog.Add(strLogMsg); throw new Exception(strLogMsg); }

            return true;
        }

        /// <summary>
        /// Aufträge einlesen
        /// Kundennummer muss bereits in der Tabelle TmpAdr sein
        /// </summary>
        /// <returns></returns>
        private bool doAuftragImport()
        {
            // zu ersetzende DateTime-Felder "leer" werden auf diesen Wert gesetzt
            DateTime kTT_MM_JJJJ = new DateTime(1899, 12, 31, 0, 0, 0);
            // dbDate1 and dbDate2 hold the converted create date and invoice date of the current
            // row, and are read only after that row converted without error.
            string dbDate1 = string.Empty;
            string dbDate2 = string.Empty;
            int iInserted = 0;
            int iUpdated = 0;
            DataTable datRegie = null;

            try
            {
                //--------------------------------------------------------------------------------------------------------------
                string QryRegie = Class_Sql_Regie.getSqlQry() + Class_Sql_Regie.getSqlWhereAuftrag_Ab_2016();
                //--------------------------------------------------------------------------------------------------------------
                Class_Sql_Regie.s_satz s_regie;
                // One struct serves all rows, so when a row fails partway, the fields not yet
                // reached still hold the previous row's values, and the log message in the catch
                // may show them.
                s_regie = new Class_Sql_Regie.s_satz();

                if (bSqlServerVerbindung)
                {
                    // The query returns only orders whose create year is 2016 or later; see
                    // getSqlWhereAuftrag_Ab_2016.
                    datRegie = mySqlDb_Cyreria.doFillDataTable(fconSQL, transSQL, QryRegie, 500);
                }
                else
                {
                    datRegie = myOdbcDb_Cyreria.doFillDataTable(fconOdbc, transOdbc, QryRegie, 500);
                }

                for (int i = 0; i < datRegie.Rows.Count; i++)
                {
                    DataRow row = datRegie.Rows[i];

                    // Rows without a project address are dropped without a log entry, since the
                    // customer lookup below needs that address.
                    if (row[Class_Sql_Regie.kPROJADR] == DBNull.Value)
                    {
                        continue;    //kann so nicht gespeichert werden
                    }

                    long lAftNr = 0;
                    // Any conversion error skips the row. Rows whose project number is kMUSTER are
                    // skipped without a log entry, and all others are logged with address and
                    // project number.
                    try
                    {
                        //alt KD-Nr. aus Text bereinigen - alte Regie-Nr.
                        s_regie.strProjNr = row[Class_Sql_Regie.kPROJNR].ToString().Trim();
                        // Drops the first character and parses the rest as the order number, e.g.
                        // "A1234" gives 1234. A remainder that is not a number throws, and so does
                        // an empty ProjNr in Substring; both rows go to the catch.
                        lAftNr = Convert.ToInt64(s_regie.strProjNr.Substring(1));
                        s_regie.strProjAnlage = row[Class_Sql_Regie.kPROJANLAGE].ToString().Trim();
                        s_regie.strProjBezeichnung = row[Class_Sql_Regie.kPROJBEZEICHNUNG].ToString().Trim();

                        // A missing create date becomes 31.12.1899 before conversion, so
                        // doGetDbDate always receives a value; the invoice date below is handled
                        // the same way.
                        if (row[Class_Sql_Regie.kCREATEDATE] == DBNull.Value)
                        {
                            s_regie.dtCreatedate = kTT_MM_JJJJ;
                        }
                        else
                        {
                            s_regie.dtCreatedate = Convert.ToDateTime(row[Class_Sql_Regie.kCREATEDATE]);
                        }

                        dbDate1 = myLib.doGetDbDate(s_regie.dtCreatedate);

                        if (row[Class_Sql_Regie.kRECHNUNGGEDRUCKT] == DBNull.Value)
                        {
                            s_regie.dtRechnungGedruckt = kTT_MM_JJJJ;
                        }
                        else
                        {
                            s_regie.dtRechnungGedruckt = Convert.ToDateTime(row[Class_Sql_Regie.kRECHNUNGGEDRUCKT]);
                        }

                        dbDate2 = myLib.doGetDbDate(s_regie.dtRechnungGedruckt);

                        s_regie.strAuftraggeber = row[Class_Sql_Regie.kAUFTRAGGEBER].ToString().Trim();
                        s_regie.strProjAdr = row[Class_Sql_Regie.kPROJADR].ToString().Trim();
                    }
                    catch (Exception ex) { if (s_regie.strProjNr.Equals(kMUSTER)) { continue; } strLogMsg = "Datenfehler in der Tabelle Regie: " + s_regie.strProjAdr + " / " + s_regie.strProjNr + " / " + ex.Message; listLog.Add(strLogMsg); continue; }

                    //Kundennummer suchen, da der Auftrag den Kunden benötigt 
                    string strQry = Class_Sql_TmpAdr.getSqlQryKdNr(s_regie.strProjAdr);
                    // Looks up the customer by the project address, which is the same source
                    // address number that doAdressenImport stored in TmpAdr; a result below 1
                    // means no customer exists.
                    long lAuftKndNr = myLib.doGetScalarLong(fconZeWi, transZeWi, strQry);
                    if (lAuftKndNr < 1)
                    {
                        // The address query excludes the firm-head address, so its orders never
                        // find a customer; they are skipped without a log entry.
                        if(! s_regie.strProjAdr.Equals(Class_Sql_Adressen.kFIRMENKOPF))
                        {
                            strLogMsg = MethodBase.GetCurrentMethod().Name + " / Kd-Nr nicht ermittelt: " + s_regie.strProjAdr;
                            listLog.Add(strLogMsg);
                        }
                        continue;
                    }

                    Class_Sql_TAft.s_satz s_auftrag = new Class_Sql_TAft.s_satz();
                    s_auftrag.lAftNr = lAftNr;

                    s_auftrag.lAftKndNr = lAuftKndNr;

                    if (string.IsNullOrEmpty(s_regie.strProjBezeichnung))
                    {
                        s_auftrag.strAftBz = kLEER;
                    }
                    else
                    {
                        s_auftrag.strAftBz = s_regie.strProjBezeichnung;
                    }

                    // strAftDt and strAftAbg carry the create date and invoice date as converted
                    // by doGetDbDate; a missing date arrives as the converted 31.12.1899.
                    s_auftrag.strAftDt = dbDate1;

                    s_auftrag.strAftAbg = dbDate2;

                    if (string.IsNullOrEmpty(s_regie.strAuftraggeber))
                    {
                        s_auftrag.strAftBmk = kLEER;
                    }
                    else
                    {
                        s_auftrag.strAftBmk = s_regie.strAuftraggeber;
                    }

                    //hier wird auf den eigentlich leeren USt.basisbetrag zurückgegriffen - da hier der evtl. geänderte Betrag steht
                    try
                    {
                        // The amount is the USTBASIS of the invoice with the same project number.
                        // If no row matches or the value is NULL, the result is 0 without a log
                        // entry; a query or conversion error also sets 0 but adds a request to
                        // check the order.
                        strQry = Class_Sql_Rechnung.getSqlUstbasis(s_regie.strProjNr);
                        if (bSqlServerVerbindung)
                        {
                            s_auftrag.mAftSm = mySqlDb_Cyreria.doGetScalarDecimal(fconSQL, transSQL, strQry);
                        }
                        else
                        {
                            s_auftrag.mAftSm = myOdbcDb_Cyreria.doGetScalarDecimal(fconOdbc, transOdbc, strQry);
                        }
                    }
                    catch (Exception) { s_auftrag.mAftSm = 0.00m; listLog.Add("Bitte prüfen. Auftrag ohne Betrag: " + s_regie.strProjNr + " / " + s_auftrag.lAftNr.ToString()); }

                    // Whether the order is inserted or updated depends on whether an order with
                    // this number already exists in TAft; any count other than 0 selects the
                    // update.
                    strQry = Class_Sql_TAft.getSqlQryCount(s_auftrag.lAftNr);
                    long lAnzahl = myLib.doGetScalarLong(fconZeWi, transZeWi, strQry);
                    if (lAnzahl == 0)
                    {
                        if (doInsertAuftrag(ref s_auftrag)) { iInserted++; }
                    }
                    else
                    {
                        if (doUpdateAuftrag(ref s_auftrag)) { iUpdated++; }
                    }
                }

                listLog.Add("Anzahl Aufträge neu: " + iInserted.ToString() + ", Anzahl geändert: " + iUpdated.ToString());
            }
            catch (Exception ex) { strLogMsg = MethodBase.GetCurrentMethod().Name + " / " + ex.Message; listLog.Add(strLogMsg); throw new Exception(strLogMsg); }
            finally 
            {
                if (datRegie != null)
                {
                    datRegie.Dispose();
                }
            }
            return true;
        }

        /// <summary>
        /// Insert Auftrag für Dialogclient
        /// </summary>
        /// <param name="auftSatz"></param>
        /// <returns></returns>
        private bool doInsertAuftrag(ref Class_Sql_TAft.s_satz auftSatz)
        {
            // Exceptions are wrapped with this method's name but not logged here;
            // doAuftragImport's catch logs them and aborts the import.
            try
            {
                string strAuftrag = Class_Sql_TAft.getSqlInsert(ref auftSatz);

                Exception exp = new Exception();
                ClassMyLib.myRC rc = myLib.doDbUpdate(fconZeWi, transZeWi, Class_Sql_TAft.getSqlQry(), strAuftrag, ClassMyLib.mySQLfunction.qry_insert, ref exp);
                // Anything other than db_inserted counts as failure: the order is logged with the
                // message doDbUpdate left in exp, and returning false only keeps it out of the
                // counter.
                if (rc != ClassMyLib.myRC.db_inserted)
                {
                    listLog.Add(auftSatz.lAftNr.ToString() + " / " + auftSatz.strAftBz);
                    strLogMsg = MethodBase.GetCurrentMethod().Name + " / " + kMsgInsertFehler;
                    listLog.Add(strLogMsg);
                    listLog.Add(MethodBase.GetCurrentMethod().Name + " / " + exp.Message);
                    return false;
                }
            }
            catch (Exception ex) { strLogMsg = MethodBase.GetCurrentMethod().Name + " / " + ex.Message; throw new Exception(strLogMsg); }

            return true;
        }

        /// <summary>
        /// Update Auftrag für Dialogclient
        /// </summary>
        /// <param name="auftSatz"></param>
        /// <returns></returns>
        private bool doUpdateAuftrag(ref Class_Sql_TAft.s_satz auftSatz)
        {
            try
            {
                string strAuftrag = Class_Sql_TAft.getSqlUpdate(ref auftSatz);

                Exception exp = new Exception();

                ClassMyLib.myRC rc = myLib.doDbUpdate(fconZeWi, transZeWi, Class_Sql_TAft.getSqlQry(), strAuftrag, ClassMyLib.mySQLfunction.qry_update, ref exp);
                // Only db_changed counts as success; otherwise the order is logged with exp's
                // message, and the loop goes on with the next row.
                if (rc != ClassMyLib.myRC.db_changed)
                {
                    listLog.Add(auftSatz.lAftNr.ToString() + " / " + auftSatz.strAftBz);
                    strLogMsg = MethodBase.GetCurrentMethod().Name + " / " + kMsgUpdateFehler;
                    listLog.Add(strLogMsg);
                    listLog.Add(MethodBase.GetCurrentMethod().Name + " / " + exp.Message);
                    return false;
                }
            }
            catch (Exception ex) { strLogMsg = MethodBase.GetCurrentMethod().Name + " / " + ex.Message; throw new Exception(strLogMsg); }

            return true;
        }

        /// <summary>
        /// Alle Connections schließen
        /// </summary>
        private void doCloseConnections()
        {
            // A set fconSQL or fconOdbc shows that doGetConnections ran for that provider, and the
            // helper then closes its own connection. Errors are logged and rethrown:
            // doConnectionTest swallows them, while doImportKdUndAuft lets them reach its caller.
            try
            { 
                if (fconSQL != null) { mySqlDb_Cyreria.doCloseConnSqlServer(); }
                if (fconOdbc != null) { myOdbcDb_Cyreria.doCloseConnOdbc(); }
            }
            catch (Exception ex) { strLogMsg = MethodBase.GetCurrentMethod().Name + " / " + ex.Message; listLog.Add(strLogMsg); throw new Exception(strLogMsg); }
        }
    }
}

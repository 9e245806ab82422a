// Teil des SQL-Server-Stand-ins (siehe TdsServer.cs): eine Client-Verbindung. Liest TDS-Pakete, beantwortet
// PRELOGIN, LOGIN7, SQL-Batches, Transaktionsanfragen und Attention, und führt die Batches in SQLite aus.
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    internal sealed class TdsVerbindung
    {
        // Pakettypen
        private const byte kSQL_BATCH = 0x01;
        private const byte kANTWORT = 0x04;
        private const byte kATTENTION = 0x06;
        private const byte kTRANSAKTION = 0x0E;
        private const byte kLOGIN7 = 0x10;
        private const byte kPRELOGIN = 0x12;

        // Token
        private const byte kCOLMETADATA = 0x81;
        private const byte kERROR = 0xAA;
        private const byte kLOGINACK = 0xAD;
        private const byte kFEATUREEXTACK = 0xAE;
        private const byte kROW = 0xD1;
        private const byte kENVCHANGE = 0xE3;
        private const byte kDONE = 0xFD;

        // DONE-Status
        private const ushort kDONE_FINAL = 0x00;
        private const ushort kDONE_MORE = 0x01;
        private const ushort kDONE_ERROR = 0x02;
        private const ushort kDONE_COUNT = 0x10;
        private const ushort kDONE_ATTN = 0x20;

        // Datentypen der Spalten
        private const byte kINTN = 0x26;
        private const byte kDECIMALN = 0x6A;
        private const byte kFLTN = 0x6D;
        private const byte kDATETIMEN = 0x6F;
        private const byte kNVARCHAR = 0xE7;

        // ENVCHANGE-Typen
        private const byte kENV_DATENBANK = 1;
        private const byte kENV_PAKETGROESSE = 4;
        private const byte kENV_KOLLATION = 7;
        private const byte kENV_BEGIN = 8;
        private const byte kENV_COMMIT = 9;
        private const byte kENV_ROLLBACK = 10;

        // Anfragen des Transaktionsmanagers
        private const ushort kTM_BEGIN = 5;
        private const ushort kTM_COMMIT = 7;
        private const ushort kTM_ROLLBACK = 8;

        private const int kMAX_NVARCHAR = 4000;
        /// <summary>
        /// Every response packet carries this same SPID for every connection, whereas SQL Server
        /// gives each session its own SPID.
        /// </summary>
        private const ushort kSPID = 51;

        // SQL_Latin1_General_CP1_CI_AS
        private static readonly byte[] kKOLLATION = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        /// <summary>
        /// The server always reports version 15.0.2000, whatever is in the data file, while a real
        /// SQL Server reports its installed build.
        /// </summary>
        private static readonly byte[] kSERVER_VERSION = { 15, 0, 0x07, 0xD0 };
        private static readonly DateTime kDATUM_BASIS = new DateTime(1900, 1, 1);
        // Das T-SQL, das SQLite fehlt: DATEPART(YEAR, x) wird zur Jahreszahl als Ganzzahl
        private static readonly Regex kDATEPART_YEAR = new Regex(@"DATEPART\s*\(\s*YEAR\s*,([^()]*)\)", RegexOptions.IgnoreCase);

        private readonly TcpClient client;
        private readonly string strDatendatei;
        private readonly NetworkStream stream;
        private readonly SqliteConnection conSqlite;
        private int iPaketGroesse = 4096;
        private byte bPaketNr;
        private long lTransaktion;        // 0: keine offene Transaktion
        private long lLetzteTransaktion;

        public TdsVerbindung(TcpClient client, string strDatendatei)
        {
            this.client = client;
            this.strDatendatei = strDatendatei;
            stream = client.GetStream();
            conSqlite = new SqliteConnection("Data Source=:memory:");
        }

        /// <summary>
        /// Beantwortet Nachricht um Nachricht, bis der Client die Verbindung schließt
        /// </summary>
        public void doBedienen()
        {
            try
            {
                conSqlite.Open();
                using (SqliteCommand cmd = conSqlite.CreateCommand())
                {
                    cmd.CommandText = "ATTACH DATABASE $datei AS dbo";
                    cmd.Parameters.AddWithValue("$datei", strDatendatei);
                    cmd.ExecuteNonQuery();
                }

                while (doLesen(out byte bTyp, out byte[] arrDaten))
                {
                    MemoryStream ms = new MemoryStream();
                    BinaryWriter w = new BinaryWriter(ms, Encoding.Unicode);
                    switch (bTyp)
                    {
                        case kPRELOGIN: doPrelogin(w); break;
                        case kLOGIN7: doLogin(w, arrDaten); break;
                        case kSQL_BATCH: doBatch(w, arrDaten); break;
                        case kTRANSAKTION: doTransaktion(w, arrDaten); break;
                        case kATTENTION: doDone(w, kDONE_ATTN, 0); break;
                        default: doFehler(w, "Pakettyp " + bTyp + " wird nicht unterstützt"); break;
                    }
                    doSenden(ms.ToArray());
                }
            }
            catch (Exception ex)
            {
                // Client hat die Verbindung abgebrochen, oder ein Paket war nicht zu lesen: Verbindung beenden
                if (ex is not IOException)
                {
                    Console.Error.WriteLine("SQL-Server-Stand-in: " + ex.Message);
                }
            }
            finally
            {
                conSqlite.Dispose();
                client.Dispose();
            }
        }

        #region - Pakete -
        private bool doLesen(out byte bTyp, out byte[] arrDaten)
        {
            MemoryStream ms = new MemoryStream();
            byte[] arrKopf = new byte[8];
            bTyp = 0;
            do
            {
                if (stream.ReadAtLeast(arrKopf, 8, false) < 8)
                {
                    arrDaten = null;
                    return false;
                }
                bTyp = arrKopf[0];
                byte[] arrTeil = new byte[(arrKopf[2] << 8 | arrKopf[3]) - 8];
                stream.ReadExactly(arrTeil);
                ms.Write(arrTeil);
            }
            while ((arrKopf[1] & 0x01) == 0);
            arrDaten = ms.ToArray();
            return true;
        }

        /// <summary>
        /// Teilt die Antwort in Pakete der ausgehandelten Größe
        /// </summary>
        private void doSenden(byte[] arrAntwort)
        {
            int iOffset = 0;
            do
            {
                int iTeil = Math.Min(iPaketGroesse - 8, arrAntwort.Length - iOffset);
                int iLaenge = iTeil + 8;
                bool bLetztes = iOffset + iTeil >= arrAntwort.Length;
                stream.Write(new byte[] { kANTWORT, (byte)(bLetztes ? 1 : 0), (byte)(iLaenge >> 8), (byte)iLaenge, 0, (byte)kSPID, ++bPaketNr, 0 });
                stream.Write(arrAntwort, iOffset, iTeil);
                iOffset += iTeil;
            }
            while (iOffset < arrAntwort.Length);
        }

        // ALL_HEADERS vor Batch und Transaktionsanfrage (TDS 7.2+): die Gesamtlänge steht vorn
        private static int doHeaderLaenge(byte[] arrDaten) => BitConverter.ToInt32(arrDaten, 0);
        #endregion

        #region - Anmeldung -
        private void doPrelogin(BinaryWriter w)
        {
            // VERSION, ENCRYPTION (2: nicht unterstützt), INSTOPT, THREADID (leer), MARS (aus)
            byte[][] arrOptionen = { kSERVER_VERSION.Concat(new byte[2]).ToArray(), new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            int iOffset = arrOptionen.Length * 5 + 1;
            for (int i = 0; i < arrOptionen.Length; i++)
            {
                w.Write((byte)i);
                doBigEndian(w, iOffset);
                doBigEndian(w, arrOptionen[i].Length);
                iOffset += arrOptionen[i].Length;
            }
            w.Write((byte)0xFF);
            foreach (byte[] arrWert in arrOptionen)
            {
                w.Write(arrWert);
            }
        }

        /// <summary>
        /// The login is accepted without looking at the user name or password, unlike SQL Server,
        /// which checks the credentials and rejects a failed login with an error.
        /// </summary>
        private void doLogin(BinaryWriter w, byte[] arrDaten)
        {
            // The TDS version the client requested is acknowledged unchanged; SQL Server
            // acknowledges the version both sides support, which can be lower than the one
            // requested.
            byte[] arrVersion = arrDaten.Skip(4).Take(4).Reverse().ToArray();
            int iGewuenscht = BitConverter.ToInt32(arrDaten, 8);
            string strDatenbank = Encoding.Unicode.GetString(arrDaten, BitConverter.ToUInt16(arrDaten, 68), BitConverter.ToUInt16(arrDaten, 70) * 2);

            // The requested database name is only reported back, and every connection works on the
            // same data file attached as dbo; SQL Server would switch to that database or refuse
            // an unknown one.
            doEnvChange(w, kENV_DATENBANK, doBVarchar(strDatenbank.Length > 0 ? strDatenbank : "master"), doBVarchar("master"));
            doEnvChange(w, kENV_KOLLATION, doBVarbyte(kKOLLATION), doBVarbyte(new byte[0]));

            byte[] arrName = doBVarchar("SQL-Server-Stand-in");
            w.Write(kLOGINACK);
            w.Write((ushort)(1 + 4 + arrName.Length + 4));
            w.Write((byte)1);
            w.Write(arrVersion);
            w.Write(arrName);
            w.Write(kSERVER_VERSION);

            // Any requested packet size above 0 is accepted and used as given, while SQL Server
            // keeps the packet size between 512 and 32767 bytes.
            if (iGewuenscht > 0)
            {
                doEnvChange(w, kENV_PAKETGROESSE, doBVarchar(iGewuenscht.ToString(CultureInfo.InvariantCulture)), doBVarchar(iPaketGroesse.ToString(CultureInfo.InvariantCulture)));
            }
            // Erweiterungen angefragt (fExtension): keine bestätigt
            if ((arrDaten[27] & 0x10) != 0)
            {
                w.Write(kFEATUREEXTACK);
                w.Write((byte)0xFF);
            }
            doDone(w, kDONE_FINAL, 0);
            if (iGewuenscht > 0)
            {
                iPaketGroesse = iGewuenscht;
            }
        }
        #endregion

        #region - Transaktionen -
        private void doTransaktion(BinaryWriter w, byte[] arrDaten)
        {
            int iPos = doHeaderLaenge(arrDaten);
            ushort uAnfrage = BitConverter.ToUInt16(arrDaten, iPos);
            try
            {
                if (uAnfrage == kTM_BEGIN)
                {
                    doBegin(w);
                }
                else if (uAnfrage == kTM_COMMIT || uAnfrage == kTM_ROLLBACK)
                {
                    if (lTransaktion == 0)
                    {
                        throw new Exception("Es ist keine Transaktion offen.");
                    }
                    doSqlite(uAnfrage == kTM_COMMIT ? "COMMIT" : "ROLLBACK");
                    doEnvChange(w, uAnfrage == kTM_COMMIT ? kENV_COMMIT : kENV_ROLLBACK, doBVarbyte(new byte[0]), doBVarbyte(BitConverter.GetBytes(lTransaktion)));
                    lTransaktion = 0;
                    // nach dem Namen (B_VARCHAR) folgt fBeginXact: gleich eine neue Transaktion beginnen
                    iPos += 2 + 1 + arrDaten[iPos + 2] * 2;
                    if (iPos < arrDaten.Length && (arrDaten[iPos] & 0x01) != 0)
                    {
                        doBegin(w);
                    }
                }
                else
                {
                    throw new Exception("Transaktionsanfrage " + uAnfrage + " wird nicht unterstützt");
                }
                doDone(w, kDONE_FINAL, 0);
            }
            catch (Exception ex)
            {
                doFehler(w, ex.Message);
            }
        }

        private void doBegin(BinaryWriter w)
        {
            if (lTransaktion != 0)
            {
                throw new Exception("Es ist schon eine Transaktion offen.");
            }
            doSqlite("BEGIN");
            lTransaktion = ++lLetzteTransaktion;
            doEnvChange(w, kENV_BEGIN, doBVarbyte(BitConverter.GetBytes(lTransaktion)), doBVarbyte(new byte[0]));
        }

        private void doSqlite(string strSql)
        {
            using SqliteCommand cmd = conSqlite.CreateCommand();
            cmd.CommandText = strSql;
            cmd.ExecuteNonQuery();
        }
        #endregion

        #region - SQL-Batch -
        /// <summary>
        /// Führt den Batch in SQLite aus: je Ergebnismenge COLMETADATA, ROW und DONE mit der Zeilenzahl,
        /// ohne Ergebnismenge ein DONE mit den geänderten Zeilen, bei einem Fehler ERROR und DONE mit Fehlerbit.
        /// </summary>
        private void doBatch(BinaryWriter w, byte[] arrDaten)
        {
            int iKopf = doHeaderLaenge(arrDaten);
            string strSql = Encoding.Unicode.GetString(arrDaten, iKopf, arrDaten.Length - iKopf);
            try
            {
                List<(string[] arrNamen, string[] arrTypen, List<object[]> lstZeilen)> lstErgebnisse = new();
                int iGeaendert;
                using (SqliteCommand cmd = conSqlite.CreateCommand())
                {
                    // DATEPART with YEAR is the only T-SQL translated here, and only when its
                    // argument contains no parentheses; any other T-SQL reaches SQLite unchanged
                    // and fails wherever SQLite syntax differs, although SQL Server would accept
                    // it.
                    cmd.CommandText = kDATEPART_YEAR.Replace(strSql, "CAST(strftime('%Y',$1) AS INTEGER)");
                    using SqliteDataReader reader = cmd.ExecuteReader();
                    do
                    {
                        if (reader.FieldCount == 0)
                        {
                            continue;
                        }
                        // vor dem ersten Read: der deklarierte Typ, sonst der Typ des ersten Werts
                        string[] arrNamen = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();
                        string[] arrTypen = Enumerable.Range(0, reader.FieldCount).Select(reader.GetDataTypeName).ToArray();
                        List<object[]> lstZeilen = new List<object[]>();
                        while (reader.Read())
                        {
                            object[] arrWerte = new object[reader.FieldCount];
                            reader.GetValues(arrWerte);
                            lstZeilen.Add(arrWerte);
                        }
                        lstErgebnisse.Add((arrNamen, arrTypen, lstZeilen));
                    }
                    while (reader.NextResult());
                    iGeaendert = reader.RecordsAffected;
                }

                MemoryStream ms = new MemoryStream();
                BinaryWriter wErgebnis = new BinaryWriter(ms, Encoding.Unicode);
                for (int i = 0; i < lstErgebnisse.Count; i++)
                {
                    doErgebnis(wErgebnis, lstErgebnisse[i].arrNamen, lstErgebnisse[i].arrTypen, lstErgebnisse[i].lstZeilen);
                    doDone(wErgebnis, (ushort)(kDONE_COUNT | (i < lstErgebnisse.Count - 1 ? kDONE_MORE : 0)), lstErgebnisse[i].lstZeilen.Count);
                }
                if (lstErgebnisse.Count == 0)
                {
                    doDone(wErgebnis, iGeaendert < 0 ? kDONE_FINAL : kDONE_COUNT, Math.Max(iGeaendert, 0));
                }
                w.Write(ms.ToArray());
            }
            catch (Exception ex)
            {
                doFehler(w, ex.Message);
            }
        }

        private static void doErgebnis(BinaryWriter w, string[] arrNamen, string[] arrTypen, List<object[]> lstZeilen)
        {
            byte[] arrSpaltenTyp = new byte[arrNamen.Length];
            byte[] arrScale = new byte[arrNamen.Length];
            w.Write(kCOLMETADATA);
            w.Write((ushort)arrNamen.Length);
            for (int i = 0; i < arrNamen.Length; i++)
            {
                object[] arrWerte = lstZeilen.Select(z => z[i]).Where(o => o != DBNull.Value).ToArray();
                arrSpaltenTyp[i] = doSpaltenTyp(arrTypen[i].ToUpperInvariant(), arrWerte.FirstOrDefault());
                w.Write(0u);                 // UserType
                // Every column is reported as nullable, whatever the table defines, whereas SQL
                // Server reports the declared nullability of each column.
                w.Write((ushort)0x0001);     // Flags: nullable
                w.Write(arrSpaltenTyp[i]);
                switch (arrSpaltenTyp[i])
                {
                    case kNVARCHAR:
                        // Text columns are always announced as nvarchar(4000), and longer values
                        // fail while the row is written; SQL Server would deliver them as
                        // nvarchar(max).
                        w.Write((ushort)(kMAX_NVARCHAR * 2));
                        w.Write(kKOLLATION);
                        break;
                    case kDECIMALN:
                        // Genauigkeit 38, Nachkommastellen so viele, wie die Werte brauchen
                        arrScale[i] = arrWerte.Select(o => (byte)((decimal.GetBits(Convert.ToDecimal(o, CultureInfo.InvariantCulture))[3] >> 16) & 0xFF)).DefaultIfEmpty((byte)0).Max();
                        w.Write((byte)17);
                        w.Write((byte)38);
                        w.Write(arrScale[i]);
                        break;
                    default:
                        w.Write((byte)8);
                        break;
                }
                w.Write(doBVarchar(arrNamen[i]));
            }

            foreach (object[] arrZeile in lstZeilen)
            {
                w.Write(kROW);
                for (int i = 0; i < arrZeile.Length; i++)
                {
                    doWert(w, arrSpaltenTyp[i], arrScale[i], arrZeile[i]);
                }
            }
        }

        /// <summary>
        /// Spaltentyp aus dem deklarierten SQLite-Typ (Regeln der Typ-Affinität), sonst aus dem Wert
        /// </summary>
        private static byte doSpaltenTyp(string strTyp, object oWert)
        {
            if (strTyp.Contains("DATE")) return kDATETIMEN;
            if (strTyp.Contains("INT")) return kINTN;
            if (strTyp.Contains("CHAR") || strTyp.Contains("CLOB") || strTyp.Contains("TEXT")) return kNVARCHAR;
            if (strTyp.Contains("REAL") || strTyp.Contains("FLOA") || strTyp.Contains("DOUB")) return kFLTN;
            if (strTyp.Contains("DEC") || strTyp.Contains("NUM") || strTyp.Contains("MONEY")) return kDECIMALN;
            return oWert is long ? kINTN : oWert is double ? kFLTN : kNVARCHAR;
        }

        private static void doWert(BinaryWriter w, byte bTyp, byte bScale, object oWert)
        {
            if (oWert == DBNull.Value)
            {
                if (bTyp == kNVARCHAR) w.Write((ushort)0xFFFF); else w.Write((byte)0);
                return;
            }
            switch (bTyp)
            {
                case kNVARCHAR:
                    string strWert = Convert.ToString(oWert, CultureInfo.InvariantCulture);
                    if (strWert.Length > kMAX_NVARCHAR)
                    {
                        throw new Exception("Text länger als " + kMAX_NVARCHAR + " Zeichen");
                    }
                    w.Write((ushort)(strWert.Length * 2));
                    w.Write(Encoding.Unicode.GetBytes(strWert));
                    break;
                case kINTN:
                    // Integers are always sent with length 8, so the client reads them as bigint
                    // (Int64) even where SQL Server would return int (Int32).
                    w.Write((byte)8);
                    w.Write(Convert.ToInt64(oWert, CultureInfo.InvariantCulture));
                    break;
                case kFLTN:
                    w.Write((byte)8);
                    w.Write(Convert.ToDouble(oWert, CultureInfo.InvariantCulture));
                    break;
                case kDATETIMEN:
                    // Tage seit 1900-01-01 und 1/300 Sekunden seit Mitternacht
                    DateTime dtWert = Convert.ToDateTime(oWert, CultureInfo.InvariantCulture);
                    w.Write((byte)8);
                    w.Write((dtWert.Date - kDATUM_BASIS).Days);
                    w.Write((uint)Math.Round(dtWert.TimeOfDay.TotalMilliseconds * 0.3));
                    break;
                case kDECIMALN:
                    SqlDecimal sqlWert = SqlDecimal.ConvertToPrecScale(new SqlDecimal(Convert.ToDecimal(oWert, CultureInfo.InvariantCulture)), 38, bScale);
                    w.Write((byte)17);
                    w.Write((byte)(sqlWert.IsPositive ? 1 : 0));
                    foreach (int iTeil in sqlWert.Data)
                    {
                        w.Write(iTeil);
                    }
                    break;
            }
        }
        #endregion

        #region - Token -
        private static void doDone(BinaryWriter w, ushort uStatus, long lZeilen)
        {
            w.Write(kDONE);
            w.Write(uStatus);
            w.Write((ushort)0);
            w.Write(lZeilen);
        }

        private static void doFehler(BinaryWriter w, string strMeldung)
        {
            byte[] arrText = Encoding.Unicode.GetBytes(strMeldung);
            byte[] arrServer = doBVarchar("SqlServer");
            w.Write(kERROR);
            w.Write((ushort)(4 + 1 + 1 + 2 + arrText.Length + arrServer.Length + 1 + 4));
            w.Write(50000);          // Nummer
            w.Write((byte)1);        // State
            w.Write((byte)16);       // Class
            w.Write((ushort)strMeldung.Length);
            w.Write(arrText);
            w.Write(arrServer);
            w.Write((byte)0);        // Prozedur
            w.Write(1);              // Zeile
            doDone(w, kDONE_ERROR, 0);
        }

        private static void doEnvChange(BinaryWriter w, byte bTyp, byte[] arrNeu, byte[] arrAlt)
        {
            w.Write(kENVCHANGE);
            w.Write((ushort)(1 + arrNeu.Length + arrAlt.Length));
            w.Write(bTyp);
            w.Write(arrNeu);
            w.Write(arrAlt);
        }

        // B_VARCHAR: Länge in Zeichen, dann UCS-2
        private static byte[] doBVarchar(string strWert) => new[] { (byte)strWert.Length }.Concat(Encoding.Unicode.GetBytes(strWert)).ToArray();

        // B_VARBYTE: Länge in Bytes, dann die Bytes
        private static byte[] doBVarbyte(byte[] arrWert) => new[] { (byte)arrWert.Length }.Concat(arrWert).ToArray();

        private static void doBigEndian(BinaryWriter w, int iWert)
        {
            w.Write((byte)(iWert >> 8));
            w.Write((byte)iWert);
        }
        #endregion
    }
}

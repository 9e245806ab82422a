/*
 * Exercises ClassCyreriaLib's connection test and its customer and order import. Each theory runs
 * once over the SQL Server client connection string and once over ODBC. Every test seeds a fresh
 * SqlServerQuelle through doQuelle, calls the library against the ZeWi file opened by
 * ZeWiDatei.doOeffnen, and then checks both the library's log lines and the ZeWi rows read back
 * through doZeWi.
 */
using System;
using System.Data.OleDb;
using gh_cyreria;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Verbindungstest und Import von ClassCyreriaLib, wie ZeWi sie aufruft, gegen den SQL-Server-Stand-in
    /// </summary>
    public class CyreriaTests
    {
        /// <summary>
        /// false selects the SQL Server client connection string and true the FreeTDS ODBC one, so
        /// each theory runs twice.
        /// </summary>
        public static TheoryData<bool> Provider => new TheoryData<bool> { false, true };

        [Theory]
        [MemberData(nameof(Provider))]
        public void VerbindungstestOeffnetUndSchliesst(bool bOdbc)
        {
            using SqlServerQuelle quelle = new SqlServerQuelle();
            ClassCyreriaLib lib = new ClassCyreriaLib(bOdbc);
            // The log prefix depends on the connection kind, so the expected Open and Closed lines
            // are built from it.
            string strName = bOdbc ? "Odbc Connection: " : "MS SQL Server Connection: ";

            Assert.True(lib.doConnectionTest(quelle.doConnString(bOdbc)));
            Assert.Contains(strName + "Open", lib.doGetLog());
            Assert.Contains(strName + "Closed", lib.doGetLog());
            // No log line may contain the password from the connection string.
            Assert.DoesNotContain(lib.doGetLog(), s => s.Contains("geheim"));

            // Nothing listens on a port from doFreierPort, so the same library instance must
            // report failure and log the connect error.
            Assert.False(lib.doConnectionTest(SqlServerQuelle.doConnString(bOdbc, SqlServerQuelle.doFreierPort())));
            Assert.Contains("Fehler beim Verbindungsaufbau", lib.doGetLog());
        }

        [Theory]
        [MemberData(nameof(Provider))]
        public void ImportFuegtEinUndAendertBeimZweitenLauf(bool bOdbc)
        {
            using SqlServerQuelle quelle = new SqlServerQuelle();
            // The _FIRMENKOPF1 row must not become a customer; only K1 and K2 are counted as new
            // below.
            quelle.doQuelle("INSERT INTO adrAdressen VALUES (@p0, @p1, @p2, @p3), (@p4, @p5, @p6, @p7), (@p8, @p9, @p10, @p11)",
                "K1", "Müller", "Hans", "Hauptstr. 1", "K2", "Schmidt", "Eva", "Ring 7", "_FIRMENKOPF1", "Firma", "", "");
            string strRegie = "INSERT INTO Regie (ProjNr, ProjBezeichnung, RechnungGedruckt, Auftraggeber, ProjAdr, Createdate) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)";
            // R1001 was created before 2016 and R1002 points to the unknown customer K9, so
            // neither is imported; K9 only produces a log line.
            quelle.doQuelle(strRegie, "R1001", "vor 2016", null, "AG", "K1", new DateTime(2015, 12, 31, 23, 0, 0));
            quelle.doQuelle(strRegie, "R1002", "ohne Kunde", null, "AG", "K9", new DateTime(2017, 1, 1));
            quelle.doQuelle(strRegie, "R1003", "Heizung warten", new DateTime(2018, 3, 1), "Hausverwaltung", "K1", new DateTime(2018, 2, 3, 10, 0, 0));
            quelle.doQuelle(strRegie, "R1004", "ohne Rechnung", null, "Eigentümer", "K2", new DateTime(2016, 1, 1));
            // Only R1003 gets an invoice row, so its AftSm is 250.75 while R1004 gets 0.
            quelle.doQuelle("INSERT INTO Rechnung VALUES (@p0, @p1)", "R1003", 250.75m);

            string[] arrLog = doImport(quelle, bOdbc);

            Assert.Contains("Anzahl Kunden neu: 2, Anzahl geändert: 0", arrLog);
            Assert.Contains("Anzahl Aufträge neu: 2, Anzahl geändert: 0", arrLog);
            Assert.Contains("doAuftragImport / Kd-Nr nicht ermittelt: K9", arrLog);
            Assert.Equal(new[] { "K1|Müller|Hans|Hauptstr. 1|K1", "K2|Schmidt|Eva|Ring 7|K2" },
                quelle.doZeWi("SELECT AdrNrGes, KndNNm, KndVNm, KndStr, KndBmk FROM TmpAdr JOIN TKnd ON KndNr = ID ORDER BY ID"));
            // AftNr drops the R prefix (R1003 becomes 1003), and a missing RechnungGedruckt turns
            // into 1899-12-31 in AftAbg.
            Assert.Equal(new[]
                {
                    "1003|2018-02-03 10:00:00|K1|Heizung warten|250.75|2018-03-01 00:00:00|Hausverwaltung",
                    "1004|2016-01-01 00:00:00|K2|ohne Rechnung|0|1899-12-31 00:00:00|Eigentümer",
                },
                quelle.doZeWi("SELECT AftNr, AftDt, AdrNrGes, AftBz, AftSm, AftAbg, AftBmk FROM TAft JOIN TmpAdr ON ID = AftKndNr ORDER BY AftNr"));

            // A name containing an apostrophe checks that changed values reach ZeWi intact.
            quelle.doQuelle("UPDATE adrAdressen SET Name = @p0 WHERE AdrNrGes = 'K1'", "O'Neill");
            quelle.doQuelle("UPDATE Regie SET ProjBezeichnung = @p0 WHERE ProjNr = 'R1003'", "Heizung tauschen");

            // The second run must update the existing rows, keeping KndNr 1 and 2, instead of
            // adding new ones.
            arrLog = doImport(quelle, bOdbc);

            Assert.Contains("Anzahl Kunden neu: 0, Anzahl geändert: 2", arrLog);
            Assert.Contains("Anzahl Aufträge neu: 0, Anzahl geändert: 2", arrLog);
            Assert.Equal(new[] { "1|O'Neill", "2|Schmidt" }, quelle.doZeWi("SELECT KndNr, KndNNm FROM TKnd ORDER BY KndNr"));
            Assert.Equal(new[] { "1003|Heizung tauschen", "1004|ohne Rechnung" }, quelle.doZeWi("SELECT AftNr, AftBz FROM TAft ORDER BY AftNr"));
        }

        [Theory]
        [MemberData(nameof(Provider))]
        public void FehlgeschlagenerImportRolltZurueck(bool bOdbc)
        {
            using SqlServerQuelle quelle = new SqlServerQuelle();
            quelle.doQuelle("INSERT INTO adrAdressen VALUES ('K1', 'Müller', 'Hans', 'Hauptstr. 1')");
            // Without Regie the order import fails, and the customers imported before it must be
            // rolled back, leaving TmpAdr and TKnd empty.
            quelle.doQuelle("DROP TABLE Regie");
            ClassCyreriaLib lib = new ClassCyreriaLib(bOdbc);

            using (OleDbConnection fconZeWi = ZeWiDatei.doOeffnen(quelle.strZeWiDatei))
            {
                Assert.False(lib.doImportKdUndAuft(fconZeWi, quelle.doConnString(bOdbc)));
            }

            Assert.Contains(lib.doGetLog(), s => s.StartsWith("doImportKdUndAuft() / ") && s.Contains("no such table: dbo.Regie"));
            Assert.Empty(quelle.doZeWi("SELECT * FROM TmpAdr"));
            Assert.Empty(quelle.doZeWi("SELECT * FROM TKnd"));

            // derselbe Aufruf noch einmal, die Quelle ist nicht erreichbar: false, nicht die Transaktionen des ersten Laufs
            using (OleDbConnection fconZeWi = ZeWiDatei.doOeffnen(quelle.strZeWiDatei))
            {
                Assert.False(lib.doImportKdUndAuft(fconZeWi, SqlServerQuelle.doConnString(bOdbc, SqlServerQuelle.doFreierPort())));
            }
            // The connection step's own prefix shows that the failure came from opening the
            // connections.
            Assert.Contains(lib.doGetLog(), s => s.StartsWith("doImportKdUndAuft() / doGetConnections / "));
        }

        /// <summary>
        /// Each run uses a new library instance, so the returned log holds only that run's lines;
        /// on failure the assertion message shows the whole log.
        /// </summary>
        private static string[] doImport(SqlServerQuelle quelle, bool bOdbc)
        {
            ClassCyreriaLib lib = new ClassCyreriaLib(bOdbc);
            using OleDbConnection fconZeWi = ZeWiDatei.doOeffnen(quelle.strZeWiDatei);
            Assert.True(lib.doImportKdUndAuft(fconZeWi, quelle.doConnString(bOdbc)), string.Join("\n", lib.doGetLog()));
            return lib.doGetLog().ToArray();
        }
    }
}

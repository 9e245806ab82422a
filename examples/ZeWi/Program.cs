// Beispielprogramm: spielt die Rolle der aufrufenden Anwendung ZeWi, nicht mehr.
using System;
using System.Data.OleDb;
using System.IO;
using drarorel;
using gh_cyreria;

try
{
    switch (args.Length > 0 ? args[0] : string.Empty)
    {
        case "test" when args.Length == 3 && args[1] is "sql" or "odbc":
            return doLogAusgeben(new ClassCyreriaLib(args[1] == "odbc"), lib => lib.doConnectionTest(args[2]));
        case "import" when args.Length == 4 && args[1] is "sql" or "odbc":
            using (OleDbConnection fconZeWi = ZeWiDatei.doOeffnen(args[3]))
            {
                return doLogAusgeben(new ClassCyreriaLib(args[1] == "odbc"), lib => lib.doImportKdUndAuft(fconZeWi, args[2]));
            }
        case "save" when args.Length == 3:
            new ClassLizMan(args[1]).doSaveOnServer(args[2], out string strMsg);
            Console.WriteLine(strMsg);
            return 0;
        case "get" when args.Length == 3:
            new ClassLizMan(args[2]).doGetFileFromServer(args[1], args[2]);
            return 0;
        default:
            Console.Error.WriteLine("Aufruf: ZeWi test sql|odbc \"<Verbindung>\" | import sql|odbc \"<Verbindung>\" <ZeWi-Datei>"
                + " | save <Lizenzordner> <Datenbankdatei> | get <Dateiname> <Zielordner>");
            return 2;
    }
}
catch (Exception ex)
{
    Console.Error.WriteLine(ex.Message);
    return 1;
}

// Gibt das Log des Laufs Zeile für Zeile aus; 1, wenn der Aufruf false lieferte
static int doLogAusgeben(ClassCyreriaLib lib, Func<ClassCyreriaLib, bool> aufruf)
{
    bool bOk = aufruf(lib);
    foreach (string strZeile in lib.doGetLog())
    {
        Console.WriteLine(strZeile);
    }
    return bOk ? 0 : 1;
}

/// <summary>
/// Die lokale ZeWi-Datenbank (Access über OleDb); eine neue Datei bekommt zuerst die Tabellen aus ZeWi.sql.
/// </summary>
public static class ZeWiDatei
{
    public static OleDbConnection doOeffnen(string strDatei)
    {
        bool bNeu = !File.Exists(strDatei);
        OleDbConnection fconZeWi = new OleDbConnection("Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + strDatei);
        fconZeWi.Open();
        if (bNeu)
        {
            // Access führt je Befehl nur eine Anweisung aus
            foreach (string strSql in File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "sql", "ZeWi.sql")).Split(';'))
            {
                if (strSql.Trim().Length > 0)
                {
                    new OleDbCommand(strSql, fconZeWi).ExecuteNonQuery();
                }
            }
        }
        return fconZeWi;
    }
}

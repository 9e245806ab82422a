// Beispielprogramm: spielt die Rolle der aufrufenden Anwendung ZeWi, nicht mehr.
using System;
using drarorel;

try
{
    switch (args.Length > 0 ? args[0] : string.Empty)
    {
        case "save" when args.Length == 3:
            new ClassLizMan(args[1]).doSaveOnServer(args[2], out string strMsg);
            Console.WriteLine(strMsg);
            return 0;
        case "get" when args.Length == 3:
            new ClassLizMan(string.Empty).doGetFileFromServer(args[1], args[2]);
            return 0;
        default:
            Console.Error.WriteLine("Aufruf: ZeWi save <Lizenzordner> <Datenbankdatei> | get <Dateiname> <Zielordner>");
            return 2;
    }
}
catch (Exception ex)
{
    Console.Error.WriteLine(ex.Message);
    return 1;
}

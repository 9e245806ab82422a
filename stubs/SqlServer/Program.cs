// Stand-in für MS SQL Server (siehe TdsServer.cs): dotnet run --project stubs/SqlServer -- <Datendatei> [Port]
using System;
using System.Threading;
using SqlServer;

if (args.Length < 1 || args.Length > 2)
{
    Console.Error.WriteLine("Aufruf: SqlServer <Datendatei> [Port]");
    return 2;
}

using TdsServer server = new TdsServer(args[0], args.Length == 2 ? int.Parse(args[1]) : 1433);
Console.WriteLine("SQL-Server-Stand-in auf 127.0.0.1:" + server.iPort + ", Datendatei " + args[0]);
Thread.Sleep(Timeout.Infinite);
return 0;

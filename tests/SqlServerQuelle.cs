/*
 * Gives each test its own source database: a TdsServer in this process over a SQLite file in a new
 * temporary folder, plus a path for a ZeWi file next to it. doQuelle writes straight into the
 * server's SQLite file, and doZeWi reads the ZeWi file, also through SQLite. Dispose stops the
 * server, drops pooled SQLite connections and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Microsoft.Data.Sqlite;
using SqlServer;

namespace Tests
{
    /// <summary>
    /// Eine Quelldatenbank für einen Test: der SQL-Server-Stand-in in diesem Prozess auf einem freien Port,
    /// mit eigener Datendatei, und eine neue ZeWi-Datei daneben.
    /// </summary>
    public sealed class SqlServerQuelle : IDisposable
    {
        private readonly string strOrdner = Directory.CreateTempSubdirectory("quelle").FullName;
        private readonly TdsServer server;

        public SqlServerQuelle()
        {
            // Port 0 is passed here, and the connection strings take the port from server.iPort.
            server = new TdsServer(Path.Combine(strOrdner, "quelle.db"), 0);
        }

        public string strZeWiDatei => Path.Combine(strOrdner, "zewi.accdb");

        public string doConnString(bool bOdbc) => doConnString(bOdbc, server.iPort);

        /// <summary>
        /// The ODBC form names the FreeTDS driver with TDS 7.4; the client form uses host,port
        /// syntax, no encryption and a 5-second connect timeout.
        /// </summary>
        public static string doConnString(bool bOdbc, int iPort) => bOdbc
            ? $"Driver={{FreeTDS}};Server=127.0.0.1;Port={iPort};Database=Quelle;UID=sa;PWD=geheim;TDS_Version=7.4;"
            : $"Server=127.0.0.1,{iPort};Database=Quelle;User ID=sa;Password=geheim;Encrypt=false;Connect Timeout=5";

        /// <summary>
        /// Ein Port, auf dem niemand lauscht
        /// </summary>
        public static int doFreierPort()
        {
            // Port 0 lets the OS pick a free port, and stopping the listener leaves it unlistened.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int iPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return iPort;
        }

        /// <summary>
        /// SQL auf der Datendatei des Stand-ins, Werte als Parameter @p0, @p1, ...
        /// </summary>
        public void doQuelle(string strSql, params object[] arrWerte)
        {
            using SqliteConnection con = new SqliteConnection("Data Source=" + Path.Combine(strOrdner, "quelle.db"));
            con.Open();
            using SqliteCommand cmd = new SqliteCommand(strSql, con);
            for (int i = 0; i < arrWerte.Length; i++)
            {
                // A null value is passed as DBNull.Value so SQL NULL is stored, as with
                // RechnungGedruckt.
                cmd.Parameters.AddWithValue("@p" + i, arrWerte[i] ?? DBNull.Value);
            }
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Liest die ZeWi-Datei: je Zeile die Werte mit | verbunden
        /// </summary>
        public string[] doZeWi(string strSql)
        {
            using SqliteConnection con = new SqliteConnection("Data Source=" + strZeWiDatei);
            con.Open();
            using SqliteCommand cmd = new SqliteCommand(strSql, con);
            using SqliteDataReader reader = cmd.ExecuteReader();
            List<string> lstZeilen = new List<string>();
            while (reader.Read())
            {
                // The invariant culture gives decimals a dot, for example 250.75, and a NULL field
                // becomes an empty string.
                lstZeilen.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(i => Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture))));
            }
            return lstZeilen.ToArray();
        }

        public void Dispose()
        {
            server.Dispose();
            // Clearing the pools closes SQLite handles kept open by pooling, which would otherwise
            // stop the folder from being deleted.
            SqliteConnection.ClearAllPools();
            Directory.Delete(strOrdner, true);
        }
    }
}

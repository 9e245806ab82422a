// Stand-in für MS SQL Server, der hier nicht zu haben ist: ein kleiner TDS-Server (TDS 7.2 bis 7.4) auf
// 127.0.0.1, ein Thread je Client-Verbindung. Er spricht so viel TDS, wie System.Data.SqlClient und der
// ODBC-Treiber von FreeTDS brauchen, und gibt jeden SQL-Batch an SQLite (Microsoft.Data.Sqlite) weiter;
// die Datendatei ist als Schema dbo angehängt. Keine Verschlüsselung, jede Anmeldung wird angenommen.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    public sealed class TdsServer : IDisposable
    {
        private readonly string strDatendatei;
        private readonly TcpListener listener;

        /// <summary>
        /// Legt auf einer neuen Datendatei die Quelltabellen aus Source.sql an und lauscht auf dem Port
        /// (0: ein freier Port, siehe iPort).
        /// </summary>
        public TdsServer(string strDatendatei, int iPort)
        {
            this.strDatendatei = Path.GetFullPath(strDatendatei);
            if (!File.Exists(this.strDatendatei))
            {
                doQuelltabellenAnlegen();
            }
            listener = new TcpListener(IPAddress.Loopback, iPort);
            listener.Start();
            new Thread(doAnnehmen) { IsBackground = true }.Start();
        }

        public int iPort => ((IPEndPoint)listener.LocalEndpoint).Port;

        private void doQuelltabellenAnlegen()
        {
            using SqliteConnection con = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = strDatendatei }.ToString());
            con.Open();
            using SqliteCommand cmd = con.CreateCommand();
            cmd.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Source.sql"));
            cmd.ExecuteNonQuery();
        }

        private void doAnnehmen()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => new TdsVerbindung(client, strDatendatei).doBedienen()) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // Listener gestoppt
            }
        }

        public void Dispose() => listener.Stop();
    }
}

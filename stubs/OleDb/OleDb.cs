// Stand-in für System.Data.OleDb mit dem Access-Datenbankmodul dahinter, das es nur unter Windows gibt.
// Nur die Member, die das Projekt, das Beispiel und die Tests aufrufen; die Arbeit macht Microsoft.Data.Sqlite,
// die Datenbankdatei ist eine SQLite-Datei. Jet-SQL wird beantwortet wie von Access: #...#-Datumsliterale,
// SELECT @@IDENTITY (letzte Identität dieser Verbindung) und Ganzzahlen als Int32 (Access: Long Integer).
using System.Data.Common;
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    public sealed class OleDbConnection : IDisposable
    {
        internal readonly SqliteConnection conSqlite;

        /// <summary>
        /// Access-Verbindungszeichenfolge, z.B. "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=zewi.accdb";
        /// nur Data Source wird gebraucht.
        /// </summary>
        public OleDbConnection(string strConnString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = strConnString };
            conSqlite = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = (string)builder["Data Source"] }.ToString());
        }

        public void Open() => conSqlite.Open();

        public void Close() => conSqlite.Close();

        public void Dispose() => conSqlite.Dispose();

        public OleDbTransaction BeginTransaction() => new OleDbTransaction(conSqlite.BeginTransaction());
    }

    public sealed class OleDbTransaction
    {
        internal readonly SqliteTransaction transSqlite;

        internal OleDbTransaction(SqliteTransaction transSqlite)
        {
            this.transSqlite = transSqlite;
        }

        public void Commit() => transSqlite.Commit();

        public void Rollback() => transSqlite.Rollback();
    }

    public sealed class OleDbCommand
    {
        // Zeichenketten werden übersprungen, damit ein # darin bleibt, wie es ist
        private static readonly Regex kJET_LITERAL = new Regex("'(?:[^']|'')*'|#([^#']*)#");

        private readonly SqliteCommand cmdSqlite;
        private OleDbTransaction transOleDb;

        public OleDbCommand(string strSql, OleDbConnection fcon)
        {
            cmdSqlite = fcon.conSqlite.CreateCommand();
            cmdSqlite.CommandText = doJetNachSqlite(strSql);
        }

        public OleDbTransaction Transaction
        {
            get => transOleDb;
            set { transOleDb = value; cmdSqlite.Transaction = value?.transSqlite; }
        }

        public int ExecuteNonQuery() => cmdSqlite.ExecuteNonQuery();

        public object ExecuteScalar()
        {
            object oWert = cmdSqlite.ExecuteScalar();
            return oWert is long lWert ? checked((int)lWert) : oWert;
        }

        /// <summary>
        /// #Datum# wird zum SQLite-Text 'yyyy-MM-dd HH:mm:ss', @@IDENTITY zu last_insert_rowid()
        /// </summary>
        private static string doJetNachSqlite(string strSql)
        {
            strSql = kJET_LITERAL.Replace(strSql, m => !m.Groups[1].Success ? m.Value
                : "'" + DateTime.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'");
            return Regex.Replace(strSql, "@@IDENTITY", "last_insert_rowid()", RegexOptions.IgnoreCase);
        }
    }
}

/*
 * Runs a pyftpdlib FTP server as a child process, bound to loopback port 21, with write access to
 * an empty temporary folder. The constructor returns once the port accepts TCP connections.
 * Dispose kills the process and deletes the folder. The "Ftp" collection shares one server across
 * its test classes, and their tests do not run in parallel.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Startet Debians pyftpdlib in einem leeren Temp-Ordner auf dem Port, den ClassFTP meint (21),
    /// mit den Zugangsdaten aus ClassFTP; licence-server.example zeigt per /etc/hosts hierher.
    /// </summary>
    public sealed class FtpServerFixture : IDisposable
    {
        public string strServerOrdner { get; } = Directory.CreateTempSubdirectory("ftp").FullName;
        private readonly Process prcServer;

        public FtpServerFixture()
        {
            // -w gives the login write permission, which the upload tests need.
            prcServer = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                $"-m pyftpdlib -i 127.0.0.1 -p 21 -u FTP_USER -P FTP_PASSWORD -d {strServerOrdner} -w")
            { RedirectStandardError = true, RedirectStandardOutput = true });
            // Both redirected streams are read asynchronously, so full pipes cannot block the
            // server.
            prcServer.BeginErrorReadLine();
            prcServer.BeginOutputReadLine();
            // Polls up to 100 times, 100 ms apart, which allows roughly ten seconds for startup.
            for (int i = 0; i < 100; i++)
            {
                try { using var client = new TcpClient("127.0.0.1", 21); return; }
                catch (SocketException) { Thread.Sleep(100); }
            }
            throw new Exception("FTP-Server startet nicht");
        }

        public void Dispose()
        {
            prcServer.Kill();
            prcServer.WaitForExit();
            Directory.Delete(strServerOrdner, true);
        }
    }

    [CollectionDefinition("Ftp")]
    public class FtpCollection : ICollectionFixture<FtpServerFixture> { }
}

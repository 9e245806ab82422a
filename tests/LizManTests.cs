/*
 * Tests ClassLizMan's upload and download of licence files against the shared FTP server. Results
 * are checked directly in the server's folder on disk, under
 * ZeWi_Verwaltung/Lizenzverwaltung/Lizenzen. Every test gets its own local temporary folder,
 * because xUnit builds a new class instance for each test.
 */
using System;
using System.IO;
using System.Linq;
using drarorel;
using Xunit;

namespace Tests
{
    [Collection("Ftp")]
    public class LizManTests
    {
        private readonly string strLizenzen;
        private readonly string strLokal = Directory.CreateTempSubdirectory("liz").FullName;

        public LizManTests(FtpServerFixture ftp)
        {
            // This is the server-side folder that ClassLizMan's uploads are expected to land in.
            strLizenzen = Path.Combine(ftp.strServerOrdner, "ZeWi_Verwaltung", "Lizenzverwaltung", "Lizenzen");
        }

        /// <summary>
        /// Sorted names make the comparison independent of the directory listing order.
        /// </summary>
        private string[] doServerDateien() =>
            Directory.GetFiles(strLizenzen).Select(Path.GetFileName).OrderBy(s => s).ToArray();

        [Fact]
        public void SaveLegtOrdnerAnUndErsetztDenInhalt()
        {
            string strQuelle = Directory.CreateDirectory(Path.Combine(strLokal, "Quelle")).FullName;
            File.WriteAllText(Path.Combine(strQuelle, "a.xml"), "<a/>");
            File.WriteAllText(Path.Combine(strQuelle, "b.xml"), "<b/>");
            string strDb = Path.Combine(strLokal, "zewi.accdb");
            // Writes 5000 zero bytes, so the uploaded size can be checked exactly.
            File.WriteAllBytes(strDb, new byte[5000]);

            new ClassLizMan(strQuelle).doSaveOnServer(strDb, out string strMsg);

            // An empty message counts as success.
            Assert.Equal("", strMsg);
            Assert.Equal(new[] { "a.xml", "b.xml", "zewi.accdb" }, doServerDateien());
            Assert.Equal("<b/>", File.ReadAllText(Path.Combine(strLizenzen, "b.xml")));
            Assert.Equal(5000, new FileInfo(Path.Combine(strLizenzen, "zewi.accdb")).Length);

            // After a.xml is deleted locally it must also vanish on the server, so a save replaces
            // the folder's content instead of merging into it.
            File.Delete(Path.Combine(strQuelle, "a.xml"));
            new ClassLizMan(strQuelle).doSaveOnServer(strDb, out strMsg);

            Assert.Equal(new[] { "b.xml", "zewi.accdb" }, doServerDateien());
        }

        [Fact]
        public void GetErsetztDieLokaleDatei()
        {
            // Seeds the server directly on disk, without going through FTP.
            Directory.CreateDirectory(strLizenzen);
            File.WriteAllText(Path.Combine(strLizenzen, "get.xml"), "vom Server");
            File.WriteAllText(Path.Combine(strLokal, "get.xml"), "alte lokale Kopie");

            new ClassLizMan(strLokal).doGetFileFromServer("get.xml", strLokal);

            Assert.Equal("vom Server", File.ReadAllText(Path.Combine(strLokal, "get.xml")));
        }

        [Fact]
        public void GetEinerFehlendenDateiNenntDieDatei()
        {
            // Assert.Throws requires exactly System.Exception, not a subclass.
            var ex = Assert.Throws<Exception>(() => new ClassLizMan(strLokal).doGetFileFromServer("fehlt.xml", strLokal));

            Assert.Contains("fehlt.xml", ex.Message);
        }
    }
}

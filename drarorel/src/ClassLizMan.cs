using System;
using System.IO;

namespace drarorel
{
    /// <summary>
    /// Mirrors a local folder into
    /// &lt;host&gt;/ZeWi_Verwaltung/&lt;strSubFolder1&gt;/&lt;strSubFolder2&gt; on the FTP server
    /// and fetches single files back from there.
    /// </summary>
    public class ClassLizMan
    {
        private readonly string strSubFolder1 = "Lizenzverwaltung";    //HauptVerzeichnis fuer die Lizenzverwaltung
        private readonly string strSubFolder2 = "Lizenzen";           //Unterverzeichnis fuer die Lizenzdateien
        private ClassFTP myFtp = null;                                //ClassFTP stellt die Methoden fuer den Filetransfer bereit
        private string strQuellOrdner = null;

        //Konstruktoren


        /// <summary>
        /// Initializes a new instance of the <see cref="ClassLizMan" /> class.
        /// </summary>
        /// <param name="strSourceFolder">The string source path.</param>
        /// <exception cref="System.Exception">
        /// myFtp ist fehlerhaft
        /// </exception>
        public ClassLizMan(string strSourceFolder)
        {
            try
            {
                strQuellOrdner = strSourceFolder;
                myFtp = new ClassFTP();
                //ausnahme
                if (System.Environment.MachineName.Equals("TESTHOST-A.example")
                    || System.Environment.MachineName.Equals("TESTHOST-B.example")
                    || System.Environment.MachineName.Equals("TESTHOST-C.example"))
                    strSubFolder1 = "test_ordner";

                // Runs after the machine check, so that on the listed machines ClassFTP gets the
                // replaced first folder name.
                myFtp.setSicherungsPath(strSubFolder1, strSubFolder2);
            }
            catch (System.Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Methode löscht die Ordnerstrukturen und Dateien auf dem Server 
        /// und kopiert den Ordner "Lizenzen" mit allen Dateien in die dazugehörige Ordnerstruktur auf dem Server
        /// </summary>
        public void doSaveOnServer(string strDbFullname, out string strFehlerMsg)
        {
            const string strPath0 = ClassFTP.strMainServerPath;//Hauptpfad

            strFehlerMsg = string.Empty;
            try
            {
                // On this machine the method returns before any server access, and strFehlerMsg
                // stays empty.
                if (System.Environment.MachineName.Equals("TESTHOST-A.example"))
                {
                    return;//Abbruch; da Server keine Funktion hat
                }


                // Each level is created under the previous one. The order main folder,
                // strSubFolder1, strSubFolder2 must therefore be kept.
                string strFTP_PATH_1 = myFtp.getHostFTP();
                myDirectoryAnlegen(strFTP_PATH_1, strPath0);

                strFTP_PATH_1 = myFtp.getMainPath();//hole den pfad
                myDirectoryAnlegen(strFTP_PATH_1, strSubFolder1);//lege einen ordner an
                                                                 //geh tiefer
                strFTP_PATH_1 = myFtp.getFolder1Path();
                myDirectoryAnlegen(strFTP_PATH_1, strSubFolder2);

                //Setze eine Ordnerstruktur auf dem Server gibt es schon - dann muss diese geleert werden
                try
                {
                    // strFTP_PATH_1 now holds the folder1 path, so this empties the save folder
                    // that was just ensured to exist.
                    myDirectoryLeeren(strFTP_PATH_1, strSubFolder2);//setze ordner auf den gewählten pfad und lösche ihn anschliessend restlos
                }
                catch (System.Exception e)
                {
                    //wenn im ordner schon etwas war, dann wird es auch gelöscht; ein Fehler wird nur gemeldet
                    strFehlerMsg = e.Message;
                }

                //lade alle Dateien aus Folder hoch
                try
                {
                    DirectoryInfo diQuellOrdner = new DirectoryInfo(strQuellOrdner);
                    // EnumerateFiles without arguments lists the top level only. Files in
                    // subfolders are not uploaded.
                    foreach (FileInfo fi in diQuellOrdner.EnumerateFiles())
                    {
                        myFtp.UploadToFTP(Path.Combine(strQuellOrdner, fi.Name));
                    }

                    // The database file is uploaded last, into the same save folder. The first
                    // failed upload stops all remaining ones.
                    myFtp.UploadToFTP(strDbFullname);
                }
                catch (System.Exception ex)
                {
                    string strMsg = "Beim Versuch, einen Ordner zu lesen, ist ein Fehler aufgetreten: " + ex.Message;
                    throw new System.Exception(strMsg);
                }

            }
            catch (System.Exception e)
            {
                string strMethodeninfo = ToString() + System.Reflection.MethodBase.GetCurrentMethod().Name;
                string strMsg = strMethodeninfo + e.Message;
                throw new System.Exception(strMsg);
            }
        }

        private void myDirectoryLeeren(string strFTP_Adresse, string strPath2)
        {
            try
            {
                string strFtp_HostnameMitPath = strFTP_Adresse + "/" + strPath2;
                //zeige einfach alles
                string[] arrFileOrChild = myFtp.directoryListSimple(strFtp_HostnameMitPath);
                // The empty check skips the trailing empty entry from directoryListSimple. The
                // first entry that cannot be deleted stops the loop.
                foreach (string strEntry in arrFileOrChild)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(strEntry))
                            myFtp.delete(strFTP_Adresse + "/" + strPath2 + "/" + strEntry);
                    }
                    catch (System.Exception)
                    {
                        throw new System.Exception("Aufräumung: Konnte nicht gelöscht werden:" + strEntry);
                    }
                }

            }
            catch (System.Exception e)
            {
                string strMethodeninfo = ToString() + System.Reflection.MethodBase.GetCurrentMethod().Name;
                string strMsg = strMethodeninfo + e.Message;
                throw new System.Exception(strMsg);
            }
        }

        private void myDirectoryAnlegen(string strFTP_Adresse, string strPathToCheck)
        {
            try
            {
                bool isVorhanden = false;
                //Teste ob Ordner schon vorhanden ist					
                string[] arrFileOrChild = myFtp.directoryListSimple(strFTP_Adresse);
                // The match is exact and case-sensitive. A failed listing yields { "" }, which
                // never matches, so createDirectory is then tried anyway.
                foreach (string strEntry in arrFileOrChild)
                {
                    if (strEntry.Equals(strPathToCheck))
                    {
                        isVorhanden = true;
                        break;
                    }
                }

                if (isVorhanden == false)
                {
                    myFtp.createDirectory(strFTP_Adresse, strPathToCheck);
                }
            }
            catch (System.Exception e)
            {
                string strMethodeninfo = ToString() + System.Reflection.MethodBase.GetCurrentMethod().Name;
                string strMsg = strMethodeninfo + e.Message;
                throw new System.Exception(strMsg);
            }
        }



        public void doGetFileFromServer(string strLizenzXmlDatei, string strTargetFolder)
        {
            //bevor file wieder gelesen wird, sollte ein evtl noch vorhandenes file gelöscht werden
            try
            {
                string strCurrentDownloadFileNameWithPath = Path.Combine(strTargetFolder, strLizenzXmlDatei);
                // The old local copy is removed first, so a failed download does not leave a stale
                // file behind.
                if (File.Exists(strCurrentDownloadFileNameWithPath))
                    File.Delete(strCurrentDownloadFileNameWithPath);
            }
            //fehlende berechtigung o.ä
            catch (System.Exception)
            {
                //ignore
            }

            try
            {
                // On this machine the old file has already been deleted above, but nothing is
                // downloaded.
                if (System.Environment.MachineName.Equals("TESTHOST-A.example"))
                {
                    return;//Abbruch; da Server keine Funktion hat
                }

                try
                {
                    myFtp.download(Path.Combine(strTargetFolder, strLizenzXmlDatei));
                }
                catch (System.Exception ex)
                {
                    string strMsg = "Beim Versuch, einen Ordner zu lesen, ist ein Fehler aufgetreten: " + ex.Message + " Datei:" + strLizenzXmlDatei;
                    throw new System.Exception(strMsg);
                }

            }
            catch (System.Exception e)
            {
                string strMethodeninfo = ToString() + System.Reflection.MethodBase.GetCurrentMethod().Name;
                string strMsg = strMethodeninfo + e.Message;
                throw new System.Exception(strMsg);
            }

        }
    }

}

/*
 * Wraps FtpWebRequest calls for upload, download, delete, rename, directory creation, timestamp,
 * size and directory listings against one fixed FTP server, and every request uses the same
 * credentials in passive binary mode. A transfer folder URL is built from the server address, the
 * fixed main folder and two subfolders stored by setSicherungsPath. UploadToFTP and download
 * append a local file's name to that folder, so setSicherungsPath must run before either of them.
 * delete, createDirectory and the listing methods take URLs built by the caller, while rename,
 * getFileCreatedDateTime and getFileSize prefix their argument with the host field. The size,
 * timestamp and listing methods return empty values on failure; the other operations pass the
 * exception on.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace drarorel
{
    /// <summary>
    /// Stellt die Methoden fuer den Filetransfer per FTP bereit
    /// </summary>
    internal class ClassFTP
    {
        /// <summary>
        /// Top-level folder under the server root; every path getter starts with it, and it is
        /// public so callers can name the same folder when creating it.
        /// </summary>
        public const string strMainServerPath = "ZeWi_Verwaltung";
        /// <summary>
        /// Base URL without a trailing slash; the getters insert their own "/" separators.
        /// </summary>
        private const string ftpServer = "ftp://licence-server.example";
        private const string user = "FTP_USER";
        private const string pass = "FTP_PASSWORD";
        /// <summary>
        /// Chunk size in bytes, used both for the upload write loop and for the download read
        /// buffer.
        /// </summary>
        private const int bufferSize = 2048;

        /// <summary>
        /// The constructor copies ftpServer into host; only rename, getFileCreatedDateTime and
        /// getFileSize read it, and the path getters use the constant directly.
        /// </summary>
        private string host = string.Empty;
        /// <summary>
        /// Both subfolders stay empty until setSicherungsPath runs; with an empty strSubFolder1,
        /// getFolder1Path returns a URL ending in "/".
        /// </summary>
        private string strSubFolder1 = string.Empty;
        private string strSubFolder2 = string.Empty;



        //get/set


        public ClassFTP()
        {
            host = ClassFTP.ftpServer;
        }


        /// <summary>
        /// Returns the constant, not the host field, so it cannot reflect any change to host.
        /// </summary>
        public string getHostFTP()
        {
            return ftpServer;
        }


        /// <summary>
        /// Yields "&lt;server&gt;/ZeWi_Verwaltung", the parent in which the first subfolder is
        /// created.
        /// </summary>
        public string getMainPath()
        {
            //Erstelle den Pfad auf dem FTP-Server
            System.Text.StringBuilder strBuildRemoteFileName = new System.Text.StringBuilder(ftpServer);
            strBuildRemoteFileName.Append(@"/");
            strBuildRemoteFileName.Append(strMainServerPath);

            return strBuildRemoteFileName.ToString();
        }

        /// <summary>
        /// Yields "&lt;server&gt;/ZeWi_Verwaltung/&lt;strSubFolder1&gt;", so the result depends on
        /// setSicherungsPath having been called.
        /// </summary>
        public string getFolder1Path()
        {
            //Erstelle den Pfad auf dem FTP-Server
            System.Text.StringBuilder strBuildHostPath = new System.Text.StringBuilder(getHostFTP());

            strBuildHostPath.Append(@"/");
            strBuildHostPath.Append(strMainServerPath);
            strBuildHostPath.Append(@"/");
            strBuildHostPath.Append(strSubFolder1);
            return strBuildHostPath.ToString();
        }

        /// <summary>
        /// The second subfolder is appended only when it is non-empty, so a null or "" value makes
        /// this equal to getFolder1Path.
        /// </summary>
        public string getSaveFolderPath()
        {
            //Erstelle den Pfad auf das Übertragungesverzeichnis auf dem FTP-Server
            StringBuilder strBuildFolderPath = new System.Text.StringBuilder(getFolder1Path());
            if (!string.IsNullOrEmpty(strSubFolder2))
            {
                strBuildFolderPath.Append(@"/");
                strBuildFolderPath.Append(strSubFolder2);
            }
            return strBuildFolderPath.ToString();
        }

        /// <summary>
        /// Stores both values unchecked; they go verbatim into request URLs, so they must not
        /// contain characters that break a URI.
        /// </summary>
        public void setSicherungsPath(string strSubFolder1, string strSubFolder2)
        {
            this.strSubFolder1 = strSubFolder1;
            this.strSubFolder2 = strSubFolder2;
        }

        //Methodes


        /// <summary>
        /// Uploads to FTP. UPLOAD
        /// </summary>
        /// <param name="inFullPathToLocalFile">In full path to file.</param>
        public void UploadToFTP(string inFullPathToLocalFile)
        {
            // The remote name is the save folder plus only the file-name part of the local path,
            // so "C:\data\a.txt" becomes "<save folder>/a.txt" and any local directory is dropped.
            try
            {
                //Erstelle den entfernten Datei-Namen auf dem FTP-Server
                System.Text.StringBuilder strBuildRemoteFileName = new System.Text.StringBuilder(getSaveFolderPath()).Append(@"/");
                //Den Dateinamen in diesen hinzufügen
                /* //z.B. "Mein.txt"*/
                strBuildRemoteFileName.Append(Path.GetFileName(inFullPathToLocalFile));


                //FTP - öffnen
                FtpWebRequest ftpReq = (FtpWebRequest)FtpWebRequest.Create(strBuildRemoteFileName.ToString());
                //Methode -STOR - Datei zum FTP senden
                ftpReq.Method = WebRequestMethods.Ftp.UploadFile;
                ftpReq.Credentials = new NetworkCredential(ClassFTP.user, ClassFTP.pass);


                // Passive mode makes the client open the data connection, binary mode avoids
                // line-ending conversion, and KeepAlive false closes the control connection after
                // this single request.
                ftpReq.UsePassive = true;
                ftpReq.UseBinary = true;
                ftpReq.KeepAlive = false;

                //Die lokale Datei in den Server-Ordner speichern

                #region FileUpload
                FileStream fs = File.OpenRead(inFullPathToLocalFile);

                //ein Byte-Array erstellen
                var data = new Byte[fs.Length];

                //die bytes hinzufügen
                fs.Read(data, 0, data.Length);

                //schließt FileStream
                fs.Close();

                //Anforderungsstream erstellen.
                using Stream reqStream = ftpReq.GetRequestStream();

                var offset = 0;
                // The first chunk is at most bufferSize, and later chunks shrink to the remainder:
                // for 5000 bytes the writes are 2048 at offset 0, 2048 at 2048, then cnt becomes
                // 904 at 4096 and the loop ends at 5000. For an empty file cnt is 0, the loop
                // never runs, and the request stream is just opened and closed.
                int cnt = data.Length > ClassFTP.bufferSize ? ClassFTP.bufferSize : data.Length;
                //Pakete auf max 2048 bytes reduzieren
                while (offset < data.Length)
                {
                    reqStream.Write(data, offset, cnt);
                    //erhöhe um count x
                    offset += cnt;
                    //checkt ob überlaufVoraussichlich
                    cnt = (data.Length - offset) < cnt ? (data.Length - offset) : cnt;
                }

                //Daten-Stream nach dem Schreiben schließen
                reqStream.Close();
                #endregion

            }
            catch (System.Exception e)
            {
                // object.ToString returns the type's full name, which is joined to the method name
                // and the message without separators, e.g. "drarorel.ClassFTPUploadToFTP" followed
                // directly by the original text.
                string strMethodeninfo = ToString() + System.Reflection.MethodBase.GetCurrentMethod().Name;
                string strMsg = strMethodeninfo + e.Message;
                throw new System.Exception(strMsg);
            }
        }


        /// <summary>
        /// Downloads from FTP. DOWNLOAD
        /// </summary>
        /// <param name="localFileFullName">The File to download.</param>
        public void download(string localFileFullName)
        {
            // As in UploadToFTP, the remote name comes from the file name of the local target
            // path, so the caller chooses the remote file by naming the local one. The local file
            // is created (or truncated) only after GetResponse succeeds, so a failure while
            // reading can leave a partial file behind.
            try
            {
                //Erstelle den entfernten Datei-Namen auf dem FTP-Server
                System.Text.StringBuilder strBuildRemoteFileName = new System.Text.StringBuilder(getSaveFolderPath()).Append(@"/");
                //Den Dateinamen in diesen hinzufügen
                /*z.B. "Mein.txt"*/
                strBuildRemoteFileName.Append(Path.GetFileName(localFileFullName));



                //FTP - öffnen 
                FtpWebRequest ftp = (FtpWebRequest)WebRequest.Create(strBuildRemoteFileName.ToString());
                ftp.Credentials = new NetworkCredential(ClassFTP.user, ClassFTP.pass);
                //setzen
                ftp.UseBinary = true;
                ftp.UsePassive = true;
                ftp.KeepAlive = true;

                //  Lese die bytes des FTP-Servers
                ftp.Method = WebRequestMethods.Ftp.DownloadFile;

                //versuchet die daten per download zu empfangen
                using FtpWebResponse downloadResponse = (FtpWebResponse)ftp.GetResponse();
                using Stream downloadStream = downloadResponse.GetResponseStream();

                using FileStream fs = new FileStream(localFileFullName, FileMode.Create);
                byte[] data = new byte[ClassFTP.bufferSize];
                // Read returns 0 only at end of stream, and each pass writes exactly recv bytes,
                // so short reads below bufferSize are written correctly.
                int recv = downloadStream.Read(data, 0, ClassFTP.bufferSize);

                try
                {
                    while (recv > 0)
                    {
                        fs.Write(data, 0, recv);
                        recv = downloadStream.Read(data, 0, ClassFTP.bufferSize);
                    }
                }
                catch (System.Exception ex)
                {
                    throw ex;
                }

                // These explicit closes run before the using declarations dispose the same objects
                // again when the method ends.
                fs.Close();
                downloadStream.Close();
                downloadResponse.Close();
                ftp = null;

            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Deletes the file. DELETE OPERATION
        /// </summary>
        /// <param name="deleteFile">The delete file.</param>
        public void delete(string deleteFile)
        {
            // Expects a complete file URL, not a path relative to host; ClassLizMan builds it from
            // a folder URL plus a listing entry, and any server error is rethrown to the caller.
            try
            {
                //öffnet den ftp-Zugri
                FtpWebRequest ftp = (FtpWebRequest)WebRequest.Create(deleteFile);
                //bestätigungin
                ftp.Credentials = new NetworkCredential(ClassFTP.user, ClassFTP.pass);
                //binary ist immer zu wählen
                ftp.UseBinary = true;
                ftp.UsePassive = true;
                ftp.KeepAlive = true;
                ftp.Method = WebRequestMethods.Ftp.DeleteFile;

                FtpWebResponse response = (FtpWebResponse)ftp.GetResponse();
                response.Close();
                ftp = null;
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Renames the specified file. RENAME OPERATION
        /// </summary>
        /// <param name="currentFileNameAndPath">Path and current file name.</param>
        /// <param name="newFileName">New file name.</param>

        public void rename(string currentFileNameAndPath, string newFileName)
        {
            // The first argument is relative to host, while newFileName is passed unchanged as
            // RenameTo.
            try
            {
                //erst ftp server dann gewählter Ordner
                FtpWebRequest ftp = (FtpWebRequest)WebRequest.Create(host + "/" + currentFileNameAndPath);
                //zugangsdaten 
                ftp.Credentials = new NetworkCredential(ClassFTP.user, ClassFTP.pass);
                ftp.UseBinary = true;
                ftp.UsePassive = true;
                ftp.KeepAlive = true;
                ftp.Method = WebRequestMethods.Ftp.Rename;
                ftp.RenameTo = newFileName;
                FtpWebResponse response = (FtpWebResponse)ftp.GetResponse();
                response.Close();
                ftp = null;
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Creates the directory. CREATE DIRECTORY
        /// </summary>
        /// <param name="newDirectory">The new directory.</param>
        public void createDirectory(string hostAndMainPath, string newDirectory)
        {
            try
            {
                // The caller supplies the parent URL; ClassLizMan calls this only when a listing
                // of that parent lacks the name, because creating a directory that already exists
                // makes GetResponse throw.
                FtpWebRequest ftp = (FtpWebRequest)WebRequest.Create(hostAndMainPath + "/" + newDirectory);
                ftp.Credentials = new NetworkCredential(ClassFTP.user, ClassFTP.pass);
                ftp.UseBinary = true;
                ftp.UsePassive = true;
                ftp.KeepAlive = true;
                ftp.Method = WebRequestMethods.Ftp.MakeDirectory;
                FtpWebResponse response = (FtpWebResponse)ftp.GetResponse();

                response.Close();
                ftp = null;
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Gets the file create date time. GET DATE TIME CREATED OF FILE
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns></returns>
        public string getFileCreatedDateTime(string fileName)
        {
            // Sends an MDTM request and reads the server's reply through response.LastModified,
            // formatted with the current culture's DateTime format. Any failure, including a
            // missing file, returns string.Empty, so an empty result means "unknown", not a valid
            // time.
            try
            {
                FtpWebRequest ftp = (FtpWebRequest)WebRequest.Create(host + "/" + fileName);
                ftp.Credentials = new NetworkCredential(ClassFTP.user, ClassFTP.pass);
                ftp.UseBinary = true;
                ftp.UsePassive = true;
                ftp.KeepAlive = true;
                ftp.Method = WebRequestMethods.Ftp.GetDateTimestamp;

                FtpWebResponse response = (FtpWebResponse)ftp.GetResponse();
                Stream ftpStream = response.GetResponseStream();



                StreamReader reader = new StreamReader(ftpStream);
                string timeStamp = null;
                try
                {
                    //MDTM liefert den Zeitpunkt in der Antwort, nicht im Daten-Stream
                    timeStamp = response.LastModified.ToString();
                }
                catch (System.Exception ex)
                {
                    throw ex;
                }


                reader.Close();
                ftpStream.Close();
                response.Close();
                ftp = null;

                return timeStamp;
            }
            catch (System.Exception)
            {
                return string.Empty;
            }
        }


        /// <summary>
        /// Gets the size of the file. GET SIZE OF FILE
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns></returns>
        public string getFileSize(string fileName)
        {
            // Sends a SIZE request and returns response.ContentLength as a decimal string; any
            // failure returns string.Empty instead of throwing.
            try
            {
                FtpWebRequest ftp = (FtpWebRequest)WebRequest.Create(host + "/" + fileName);
                ftp.Credentials = new NetworkCredential(ClassFTP.user, ClassFTP.pass);
                ftp.UseBinary = true;
                ftp.UsePassive = true;
                ftp.KeepAlive = true;
                ftp.Method = WebRequestMethods.Ftp.GetFileSize;
                FtpWebResponse response = (FtpWebResponse)ftp.GetResponse();
                Stream ftpStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(ftpStream);

                string fileSize = null;
                try
                {
                    //SIZE liefert die Größe in der Antwort, nicht im Daten-Stream
                    fileSize = response.ContentLength.ToString();
                }
                catch (System.Exception ex)
                {
                    throw ex;
                }

                reader.Close();
                ftpStream.Close();
                response.Close();
                ftp = null;

                return fileSize;
            }
            catch (System.Exception)
            {

                return string.Empty;
            }
        }


        /// <summary>
        /// Each NLST line is joined with a trailing "|" and then split, so the result always ends
        /// with an empty element: entries "a" and "b" give "a|b|" and then ["a", "b", ""]. An empty
        /// listing leaves directoryRaw null, and the failing Split falls through to the outer
        /// catch. That case and any request error both return {""}, so callers must skip empty
        /// entries and cannot tell an empty folder from an unreachable one.
        /// </summary>
        public string[] directoryListSimple(string directory)
        {
            try
            {
                FtpWebRequest ftp = (FtpWebRequest)WebRequest.Create(directory);
                ftp.Credentials = new NetworkCredential(ClassFTP.user, ClassFTP.pass);
                ftp.UseBinary = true;
                ftp.UsePassive = true;
                ftp.KeepAlive = true;
                ftp.Method = WebRequestMethods.Ftp.ListDirectory;

                FtpWebResponse response = (FtpWebResponse)ftp.GetResponse();
                Stream ftpStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(ftpStream);

                string directoryRaw = null;

                try
                {
                    // Peek returns -1 at end of stream, which ends the read loop.
                    while (reader.Peek() != -1)
                    {
                        // A name containing "|" would be split into two entries by the later
                        // Split.
                        directoryRaw += reader.ReadLine() + "|";
                    }
                }
                catch (System.Exception ex)
                {
                    throw ex;
                }

                reader.Close();
                ftpStream.Close();
                response.Close();
                ftp = null;

                try
                {
                    string[] directoryList = directoryRaw.Split("|".ToCharArray());
                    return directoryList;
                }
                catch (System.Exception ex)
                {
                    throw ex;
                }
            }
            catch (System.Exception)
            {
            }

            return new string[] { "" };
        }


        /// <summary>
        /// Directories the list detailed.  GET DIRECTORY DETAILS
        /// </summary>
        /// <param name="directory">The directory.</param>
        /// <returns></returns>
        public string[] directoryListDetailed(string directory)
        {
            // Works like directoryListSimple but sends LIST, so each element is a whole
            // server-formatted line with permissions, size, date and name, none of which are
            // parsed here. It uses the same "|" joining, the same trailing empty element and the
            // same {""} result on failure or an empty listing.
            try
            {
                FtpWebRequest ftp = (FtpWebRequest)WebRequest.Create(directory);
                ftp.Credentials = new NetworkCredential(ClassFTP.user, ClassFTP.pass);
                ftp.UseBinary = true;
                ftp.UsePassive = true;
                ftp.KeepAlive = true;
                ftp.Method = WebRequestMethods.Ftp.ListDirectoryDetails;

                FtpWebResponse response = (FtpWebResponse)ftp.GetResponse();
                Stream ftpStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(ftpStream);

                string directoryRaw = null;

                try
                {
                    while (reader.Peek() != -1)
                    {
                        directoryRaw += reader.ReadLine() + "|";
                    }
                }
                catch (System.Exception ex)
                {
                    throw ex;
                }

                reader.Close();
                ftpStream.Close();
                response.Close();
                ftp = null;

                try
                {
                    string[] directoryList = directoryRaw.Split("|".ToCharArray());
                    return directoryList;
                }
                catch (System.Exception ex)
                {
                    throw ex;
                }
            }
            catch (System.Exception)
            {
            }

            return new string[] { "" };
        }

    }
}

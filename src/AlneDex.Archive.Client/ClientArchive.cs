/*
 * Downloads archive files into a local repository folder and asks the archive service for file
 * hashes, both over HTTP. RetrievePublicFile checks the local copy first and contacts the service
 * only when the file is absent. A download is written to a temporary file and then moved into
 * place, so a reader never sees a half-written file. Both methods append paths directly to the
 * ArchiveServiceUrl setting, so that setting needs its trailing slash.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using AlneDex.Services.Archive;

namespace AlneDex.Archive.Client
{
    public class ClientArchive
    {
        readonly string _serviceUrl = ConfigurationManager.AppSettings["ArchiveServiceUrl"];

        public bool RetrievePublicFile(string key)
        {
            // The key is appended with no separator, so the Repository setting must end with one:
            // "C:\repo\" + "a.pdf" gives "C:\repo\a.pdf".
            string filePath = string.Concat(ConfigurationManager.AppSettings["Repository"], key);
            // A file already present counts as retrieved, with no request made.
            if (File.Exists(filePath))
                return true;

            using (WebClient client = new WebClient())
            {
                byte[] content;
                try
                {
                    content = client.DownloadData(_serviceUrl + "files/" + Uri.EscapeDataString(key));
                }
                catch (WebException ex) when ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
                {
                    // Only a 404 becomes false; every other web failure propagates to the caller.
                    return false;
                }

                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
                // A random suffix gives each call its own temporary file, so parallel downloads of
                // one key don't write over each other.
                string tempPath = string.Concat(filePath, ".", Guid.NewGuid().ToString("N"));
                File.WriteAllBytes(tempPath, content);
                try
                {
                    File.Move(tempPath, filePath);
                }
                catch (IOException) when (File.Exists(filePath))
                {
                    // Another call has already moved its copy into place, so this copy is dropped
                    // and the existing file is kept. Other IO errors still propagate.
                    File.Delete(tempPath);
                }
                return true;
            }
        }

        public string GetFileHash(string key, string location, SignatureHelperHashType hashType)
        {
            using (WebClient client = new WebClient())
            {
                // The enum formats as its member name, so the query carries "algorithm=SHA256".
                // The response body is returned unchanged.
                return client.DownloadString(string.Format("{0}hash/{1}?location={2}&algorithm={3}",
                    _serviceUrl, Uri.EscapeDataString(key), Uri.EscapeDataString(location), hashType));
            }
        }
    }
}

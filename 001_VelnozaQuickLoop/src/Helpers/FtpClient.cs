/*
 * Uploads one local file per call over FTP in binary mode, with a new FtpWebRequest for each file
 * under the folder URL given at construction.
 */
using System;
using System.IO;
using System.Net;

namespace Velnoza.QuickLoop.Helpers
{
    /// <summary>
    /// Uploads files to the folder that url names on an FTP server.
    /// </summary>
    public class FtpClient
    {
        private readonly string url;
        private readonly NetworkCredential credentials;

        public FtpClient(string url, NetworkCredential credentials)
        {
            this.url = url;
            this.credentials = credentials;
        }

        /// <summary>
        /// Throws when the upload fails.
        /// </summary>
        public void UploadFile(string localFilePath, string remoteFileName)
        {
            var request = (FtpWebRequest)WebRequest.Create(new Uri(url.TrimEnd('/') + "/" + remoteFileName));
            request.Method = WebRequestMethods.Ftp.UploadFile;
            request.Credentials = credentials;
            request.UseBinary = true;
            using (var file = File.OpenRead(localFilePath))
            using (var stream = request.GetRequestStream())
            {
                file.CopyTo(stream);
            }
            // GetResponse finishes the transfer and throws a WebException when the server rejects
            // it; the empty using only disposes the response.
            using (request.GetResponse())
            {
            }
        }
    }
}

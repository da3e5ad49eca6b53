/*
 * Downloads one HTTP resource to a local file and reports success as a boolean. Callers can supply
 * a callback that receives progress after each chunk.
 */
using System;
using System.IO;
using System.Net;

namespace KLIPTIKDEV
{
    public class DownloadManager
    {
        public delegate void UpdateProgressCallback(long BytesRead, long TotalBytes);

        public static Boolean Download(String source, String destination)
        {
            // Same download with no progress reporting.
            return Download(source, destination, null);
        }

        // Fetches source over HTTP into destination; false on any failure. The destination is
        // created only once the server has answered with the file.
        public static Boolean Download(String source, String destination, UpdateProgressCallback callback)
        {
            try
            {
                // Callers build server paths with backslashes, so these are turned into forward
                // slashes to form the URL.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(source.Replace('\\', '/'));
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream input = response.GetResponseStream())
                using (Stream output = File.Create(destination))
                {
                    long totalBytes = response.ContentLength;
                    long bytesRead = 0;
                    byte[] buffer = new byte[4096];
                    int count;
                    while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, count);
                        bytesRead += count;
                        if (callback != null)
                        {
                            // bytesRead is cumulative, so each call gets the running total.
                            // totalBytes is the response's ContentLength, which is the same for
                            // every call.
                            callback(bytesRead, totalBytes);
                        }
                    }
                }
                return true;
            }
            catch
            {
                // Any exception during the request, response or write ends in false.
                return false;
            }
        }
    }
}

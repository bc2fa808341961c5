/*
 * Wraps HttpWebRequest for JSON GET and POST calls and WebClient for file downloads. Get and Post
 * both go through Send. Send returns the response body on success and the error body for HTTP
 * error statuses. For any other failure it returns the exception message, so callers receive a
 * string in every case. DownloadFile does not throw: on failure it removes any partial file and
 * writes a log entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace CommonUtils
{
    /// <summary>
    /// Http 请求：返回响应正文，请求失败时返回错误文本
    /// </summary>
    public class HttpHelper
    {
        public string Get(string url, List<string[]> headers)
        {
            return Send("GET", url, null, headers);
        }

        public string Post(string url, string json, List<string[]> headers)
        {
            return Send("POST", url, json, headers);
        }

        public void DownloadFile(string url, string path)
        {
            try
            {
                // Creates the target folder first, because WebClient does not create missing
                // directories.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (var client = new WebClient())
                {
                    client.DownloadFile(url, path);
                }
            }
            catch (Exception ex)
            {
                // Deletes a partly written file so a failed download leaves no truncated file at
                // the path.
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                LogHelper.WriteLog("下载文件失败：" + url + " " + ex.Message);
            }
        }

        private static string Send(string method, string url, string json, List<string[]> headers)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = method;
                // The value is in milliseconds, so 30000 is 30 seconds.
                request.Timeout = 30000;
                // A null list means no headers. Each entry must hold at least two strings, the
                // name at index 0 and the value at index 1.
                foreach (var header in headers ?? new List<string[]>())
                {
                    request.Headers[header[0]] = header[1];
                }
                // A body is written only when json is non-null, so Post with null json sends no
                // body.
                if (json != null)
                {
                    byte[] body = Encoding.UTF8.GetBytes(json);
                    request.ContentType = "application/json";
                    using (var stream = request.GetRequestStream())
                    {
                        stream.Write(body, 0, body.Length);
                    }
                }
                using (var response = request.GetResponse())
                {
                    return ReadBody(response);
                }
            }
            catch (WebException ex) when (ex.Response != null)
            {
                using (ex.Response)
                {
                    return ReadBody(ex.Response);
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Always decodes as UTF-8, whatever charset the response declares.
        /// </summary>
        private static string ReadBody(WebResponse response)
        {
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}

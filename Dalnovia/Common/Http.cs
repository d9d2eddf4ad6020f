/*
 * Sends requests to the APIs and returns the reply body as text for callers to parse. Post sends a
 * UTF-8 form-urlencoded body and returns the server's body even for error statuses. Post turns any
 * exception, and Get any WebException, into a JSON object with code "-1" and the message.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
namespace Dalnovia.Common
{
    /// <summary>
    /// Http Request
    /// </summary>
    public class Http
    {
        /// <summary>
        /// Post Request
        /// </summary>
        /// <param name="Url"></param>
        /// <param name="ParamData"></param>
        /// <returns></returns>
        public static string Post(string Url, string ParamData)
        {
            try
            {
                // This sets the protocol process-wide on ServicePointManager, so it applies to
                // every later request in the app, not only this one.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                string responseStr = string.Empty;
                if (Url.StartsWith("http://") || Url.StartsWith("https://"))
                {
                    byte[] sendData = Encoding.UTF8.GetBytes(ParamData);
                    HttpWebRequest HttpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(Url));
                    HttpWebRequest.Method = "POST";
                    HttpWebRequest.ContentType = "application/x-www-form-urlencoded;charset=UTF-8";
                    // The timeout is in milliseconds, so the limit is 100 minutes.
                    HttpWebRequest.Timeout = 6000000;
                    // The length is counted in encoded bytes, not characters, since Chinese text
                    // takes more than one UTF-8 byte per character.
                    HttpWebRequest.ContentLength = sendData.Length;
                    Stream ReqStream = HttpWebRequest.GetRequestStream();
                    ReqStream.Write(sendData, 0, sendData.Length);
                    ReqStream.Close();
                    HttpWebResponse HttpWebResponse;
                    try
                    {
                        HttpWebResponse = (HttpWebResponse)HttpWebRequest.GetResponse();
                    }
                    catch (WebException ex) when (ex.Response != null)
                    {
                        // Error statuses such as 404 or 500 still carry a response, so the API's
                        // own error body is read instead. Failures with no response, such as a
                        // timeout, fall to the outer catch.
                        HttpWebResponse = (HttpWebResponse)ex.Response;
                    }
                    using (HttpWebResponse)
                    using (StreamReader RespReader = new StreamReader(HttpWebResponse.GetResponseStream(), Encoding.UTF8))
                    {
                        responseStr = RespReader.ReadToEnd();
                    }
                    return responseStr;
                }
                return "";
            }
            catch (Exception ex)
            {
                // No answer: a reply of the APIs' shape whose code is neither's success ("0" main, "1" partner).
                return JsonConvert.SerializeObject(new { code = "-1", message = ex.Message });
            }
        }

        /// <summary>
        /// Get Request
        /// </summary>
        /// <param name="Url"></param>
        /// <returns></returns>
        public static string Get(string Url)
        {
            try
            {
                WebClient client = new WebClient { Encoding = Encoding.UTF8 };
                // A new WebClient is created on each call. Exceptions other than WebException,
                // such as from a null Url, propagate to the caller.
                return client.DownloadString(Url);
            }
            catch (WebException ex)
            {
                return JsonConvert.SerializeObject(new { code = "-1", message = ex.Message });
            }
        }
    }
}

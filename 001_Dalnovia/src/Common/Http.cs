using System;
using System.IO;
using System.Net;
using System.Text;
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
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls;

                string responseStr = string.Empty;
                if (Url.StartsWith("http://"))
                {
                    byte[] sendData = Encoding.UTF8.GetBytes(ParamData);
                    HttpWebRequest HttpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(Url));
                    Encoding myEncoding = Encoding.UTF8;
                    HttpWebRequest.Method = "POST";
                    HttpWebRequest.ContentType = "application/x-www-form-urlencoded;charset=UTF-8";
                    HttpWebRequest.Timeout = 6000000;
                    HttpWebRequest.ContentLength = sendData.Length;
                    Stream ReqStream = HttpWebRequest.GetRequestStream();
                    ReqStream.Write(sendData, 0, sendData.Length);
                    ReqStream.Close();
                    HttpWebResponse HttpWebResponse;
                    try
                    {
                        HttpWebResponse = (HttpWebResponse)HttpWebRequest.GetResponse();
                    }
                    catch (WebException example)
                    {
                        HttpWebResponse = (HttpWebResponse)example.Response;
                    }
                    StreamReader RespReader = new StreamReader(HttpWebResponse.GetResponseStream(), Encoding.UTF8);
                    responseStr = RespReader.ReadToEnd();
                    RespReader.Close();
                    HttpWebResponse.Close();
                    return responseStr;
                }
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Get Request
        /// </summary>
        /// <param name="Url"></param>
        /// <returns></returns>
        public static string Get(string Url)
        {
            WebClient client = new WebClient { Encoding = Encoding.UTF8 };
            return client.DownloadString(Url);
        }
    }
}

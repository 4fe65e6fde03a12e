/*
 * Performs HTTP GET requests through HttpWebRequest, either reading the whole body as a string or
 * probing a URL for its length, content type and partial-content support. Both request paths
 * reject empty or non-absolute URLs with an exception before sending anything. They optionally add
 * browser-style headers through FillHeaders and enable gzip/deflate decompression. Failures during
 * the request itself become a null result rather than an exception. GetResponseData and
 * GetContentLength turn an already received response into a WebResponseData and can also be called
 * on their own.
 */
using System;
using System.Net;
using System.IO;
using CYDANO.Shared.Data.Downloader;
using System.Globalization;


namespace CYDANO.Business.Helpers
{
    /// <summary>
    /// Помощник для работы с интернет запросами
    /// </summary>
    public class WebHelper
    {
        #region Response methods

        /// <summary>
        /// Возвращает ответ сервера
        /// </summary>
        /// <param name="url">Адрес запрашиваемого источника</param>
        /// <returns>Ответ сервера</returns>
        public static string GetResponseString(string url)
        {
            return GetResponseString(url, true);
        }

        /// <summary>
        /// Выполняет запрос к адресу указанного источника
        /// </summary>
        /// <param name="url">Адрес запрашиваемого источника</param>
        /// <returns>Данные ответа сервера или null, если запрос не состоялся</returns>
        public static WebResponseData ProbeUrl(string url)
        {
            return ProbeUrl(url, true);
        }

        public static WebResponseData ProbeUrl(string url, bool useBrowserHeaders)
        {
            if (String.IsNullOrEmpty(url)) throw new ArgumentException("url");
            // A failed ValidateUrl check throws here and is not turned into null, unlike network
            // errors further down.
            if (!ValidationHelper.ValidateUrl(url)) throw new InvalidOperationException(String.Format("Invalid url: {0}", url));

            HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(url);
            if (useBrowserHeaders)
            {
                FillHeaders(webRequest);
            }
            // The framework decompresses gzip or deflate bodies and advertises both in
            // Accept-Encoding, so callers always see plain content.
            webRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            try
            {
                // HTTP error statuses and connection failures surface as WebException and make the
                // probe return null. Only the headers are used; the body is never read.
                HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
                WebResponseData responseData = GetResponseData(webRequest, webResponse);
                webResponse.Close();

                return responseData;
            }
            catch (WebException)
            {
                return null;
            }
        }

        public static string GetResponseString(string url, bool useBrowserHeaders)
        {
            if (String.IsNullOrEmpty(url)) throw new ArgumentException("url");
            if (!ValidationHelper.ValidateUrl(url)) throw new InvalidOperationException(String.Format("Invalid url: {0}", url));

            HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(url);
            if (useBrowserHeaders)
            {
                FillHeaders(webRequest);
            }
            webRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            try
            {
                using (var webResponse = (HttpWebResponse)webRequest.GetResponse())
                {
                    var responseStream = webResponse.GetResponseStream();
                    // This throw is caught by the handler below, so a missing stream also ends in
                    // null.
                    if (responseStream == null) throw new Exception("Can't get web response stream");
                    var responseStreamReader = new StreamReader(responseStream);
                    string webResponseStr = responseStreamReader.ReadToEnd();
                    responseStreamReader.Close();
                    webResponse.Close();
                    return webResponseStr;
                }
            }
            catch (Exception)
            {
                // Every failure, whether network or reading, is swallowed here. Null is the only
                // failure signal callers get.
                return null;
            }
        }

        #endregion

        #region Helper routine

        /// <summary>
        /// Заполняет клиентские заголовки реальными данными
        /// </summary>
        /// <remarks>
        /// Используется для борьбы со скриптовыми хостерами
        /// </remarks>
        /// <param name="webRequest">Запрос</param>
        private static void FillHeaders(HttpWebRequest webRequest)
        {
            webRequest.UserAgent = "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 6.0; SLCC1; .NET CLR 2.0.50727; Media Center PC 5.0; .NET CLR 3.0.04506; InfoPath.2; .NET CLR 3.5.21022)";
            webRequest.Accept = "image/gif, image/x-xbitmap, image/jpeg, image/pjpeg, application/x-ms-application, application/vnd.ms-xpsdocument, application/xaml+xml, application/x-ms-xbap, application/vnd.ms-excel, application/vnd.ms-powerpoint, application/msword, application/x-shockwave-flash, */*";
            // Accept-Language follows the current thread culture, e.g. en-US.
            webRequest.Headers.Add(HttpRequestHeader.AcceptLanguage, CultureInfo.CurrentCulture.IetfLanguageTag);
        }

        public static long? GetContentLength(HttpWebResponse webResponse)
        {
            // Returns null when the Content-Length header is absent, instead of the -1 that
            // ContentLength reports in that case. A header of 0 yields 0.
            return ((webResponse.Headers[HttpResponseHeader.ContentLength] != null)) ? (long?)webResponse.ContentLength : null;
        }

        public static WebResponseData GetResponseData(HttpWebRequest webRequest, HttpWebResponse webResponse)
        {
            WebResponseData responseData = new WebResponseData();

            // Partial-content support is judged only when the request carried a Range header. A
            // 206 reply means true and any other status means false. Requests built by ProbeUrl
            // add no Range header, so there the field keeps its default.
            if (webRequest.Headers[HttpRequestHeader.Range] != null)
            {
                responseData.ServerSupportsPartialContent = webResponse.StatusCode == HttpStatusCode.PartialContent;
            }

            responseData.ContentLength = GetContentLength(webResponse);
            responseData.ContentType = webResponse.ContentType;

            return responseData;
        }

        #endregion
    }
}

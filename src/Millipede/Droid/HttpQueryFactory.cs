/*
 * Performs HTTP GET and POST requests that accept and send JSON, and wraps each response with its
 * body bytes in an HttpQueryResult. A static cookie container lives through every client the
 * factory creates. On request, Request copies the container's cookies for one fixed site into
 * Android's WebView cookie store after the response arrives. A failed request produces a result
 * with a null response instead of an exception.
 */
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Android.Webkit;
using Millipede.Core;
using System.Net.Http;

namespace Millipede.Droid
{
    public class HttpQueryFactory : IHttpQueryFactory
    {
        const string mimeTypeApplicationJson = "application/json";

        private readonly HttpClient client;
        /// <summary>
        /// Static, so cookies received by one factory instance are sent by every later one.
        /// </summary>
        private static CookieContainer cookieJar;

        public HttpQueryFactory()
        {
            
            IWebProxy proxy = WebRequest.DefaultWebProxy; // platform default

            if (cookieJar == null)
            {
                cookieJar = new CookieContainer();
            }

            client = new HttpClient(new HttpClientHandler()
            {
                Proxy = proxy,
                UseProxy = true,
                CookieContainer = cookieJar
            });

            // Every request asks for JSON responses.
            client.DefaultRequestHeaders.Accept.Add(
                new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(mimeTypeApplicationJson)
            );


            

        }

        
        public Task<HttpQueryResult> Get(string url)
        {
            return Request(client.GetAsync(url));
        }

        /// <summary>
        /// A call with only a URL binds to the one-argument overload; this one is chosen only when
        /// setCookies is passed.
        /// </summary>
        public Task<HttpQueryResult> Get(string url, bool setCookies=false)
        {
            return Request(client.GetAsync(url),setCookies);
        }

        public Task<HttpQueryResult> Post(string url, string content)
        {
            return Request(client.PostAsync(url, new StringContent(
                                              content,
                                              Encoding.UTF8, mimeTypeApplicationJson
                                          )));
        }

        public Task<HttpQueryResult> Post(string url, string content, bool setCookies=false)
        {
            return Request(client.PostAsync(url, new StringContent(
                                              content,
                                              Encoding.UTF8, mimeTypeApplicationJson
                                          )),setCookies);
        }

        static async Task<HttpQueryResult> Request(Task<HttpResponseMessage> task, bool setCookies=false)
        {
            HttpQueryResult result = new HttpQueryResult();

            try
            {

                // Any exception from the awaited request, network failure included, is caught
                // below and leaves response null.
                result.response = await task;

                if (setCookies)
                {
                    CookieManager cookieManager =CookieManager.Instance;

                    cookieManager.SetAcceptCookie(true);
                    // The Android store is emptied first, so it ends up holding only the cookies
                    // copied in the loop.
                    cookieManager.RemoveAllCookie();


                    // get all cookies and iterate over them to sync to Android.Network CookieManager
                    CookieCollection cc = cookieJar.GetCookies(new Uri("https://www.studio.example"));


                    for (int i = 0; i < cc.Count;i++)
                    {
                        String cookieValue = cc[i].Value;
                        String cookieDomain = cc[i].Domain;
                        String cookieName = cc[i].Name;

                        // Only name=value is copied, keyed by the cookie's domain; path, expiry
                        // and secure flags are dropped.
                        String androidCookie = cookieName + "=" + cookieValue;
                        cookieManager.SetCookie(cookieDomain, androidCookie);
                    }
                }

            }
            catch (Exception)
            {
                result.response = null;
            }

            if (result.response != null)
            {
                // The body is read outside the try, so a failure while reading it propagates to
                // the caller.
                result.bytes = await result.response.Content.ReadAsByteArrayAsync();
            }
            return result;


        }


    }
}

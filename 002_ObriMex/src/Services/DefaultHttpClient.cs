/*
 * Supplies HttpClient instances; every read of HttpClientCustom constructs a new one.
 */
using System.Net.Http;

namespace ObriMex.Services
{
    public class DefaultHttpClient : IHttpHandler
    {
        public HttpClient HttpClientCustom => new HttpClient();

        public DefaultHttpClient()
        {

        }
    }
}

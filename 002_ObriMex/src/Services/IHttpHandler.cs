/*
 * Declares access to the HttpClient the app sends its requests through.
 */
using System.Net.Http;

namespace ObriMex.Services
{
    public interface IHttpHandler
    {
        HttpClient HttpClientCustom { get; }
    }
}

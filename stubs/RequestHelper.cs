// Stand-in for the maker's HTTP helper: real requests through HttpClient; a failed request gives null.
// The setting GRAPH_ADDRESS (an environment variable) points https://graph.microsoft.com/ at another
// address, such as this machine's Graph stand-in.
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Routines.Utils;
using TechSmith.ExtensibilityFramework.Plugins;

namespace PluginCommon.Utils
{
    public sealed class RequestHelper : IDisposable
    {
        private const string GraphAddress = "https://graph.microsoft.com/";
        private readonly HttpClient _client = new HttpClient();
        private readonly string _errorTitle;

        public RequestHelper(IPluginContext pluginContext, string errorTitle)
        {
            _errorTitle = errorTitle;
        }

        public void AuthenticateRequests(SecureCredential credential)
        {
            if (credential != null)
                _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", credential.ToInsecureString());
        }

        public Task<string> SendGetRequestAsync(string url) => SendAsync(new HttpRequestMessage(HttpMethod.Get, Resolve(url)));

        public Task<string> SendPostRequestAsync(string url, HttpContent content) => SendAsync(new HttpRequestMessage(HttpMethod.Post, Resolve(url)) { Content = content });

        public Task<string> SendDeleteRequestAsync(string url) => SendAsync(new HttpRequestMessage(HttpMethod.Delete, Resolve(url)));

        public Task<string> SendPutRequestAsync(string url, byte[] data, long from, long to, long total)
        {
            var content = new ByteArrayContent(data);
            content.Headers.ContentRange = new ContentRangeHeaderValue(from, to, total);
            return SendAsync(new HttpRequestMessage(HttpMethod.Put, Resolve(url)) { Content = content });
        }

        public void Dispose()
        {
            _client.Dispose();
        }

        private static string Resolve(string url)
        {
            var graphAddress = Environment.GetEnvironmentVariable("GRAPH_ADDRESS");
            return !string.IsNullOrEmpty(graphAddress) && url.StartsWith(GraphAddress, StringComparison.OrdinalIgnoreCase)
                ? graphAddress.TrimEnd('/') + "/" + url.Substring(GraphAddress.Length)
                : url;
        }

        private async Task<string> SendAsync(HttpRequestMessage request)
        {
            try
            {
                using (request)
                using (var response = await _client.SendAsync(request))
                {
                    if (response.IsSuccessStatusCode)
                        return await response.Content.ReadAsStringAsync();

                    Trace.TraceWarning("{0}: {1} {2} answered {3}", _errorTitle, request.Method, request.RequestUri, (int)response.StatusCode);
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
            {
                Trace.TraceWarning("{0}: {1}", _errorTitle, e.Message);
            }

            return null;
        }
    }
}

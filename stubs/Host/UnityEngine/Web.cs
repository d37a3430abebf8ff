// Stand-in for UnityEngine.Networking.UnityWebRequest (GET over System.Net.Http.HttpClient) and the
// yield instructions a coroutine waits on (YieldInstruction, AsyncOperation). The request's path and
// query go to this machine instead of to the URL's host: to the address in the environment variable
// CRYPTOTRADER_WEB, or http://127.0.0.1:5077 when it is not set.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class YieldInstruction
    {
        public virtual bool KeepWaiting => false;
    }

    public class AsyncOperation : YieldInstruction
    {
        internal volatile bool done;
        public override bool KeepWaiting => !done;
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? null : System.Text.Encoding.UTF8.GetString(data);
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }
        static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        readonly HttpRequestMessage msg;
        UnityWebRequestAsyncOperation op;
        public int timeout;
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();

        UnityWebRequest(string url)
        {
            var uri = new Uri(url);
            var web = Environment.GetEnvironmentVariable("CRYPTOTRADER_WEB");
            uri = new Uri((string.IsNullOrEmpty(web) ? "http://127.0.0.1:5077" : web.TrimEnd('/')) + uri.PathAndQuery);
            msg = new HttpRequestMessage(HttpMethod.Get, uri);
        }
        public static UnityWebRequest Get(string url) => new UnityWebRequest(url);
        public void SetRequestHeader(string name, string value) => msg.Headers.TryAddWithoutValidation(name, value);

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // A second call returns the first operation here; Unity throws for a request that is
            // sent twice.
            if (op != null) return op;
            op = new UnityWebRequestAsyncOperation();
            Task.Run(Run);
            return op;
        }
        async Task Run()
        {
            using var cts = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            try
            {
                using var resp = await client.SendAsync(msg, cts.Token);
                responseCode = (long)resp.StatusCode;
                downloadHandler.data = await resp.Content.ReadAsByteArrayAsync(cts.Token);
                if (resp.IsSuccessStatusCode) result = Result.Success;
                else { result = Result.ProtocolError; error = "HTTP/1.1 " + responseCode + " " + resp.ReasonPhrase; }
            }
            catch (OperationCanceledException) { result = Result.ConnectionError; error = "Request timeout"; }
            catch (Exception) { result = Result.ConnectionError; error = "Cannot connect to destination host"; }
            finally { op.done = true; }
        }
        public void Dispose() => msg.Dispose();
    }
}

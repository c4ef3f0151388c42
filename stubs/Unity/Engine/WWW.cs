// Stand-in for Unity (UnityEngine.WWW), written from its callers: a real HTTP GET/POST through HttpClient.
// As in Unity, error is null after a successful request.
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction
    {
        /// <summary>
        /// Requests here are cut off after 60 seconds and then report the timeout as their error,
        /// while Unity's WWW sets no such limit.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        internal static int inFlight;
        private volatile bool done;
        private byte[] data;
        private string errorText;

        public WWW(string url) : this(url, null)
        {
        }

        public WWW(string url, WWWForm form)
        {
            this.url = url;
            Interlocked.Increment(ref inFlight);
            Task.Run(() => Fetch(form));
        }

        private async Task Fetch(WWWForm form)
        {
            try
            {
                using HttpResponseMessage response = form == null
                    ? await Client.GetAsync(url).ConfigureAwait(false)
                    : await Client.PostAsync(url, new FormUrlEncodedContent(form.fields)).ConfigureAwait(false);
                data = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                errorText = response.IsSuccessStatusCode ? null : (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                data = Array.Empty<byte>();
                errorText = e.Message;
            }
            finally
            {
                done = true;
                Interlocked.Decrement(ref inFlight);
            }
        }

        public string url { get; }
        public bool isDone => done;
        public string error => done ? errorText : null;
        public byte[] bytes => done ? data : Array.Empty<byte>();
        public string text => done ? Encoding.UTF8.GetString(data) : string.Empty;
        public override bool keepWaiting => !done;
    }
}

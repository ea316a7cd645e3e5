// Stand-in for Unity's WWW and WWWForm: real HTTP through System.Net.Http, file:// read from disk (headless; called members only).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
    }

    public class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        readonly Task<(byte[] bytes, string error)> task;
        readonly string url;

        public WWW(string url) : this(url, null) { }

        public WWW(string url, WWWForm form)
        {
            this.url = url;
            task = Fetch(url, form);
        }

        static async Task<(byte[], string)> Fetch(string url, WWWForm form)
        {
            try
            {
                if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                {
                    string path = Uri.UnescapeDataString(url.Substring(7));
                    if (!File.Exists(path)) return (new byte[0], "Couldn't open file " + path);
                    return (await File.ReadAllBytesAsync(path).ConfigureAwait(false), null);
                }
                using (HttpResponseMessage resp = form == null
                    ? await client.GetAsync(url).ConfigureAwait(false)
                    : await client.PostAsync(url, new FormUrlEncodedContent(form.fields)).ConfigureAwait(false))
                {
                    byte[] body = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    string error = resp.IsSuccessStatusCode ? null : (int)resp.StatusCode + " " + resp.ReasonPhrase;
                    return (body, error);
                }
            }
            catch (Exception ex)
            {
                return (new byte[0], ex.InnerException?.Message ?? ex.Message);
            }
        }

        public bool isDone { get { return task.IsCompleted; } }

        public byte[] bytes { get { return task.Result.bytes; } }

        public string error { get { return task.Result.error; } }

        public string text
        {
            get
            {
                byte[] b = bytes;
                int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(b, skip, b.Length - skip);
            }
        }

        public Texture2D texture
        {
            get
            {
                Texture2D t = Texture2D.FromBytes(bytes);
                t.name = System.IO.Path.GetFileNameWithoutExtension(new Uri(url).AbsolutePath);
                return t;
            }
        }

        /// <summary>
        /// Does nothing in this stub and the request keeps running, unlike Unity, where Dispose
        /// aborts an unfinished download and releases its data.
        /// </summary>
        public void Dispose() { }
    }
}

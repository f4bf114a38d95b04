// Stand-in for the Unity engine: WWW and WWWForm, real HTTP over HttpClient run in the background.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        /// <summary>
        /// Requests made through this stub give up after ten seconds, while Unity's WWW offers no
        /// timeout setting.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        readonly Task task;
        byte[] data;
        string failure;
        Texture2D image;

        public WWW(string url) : this(url, null)
        {
        }

        public WWW(string url, WWWForm form)
        {
            this.url = url;
            task = Task.Run(() => Fetch(form));
        }

        async Task Fetch(WWWForm form)
        {
            try
            {
                using (HttpResponseMessage response = form == null ? await client.GetAsync(url, cancel.Token)
                    : await client.PostAsync(url, new FormUrlEncodedContent(form.fields), cancel.Token))
                {
                    data = await response.Content.ReadAsByteArrayAsync(cancel.Token);
                    if (!response.IsSuccessStatusCode)
                        failure = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                failure = e.Message;
            }
        }

        public string url { get; }
        public bool isDone { get { return task.IsCompleted; } }
        public string error { get { return isDone ? failure : null; } }
        public byte[] bytes { get { return isDone && data != null ? data : new byte[0]; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }

        // A placeholder texture named after the url, sized from the image header; null if the bytes are no image.
        public Texture2D texture
        {
            get
            {
                if (image == null && ImageSize(bytes, out int w, out int h))
                    image = new Texture2D(w, h) { name = url };
                return image;
            }
        }

        static bool ImageSize(byte[] b, out int w, out int h)
        {
            w = h = 0;
            if (b.Length > 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
            {
                w = b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19];
                h = b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23];
                return true;
            }
            if (b.Length > 10 && b[0] == 'G' && b[1] == 'I' && b[2] == 'F')
            {
                w = b[6] | b[7] << 8;
                h = b[8] | b[9] << 8;
                return true;
            }
            if (b.Length < 4 || b[0] != 0xFF || b[1] != 0xD8)
                return false;
            for (int i = 2; i + 9 < b.Length && b[i] == 0xFF; i += 2 + (b[i + 2] << 8 | b[i + 3]))
                if (b[i + 1] >= 0xC0 && b[i + 1] <= 0xCF && b[i + 1] != 0xC4 && b[i + 1] != 0xC8 && b[i + 1] != 0xCC)
                {
                    h = b[i + 5] << 8 | b[i + 6];
                    w = b[i + 7] << 8 | b[i + 8];
                    break;
                }
            return true;
        }

        // Blocks until the download finishes (Fetch never throws; HttpClient's timeout bounds it); used by coroutines waiting on it.
        internal bool WaitDone()
        {
            return task.Wait(client.Timeout + TimeSpan.FromSeconds(1));
        }

        public void Dispose()
        {
            cancel.Cancel();
        }
    }

    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }
    }
}

/*
 * Talks to the Ollama server at the OllamaUrl setting through its /api/chat call: Ask sends the
 * conversation so far as messages, with stream off, on a background thread so no frame waits.
 * Pump runs on the main thread every frame and hands each finished reply, or a failure, to Done.
 * JSON is written and read by hand: what is sent is escaped, and message.content is read back.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace WobblyLifePlus
{
    internal sealed class Chat
    {
        private static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(90) };
        private readonly string url;
        private readonly string model;
        /// <summary>
        /// Finished requests waiting for Pump: the reply, or null and the reason it failed.
        /// </summary>
        private readonly Queue<KeyValuePair<string, string>> finished = new Queue<KeyValuePair<string, string>>();
        /// <summary>
        /// Gets each reply on the main thread, or null when the server could not answer.
        /// </summary>
        public Action<string> Done;

        public Chat(string url, string model)
        {
            this.url = url.TrimEnd('/') + "/api/chat";
            this.model = model;
        }

        /// <summary>
        /// Each message is a role ("user" or "assistant") and its text, oldest first.
        /// </summary>
        public void Ask(List<KeyValuePair<string, string>> messages)
        {
            var body = new StringBuilder("{\"model\":\"").Append(Escape(model)).Append("\",\"stream\":false,\"messages\":[");
            for (int i = 0; i < messages.Count; i++)
                body.Append(i > 0 ? "," : "").Append("{\"role\":\"").Append(messages[i].Key)
                    .Append("\",\"content\":\"").Append(Escape(messages[i].Value)).Append("\"}");
            string json = body.Append("]}").ToString();
            Task.Run(() =>
            {
                string reply = null, error = null;
                try
                {
                    using (HttpResponseMessage r = http.PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json")).Result)
                    {
                        string text = r.Content.ReadAsStringAsync().Result;
                        if (!r.IsSuccessStatusCode) error = (int)r.StatusCode + " " + text;
                        else if ((reply = Content(text)) == null) error = "no message in " + text;
                    }
                }
                catch (Exception e) { error = (e.InnerException ?? e).Message; }
                lock (finished) finished.Enqueue(new KeyValuePair<string, string>(reply, error));
            });
        }

        public void Pump()
        {
            while (true)
            {
                KeyValuePair<string, string> f;
                lock (finished)
                {
                    if (finished.Count == 0) return;
                    f = finished.Dequeue();
                }
                if (f.Key == null) PhoneMod.Warn("Ollama at " + url + ": " + f.Value);
                if (Done != null) Done(f.Key);
            }
        }

        private static string Escape(string s)
        {
            var b = new StringBuilder();
            foreach (char c in s)
            {
                if (c == '"' || c == '\\') b.Append('\\').Append(c);
                else if (c == '\n') b.Append("\\n");
                else if (c == '\r') b.Append("\\r");
                else if (c == '\t') b.Append("\\t");
                else if (c < ' ') b.Append("\\u").Append(((int)c).ToString("x4"));
                else b.Append(c);
            }
            return b.ToString();
        }

        /// <summary>
        /// The text of message.content in a chat answer, unescaped, or null without one.
        /// </summary>
        private static string Content(string json)
        {
            int m = json.IndexOf("\"message\"", StringComparison.Ordinal);
            int k = m < 0 ? -1 : json.IndexOf("\"content\"", m, StringComparison.Ordinal);
            int q = k < 0 ? -1 : json.IndexOf('"', json.IndexOf(':', k + 9) + 1);
            if (q < 0) return null;
            var b = new StringBuilder();
            for (int i = q + 1; i < json.Length; i++)
            {
                char c = json[i];
                if (c == '"') return b.ToString();
                if (c != '\\' || ++i >= json.Length) { b.Append(c); continue; }
                switch (json[i])
                {
                    case 'n': b.Append('\n'); break;
                    case 'r': b.Append('\r'); break;
                    case 't': b.Append('\t'); break;
                    case 'b': b.Append('\b'); break;
                    case 'f': b.Append('\f'); break;
                    case 'u': b.Append((char)Convert.ToInt32(json.Substring(i + 1, 4), 16)); i += 4; break;
                    default: b.Append(json[i]); break;
                }
            }
            return null;
        }
    }
}

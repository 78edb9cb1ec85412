// Stand-in for the Ollama server: answers POST /api/chat on 127.0.0.1 in Ollama's shape (stream
// off), with a reply made from the last user message and the model's name.
//   dotnet run --project stubs/Ollama -- [PORT]     (11434 by default)
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace OllamaStandIn
{
    public static class Server
    {
        public static async Task Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 11434;
            Start(port);
            Console.WriteLine("Ollama stand-in listening on http://127.0.0.1:" + port);
            await Task.Delay(-1);
        }

        public static HttpListener Start(int port)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext c;
                    try { c = await listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    Handle(c);
                }
            });
            return listener;
        }

        static void Handle(HttpListenerContext c)
        {
            int status = 200;
            JsonObject answer;
            try
            {
                if (c.Request.HttpMethod != "POST" || c.Request.Url.AbsolutePath != "/api/chat") throw new FileNotFoundException("404 page not found");
                string body = new StreamReader(c.Request.InputStream, Encoding.UTF8).ReadToEnd();
                JsonNode request = JsonNode.Parse(body);
                // Any model name is accepted and a stream field is never read, so one object with
                // done set to true always comes back, whereas the real server streams unless
                // stream is false and answers a model it does not have with an error.
                string model = (string)request["model"] ?? throw new ArgumentException("model is required");
                string said = request["messages"]?.AsArray().LastOrDefault(m => (string)m["role"] == "user")?["content"]?.GetValue<string>()
                              ?? throw new ArgumentException("no user message");
                answer = new JsonObject
                {
                    ["model"] = model,
                    ["created_at"] = DateTime.UtcNow.ToString("o"),
                    ["message"] = new JsonObject { ["role"] = "assistant", ["content"] = Reply(model, said) },
                    ["done"] = true
                };
            }
            catch (Exception e)
            {
                status = e is FileNotFoundException ? 404 : 400;
                answer = new JsonObject { ["error"] = e.Message };
            }
            byte[] bytes = Encoding.UTF8.GetBytes(answer.ToJsonString());
            c.Response.StatusCode = status;
            c.Response.ContentType = "application/json; charset=utf-8";
            c.Response.OutputStream.Write(bytes, 0, bytes.Length);
            c.Response.Close();
        }

        /// <summary>The reply: the model names itself and answers what was said, word count and all.</summary>
        public static string Reply(string model, string said)
        {
            int words = said.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Length;
            return "This is " + model + ". You said \"" + said.Trim() + "\" (" + words + (words == 1 ? " word" : " words") + "). Tell me more!";
        }
    }
}

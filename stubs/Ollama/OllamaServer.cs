// A stand-in for the Ollama server, which can't be had on every machine. It is not Ollama
// and runs no language model: it serves POST /api/generate on http://localhost:11434/ for the
// models it is given, and computes each answer from the prompt that the form sends.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ollama
{
    public sealed class OllamaServer : IDisposable
    {
        public const string Address = "http://localhost:11434/";

        // Words too common to be keywords or to tie a sentence to a question.
        private static readonly HashSet<string> commonWords = new HashSet<string>
        {
            "about", "also", "been", "does", "each", "from", "have", "into", "legal", "must",
            "over", "should", "some", "such", "than", "that", "their", "them", "then", "there",
            "these", "they", "this", "what", "when", "where", "whether", "which", "will", "with",
            "would", "your"
        };

        private readonly HttpListener listener = new HttpListener();
        private readonly HashSet<string> models;

        public OllamaServer(IEnumerable<string> models)
        {
            this.models = new HashSet<string>(models);
            listener.Prefixes.Add(Address);
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    // The listener was closed.
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            int status = 200;
            object body;
            if (context.Request.HttpMethod != "POST" || context.Request.Url.AbsolutePath != "/api/generate")
            {
                status = 404;
                body = new { error = "not found" };
            }
            else
            {
                string text;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    text = reader.ReadToEnd();
                }
                JObject request = JObject.Parse(text);
                string model = (string)request["model"];
                if (!models.Contains(model))
                {
                    status = 404;
                    body = new { error = $"model \"{model}\" not found" };
                }
                else
                {
                    int limit = (int?)request["options"]?["num_predict"] ?? -1;
                    string response = CutToWords(Generate((string)request["prompt"]), limit);
                    body = new { model = model, response = response, done = true };
                }
            }

            byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        // Answers the form's three prompts; any other prompt is given back as it is.
        private static string Generate(string prompt)
        {
            Match answer = Regex.Match(prompt, @"LAW TEXT:\r?\n(.*)\r?\n\r?\nQUESTION: ([^\r\n]*)", RegexOptions.Singleline);
            if (answer.Success)
            {
                return AnswerFromLaw(answer.Groups[1].Value, answer.Groups[2].Value);
            }

            Match keywords = Regex.Match(prompt, @"^Extract [^\r\n]*keywords[^\r\n]*\r?\n(.*)$", RegexOptions.Singleline);
            if (keywords.Success)
            {
                return string.Join(", ", Words(keywords.Groups[1].Value).Take(7));
            }

            Match question = Regex.Match(prompt, @"^Question: ([^\r\n]*)", RegexOptions.Multiline);
            if (question.Success)
            {
                return Interpretations(question.Groups[1].Value);
            }

            return prompt;
        }

        // Three readings of the question, numbered as models often do.
        private static string Interpretations(string question)
        {
            string subject = string.Join(" ", Words(question));
            if (subject == "")
            {
                subject = question.Trim().TrimEnd('?');
            }
            return "1. The rights a person holds as to " + subject + "\n" +
                   "2) The duties the law sets as to " + subject + "\n" +
                   "3. The remedies open as to " + subject;
        }

        // The sentences of the law that share a word with the question, else its first sentence.
        private static string AnswerFromLaw(string law, string question)
        {
            var asked = new HashSet<string>(Words(question));
            var sentences = Regex.Split(law, @"(?<=[.!?])\s+|\r?\n")
                                 .Select(s => s.Trim())
                                 .Where(s => Regex.IsMatch(s, @"\w") && !s.StartsWith("SOURCE:"))
                                 .ToList();
            var matching = sentences.Where(s => Words(s).Any(asked.Contains)).ToList();
            if (matching.Count == 0)
            {
                matching = sentences.Take(1).ToList();
            }
            return string.Join(" ", matching);
        }

        // The distinct lower-cased words of more than three letters, common words left out.
        private static IEnumerable<string> Words(string text)
        {
            return Regex.Matches(text.ToLowerInvariant(), @"[\p{L}]+")
                        .Cast<Match>()
                        .Select(m => m.Value)
                        .Where(w => w.Length > 3 && !commonWords.Contains(w))
                        .Distinct();
        }

        // Keeps the first 'limit' words, as num_predict caps a model's answer; below 0, all.
        private static string CutToWords(string text, int limit)
        {
            if (limit < 0)
            {
                return text;
            }
            Match word = Regex.Matches(text, @"\S+").Cast<Match>().Skip(limit).FirstOrDefault();
            return word == null ? text : text.Substring(0, word.Index).TrimEnd();
        }
    }
}

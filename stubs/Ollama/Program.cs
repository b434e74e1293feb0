// Starts the Ollama stand-in (see OllamaServer.cs). Usage: Ollama.exe [MODEL ...]; it serves
// "mistral" when no model is named, and runs until it is stopped.
using System;
using System.Threading;

namespace Ollama
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            string[] models = args.Length > 0 ? args : new[] { "mistral" };
            var server = new OllamaServer(models);
            server.Start();
            Console.WriteLine("Ollama stand-in on " + OllamaServer.Address + " serving: " + string.Join(", ", models));
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

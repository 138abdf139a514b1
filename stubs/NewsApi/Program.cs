// Stand-in for the news site's REST server: starts it on the address given after --urls, or as
// the only argument (default http://127.0.0.1:5099), and runs until stopped.
namespace SelviMex.NewsApi
{
    static class Program
    {
        static void Main(string[] args)
        {
            int i = Array.IndexOf(args, "--urls");
            string url = i >= 0 && i + 1 < args.Length ? args[i + 1] : args.FirstOrDefault() ?? "http://127.0.0.1:5099";

            var app = NewsServer.Start(url);
            Console.WriteLine($"News server stand-in listening on {string.Join(", ", app.Urls)}");
            app.WaitForShutdown();
        }
    }
}

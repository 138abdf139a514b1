// Stand-in for the phone launching the Android head: starts the app, prints its first screen,
// then opens each command-line argument as an app link (a Shell route) and prints that screen.
using System;
using Xamarin.Forms;

namespace SelviMex.Host
{
    public static class Program
    {
        /// <summary>
        /// Arguments are Shell routes, e.g. "//NewsTab/HomePage", "ArticleDetailPage?id=…",
        /// "TagPage?TagId=…&amp;TagTitle=…", "SimpleContentPage?id=2697131", or "tab:TITLE" to tap
        /// a tab (e.g. "tab:AUTOHANDEL"). Exits with 1 when app code threw or a route did not open.
        /// </summary>
        public static int Main(string[] args)
        {
            var failed = false;
            HeadlessHost.Run(async () =>
            {
                var page = await HeadlessHost.ShowAsync(Application.Current.MainPage);
                Console.WriteLine(HeadlessHost.Render(page));
                if (args.Length > 0 && !(Application.Current.MainPage is Shell))
                {
                    Console.WriteLine("(This is the first start, which shows the introduction; routes open from the next start on.)");
                    return;
                }

                foreach (var route in args)
                {
                    Console.WriteLine($">> open {route}");
                    try
                    {
                        page = await HeadlessHost.OpenAsync(route);
                        Console.WriteLine(HeadlessHost.Render(page));
                    }
                    catch (Exception e)
                    {
                        failed = true;
                        Console.WriteLine($"(cannot open {route}: {e.Message})");
                    }
                }
            });
            return failed || HeadlessHost.Errors.Count > 0 ? 1 : 0;
        }
    }
}

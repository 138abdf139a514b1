using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using SelviMex.Host;
using SelviMex.NewsApi;
using Xamarin.Forms;
using Xunit;

// The app, its shell and its stores are one per process, as on the phone.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelviMex.Tests
{
    /// <summary>
    /// Runs tests on the headless host's main thread, on a fresh app data folder for this run.
    /// </summary>
    public static class TestApp
    {
        private static WebApplication server;

        [ModuleInitializer]
        internal static void UseFreshDataFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "selvimex-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
        }

        /// <summary>
        /// The news server is started here rather than by the host, so that Offline can stop it.
        /// </summary>
        [ModuleInitializer]
        internal static void StartNewsServer()
        {
            server = NewsServer.Start("http://127.0.0.1:0");
            Environment.SetEnvironmentVariable("SELVIMEX_API_URL", server.Urls.First().TrimEnd('/') + "/");
        }

        /// <summary>
        /// Runs body with the news server stopped, as on a phone without network, and starts it
        /// again at the same address afterwards, with its data as at first.
        /// </summary>
        public static async Task Offline(Func<Task> body)
        {
            var url = server.Urls.First();
            await server.StopAsync();
            try
            {
                await body();
            }
            finally
            {
                server = NewsServer.Start(url);
            }
        }

        /// <summary>
        /// Runs body on the main thread and fails the test on any exception that escaped app code
        /// meanwhile.
        /// </summary>
        public static void Run(Func<Task> body)
        {
            HeadlessHost.Start();
            var errorsBefore = HeadlessHost.Errors.Count;
            HeadlessHost.Run(body);
            if (HeadlessHost.Errors.Count > errorsBefore)
                throw new Exception("App code threw on the main thread.", HeadlessHost.Errors[errorsBefore]);
        }

        /// <summary>
        /// The tab shell as the main page (a new one when onboarding still shows), shown at route.
        /// </summary>
        public static async Task<Page> Open(string route)
        {
            if (!(Application.Current.MainPage is Shell))
                Application.Current.MainPage = new AppShell();
            return await HeadlessHost.OpenAsync(route);
        }

        /// <summary>
        /// The tab at route shown at its root, as a page another test pushed there is popped
        /// first.
        /// </summary>
        public static async Task<Page> OpenAtRoot(string route)
        {
            await Open(route);
            await Shell.Current.Navigation.PopToRootAsync(false);
            return await HeadlessHost.ShowAsync(Shell.Current);
        }
    }
}

// Stand-in for the phone and the Android head (MainActivity): initialises the Forms platform,
// registers the head's services, starts the app, and shows its pages as a renderer would.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MvvmHelpers;
using SelviMex.Firebase;
using SelviMex.NewsApi;
using SelviMex.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SelviMex.Host
{
    /// <summary>
    /// The app running headless: one main thread, the news server stand-in on 127.0.0.1 and
    /// the started App. Used by Program and by the tests.
    /// </summary>
    public static class HeadlessHost
    {
        /// <summary>
        /// How long WaitIdleAsync waits at most, and how long the app must stay quiet.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);
        private static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(200);

        private static readonly object startLock = new object();
        private static readonly object runLock = new object();
        private static MainThread mainThread;
        private static Page shownPage;

        /// <summary>
        /// Exceptions that escaped app code on the main thread, oldest first.
        /// </summary>
        public static IReadOnlyList<Exception> Errors => mainThread?.Errors ?? new List<Exception>();

        /// <summary>
        /// Sets up the platform, starts the news server (unless SELVIMEX_API_URL already names
        /// one) and creates and starts the App on the main thread; later calls do nothing.
        /// </summary>
        public static void Start()
        {
            lock (startLock)
            {
                if (mainThread != null)
                    return;

                if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("SELVIMEX_API_URL")))
                {
                    var server = NewsServer.Start("http://127.0.0.1:0");
                    Environment.SetEnvironmentVariable("SELVIMEX_API_URL", server.Urls.First().TrimEnd('/') + "/");
                }

                var thread = new MainThread();
                thread.Send(_ =>
                {
                    Device.PlatformServices = new PlatformServices(thread);
                    Device.Info = new PhoneInfo();
                    Device.SetIdiom(TargetIdiom.Phone);
                    DependencyService.Register<ISystemResourcesProvider, SystemResources>();
                    DependencyService.Register<IFirebaseAnalyticsService, FirebaseAnalyticsService>();
                    DependencyService.Register<IFirebaseNotificationsService, FirebaseNotificationsService>();

                    var app = new App();
                    Screen.HookScrollViews(app);
                    app.SendStart();
                }, null);
                mainThread = thread;
            }
        }

        /// <summary>
        /// Runs body on the main thread (starting the host first) and waits until it completes;
        /// calls from several threads take turns.
        /// </summary>
        public static void Run(Func<Task> body)
        {
            Start();
            if (Thread.CurrentThread == mainThread.Thread)
                throw new InvalidOperationException("Run waits for the main thread, so it cannot be called on it.");

            lock (runLock)
            {
                Task task = null;
                mainThread.Send(_ => task = body(), null);
                task.GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Shows page as the screen: for a Shell its current section's page (built from its
        /// ContentTemplate if needed, or the top of its navigation stack). The page gets
        /// Appearing (the one shown before gets Disappearing), is laid out on the phone's screen,
        /// and is returned once its loads are done.
        /// </summary>
        public static async Task<Page> ShowAsync(Page page)
        {
            var shown = page;
            if (page is Shell shell)
            {
                var content = shell.CurrentItem?.CurrentItem?.CurrentItem;
                if (content != null)
                    ((IShellContentController)content).GetOrCreateContent();
                shown = shell.CurrentPage;
            }

            var screen = new Rectangle(Point.Zero, PhoneInfo.Screen);
            Application.Current.MainPage.Layout(screen);
            if (shown != shownPage)
                (shownPage as IPageController)?.SendDisappearing();
            shownPage = shown;
            ((IPageController)shown).SendAppearing();
            shown.Layout(screen);

            await WaitIdleAsync(shown);
            return shown;
        }

        /// <summary>
        /// Opens route as an app link (Shell.Current.GoToAsync) and shows the page it leads to.
        /// "tab:TITLE" instead taps the tab or top tab of that title (e.g. "tab:AUTOHANDEL").
        /// </summary>
        public static async Task<Page> OpenAsync(string route)
        {
            var shell = Shell.Current ?? throw new InvalidOperationException("The main page is not a Shell, so routes cannot be opened.");
            if (route.StartsWith("tab:", StringComparison.Ordinal))
                await SelectTabAsync(shell, route.Substring(4));
            else
                await shell.GoToAsync(route);
            return await ShowAsync(shell);
        }

        /// <summary>
        /// Waits until the app has nothing queued on the main thread, no async void method
        /// running and page and its BindingContext are not busy, for a short quiet time; items
        /// views are realised meanwhile. Gives up after 30 seconds with a note on the console.
        /// </summary>
        public static async Task WaitIdleAsync(Page page)
        {
            var deadline = DateTime.UtcNow + Timeout;
            var quietSince = DateTime.UtcNow;
            while (true)
            {
                Screen.Realise(page);
                var now = DateTime.UtcNow;
                if (!mainThread.IsIdle || page.IsBusy || (page.BindingContext as BaseViewModel)?.IsBusy == true)
                    quietSince = now;
                else if (now - quietSince >= Quiet)
                    return;
                if (now > deadline)
                {
                    Console.Error.WriteLine($"[host] {page.GetType().Name} still busy after {Timeout.TotalSeconds} s");
                    return;
                }
                await Task.Delay(20);
            }
        }

        /// <summary>
        /// The screen as text: title, tabs and, in visual order, every visible label, button,
        /// switch, entry and image source, items numbered.
        /// </summary>
        public static string Render(Page page) => Screen.Render(page);

        /// <summary>
        /// The first element of type T under root (realised items included) that matches.
        /// </summary>
        public static T Find<T>(Element root, Func<T, bool> predicate) where T : Element =>
            Screen.Descendants(root).OfType<T>().FirstOrDefault(predicate);

        /// <summary>
        /// A top tab shows only at its section's root, so a page pushed there is popped first.
        /// </summary>
        private static async Task SelectTabAsync(Shell shell, string title)
        {
            foreach (var item in shell.Items)
                foreach (var section in item.Items)
                {
                    var content = section.Items.FirstOrDefault(c => string.Equals(c.Title, title, StringComparison.OrdinalIgnoreCase));
                    if (content == null && !string.Equals(section.Title, title, StringComparison.OrdinalIgnoreCase))
                        continue;
                    shell.CurrentItem = item;
                    item.CurrentItem = section;
                    if (content != null)
                    {
                        if (section.Stack.Count > 1)
                            await section.Navigation.PopToRootAsync(false);
                        section.CurrentItem = content;
                    }
                    return;
                }
            throw new ArgumentException($"No tab titled {title}.", nameof(title));
        }
    }
}

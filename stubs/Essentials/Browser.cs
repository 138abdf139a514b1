// Stand-in for Xamarin.Essentials' Browser: the phone's browser, which here prints the address it is handed.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Browser
    {
        /// <summary>
        /// Every address opened, oldest first.
        /// </summary>
        public static IList<string> Opened { get; } = new List<string>();

        public static Task OpenAsync(string uri)
        {
            Opened.Add(uri);
            Console.WriteLine($"[browser] {uri}");
            return Task.CompletedTask;
        }
    }
}

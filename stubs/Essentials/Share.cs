// Stand-in for Xamarin.Essentials' Share: the phone's share sheet, which here prints the request it is handed.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Share
    {
        /// <summary>
        /// Every request shared, oldest first.
        /// </summary>
        public static IList<ShareTextRequest> Requested { get; } = new List<ShareTextRequest>();

        public static Task RequestAsync(ShareTextRequest request)
        {
            Requested.Add(request);
            Console.WriteLine($"[share] title={request.Title} uri={request.Uri}");
            return Task.CompletedTask;
        }
    }
}

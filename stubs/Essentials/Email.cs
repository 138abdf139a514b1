// Stand-in for Xamarin.Essentials' Email: the phone's mail composer, which here prints the message it is handed.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Email
    {
        /// <summary>
        /// Every message composed, oldest first.
        /// </summary>
        public static IList<EmailMessage> Composed { get; } = new List<EmailMessage>();

        public static Task ComposeAsync(EmailMessage message)
        {
            Composed.Add(message);
            Console.WriteLine($"[mail] to={string.Join(",", message.To)} subject={message.Subject} body={message.Body}");
            return Task.CompletedTask;
        }
    }
}

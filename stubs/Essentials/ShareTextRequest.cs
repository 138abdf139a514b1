// Stand-in for Xamarin.Essentials' ShareTextRequest: a link handed to the share sheet.
namespace Xamarin.Essentials
{
    public class ShareTextRequest
    {
        public string Uri { get; set; }

        public string Title { get; set; }
    }
}

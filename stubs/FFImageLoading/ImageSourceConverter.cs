// Stand-in for FFImageLoading.Forms' ImageSourceConverter: turns "resource://", web and file strings into image sources.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    /// <summary>
    /// "resource://Name" gives a source that reads the embedded resource Name from whichever
    /// loaded assembly holds it (the logo is one of the app's); an http or https address gives a
    /// UriImageSource; anything else is a file name.
    /// </summary>
    public class ImageSourceConverter : TypeConverter
    {
        private const string ResourcePrefix = "resource://";

        public override object ConvertFromInvariantString(string value)
        {
            if (value == null)
                return null;

            if (value.StartsWith(ResourcePrefix, StringComparison.Ordinal))
                return new EmbeddedResourceImageSource(value.Substring(ResourcePrefix.Length));

            if (Uri.TryCreate(value, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                return ImageSource.FromUri(uri);

            return ImageSource.FromFile(value);
        }

        /// <summary>
        /// A stream source over an embedded resource; ToString gives its "resource://" address.
        /// </summary>
        private class EmbeddedResourceImageSource : StreamImageSource
        {
            private readonly string name;

            public EmbeddedResourceImageSource(string name)
            {
                this.name = name;
                Stream = token => Task.FromResult(Open(name));
            }

            /// <summary>
            /// Null when no loaded assembly holds the resource, so the picture stays blank.
            /// </summary>
            private static Stream Open(string name)
            {
                var assembly = AppDomain.CurrentDomain.GetAssemblies()
                    .Where(a => !a.IsDynamic)
                    .FirstOrDefault(a => a.GetManifestResourceNames().Contains(name));
                return assembly?.GetManifestResourceStream(name);
            }

            public override string ToString() => ResourcePrefix + name;
        }
    }
}

namespace SelviMex
{
#pragma warning disable CS1591
    /// <summary>
    /// Static settings, read-only after type initialization.
    /// </summary>
    public static class Settings
    {
        // Application Name
        public static string WebsiteName { get; } = "SelviMex";

        // Database name
        public static string DatabaseName { get; } = "SyleRelBlankData.db";

        // Contact Email Id
        public static string ContactEmail { get; } = "kontakt@dealer-news.example";

        // REST server of the news site; SELVIMEX_API_URL points the app at another one, such as
        // the stand-in on 127.0.0.1. The address ends with a slash, as request paths are relative.
        public static string RestApiBaseUrl { get; } = System.Environment.GetEnvironmentVariable("SELVIMEX_API_URL") ?? "https://api.dealer-news.example/";

        /// <summary>
        /// Page ids are kept as strings, not numbers.
        /// </summary>
        public static string PageIdImpress { get; } = "2697131";
        public static string PageIdGtc { get; } = "2697132";
        public static string PageIdPrivacy { get; } = "2697133";

        /// <summary>
        /// Expression-bodied, so each access builds a new string; the interpolation has no
        /// placeholders, so the value never changes. Image paths are presumably appended to these
        /// bases.
        /// </summary>
        public static string ImageTeaserBaseUrl => $"https://images.example/magazine/thumb_360x203";
        public static string ImageDetailBaseUrl => $"https://images.example/magazine/thumb_750x422";
        public static string BaseMediaUrl => $"https://media1.dealer-news.example";
    }
}

using System;
using System.Collections.Generic;
using MvvmHelpers;
using Newtonsoft.Json;

namespace SelviMex.Models
{
    /// <summary>
    /// A news article as the REST service delivers it, in lists (teaser fields) and on the article
    /// page (body, gallery, downloads, paragraphs, related articles, comments, rating). IsFavorite,
    /// IsRated, HasRating and StarRating change while the article page shows them, so they notify.
    /// </summary>
    public class Article : ObservableObject
    {
        /// <summary>
        /// Teaser texts and tag labels are cut to these lengths in the lists.
        /// </summary>
        const int TeaserLength = 150;
        const int TagLabelLength = 30;

        public int Id { get; set; }
        /// <summary>
        /// "advArticle" marks a sponsored article.
        /// </summary>
        public string Type { get; set; }
        public string Title { get; set; }
        public string TeaserTitle { get; set; }
        public string Kicker { get; set; }
        public string Teaser { get; set; }
        public string NavigationTitle { get; set; }
        public DateTime OnlineDate { get; set; }
        public string ImageUrl { get; set; }
        public string TeaserImageUrl { get; set; }
        public ImageSet Image { get; set; }
        public string Weburl { get; set; }
        public int TagId { get; set; }
        public string TagTitle { get; set; }
        public bool HasTag { get; set; }
        /// <summary>
        /// "1" when the article has a gallery, "0" when not.
        /// </summary>
        public string HasGallery { get; set; }
        public List<ArticleHtmlText> Text { get; set; } = new List<ArticleHtmlText>();
        public Gallery Gallery { get; set; }
        public string TitleDownload { get; set; }
        public List<Download> Downloads { get; set; } = new List<Download>();
        public List<ArticleParagraph> Paragraphs { get; set; } = new List<ArticleParagraph>();
        public List<Article> ArticlesByTag { get; set; } = new List<Article>();
        public int CommentCount { get; set; }
        public List<Comment> Comments { get; set; } = new List<Comment>();

        [JsonIgnore]
        public string TruncatedTeaser => Truncate(Teaser, TeaserLength);

        [JsonIgnore]
        public string TruncatedTagLabel => Truncate(TagTitle, TagLabelLength);

        StarRating starRating = new StarRating();
        public StarRating StarRating
        {
            get => starRating;
            set => SetProperty(ref starRating, value);
        }

        bool hasRating;
        public bool HasRating
        {
            get => hasRating;
            set => SetProperty(ref hasRating, value);
        }

        bool isRated;
        [JsonIgnore]
        public bool IsRated
        {
            get => isRated;
            set => SetProperty(ref isRated, value);
        }

        bool isFavorite;
        [JsonIgnore]
        public bool IsFavorite
        {
            get => isFavorite;
            set => SetProperty(ref isFavorite, value);
        }

        static string Truncate(string text, int length)
        {
            if (text == null || text.Length <= length)
                return text;
            return text.Substring(0, length).TrimEnd() + "...";
        }
    }
}

/*
 * Holds the article id that Xamarin.Forms Shell navigation passes in through the "id" query
 * parameter.
 */
using SelviMex.Models;
using MvvmHelpers;
using MvvmHelpers.Commands;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace SelviMex.ViewModels
{
    [QueryProperty(nameof(ArticleId), "id")]
    public class ArticleDetailViewModel : ViewModelBase
    {
        public string ArticleId { get; set; }
    }
}

/*
 * Exposes an article collection and refresh, add and remove command properties; the constructor
 * sets only the page title.
 */
using SelviMex.Models;
using SelviMex.Services;
using MvvmHelpers;
using MvvmHelpers.Commands;
using Xamarin.Forms;

namespace SelviMex.ViewModels
{
    public class ArticleViewModel : ViewModelBase
    {
        public ObservableRangeCollection<Article> Articles { get; set; }

        public AsyncCommand RefreshCommand { get; }
        public AsyncCommand AddCommand { get; }
        public AsyncCommand<Article> RemoveCommand { get; }

        public ArticleViewModel()
        {
            Title = "Homepage";
        }
    }
}

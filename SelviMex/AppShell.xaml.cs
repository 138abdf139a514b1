/*
 * Sets up the app's Shell navigation by registering string routes to page types and adding one tab
 * per article rubric to the XAML-defined newstab. Each tab builds its rubric's overview page only
 * when the tab is needed.
 */
namespace SelviMex
{
    using System;
    using System.Collections.Generic;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    public partial class AppShell : Xamarin.Forms.Shell
    {
        
        public AppShell()
        {
            Routing.RegisterRoute("onboardingpage", typeof(Views.OnboardingPage));
            this.InitializeComponent();
            Routing.RegisterRoute("GalleryDetailPage", typeof(Views.GalleryDetailPage));
            Routing.RegisterRoute("ArticleDetailPage", typeof(Views.ArticleDetailPage));
            Routing.RegisterRoute("SliderItemPage", typeof(Views.SliderItemPage));
            Routing.RegisterRoute("TagPage", typeof(Views.TagPage));
            Routing.RegisterRoute("StoredFavoritesPage", typeof(Views.StoredFavoritesPage));
            Routing.RegisterRoute("SearchPage", typeof(Views.SearchPage));
            Routing.RegisterRoute("SimpleContentPage", typeof(Views.SimpleContentPage));
            Routing.RegisterRoute("HomePage", typeof(Views.HomePage));
            // The order of the returned list sets the tab order, and an empty list adds no tabs.
            List<Models.ArticleRubric> rubriken = Services.ArticleRubricService.getArticleRubrics();
            Shell.SetNavBarHasShadow(this, false);
            foreach (Models.ArticleRubric rubrik in rubriken)
            {
                // The "as" cast yields a null Style if "BaseStyle" is missing or is not a Style.
                var allRubricTabContent = new ShellContent
                {
                    Title = rubrik.Title.ToUpper(),
                    Style = Resources["BaseStyle"] as Style,
                }; 
                // Each loop pass captures its own rubrik, so every tab's page receives its own Id.
                allRubricTabContent.ContentTemplate = new DataTemplate(()=> new Views.ArticlesOverviewPage(rubrik.Id));
                // newstab exists only after InitializeComponent has run above.
                newstab.Items.Add(allRubricTabContent);
            }
        }
    }
}

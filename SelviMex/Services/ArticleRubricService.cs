/*
 * Holds a fixed, in-memory table of article rubrics and looks rubrics up by id. Each rubric pairs
 * a numeric id with a display title and a lowercase config key. Nothing here loads or changes the
 * table at run time, and both methods read the same static list.
 */
using SelviMex.Models;
using System;
using System.Collections.Generic;

namespace SelviMex.Services
{
    public static class ArticleRubricService
    {
        /// <summary>
        /// The order here is the order getArticleRubrics hands out, not id order: for example
        /// 2697102 comes before 2697101.
        /// </summary>
        private static readonly List<ArticleRubric> rubrics = new List<ArticleRubric>
        {
            new ArticleRubric {Id = 2697100, Title = "Autohandel", ConfigTitle = "autohandel"},
            new ArticleRubric {Id = 2697102, Title = "Werkstatt", ConfigTitle = "werkstatt"},
            new ArticleRubric {Id = 2697101, Title = "Autohersteller", ConfigTitle = "autohersteller"},
            new ArticleRubric {Id = 2697103, Title = "GW-TRENDS", ConfigTitle = "gw_trends"},
            new ArticleRubric {Id = 2697106, Title = "Politik", ConfigTitle = "politik"},
            new ArticleRubric {Id = 2697158, Title = "Fahrberichte", ConfigTitle = "fahrberichte"},
            new ArticleRubric {Id = 2697107, Title = "SchadenBusiness", ConfigTitle = "schadenbusiness"},
            new ArticleRubric {Id = 2697110, Title = "SteuerLuchs", ConfigTitle = "steuerluchs"},
            new ArticleRubric {Id = 2697112, Title = "Urteile", ConfigTitle = "urteile"},
            new ArticleRubric {Id = 2697108, Title = "HB ohne Filter", ConfigTitle = "hb_ohnefilter"}
        };

        public static ArticleRubric getArticleRubric(int id)
        {
            // Returns null when no rubric has the id, for example getArticleRubric(1).
            return rubrics.Find(x => x.Id.Equals(id));
        }

        public static List<ArticleRubric> getArticleRubrics()
        {
            // Hands out the shared list itself, so adding or removing entries through it changes
            // what every later lookup sees.
            return rubrics;
        }
    }
}

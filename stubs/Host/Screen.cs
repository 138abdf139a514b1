// Stand-in for the Android head's renderers: realises what a renderer would build (the items of
// CollectionView and CarouselView, their headers and footers), answers scroll requests, and draws
// a page as lines of text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using FFImageLoading.Forms;
using LabelHtml.Forms.Plugin.Abstractions;
using Syncfusion.SfRating.XForms;
using Xamarin.Forms;

namespace SelviMex.Host
{
    /// <summary>
    /// Builds and draws a headless copy of what the Android renderers would show. Realise walks an
    /// element tree, creates a view for each item of every items view and hooks every scroll view
    /// once; HookScrollViews also hooks the scroll views added later. The item views are kept per
    /// items view and are reused while an item in ItemsSource is still Equals to one already shown,
    /// so bindings on kept views survive a refresh. Render prints the page title, the Shell tab
    /// bars and a back marker, then one indented line for each visible element. Render reads only
    /// the item views that Realise built, so an items view that has not been realised prints its
    /// empty view.
    /// </summary>
    internal static class Screen
    {
        /// <summary>
        /// The item views built for each items view, in item order, kept while their item stays.
        /// </summary>
        private static readonly ConditionalWeakTable<ItemsView, List<KeyValuePair<object, View>>> itemViews =
            new ConditionalWeakTable<ItemsView, List<KeyValuePair<object, View>>>();

        private static readonly ConditionalWeakTable<ScrollView, object> scrollViews =
            new ConditionalWeakTable<ScrollView, object>();

        /// <summary>
        /// Brings every items view under element up to date with its ItemsSource and hooks every
        /// scroll view, as the renderers do when the screen is drawn.
        /// </summary>
        public static void Realise(Element element)
        {
            if (element is ItemsView itemsView)
                RealiseItems(itemsView);
            else if (element is ScrollView scrollView)
                Hook(scrollView);
            foreach (var child in Children(element).ToList())
                Realise(child);
        }

        /// <summary>
        /// Root and every element below it that a renderer would draw, visible or not, with the
        /// views' gesture recognizers.
        /// </summary>
        public static IEnumerable<Element> Descendants(Element root)
        {
            yield return root;
            if (root is View view)
                foreach (var recognizer in view.GestureRecognizers.OfType<Element>())
                    yield return recognizer;
            foreach (var child in Children(root))
                foreach (var element in Descendants(child))
                    yield return element;
        }

        public static string Render(Page page)
        {
            var text = new StringBuilder();
            // With a title view the navigation bar shows that view (drawn below) instead of Title.
            var title = Shell.GetTitleView(page) == null && !string.IsNullOrEmpty(page.Title) ? ": " + page.Title : "";
            text.AppendLine($"== {page.GetType().Name}{title} ==");
            if (page.Parent is BaseShellItem || page.Parent is Shell)
                RenderShell(Shell.Current, page, text);
            RenderElement(page, 0, text);
            return text.ToString();
        }

        private static IEnumerable<Element> Children(Element element)
        {
            if (element is Page page && Shell.GetTitleView(page) is View titleView)
                yield return titleView;

            IEnumerable<Element> children;
            switch (element)
            {
                case ItemsView itemsView:
                    children = ItemsChildren(itemsView);
                    break;
                case SwipeView swipeView:
                    children = new[] { swipeView.Content };
                    break;
                case Grid grid:
                    children = grid.Children.OrderBy(Grid.GetRow).ThenBy(Grid.GetColumn);
                    break;
                default:
                    children = ((IElementController)element).LogicalChildren;
                    break;
            }
            foreach (var child in children)
                if (child != null)
                    yield return child;
        }

        private static IEnumerable<Element> ItemsChildren(ItemsView itemsView)
        {
            if (itemsView is StructuredItemsView structured && structured.Header is View header)
                yield return header;
            if (itemViews.TryGetValue(itemsView, out var items) && items.Count > 0)
                foreach (var item in items)
                    yield return item.Value;
            else if (itemsView.EmptyView is View emptyView)
                yield return emptyView;
            if (itemsView is StructuredItemsView withFooter && withFooter.Footer is View footer)
                yield return footer;
        }

        /// <summary>
        /// Builds a view for each new item from ItemTemplate (or the selector's choice) with the
        /// item as its BindingContext and the items view as its parent; drops the views of items
        /// that left. Header, footer and empty view get the items view as parent too. A carousel
        /// shows its first item when it has none.
        /// </summary>
        private static void RealiseItems(ItemsView itemsView)
        {
            var structured = itemsView as StructuredItemsView;
            foreach (var view in new[] { structured?.Header, structured?.Footer, itemsView.EmptyView }.OfType<View>())
                if (view.Parent == null)
                    itemsView.AddLogicalChild(view);

            var views = itemViews.GetOrCreateValue(itemsView);
            var old = views.ToList();
            views.Clear();
            // Builds a view for every item at once, unlike Android's CollectionView and
            // CarouselView, which create views only for the items scrolled into sight and recycle
            // them.
            foreach (var item in itemsView.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>())
            {
                var index = old.FindIndex(entry => Equals(entry.Key, item));
                if (index >= 0)
                {
                    views.Add(old[index]);
                    old.RemoveAt(index);
                    continue;
                }

                var template = itemsView.ItemTemplate;
                if (template is DataTemplateSelector selector)
                    template = selector.SelectTemplate(item, itemsView);
                var view = template?.CreateContent() as View ?? new Label { Text = item?.ToString() };
                view.BindingContext = item;
                itemsView.AddLogicalChild(view);
                views.Add(new KeyValuePair<object, View>(item, view));
            }
            foreach (var entry in old)
                itemsView.RemoveLogicalChild(entry.Value);

            if (itemsView is CarouselView carousel && carousel.CurrentItem == null && views.Count > 0)
                carousel.CurrentItem = views[Math.Min(Math.Max(carousel.Position, 0), views.Count - 1)].Key;
        }

        /// <summary>
        /// Hooks every scroll view added under app from now on, so a scroll requested before the
        /// screen is drawn still completes.
        /// </summary>
        public static void HookScrollViews(Application app)
        {
            app.DescendantAdded += (sender, e) =>
            {
                if (e.Element is ScrollView scrollView)
                    Hook(scrollView);
            };
        }

        private static void Hook(ScrollView scrollView)
        {
            if (scrollViews.TryGetValue(scrollView, out _))
                return;
            scrollViews.Add(scrollView, null);
            scrollView.ScrollToRequested += OnScrollToRequested;
        }

        /// <summary>
        /// Scrolls at once and reports the scroll finished, so ScrollToAsync completes.
        /// </summary>
        private static void OnScrollToRequested(object sender, ScrollToRequestedEventArgs e)
        {
            var scrollView = (ScrollView)sender;
            IScrollViewController controller = scrollView;
            var position = e.Mode == ScrollToMode.Element
                ? controller.GetScrollPositionForElement((VisualElement)e.Element, e.Position)
                : new Point(e.ScrollX, e.ScrollY);
            // Jumps straight to the position and ignores e.ShouldAnimate, unlike the Android
            // scroll view renderer, which animates the scroll when asked to.
            controller.SetScrolledPosition(position.X, position.Y);
            controller.SendScrollFinished();
        }

        private static void RenderShell(Shell shell, Page page, StringBuilder text)
        {
            if (shell?.CurrentItem == null || shell.Navigation.ModalStack.Contains(page))
                return;
            var section = shell.CurrentItem.CurrentItem;
            if (shell.CurrentItem.Items.Count > 1)
                text.AppendLine("tabs: " + string.Join(" | ", shell.CurrentItem.Items.Select(s => s == section ? $"*{s.Title}*" : s.Title)));
            if (section != null && section.Items.Count > 1 && section.Stack.Count <= 1)
                text.AppendLine("top tabs: " + string.Join(" | ", section.Items.Select(c => c == section.CurrentItem ? $"*{c.Title}*" : c.Title)));
            if (section != null && section.Stack.Count > 1 && section.Stack.Last() == page)
                text.AppendLine("[< back]");
        }

        private static void RenderElement(Element element, int depth, StringBuilder text)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;

            var line = Describe(element);
            if (!string.IsNullOrWhiteSpace(line))
                text.Append(' ', depth * 2).AppendLine(line);

            if (element is ItemsView itemsView)
            {
                RenderItems(itemsView, depth, text);
                return;
            }
            foreach (var child in Children(element))
                RenderElement(child, depth, text);
        }

        private static void RenderItems(ItemsView itemsView, int depth, StringBuilder text)
        {
            var structured = itemsView as StructuredItemsView;
            if (structured?.Header is View header)
                RenderElement(header, depth, text);

            itemViews.TryGetValue(itemsView, out var items);
            if (items == null || items.Count == 0)
            {
                if (itemsView.EmptyView is View emptyView)
                    RenderElement(emptyView, depth, text);
                else if (itemsView.EmptyView != null)
                    text.Append(' ', depth * 2).AppendLine(itemsView.EmptyView.ToString());
            }
            else
            {
                for (var i = 0; i < items.Count; i++)
                {
                    var current = itemsView is CarouselView carousel && Equals(carousel.CurrentItem, items[i].Key) ? " (shown)" : "";
                    text.Append(' ', depth * 2).AppendLine($"-- item {i + 1} of {items.Count}{current} --");
                    RenderElement(items[i].Value, depth + 1, text);
                }
            }

            if (structured?.Footer is View footer)
                RenderElement(footer, depth, text);
        }

        /// <summary>
        /// One line for what the reader sees of this element itself, or null.
        /// </summary>
        private static string Describe(Element element)
        {
            switch (element)
            {
                case Label label:
                    var labelText = label.FormattedText != null
                        ? string.Concat(label.FormattedText.Spans.Select(s => s.Text))
                        : label.Text;
                    return label.TextType == TextType.Html || label is HtmlLabel ? PlainText(labelText) : labelText?.Trim();
                case Button button:
                    return $"[Button: {button.Text}]";
                case ImageButton imageButton:
                    return $"[ImageButton: {Describe(imageButton.Source)}]";
                case Image image when image.Source != null:
                    return $"[Image: {Describe(image.Source)}]";
                case CachedImage cachedImage when cachedImage.Source != null:
                    return $"[Image: {Describe(cachedImage.Source)}]";
                case Switch toggle:
                    return toggle.IsToggled ? "[Switch on]" : "[Switch off]";
                case CheckBox checkBox:
                    return checkBox.IsChecked ? "[CheckBox on]" : "[CheckBox off]";
                case InputView input:
                    var placeholder = (input as Entry)?.Placeholder ?? (input as Editor)?.Placeholder ?? (input as SearchBar)?.Placeholder;
                    return $"[{input.GetType().Name}: {(string.IsNullOrEmpty(input.Text) ? $"({placeholder})" : input.Text)}]";
                case ActivityIndicator indicator when indicator.IsRunning:
                    return "[loading]";
                case IndicatorView indicatorView when indicatorView.Count > 0:
                    return $"[Indicator: {indicatorView.Position + 1} of {indicatorView.Count}]";
                case WebView webView:
                    return webView.Source is HtmlWebViewSource html ? $"[Web: {PlainText(html.Html) ?? Embedded(html.Html)}]" : $"[Web: {(webView.Source as UrlWebViewSource)?.Url}]";
                case SfRating rating:
                    return $"[Rating: {rating.Value} of {rating.ItemCount}{(rating.ReadOnly ? ", read-only" : "")}]"
                        + (rating.LicenseNotice != null ? $" {rating.LicenseNotice}" : "");
                default:
                    return null;
            }
        }

        private static string Describe(ImageSource source)
        {
            switch (source)
            {
                case null:
                    return "none";
                case UriImageSource uri:
                    return uri.Uri?.ToString();
                case FileImageSource file:
                    return file.File;
                case FontImageSource font:
                    return $"font {font.FontFamily} U+{string.Join(" U+", (font.Glyph ?? "").Select(c => ((int)c).ToString("X4")))}";
                default:
                    return source.GetType() == typeof(StreamImageSource) ? "stream" : source.ToString();
            }
        }

        /// <summary>
        /// What an HTML fragment without text embeds, e.g. "iframe https://…".
        /// </summary>
        private static string Embedded(string html) =>
            string.Join(", ", Regex.Matches(html, @"<(iframe|img|video)\b[^>]*\bsrc=""([^""]*)""", RegexOptions.IgnoreCase)
                .Select(m => m.Groups[1].Value + " " + m.Groups[2].Value));

        /// <summary>
        /// The text a reader sees of an HTML fragment: tags dropped, entities decoded, white
        /// space collapsed; paragraphs and line breaks become " / ".
        /// </summary>
        private static string PlainText(string html)
        {
            if (string.IsNullOrEmpty(html))
                return null;
            html = Regex.Replace(html, @"<(style|script|head|header)\b.*?</\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            html = Regex.Replace(html, @"<br\s*/?>|</p>|</li>|</h\d>", " / ", RegexOptions.IgnoreCase);
            var text = WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", ""));
            text = Regex.Replace(text, @"\s+", " ").Trim();
            text = Regex.Replace(text, @"^(\s*/\s*)+|(\s*/\s*)+$", "").Trim();
            return text.Length == 0 ? null : text;
        }
    }
}

/*
 * Drives an Application's pages without a device. The pages on the screen are the main page, or
 * the top modal page, plus the master, detail or current child of each container under it.
 * Refresh, which is set as UiThread.AfterWork, first prepares pages and popups it has not seen
 * before. It then compares the page list with the previous one and sends Disappearing to pages
 * that are gone (innermost first) and Appearing to pages that were added. While paused, it only
 * prepares. Find, Tap, Type, Pick and Row search Elements, which is narrowed to the top popup
 * whenever one is open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xam.Plugin.WebView.Abstractions;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// What the Android renderers did for the app's pages: it sends Appearing and Disappearing as
    /// pages come and go, answers dialogs when told, renders web views, and draws the screen as
    /// text.
    /// </summary>
    public class Screen
    {
        private static readonly object subscriber = new object();
        private readonly Application application;
        private List<Page> shown = new List<Page>();
        private bool paused;

        /// <summary>
        /// The pages already made ready for the screen: enabled, named, web views rendered.
        /// </summary>
        private readonly System.Runtime.CompilerServices.ConditionalWeakTable<Page, object> prepared = new System.Runtime.CompilerServices.ConditionalWeakTable<Page, object>();

        public Screen(Application application)
        {
            this.application = application;
            UiThread.AfterWork = Refresh;
            MessagingCenter.Unsubscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(subscriber, Page.PromptSignalName);
            // Alerts, action sheets and prompts open no native dialog as the Android platform
            // would. Each one is queued in Dialogs and printed, and its task stays pending until
            // Answer sets a result.
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, dialog) =>
            {
                Dialogs.Add(dialog);
                Console.WriteLine("ALERT: " + dialog.Title + " | " + dialog.Message + " [" + dialog.Accept + (dialog.Cancel == null ? "" : "/" + dialog.Cancel) + "]");
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (page, dialog) =>
            {
                Dialogs.Add(dialog);
                Console.WriteLine("SHEET: " + dialog.Title + " [" + string.Join(" / ", dialog.Buttons) + (dialog.Cancel == null ? "" : " / " + dialog.Cancel) + "]");
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(subscriber, Page.PromptSignalName, (page, dialog) =>
            {
                Dialogs.Add(dialog);
                Console.WriteLine("PROMPT: " + dialog.Title + " | " + dialog.Message);
            });
            global::Android.App.Instrumentation.TextInput = text => UiThread.Current.Post(_ =>
            {
                if (Focused != null && Elements().Contains(Focused))
                {
                    Focused.Text += text;
                }
                else
                {
                    Console.WriteLine("KEYS: " + text);
                }
            }, null);
        }

        /// <summary>
        /// The dialogs open now, oldest first.
        /// </summary>
        public List<object> Dialogs { get; } = new List<object>();

        /// <summary>
        /// The input the user last put the cursor in.
        /// </summary>
        public InputView Focused { get; set; }

        public Page Root
        {
            get
            {
                var main = application.MainPage;
                return main == null ? null : main.Navigation.ModalStack.LastOrDefault() ?? main;
            }
        }

        /// <summary>
        /// The pages on the screen, outermost first.
        /// </summary>
        public List<Page> Pages()
        {
            var pages = new List<Page>();
            AddVisible(Root, pages);
            return pages;
        }

        private static void AddVisible(Page page, List<Page> pages)
        {
            if (page == null)
            {
                return;
            }
            pages.Add(page);
            if (page is MasterDetailPage masterDetail)
            {
                AddVisible(masterDetail.Master, pages);
                AddVisible(masterDetail.Detail, pages);
            }
            else if (page is IPageContainer<Page> container)
            {
                AddVisible(container.CurrentPage, pages);
            }
        }

        /// <summary>
        /// Brings the pages' lifecycle up to date with what is on the screen.
        /// </summary>
        public void Refresh()
        {
            var now = Pages();
            foreach (var page in now.Concat(PopupNavigation.Instance.PopupStack).Where(p => !prepared.TryGetValue(p, out _)))
            {
                prepared.Add(page, null);
                page.IsPlatformEnabled = true;
                NameElements(page);
                foreach (var webView in Descendants(page).OfType<FormsWebView>().Where(w => w.Renderer == null))
                {
                    webView.Renderer = new WebViewRenderer(webView);
                }
            }
            if (paused)
            {
                return;
            }
            var gone = shown.Where(p => !now.Contains(p)).Reverse().ToList();
            var added = now.Where(p => !shown.Contains(p)).ToList();
            shown = now;
            foreach (var page in gone)
            {
                page.SendDisappearing();
            }
            foreach (var page in added)
            {
                page.SendAppearing();
            }
        }

        /// <summary>
        /// Another window covers the app: the pages on the screen disappear until it resumes.
        /// </summary>
        public void Pause()
        {
            paused = true;
            foreach (var page in shown.AsEnumerable().Reverse())
            {
                page.SendDisappearing();
            }
        }

        public void Resume()
        {
            paused = false;
            shown = new List<Page>();
            Refresh();
        }

        /// <summary>
        /// The page in the web view on the screen, in the top popup first.
        /// </summary>
        public WebViewRenderer WebPage()
        {
            var pages = PopupNavigation.Instance.PopupStack.Cast<Page>().Reverse().Concat(Pages().AsEnumerable().Reverse());
            return pages.SelectMany(Descendants).OfType<FormsWebView>().Select(w => w.Renderer).OfType<WebViewRenderer>().FirstOrDefault()
                ?? throw new InvalidOperationException("No web page is open");
        }

        /// <summary>
        /// Gives each element its x:Name as StyleId, as compiled XAML does, for pages loaded at run
        /// time too.
        /// </summary>
        private static void NameElements(Page page)
        {
            var scope = NameScope.GetNameScope(page);
            var names = scope == null ? null : typeof(NameScope).GetField("_names", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                ?.GetValue(scope) as Dictionary<string, object>;
            foreach (var name in names ?? new Dictionary<string, object>())
            {
                if (name.Value is Element element && string.IsNullOrEmpty(element.StyleId))
                {
                    element.StyleId = name.Key;
                }
            }
        }

        public static IEnumerable<Element> Descendants(Element element)
        {
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                yield return child;
                foreach (var descendant in Descendants(child))
                {
                    yield return descendant;
                }
            }
        }

        /// <summary>
        /// What the user can reach: the top popup's elements, else those of the pages on the
        /// screen (the innermost page first) and their toolbar items.
        /// </summary>
        public List<Element> Elements()
        {
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            var pages = popup != null ? new List<Page> { popup } : Pages().AsEnumerable().Reverse().ToList();
            var elements = new List<Element>();
            foreach (var page in pages)
            {
                elements.AddRange(page.ToolbarItems);
                if (!(page is MasterDetailPage) && !(page is IPageContainer<Page>))
                {
                    elements.AddRange(Descendants(page).Where(IsShown));
                }
            }
            foreach (var list in elements.OfType<ListView>().ToList())
            {
                var rows = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                for (var i = 0; i < rows.Count; i++)
                {
                    if (rows[i] is ViewCell cell && cell.View != null)
                    {
                        elements.AddRange(new[] { cell.View }.Concat(Descendants(cell.View)).Where(IsShownIn(cell.View)));
                    }
                }
            }
            return elements;
        }

        private static bool IsShown(Element element)
        {
            for (var e = element; e != null && !(e is Page); e = e.Parent)
            {
                if (e is VisualElement visual && !visual.IsVisible)
                {
                    return false;
                }
            }
            return true;
        }

        public Element Find(string nameOrText)
        {
            return Find(nameOrText, e => true);
        }

        /// <summary>
        /// The first element that fits, by x:Name, then text, then picture, then type.
        /// </summary>
        public Element Find(string nameOrText, Func<Element, bool> fits)
        {
            var elements = Elements().Where(fits).ToList();
            return elements.FirstOrDefault(e => e.StyleId == nameOrText)
                ?? elements.FirstOrDefault(e => TextOf(e) == nameOrText)
                ?? elements.FirstOrDefault(e => ImageOf(e) == nameOrText)
                ?? ByType(elements, nameOrText)
                ?? throw new InvalidOperationException("Nothing on the screen is named or reads \"" + nameOrText + "\"");
        }

        private static bool TakesTaps(Element element)
        {
            if (element is Button || element is ImageButton || element is ToolbarItem || element is InputView)
            {
                return true;
            }
            for (var e = element as View; e != null; e = e.Parent as View)
            {
                if (e.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// An unnamed element by its type and place among those of its type, as Switch or Entry[2].
        /// </summary>
        private static Element ByType(List<Element> elements, string typeAndIndex)
        {
            var parts = typeAndIndex.TrimEnd(']').Split('[');
            int index = 0;
            if (parts.Length > 2 || (parts.Length == 2 && !int.TryParse(parts[1], out index)))
            {
                return null;
            }
            return elements.Where(e => e.GetType().Name == parts[0]).Skip(index).FirstOrDefault();
        }

        public T Find<T>(string name) where T : Element
        {
            return Find(name) as T ?? throw new InvalidOperationException("\"" + name + "\" is no " + typeof(T).Name);
        }

        /// <summary>
        /// A tap on a button, image button, toolbar item, or a view with a tap gesture.
        /// </summary>
        public void Tap(string nameOrText)
        {
            var element = Find(nameOrText, TakesTaps);
            if (element is IButtonController button && (element is Button || element is ImageButton))
            {
                // A disabled or input-transparent button throws here. On a device the tap would
                // just do nothing.
                if (!((VisualElement)element).IsEnabled || ((VisualElement)element).InputTransparent)
                {
                    throw new InvalidOperationException("\"" + nameOrText + "\" is disabled");
                }
                button.SendClicked();
                return;
            }
            if (element is ToolbarItem item)
            {
                ((IMenuItemController)item).Activate();
                return;
            }
            if (element is InputView input)
            {
                Focus(input);
                return;
            }
            for (var e = element as View; e != null; e = e.Parent as View)
            {
                var taps = e.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                if (taps.Count > 0)
                {
                    taps.ForEach(t => t.SendTapped(e));
                    return;
                }
            }
            throw new InvalidOperationException("\"" + nameOrText + "\" does not take taps");
        }

        public void Focus(InputView input)
        {
            // The new input is marked focused, but a previously focused input keeps IsFocused. On
            // a device, moving the focus also unfocuses the old view.
            Focused = input;
            input.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
        }

        /// <summary>
        /// Types into an Entry or Editor, then leaves it as the keyboard's done key does.
        /// </summary>
        public void Type(string name, string text)
        {
            var input = Find<InputView>(name);
            Focus(input);
            // The whole text is set in one step, so TextChanged fires once rather than once per
            // key as it would with a keyboard.
            input.Text = text;
            if (input is Entry entry)
            {
                ((IEntryController)entry).SendCompleted();
            }
            input.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
        }

        public void Pick(string name, string indexOrText)
        {
            var picker = Find<Picker>(name);
            int index;
            picker.SelectedIndex = int.TryParse(indexOrText, out index) ? index : picker.Items.IndexOf(indexOrText);
        }

        public void Row(string name, int index)
        {
            var list = Find<ListView>(name);
            list.NotifyRowTapped(index, null);
        }

        /// <summary>
        /// Answers the oldest open dialog: yes or no for an alert, a button's text or number for a
        /// sheet (no for its cancel), the text for a prompt (no to cancel).
        /// </summary>
        public void Answer(string answer)
        {
            if (Dialogs.Count == 0)
            {
                throw new InvalidOperationException("No dialog is open");
            }
            var dialog = Dialogs[0];
            Dialogs.RemoveAt(0);
            var no = answer == "no" || answer == "cancel";
            if (dialog is AlertArguments alert)
            {
                alert.SetResult(!no && (answer == "yes" || answer == alert.Accept));
            }
            else if (dialog is ActionSheetArguments sheet)
            {
                var buttons = sheet.Buttons.ToList();
                int index;
                sheet.SetResult(no ? sheet.Cancel : int.TryParse(answer, out index) ? buttons[index] : answer);
            }
            else if (dialog is PromptArguments prompt)
            {
                prompt.SetResult(no ? null : answer);
            }
        }

        /// <summary>
        /// The hardware back key: closes the interstitial ad or the top popup or modal page, else
        /// goes back in the navigation; false when it would leave the app.
        /// </summary>
        public bool Back()
        {
            if (global::Android.Gms.Ads.InterstitialAd.CloseShown())
            {
                return true;
            }
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (popup != null)
            {
                if (!popup.SendBackButtonPressed())
                {
                    PopupNavigation.Instance.RemovePageAsync(popup);
                }
                return true;
            }
            return Pages().AsEnumerable().Reverse().Any(p => p.SendBackButtonPressed());
        }

        public string Draw()
        {
            var text = new StringBuilder();
            var pages = Pages();
            foreach (var masterDetail in pages.OfType<MasterDetailPage>().Where(m => !m.IsPresented).ToList())
            {
                pages.Remove(masterDetail.Master);
            }
            foreach (var page in pages)
            {
                text.AppendLine("== " + page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : " \"" + page.Title + "\"")
                    + string.Concat(page.ToolbarItems.Select(t => " [" + t.Text + "]")));
                if (page is ContentPage content)
                {
                    DrawView(content.Content, 1, text);
                }
            }
            foreach (var popup in PopupNavigation.Instance.PopupStack)
            {
                text.AppendLine("== popup " + popup.GetType().Name);
                DrawView(popup.Content, 1, text);
            }
            foreach (var dialog in Dialogs)
            {
                text.AppendLine("== dialog open (answer it)");
            }
            if (global::Android.Gms.Ads.InterstitialAd.Shown != null)
            {
                text.AppendLine("== interstitial ad in front (back closes it)");
            }
            return text.ToString();
        }

        private static void DrawView(Element element, int depth, StringBuilder text)
        {
            if (element == null || (element is VisualElement visual && !visual.IsVisible))
            {
                return;
            }
            var line = Describe(element);
            if (line != null)
            {
                text.Append(new string(' ', depth * 2)).AppendLine(line);
                if (element is FormsWebView web && web.Renderer is WebViewRenderer page)
                {
                    page.Lines().ForEach(l => text.Append(new string(' ', depth * 2 + 2)).AppendLine(l));
                    return;
                }
                if (element is ListView list)
                {
                    var rows = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                    for (var i = 0; i < rows.Count; i++)
                    {
                        text.Append(new string(' ', depth * 2 + 2)).AppendLine("row " + i + ": " + RowText(rows[i]));
                    }
                    return;
                }
                depth++;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                DrawView(child, depth, text);
            }
        }

        private static string RowText(Cell cell)
        {
            if (cell is TextCell textCell)
            {
                return textCell.Text + (string.IsNullOrEmpty(textCell.Detail) ? "" : " | " + textCell.Detail);
            }
            var view = (cell as ViewCell)?.View;
            if (view == null)
            {
                return "";
            }
            return string.Join(" | ", new[] { view }.Concat(Descendants(view)).Where(IsShownIn(view))
                .Select(e => TextOf(e) ?? (e is Image image ? SourceName(image.Source) : null))
                .Where(t => !string.IsNullOrEmpty(t)));
        }

        private static Func<Element, bool> IsShownIn(View root)
        {
            return element =>
            {
                for (var e = element; e != null && e != root.Parent; e = e.Parent)
                {
                    if (e is VisualElement visual && !visual.IsVisible)
                    {
                        return false;
                    }
                }
                return true;
            };
        }

        public static string TextOf(Element element)
        {
            switch (element)
            {
                case Label label: return label.Text ?? label.FormattedText?.ToString();
                case Button button: return button.Text;
                case ToolbarItem item: return item.Text;
                case InputView input: return input.Text;
                default: return null;
            }
        }

        private static string ImageOf(Element element)
        {
            return SourceName((element as Button)?.ImageSource ?? (element as ImageButton)?.Source ?? (element as Image)?.Source);
        }

        private static string SourceName(ImageSource source)
        {
            return source is FileImageSource file ? file.File : source == null ? null : "(picture)";
        }

        private static string Describe(Element element)
        {
            var name = string.IsNullOrEmpty(element.StyleId) ? "" : " #" + element.StyleId;
            var disabled = element is VisualElement v && !v.IsEnabled ? " (disabled)" : "";
            string detail;
            switch (element)
            {
                case Label label: detail = " \"" + TextOf(label) + "\""; break;
                case Button button: detail = " [" + (string.IsNullOrEmpty(button.Text) ? ImageOf(button) : button.Text) + "]"; break;
                case ImageButton imageButton: detail = " [" + SourceName(imageButton.Source) + "]"; break;
                case Image image: detail = " " + SourceName(image.Source); break;
                case Entry entry: detail = " \"" + entry.Text + "\"" + (string.IsNullOrEmpty(entry.Placeholder) ? "" : " (" + entry.Placeholder + ")"); break;
                case Editor editor: detail = " \"" + editor.Text + "\""; break;
                case Switch toggle: detail = toggle.IsToggled ? " on" : " off"; break;
                case Picker picker: detail = " " + (picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "(none)") + " of " + picker.Items.Count; break;
                case DatePicker date: detail = " " + date.Date.ToString("yyyy-MM-dd"); break;
                case ProgressBar progress: detail = " " + (int)(progress.Progress * 100) + "%"; break;
                case ListView list: detail = ""; break;
                case FormsWebView web: detail = " " + ((web.Renderer as WebViewRenderer)?.Document?.Url ?? web.Source); break;
                default:
                    if (name.Length == 0)
                    {
                        return null;
                    }
                    detail = "";
                    break;
            }
            return element.GetType().Name + name + detail + disabled;
        }
    }
}

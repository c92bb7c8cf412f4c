// The host that stands in for the phone: draws what the phone shows as text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Acr.UserDialogs;
using Octane.Xamarin.Forms.VideoPlayer;
using Plugin.LatestVersion;
using Plugin.Media;
using ralnelia.Effects;
using Rg.Plugins.Popup.Services;
using Stormlion.PhotoBrowser;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Host
{
    /// <summary>
    /// An element on screen with its number: a view, a list row (Cell set) or a toolbar item.
    /// </summary>
    public sealed class ScreenItem
    {
        public int Number { get; set; }

        public Element Element { get; set; }

        /// <summary>Texts it can be named by: its text, placeholder or title.</summary>
        public List<string> Names { get; } = new List<string>();

        /// <summary>The list whose row this is, or holds this element.</summary>
        public ListView List { get; set; }

        /// <summary>The row's cell (for a row and the elements in it).</summary>
        public Cell Cell { get; set; }

        public int Row { get; set; }

        /// <summary>True for elements of the top popup.</summary>
        public bool InPopup { get; set; }
    }

    /// <summary>
    /// The screen as text, with the numbered elements that commands name. Built on the main loop.
    /// </summary>
    public sealed class Screen
    {
        readonly StringBuilder _text = new StringBuilder();
        int _depth;
        bool _inPopup;
        ListView _list;
        Cell _cell;
        int _row;

        public List<ScreenItem> Items { get; } = new List<ScreenItem>();

        /// <summary>The visible pages, outermost first (containers and the page in front).</summary>
        public List<Page> Pages { get; private set; }

        public string Text => _text.ToString();

        /// <summary>
        /// The pages a phone shows: the main page and, inside it, each container's current page
        /// (a side menu's menu page and its detail).
        /// </summary>
        public static List<Page> VisiblePages(Page page)
        {
            var pages = new List<Page>();
            while (page != null)
            {
                pages.Add(page);
                if (page is FlyoutPage flyout)
                {
                    if (flyout.Flyout != null)
                    {
                        pages.Add(flyout.Flyout);
                    }
                    page = flyout.Detail;
                }
                else
                {
                    page = (page as IPageContainer<Page>)?.CurrentPage;
                }
            }
            return pages;
        }

        public static Screen Draw()
        {
            var screen = new Screen();
            screen.DrawAll();
            return screen;
        }

        void DrawAll()
        {
            Pages = VisiblePages(Application.Current?.MainPage);
            var front = Pages.LastOrDefault();
            if (front == null)
            {
                Line("(no page)");
            }
            else
            {
                DrawBars(front);
            }
            var flyout = Pages.OfType<FlyoutPage>().FirstOrDefault();
            if (flyout != null && flyout.IsPresented)
            {
                Line("menu: open");
                Draw(flyout.Flyout);
            }
            else if (front != null)
            {
                Draw(front);
            }
            var popups = PopupNavigation.Instance.PopupStack;
            if (popups.Count > 0)
            {
                Line("popup: " + string.Join(" > ", popups.Select(p => p.GetType().Name)));
                _inPopup = true;
                Draw(popups[popups.Count - 1]);
                _inPopup = false;
            }
            DrawDevice();
        }

        void DrawBars(Page front)
        {
            var menus = Pages.OfType<FlyoutPage>().Select(f => f.Flyout).ToList();
            var shown = Pages.Where(p => !menus.Contains(p)).ToList();
            Line("page: " + string.Join(" > ", shown.Where(p => !(p is NavigationPage)).Select(p => p.GetType().Name)));
            var navigation = Pages.OfType<NavigationPage>().LastOrDefault();
            var titled = navigation?.CurrentPage ?? front;
            if (navigation == null || NavigationPage.GetHasNavigationBar(titled))
            {
                var back = navigation != null && navigation.StackDepth > 1 ? "< " : "";
                Line("title: " + back + titled.Title);
            }
            var toolbar = shown.SelectMany(p => p.ToolbarItems).ToList();
            if (toolbar.Count > 0)
            {
                var names = new List<string>();
                foreach (var item in toolbar)
                {
                    var number = Add(item, item.Text);
                    names.Add("[" + number + "] " + item.Text);
                }
                Line("toolbar: " + string.Join(" | ", names));
            }
            foreach (var tabs in Pages.OfType<TabbedPage>())
            {
                Line("tabs: " + string.Join(" | ", tabs.Children.Select(c => c == tabs.CurrentPage ? "*" + c.Title + "*" : c.Title)));
            }
        }

        void Draw(Page page)
        {
            if (page is ContentPage content)
            {
                Walk(content.Content);
            }
        }

        /// <summary>
        /// Depth first: each element a phone shows gets a line and a number; layouts only pass on.
        /// </summary>
        void Walk(Element element)
        {
            if (element == null || element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            var line = Describe(element, out var names);
            var tappable = element is View view && !(element is Button) && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
            if (tappable)
            {
                line = line == null ? "tappable" : line + " (tap)";
            }
            if (line != null)
            {
                var number = Add(element, names);
                Line("[" + number + "] " + line);
                _depth++;
            }
            if (element is ListView list)
            {
                DrawRows(list);
            }
            else
            {
                foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                {
                    Walk(child);
                }
            }
            if (line != null)
            {
                _depth--;
            }
        }

        static string Describe(Element element, out string[] names)
        {
            names = new string[0];
            switch (element)
            {
                case Label label:
                    var text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                    names = new[] { text };
                    return string.IsNullOrEmpty(text) ? null : "label \"" + text + "\"";
                case Entry entry:
                    names = new[] { entry.Placeholder, entry.Text };
                    return "entry \"" + entry.Placeholder + "\" = \"" + Hidden(entry.Text, entry.IsPassword) + "\"" + Disabled(entry);
                case Editor editor:
                    names = new[] { editor.Placeholder, editor.Text };
                    return "editor \"" + editor.Placeholder + "\" = \"" + editor.Text + "\"" + Disabled(editor);
                case SearchBar search:
                    names = new[] { search.Placeholder, search.Text };
                    return "search \"" + search.Placeholder + "\" = \"" + search.Text + "\"";
                case Picker picker:
                    names = new[] { picker.Title };
                    var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "";
                    var choices = string.Join(" | ", picker.Items.Take(10)) + (picker.Items.Count > 10 ? " | ... (" + picker.Items.Count + " in all)" : "");
                    return "picker \"" + picker.Title + "\" = \"" + selected + "\" choices: " + choices + Disabled(picker);
                case DatePicker date:
                    return "date = " + date.Date.ToString("yyyy-MM-dd") + Disabled(date);
                case Button button:
                    names = new[] { button.Text };
                    return "button \"" + button.Text + "\"" + Disabled(button);
                case Switch toggle:
                    return "switch " + (toggle.IsToggled ? "on" : "off");
                case CheckBox check:
                    return "checkbox " + (check.IsChecked ? "[x]" : "[ ]");
                case Image image:
                    return "image " + Source(image.Source);
                case ListView list:
                    return "list (" + list.TemplatedItems.Count + " rows)" + (list.IsRefreshing ? " refreshing" : "");
                case VideoPlayer video:
                    return "video " + video.Source + " " + video.State;
                case ActivityIndicator busy when busy.IsRunning:
                    return "busy";
                default:
                    return null;
            }
        }

        void DrawRows(ListView list)
        {
            var header = ((IListViewController)list).HeaderElement;
            Walk(header);
            var outerList = _list;
            var outerCell = _cell;
            var outerRow = _row;
            var rows = list.TemplatedItems;
            for (var i = 0; i < rows.Count; i++)
            {
                var cell = rows[i];
                _list = list;
                _cell = cell;
                _row = i + 1;
                var line = "row " + _row + ":";
                var names = new List<string>();
                if (cell is TextCell textCell)
                {
                    line += " \"" + textCell.Text + "\" " + textCell.Detail;
                    names.Add(textCell.Text);
                }
                var number = Add(cell, names.ToArray());
                Line("[" + number + "] " + line);
                _depth++;
                if (cell is ViewCell viewCell)
                {
                    Walk(viewCell.View);
                }
                _depth--;
            }
            _list = outerList;
            _cell = outerCell;
            _row = outerRow;
            Walk(((IListViewController)list).FooterElement);
        }

        static string Hidden(string text, bool password)
        {
            return password && text != null ? new string('*', text.Length) : text;
        }

        static string Disabled(VisualElement element)
        {
            return element.IsEnabled ? "" : " (disabled)";
        }

        static string Source(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file:
                    return file.File;
                case UriImageSource uri:
                    return uri.Uri?.ToString();
                case null:
                    return "(none)";
                default:
                    return "(" + source.GetType().Name + ")";
            }
        }

        /// <summary>
        /// What the phone shows over or beside the app: dialogs, pickers, and what it was asked to open.
        /// </summary>
        void DrawDevice()
        {
            var dialog = UserDialogs.Pending;
            if (dialog != null)
            {
                Line("dialog " + dialog.Kind + " \"" + dialog.Title + "\"" + (dialog.Message == null ? "" : ": " + dialog.Message));
                Line("  choices: " + string.Join(" | ", dialog.Choices));
            }
            if (UserDialogs.IsLoading)
            {
                Line("loading: " + UserDialogs.LoadingTitle);
            }
            if (CrossMedia.PendingPick != null)
            {
                Line("gallery: pick a " + CrossMedia.PendingPick.Kind + " (file PATH or cancel)");
            }
            if (Permissions.PendingRequest != null)
            {
                Line("permission: " + Permissions.PendingRequest.Name + " (grant or deny)");
            }
            if (Keyboard.Shown)
            {
                Line("keyboard: shown");
            }
            if (UserDialogs.LastToast != null)
            {
                Line("last toast: " + UserDialogs.LastToast);
            }
            if (Browser.Opened.Count > 0)
            {
                Line("browser: " + Browser.Opened.Last());
            }
            if (Share.Requests.Count > 0)
            {
                var request = Share.Requests.Last();
                Line("share: " + (request is ShareFileRequest file ? file.File?.FullPath : ((ShareTextRequest)request).Text + " " + ((ShareTextRequest)request).Uri));
            }
            if (PhotoBrowser.Shown != null)
            {
                Line("photo browser: " + string.Join(" | ", PhotoBrowser.Shown.Photos.Select(p => p.URL)));
            }
            if (CrossLatestVersion.StoreOpened)
            {
                Line("store: opened");
            }
            if (AppInfo.SettingsShown > 0)
            {
                Line("settings: opened");
            }
            if (TooltipEffect.Shown != null)
            {
                Line("tooltip: " + TooltipEffect.Shown);
            }
            if (Phone.Left)
            {
                Line("phone: back past the first page, the app was left");
            }
            if (VideoPlayer.Current != null)
            {
                Line("video: " + VideoPlayer.Current.Source + " " + VideoPlayer.Current.State);
            }
        }

        int Add(Element element, params string[] names)
        {
            var item = new ScreenItem
            {
                Number = Items.Count + 1,
                Element = element,
                List = _list,
                Cell = _cell,
                Row = _row,
                InPopup = _inPopup
            };
            item.Names.AddRange(names.Where(n => !string.IsNullOrWhiteSpace(n)).Select(n => n.Trim()));
            Items.Add(item);
            return item.Number;
        }

        void Line(string line)
        {
            _text.Append(' ', _depth * 2).AppendLine(line);
        }
    }
}

// The host that stands in for the phone: the commands of the person holding it, sent in as a renderer sends input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Acr.UserDialogs;
using Com.OneSignal;
using Plugin.Media;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Host
{
    /// <summary>
    /// Runs one command line on the main loop. An element is named by its number on the screen,
    /// or by its text, placeholder or title (quoted when it has spaces).
    /// </summary>
    public static class Commands
    {
        public const string Help =
            "tap N|text (a search bar: its search key), type N|text|placeholder VALUE, pick N|title VALUE, " +
            "row N [in list M], refresh [M], more [M], toggle N, back, outside, menu, tab NAME|N, toolbar NAME|N, " +
            "answer TEXT, file PATH, cancel, grant, deny, push TITLE|BODY[|USERID], show, quit";

        /// <summary>What can be done while a dialog, the gallery or a permission prompt is in front.</summary>
        static readonly string[] _answers = { "", "show", "answer", "file", "cancel", "grant", "deny", "push" };

        public static void Run(string line)
        {
            line = line.Trim();
            var space = line.IndexOf(' ');
            var verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            var front = UserDialogs.Pending != null ? "a dialog (answer TEXT)"
                : CrossMedia.PendingPick != null ? "the gallery (file PATH or cancel)"
                : Permissions.PendingRequest != null ? "a permission prompt (grant or deny)"
                : null;
            if (front != null && !_answers.Contains(verb))
            {
                throw new CommandException(front + " is in front of the app");
            }
            var screen = Screen.Draw();
            switch (verb)
            {
                case "":
                case "show":
                case "quit":
                    break;
                case "tap":
                    Tap(Find(screen, rest, i => TapOf(i) != null));
                    break;
                case "type":
                    Type(screen, rest);
                    break;
                case "pick":
                    Pick(screen, rest);
                    break;
                case "row":
                    Row(screen, rest);
                    break;
                case "refresh":
                    ((IListViewController)List(screen, rest)).SendRefreshing();
                    break;
                case "more":
                    More(List(screen, rest));
                    break;
                case "toggle":
                    Toggle(Find(screen, rest, i => i.Element is Switch || i.Element is CheckBox).Element);
                    break;
                case "back":
                    Back(screen);
                    break;
                case "outside":
                    // A tap on the background around the top popup.
                    (PopupNavigation.Instance.PopupStack.LastOrDefault() ?? throw new CommandException("no popup is open")).SendBackgroundClick();
                    break;
                case "menu":
                    var flyout = screen.Pages.OfType<FlyoutPage>().FirstOrDefault() ?? throw new CommandException("no side menu on this screen");
                    flyout.IsPresented = !flyout.IsPresented;
                    break;
                case "tab":
                    Tab(screen, rest);
                    break;
                case "toolbar":
                    Toolbar(screen, rest);
                    break;
                case "answer":
                    Answer(rest);
                    break;
                case "file":
                    (CrossMedia.PendingPick ?? throw new CommandException("no gallery is open")).Answer(Path.GetFullPath(rest));
                    break;
                case "cancel":
                    (CrossMedia.PendingPick ?? throw new CommandException("no gallery is open")).Cancel();
                    break;
                case "grant":
                case "deny":
                    (Permissions.PendingRequest ?? throw new CommandException("no permission is asked for")).Answer(verb == "grant");
                    break;
                case "push":
                    Push(rest);
                    break;
                default:
                    throw new CommandException("unknown command '" + verb + "'; commands: " + Help);
            }
        }

        /// <summary>
        /// The element named by a number, else by a text: an exact name first, then a name that
        /// contains it; among those, the first that fits the command; the top popup before the page.
        /// </summary>
        public static ScreenItem Find(Screen screen, string name, Func<ScreenItem, bool> fits = null)
        {
            name = Unquote(name);
            if (int.TryParse(name, out var number))
            {
                return screen.Items.FirstOrDefault(i => i.Number == number) ?? throw new CommandException("no element " + number);
            }
            var ordered = screen.Items.Where(i => i.InPopup).Concat(screen.Items.Where(i => !i.InPopup)).ToList();
            var named = ordered.Where(i => i.Names.Any(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase))).ToList();
            if (named.Count == 0)
            {
                named = ordered.Where(i => i.Names.Any(n => n.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)).ToList();
            }
            return named.FirstOrDefault(i => fits == null || fits(i)) ?? named.FirstOrDefault()
                ?? throw new CommandException("no element named '" + name + "'");
        }

        static void Tap(ScreenItem item)
        {
            var tap = TapOf(item) ?? throw new CommandException("element " + item.Number + " does not take taps here");
            tap();
        }

        /// <summary>
        /// What a finger on the element does, or null. A plain view passes the tap to the nearest
        /// view around it that takes taps, else to its list row.
        /// </summary>
        static Action TapOf(ScreenItem item)
        {
            switch (item.Element)
            {
                case Button button:
                    // Only Clicked is raised here; a finger on a real Forms button also raises
                    // Pressed and Released, which nothing here fires.
                    return button.IsEnabled ? () => ((IButtonController)button).SendClicked() : (Action)null;
                case SearchBar search:
                    // The keyboard's search key.
                    return () => ((ISearchBarController)search).OnSearchButtonPressed();
                case ToolbarItem toolbarItem:
                    return () => ((IMenuItemController)toolbarItem).Activate();
            }
            for (var element = item.Element; element != null && !(element is Page); element = element.Parent)
            {
                if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                {
                    return () =>
                    {
                        foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        {
                            // Every tap recognizer fires once whatever its NumberOfTapsRequired,
                            // whereas Forms fires a recognizer that asks for two taps only on a
                            // double tap.
                            tap.SendTapped(view);
                        }
                    };
                }
                if (element is Cell && item.List != null)
                {
                    return () => item.List.NotifyRowTapped(item.Row - 1, item.Cell);
                }
            }
            return null;
        }

        /// <summary>
        /// type NAME VALUE: NAME is one word, a number or a quoted text; the rest is the value.
        /// </summary>
        static void Type(Screen screen, string rest)
        {
            var (name, value) = Split(rest);
            var element = Find(screen, name, i => i.Element is InputView).Element;
            switch (element)
            {
                case InputView input:
                    // The whole value arrives in one assignment, so TextChanged fires once with
                    // the final text, unlike a keyboard, which changes Text one character at a
                    // time.
                    input.Text = value;
                    break;
                default:
                    throw new CommandException("element " + name + " takes no text");
            }
            Keyboard.Shown = true;
        }

        static void Pick(Screen screen, string rest)
        {
            var (name, value) = Split(rest);
            switch (Find(screen, name, i => i.Element is Picker || i.Element is DatePicker).Element)
            {
                case Picker picker:
                    var index = picker.Items.ToList().FindIndex(i => string.Equals(i, value, StringComparison.OrdinalIgnoreCase));
                    picker.SelectedIndex = index >= 0 ? index : throw new CommandException("no choice '" + value + "' in " + string.Join(" | ", picker.Items));
                    break;
                case DatePicker date:
                    date.Date = DateTime.Parse(value);
                    break;
                default:
                    throw new CommandException("element " + name + " is not a picker");
            }
        }

        /// <summary>
        /// row N [in list M]: the N-th row (from 1) of list M, or of the first list on the screen.
        /// </summary>
        static void Row(Screen screen, string rest)
        {
            var parts = rest.Split(new[] { " in list " }, StringSplitOptions.None);
            var list = List(screen, parts.Length > 1 ? parts[1] : "");
            var index = int.Parse(parts[0].Trim()) - 1;
            var rows = list.TemplatedItems;
            if (index < 0 || index >= rows.Count)
            {
                throw new CommandException("the list has " + rows.Count + " rows");
            }
            list.NotifyRowTapped(index, rows[index]);
        }

        static ListView List(Screen screen, string name)
        {
            if (name.Trim().Length > 0)
            {
                return Find(screen, name).Element as ListView ?? throw new CommandException("element " + name + " is not a list");
            }
            var lists = screen.Items.Where(i => i.Element is ListView).ToList();
            var item = lists.FirstOrDefault(i => i.InPopup) ?? lists.FirstOrDefault();
            return (ListView)item?.Element ?? throw new CommandException("no list on this screen");
        }

        /// <summary>
        /// Scrolls to the end: the last row appears.
        /// </summary>
        static void More(ListView list)
        {
            var rows = list.TemplatedItems;
            if (rows.Count > 0)
            {
                // Only the last row gets ItemAppearing, whereas a real scroll raises it for each
                // row that comes into view on the way down.
                list.SendCellAppearing(rows[rows.Count - 1]);
            }
        }

        static void Toggle(Element element)
        {
            switch (element)
            {
                case Switch toggle:
                    toggle.IsToggled = !toggle.IsToggled;
                    break;
                case CheckBox check:
                    check.IsChecked = !check.IsChecked;
                    break;
                default:
                    throw new CommandException("not a switch or check box");
            }
        }

        /// <summary>
        /// The back button: the top popup takes it first, then an open side menu, then the pages.
        /// </summary>
        static async void Back(Screen screen)
        {
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.SendBackButtonPressed();
                return;
            }
            // Android's side menu closes on back before the pages hear of it.
            var flyout = screen.Pages.OfType<FlyoutPage>().FirstOrDefault(f => f.IsPresented);
            if (flyout != null)
            {
                flyout.IsPresented = false;
                return;
            }
            var main = screen.Pages.FirstOrDefault();
            if (main != null && !main.SendBackButtonPressed())
            {
                Phone.Left = true;
            }
        }

        static void Tab(Screen screen, string name)
        {
            name = Unquote(name);
            var tabs = screen.Pages.OfType<TabbedPage>().LastOrDefault() ?? throw new CommandException("no tabs on this screen");
            var page = int.TryParse(name, out var number) && number >= 1 && number <= tabs.Children.Count
                ? tabs.Children[number - 1]
                : tabs.Children.FirstOrDefault(p => string.Equals(p.Title, name, StringComparison.OrdinalIgnoreCase));
            tabs.CurrentPage = page ?? throw new CommandException("no tab '" + name + "'");
        }

        static void Toolbar(Screen screen, string name)
        {
            name = Unquote(name);
            var items = screen.Items.Where(i => i.Element is ToolbarItem).ToList();
            var item = int.TryParse(name, out var number) && number >= 1 && number <= items.Count
                ? items[number - 1]
                : items.FirstOrDefault(i => i.Names.Any(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)));
            Tap(item ?? throw new CommandException("no toolbar item '" + name + "'"));
        }

        static void Answer(string choice)
        {
            choice = Unquote(choice);
            var dialog = UserDialogs.Pending ?? throw new CommandException("no dialog is open");
            var match = dialog.Choices.FirstOrDefault(c => string.Equals(c, choice, StringComparison.OrdinalIgnoreCase));
            dialog.Answer(match ?? throw new CommandException("no choice '" + choice + "' in " + string.Join(" | ", dialog.Choices)));
        }

        /// <summary>
        /// push TITLE|BODY[|USERID]: a notification arrives; the user id goes in its data.
        /// </summary>
        static void Push(string rest)
        {
            var parts = rest.Split('|');
            var data = new Dictionary<string, object>();
            if (parts.Length > 2)
            {
                data["UserId"] = parts[2].Trim();
            }
            OneSignal.Current.Receive(parts[0].Trim(), parts.Length > 1 ? parts[1].Trim() : "", data);
        }

        static (string Name, string Value) Split(string rest)
        {
            rest = rest.Trim();
            var end = rest.StartsWith("\"") ? rest.IndexOf('"', 1) + 1 : rest.IndexOf(' ');
            if (end <= 0)
            {
                return (rest, "");
            }
            return (rest.Substring(0, end), rest.Substring(end).Trim());
        }

        static string Unquote(string text)
        {
            text = text.Trim();
            return text.Length >= 2 && text.StartsWith("\"") && text.EndsWith("\"") ? text.Substring(1, text.Length - 2) : text;
        }
    }

    /// <summary>
    /// A command that cannot be carried out on this screen.
    /// </summary>
    public sealed class CommandException : Exception
    {
        public CommandException(string message)
            : base(message)
        {
        }
    }
}

// Stand-in for the Android host: what Android does when the app is launched, and the screen and
// touch. It starts the backend stand-in, points the app at it, creates MainActivity and runs its
// lifecycle on the main-thread queue, prints the showing page as text and delivers the input lines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Xamarin.Forms;
using Process = System.Diagnostics.Process;
using Switch = Xamarin.Forms.Switch;

namespace AndroidHost
{
    public static class Program
    {
        static DorveRex.Droid.MainActivity activity;
        static Process backend;
        static string lastScreen;
        static TaskCompletionSource<string> pendingDialog;
        static readonly object dialogGate = new object();

        public static int Main(string[] args)
        {
            int port = args.Length > 0 && int.TryParse(args[0], out var p) ? p : 5080;
            if (args.Contains("--trace")) Trace.Listeners.Add(new TextWriterTraceListener(Console.Out));
            backend = StartBackend(port);
            var url = $"http://127.0.0.1:{port}/";
            var prefs = Android.App.Application.Context.GetSharedPreferences("Cyvimex", 0);
            prefs.Edit().PutString("APIPath", url).PutString("WebAppPath", url).Commit();
            Firebase.Messaging.FirebaseMessaging.Server = url;
            Console.WriteLine($"host: data folder {Android.App.Application.DataFolder}, backend {url}");

            Acr.UserDialogs.UserDialogs.Answer = AnswerDialog;
            // Page.DisplayAlert: sent to the platform once the page is shown (IsPlatformEnabled, set in ShowScreen)
            MessagingCenter.Subscribe<Page, Xamarin.Forms.Internals.AlertArguments>(dialogGate, Page.AlertSignalName, (page, alert) => Task.Run(() =>
                alert.SetResult(AnswerDialog(new Acr.UserDialogs.Dialog { Title = alert.Title, Message = alert.Message, Buttons = new[] { alert.Accept, alert.Cancel }.Where(b => b != null).ToArray() }) != null)));
            // A chooser for a file (the gallery's picture) is answered with the path typed next; an empty line cancels.
            Android.App.Activity.ActivityRequested += (s, e) =>
            {
                if (e.RequestCode < 0 || e.Intent.Action != Android.Content.Intent.ActionChooser || !(e.From is Android.App.Activity caller)) return;
                e.Handled = true;
                Task.Run(() =>
                {
                    var path = AnswerDialog(new Acr.UserDialogs.Dialog { Title = "choose a file", Message = "type its path" });
                    Looper.MainLooper.Post(() => caller.PerformActivityResult(e.RequestCode, path == null ? Android.App.Result.Canceled : Android.App.Result.Ok,
                        path == null ? null : new Android.Content.Intent().SetData(Android.Net.Uri.FromFile(new Java.IO.File(path)))));
                });
            };
            var looper = Looper.MainLooper;
            looper.Post(() =>
            {
                Console.WriteLine("host: MainActivity.OnCreate, OnStart, OnResume");
                activity = new DorveRex.Droid.MainActivity();
                activity.PerformCreate(null);
                activity.PerformStart();
                activity.PerformResume();
                ShowScreen();
            });
            looper.PostDelayed(Watch, TimeSpan.FromMilliseconds(500));
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; looper.Post(Stop); };
            new Thread(ReadInput) { IsBackground = true }.Start();
            try
            {
                looper.Run();
            }
            finally
            {
                if (backend != null && !backend.HasExited) backend.Kill(true);
            }
            return 0;
        }

        static Process StartBackend(int port)
        {
            using (var probe = new TcpClient())
            {
                try { probe.Connect("127.0.0.1", port); return null; } catch (SocketException) { }
            }
            var dir = AppContext.BaseDirectory;
            while (dir != null && !File.Exists(Path.Combine(dir, "DorveRex.sln"))) dir = Path.GetDirectoryName(dir);
            var backend = Process.Start(new ProcessStartInfo("dotnet", $"run --no-build --project \"{Path.Combine(dir, "stubs", "Backend")}\" -- {port}")
            {
                RedirectStandardOutput = true
            });
            string line;
            while ((line = backend.StandardOutput.ReadLine()) != null)
            {
                Console.WriteLine("backend: " + line);
                if (line.Contains("listening")) break;
            }
            new Thread(() =>
            {
                while ((line = backend.StandardOutput.ReadLine()) != null) Console.WriteLine("backend: " + line);
            }) { IsBackground = true }.Start();
            return backend;
        }

        static void Stop()
        {
            Console.WriteLine("host: OnPause, OnStop, OnDestroy");
            activity?.PerformPause();
            activity?.PerformStop();
            activity?.PerformDestroy();
            Looper.MainLooper.Quit();
        }

        static void ReadInput()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                lock (dialogGate)
                {
                    if (pendingDialog != null)
                    {
                        pendingDialog.SetResult(line);
                        pendingDialog = null;
                        continue;
                    }
                }
                var command = line;
                Looper.MainLooper.Post(() => Execute(command));
            }
            Looper.MainLooper.Post(Stop);
        }

        /// <summary>
        /// Prints a dialog and answers it with the next input line; an empty line cancels.
        /// </summary>
        static string AnswerDialog(Acr.UserDialogs.Dialog dialog)
        {
            var answer = new TaskCompletionSource<string>();
            lock (dialogGate) pendingDialog = answer;
            Console.WriteLine($"== dialog: {dialog}");
            var text = answer.Task.Result;
            return text.Length == 0 ? null : text;
        }

        static void Watch()
        {
            ShowScreen();
            Looper.MainLooper.PostDelayed(Watch, TimeSpan.FromMilliseconds(500));
        }

        static Page CurrentPage()
        {
            Page page = Application.Current?.MainPage;
            while (page != null)
            {
                if (page.Navigation.ModalStack.Count > 0) page = page.Navigation.ModalStack.Last();
                else if (page is NavigationPage navigation && navigation.CurrentPage != null && navigation.CurrentPage != page) page = navigation.CurrentPage;
                else if (page is MasterDetailPage masterDetail && masterDetail.Detail != null) page = masterDetail.Detail;
                else if (page is TabbedPage tabbed && tabbed.CurrentPage != null) page = tabbed.CurrentPage;
                else break;
            }
            return page;
        }

        /// <summary>
        /// Prints the showing page when what it shows has changed.
        /// </summary>
        static void ShowScreen(bool always = false)
        {
            var page = CurrentPage();
            if (page == null) return;
            page.IsPlatformEnabled = true;
            var lines = new List<string>();
            var names = Names(page);
            Describe(page, names, lines, 0);
            var screen = $"== {page.GetType().Name}: {page.Title}\n" + string.Join("\n", lines);
            if (always || screen != lastScreen)
            {
                lastScreen = screen;
                Console.WriteLine(screen);
            }
        }

        /// <summary>
        /// The x:Name of each named element, from the page's fields.
        /// </summary>
        static Dictionary<object, string> Names(Element root)
        {
            var names = new Dictionary<object, string>(ReferenceEqualityComparer.Instance);
            foreach (var element in Descendants(root).Prepend(root))
            {
                foreach (var field in element.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
                {
                    if (typeof(Element).IsAssignableFrom(field.FieldType) && field.GetValue(element) is Element named && !names.ContainsKey(named))
                        names[named] = field.Name;
                }
            }
            return names;
        }

        /// <summary>
        /// All elements under the given one; shownOnly leaves out hidden ones and what they hold.
        /// </summary>
        static IEnumerable<Element> Descendants(Element element, bool shownOnly = false)
        {
            foreach (var child in Children(element).Where(c => !shownOnly || !(c is VisualElement v) || v.IsVisible))
            {
                yield return child;
                foreach (var descendant in Descendants(child, shownOnly)) yield return descendant;
            }
        }

        static IEnumerable<Element> Children(Element element)
        {
            switch (element)
            {
                case ContentPage page: return page.Content != null ? new Element[] { page.Content } : new Element[0];
                case ContentView view: return view.Content != null ? new Element[] { view.Content } : new Element[0];
                case ScrollView scroll: return scroll.Content != null ? new Element[] { scroll.Content } : new Element[0];
                case Layout layout: return layout.Children.OfType<Element>();
                default: return new Element[0];
            }
        }

        static void Describe(Element element, Dictionary<object, string> names, List<string> lines, int depth)
        {
            if (element is VisualElement visual && !visual.IsVisible) return;
            var name = names.TryGetValue(element, out var n) ? n : element.AutomationId;
            var id = name != null ? $" #{name}" : "";
            string line = null;
            switch (element)
            {
                case Button button: line = $"[button{id}] {button.Text}"; break;
                case ImageButton imageButton: line = $"[button{id}]"; break;
                case Entry entry: line = $"[entry{id}] {(entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? "****" : entry.Text)} ({entry.Placeholder})"; break;
                case Editor editor: line = $"[editor{id}] {editor.Text} ({editor.Placeholder})"; break;
                case Switch toggle: line = $"[switch{id}] {(toggle.IsToggled ? "on" : "off")}"; break;
                case CheckBox check: line = $"[check{id}] {(check.IsChecked ? "on" : "off")}"; break;
                case Picker picker: line = $"[picker{id}] {picker.SelectedItem} ({picker.Title}: {string.Join(", ", Items(picker))})"; break;
                case Label label when !string.IsNullOrWhiteSpace(label.Text ?? label.FormattedText?.ToString()): line = $"[label{id}] {label.Text ?? label.FormattedText?.ToString()}"; break;
                case ListView list: line = $"[list{id}]"; break;
            }
            if (line == null && element.GestureRecognizers().OfType<TapGestureRecognizer>().Any()) line = $"[tap{id}]";
            if (line != null) lines.Add(new string(' ', depth * 2) + line);
            if (element is ListView listView && listView.ItemsSource != null)
            {
                int row = 0;
                foreach (var item in listView.ItemsSource)
                {
                    lines.Add(new string(' ', depth * 2 + 2) + $"[row {row++}] {RowText(item)}");
                    // A grouped list shows each group's rows under its heading.
                    if (listView.IsGroupingEnabled && item is IEnumerable group)
                        foreach (var groupRow in group) lines.Add(new string(' ', depth * 2 + 4) + RowText(groupRow));
                }
            }
            foreach (var child in Children(element)) Describe(child, names, lines, depth + 1);
        }


        static IList<IGestureRecognizer> GestureRecognizers(this Element element) =>
            (element as View)?.GestureRecognizers ?? (IList<IGestureRecognizer>)new List<IGestureRecognizer>();

        static IEnumerable<string> Items(Picker picker)
        {
            if (picker.ItemsSource != null)
                foreach (var item in picker.ItemsSource) yield return picker.ItemDisplayBinding != null ? RowText(item) : item?.ToString();
            else
                foreach (var item in picker.Items) yield return item;
        }

        static string RowText(object item)
        {
            if (item == null) return "";
            foreach (var property in new[] { "Name", "Title", "Text", "Entry", "DisplayName", "Key" })
            {
                var value = item.GetType().GetProperty(property)?.GetValue(item);
                if (value != null) return value.ToString();
            }
            return item.ToString();
        }

        /// <summary>
        /// tap NAME|TEXT, type NAME TEXT, pick NAME ITEM, row LIST INDEX|TEXT, toggle NAME, back, show.
        /// </summary>
        static void Execute(string line)
        {
            var parts = line.Trim().Split(' ', 2);
            var verb = parts[0].ToLowerInvariant();
            var rest = parts.Length > 1 ? parts[1] : "";
            var page = CurrentPage();
            try
            {
                activity?.OnUserInteraction();
                switch (verb)
                {
                    case "back":
                        activity.OnBackPressed();
                        break;
                    case "show":
                        ShowScreen(true);
                        return;
                    case "tap":
                        Tap(Find(page, rest));
                        break;
                    case "type":
                    case "pick":
                    case "row":
                        var args = rest.Split(' ', 2);
                        // An entry without a name is typed into by its placeholder (words and all), before a label of the same text.
                        var unnamed = verb == "type" ? Descendants(page, shownOnly: true).OfType<Entry>().FirstOrDefault(e => !string.IsNullOrEmpty(e.Placeholder) && rest.StartsWith(e.Placeholder + " ")) : null;
                        if (unnamed != null) args = new[] { unnamed.Placeholder, rest.Substring(unnamed.Placeholder.Length + 1) };
                        // "row - N" picks in the page's first list, named or not.
                        var target = unnamed ?? (verb == "row" && args[0] == "-" ? Descendants(page, shownOnly: true).OfType<ListView>().FirstOrDefault() : null) ?? Find(page, args[0]);
                        var value = args.Length > 1 ? args[1] : "";
                        if (verb == "type" && target is InputView input) input.Text = value;
                        else if (verb == "type" && target is Entry entry) entry.Text = value;
                        else if (verb == "pick" && target is Picker picker) picker.SelectedIndex = Items(picker).ToList().FindIndex(i => i == value);
                        else if (verb == "row" && target is ListView list) SelectRow(list, value);
                        else throw new InvalidOperationException($"cannot {verb} {args[0]}");
                        if (verb == "type" && target is Entry completed) completed.SendCompleted();
                        break;
                    case "toggle":
                        var element = Find(page, rest);
                        // A switch without a name is found by the label beside it.
                        if (element is Label && element.Parent is Layout<View> row) element = row.Children.OfType<Switch>().FirstOrDefault() ?? element;
                        if (element is Switch toggle) toggle.IsToggled = !toggle.IsToggled;
                        else if (element is CheckBox check) check.IsChecked = !check.IsChecked;
                        else throw new InvalidOperationException($"cannot toggle {rest}");
                        break;
                    default:
                        Console.WriteLine("host: commands are tap, type, pick, row, toggle, back, show");
                        return;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"host: {e.GetType().Name}: {e.Message}");
            }
            ShowScreen(true);
        }

        static Element Find(Page page, string key)
        {
            var names = Names(page);
            // Only what is shown can be touched: nothing inside a hidden parent.
            var all = Descendants(page, shownOnly: true).ToList();
            return all.FirstOrDefault(e => names.TryGetValue(e, out var n) && n == key)
                ?? all.FirstOrDefault(e => e.AutomationId == key)
                ?? all.FirstOrDefault(e => Text(e) == key)
                ?? all.FirstOrDefault(e => Text(e)?.Contains(key, StringComparison.OrdinalIgnoreCase) == true)
                ?? page.ToolbarItems.FirstOrDefault(t => t.Text == key)
                ?? throw new InvalidOperationException($"nothing named {key}");
        }

        static string Text(Element element) => element switch
        {
            Button button => button.Text,
            Label label => label.Text,
            Entry entry => entry.Placeholder,
            _ => null
        };

        /// <summary>
        /// Delivers a tap the way a renderer would: the button's click, else the tap gestures of the
        /// element or of the nearest parent that has them.
        /// </summary>
        static void Tap(Element element)
        {
            // A touch passes through an input-transparent element (a label drawn over a button) to the button beneath it.
            if (element is VisualElement { InputTransparent: true } && element.Parent is Layout<View> layout
                && layout.Children.OfType<IButtonController>().FirstOrDefault() is Element beneath) element = beneath;
            if (element is IButtonController button)
            {
                button.SendPressed();
                button.SendReleased();
                button.SendClicked();
                return;
            }
            if (element is IMenuItemController toolbarItem)
            {
                toolbarItem.Activate();
                return;
            }
            for (var current = element; current != null; current = current.Parent)
            {
                var taps = current.GestureRecognizers().OfType<TapGestureRecognizer>().ToList();
                if (taps.Count > 0)
                {
                    foreach (var tap in taps) tap.SendTapped((View)current);
                    return;
                }
                var gesture = current.GetType().Namespace == "MR.Gestures" ? current.GetType().GetMethod("OnTapped") : null;
                if (gesture != null)
                {
                    gesture.Invoke(current, new[] { Activator.CreateInstance(gesture.GetParameters()[0].ParameterType) });
                    return;
                }
            }
            throw new InvalidOperationException("nothing to tap there");
        }

        static void SelectRow(ListView list, string value)
        {
            var items = list.ItemsSource.Cast<object>().ToList();
            var item = int.TryParse(value, out var index) ? items[index] : items.First(i => RowText(i) == value);
            list.SelectedItem = item;
            list.NotifyRowTapped(0, items.IndexOf(item), null);
        }
    }
}

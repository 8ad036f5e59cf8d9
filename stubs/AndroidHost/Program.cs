// Stand-in for the Android host: what Android does when the app is launched, and the screen and
// touch. It starts the backend stand-in, points the app at it, creates MainActivity and runs its
// lifecycle on the main-thread queue, prints the showing page as text and delivers the input lines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Process = System.Diagnostics.Process;
using Switch = Xamarin.Forms.Switch;

namespace AndroidHost
{
    public static class Program
    {
        static DorveRex.Droid.MainActivity activity;
        static Process backend;
        static string lastScreen;
        static readonly List<Android.App.Notification> notifications = new List<Android.App.Notification>();
        static TaskCompletionSource<string> pendingDialog;
        static readonly object dialogGate = new object();

        public static int Main(string[] args)
        {
            int port = args.Length > 0 && int.TryParse(args[0], out var p) ? p : 5080;
            if (args.Contains("--trace")) Trace.Listeners.Add(new TextWriterTraceListener(Console.Out));
            bool carer = args.Contains("--carer");
            if (carer) Android.App.Application.PackageName = "app.carer";
            backend = StartBackend(port);
            var url = $"http://127.0.0.1:{port}/";
            var prefs = Android.App.Application.Context.GetSharedPreferences("Cyvimex", 0);
            prefs.Edit().PutString("APIPath", url).PutString("WebAppPath", url).Commit();
            Firebase.Messaging.FirebaseMessaging.Server = url;
            Console.WriteLine($"host: data folder {Android.App.Application.DataFolder}, backend {url}");

            Acr.UserDialogs.UserDialogs.Answer = AnswerDialog;
            // Page.DisplayAlert: sent to the platform once the page is shown (IsPlatformEnabled, set in ShowScreen);
            // the cancel button's text or an empty line cancels, as the dialogs' ConfirmAsync does.
            MessagingCenter.Subscribe<Page, Xamarin.Forms.Internals.AlertArguments>(dialogGate, Page.AlertSignalName, (page, alert) => Task.Run(() =>
                alert.SetResult(AnswerDialog(new Acr.UserDialogs.Dialog { Title = alert.Title, Message = alert.Message, Buttons = new[] { alert.Accept, alert.Cancel }.Where(b => b != null).ToArray() }) is string answer
                    && !answer.Equals(alert.Cancel, StringComparison.OrdinalIgnoreCase))));
            // Page.DisplayActionSheet: the answer is the button with the typed text; an empty line is Cancel.
            MessagingCenter.Subscribe<Page, Xamarin.Forms.Internals.ActionSheetArguments>(dialogGate, Page.ActionSheetSignalName, (page, sheet) => Task.Run(() =>
            {
                var buttons = new[] { sheet.Destruction }.Concat(sheet.Buttons ?? new string[0]).Append(sheet.Cancel).Where(b => b != null).ToArray();
                var text = AnswerDialog(new Acr.UserDialogs.Dialog { Kind = Acr.UserDialogs.DialogKind.ActionSheet, Title = sheet.Title, Buttons = buttons });
                var button = text == null ? sheet.Cancel : buttons.FirstOrDefault(b => b.Equals(text, StringComparison.OrdinalIgnoreCase))
                    ?? buttons.FirstOrDefault(b => b.Contains(text, StringComparison.OrdinalIgnoreCase));
                if (text != null && button == null) Console.WriteLine($"host: no button {text}: cancelled");
                sheet.SetResult(button ?? sheet.Cancel);
            }));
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
            // The store installs the Lock app a link asks for; an installed Lock app's launch intent starts it.
            Android.App.Activity.ActivityRequested += (s, e) =>
            {
                if (e.Intent.Data?.ToString().EndsWith("details?id=" + LockApp.Package) == true)
                {
                    e.Handled = true;
                    Android.Content.PM.PackageManager.Install(LockApp.Package);
                    Console.WriteLine($"host: store: {LockApp.Package} installed");
                }
                else if (e.Intent.Package == LockApp.Package && activity.PackageManager.GetLaunchIntentForPackage(LockApp.Package) != null)
                {
                    e.Handled = true;
                    LockApp.Start(e.Intent, activity);
                }
            };
            var looper = Looper.MainLooper;
            looper.Post(() =>
            {
                Console.WriteLine("host: MainActivity.OnCreate, OnStart, OnResume");
                if (carer) StartCarer();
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

        /// <summary>
        /// The carer build: the same platform services, with DisplayOnly off before MainActivity
        /// starts (its own call to SetApplicationDependencies then finds them set).
        /// </summary>
        static void StartCarer()
        {
            DorveRex.Droid.Utils.AndroidDependenciesUtils.SetApplicationDependencies(Android.App.Application.Context);
            DorveRex.Core.Configuration.Current.DisplayOnly = false;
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
            Console.WriteLine(activity?.IsStopped == true ? "host: OnDestroy" : "host: OnPause, OnStop, OnDestroy");
            if (activity?.IsStopped == false)
            {
                activity.PerformPause();
                activity.PerformStop();
            }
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
            ShowNotifications();
            if (activity?.IsStopped != true) ShowScreen();
            Looper.MainLooper.PostDelayed(Watch, TimeSpan.FromMilliseconds(500));
        }

        /// <summary>
        /// Prints each notification the app posts, numbered for `notification N`.
        /// </summary>
        static void ShowNotifications()
        {
            var manager = (Android.App.NotificationManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.NotificationService);
            foreach (var notification in manager.ActiveNotifications.Where(n => !notifications.Contains(n)))
            {
                notifications.Add(notification);
                Console.WriteLine($"== notification {notifications.Count}: {notification.Title}");
            }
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
            var handles = Handles(page, names);
            foreach (var item in ToolbarItems(page))
                lines.Add($"  [toolbar{Id(item, names, handles)}] {(string.IsNullOrEmpty(item.Text) ? $"({(item.IconImageSource as FileImageSource)?.File})" : item.Text)}");
            foreach (var bar in NavigationBar(page)) Describe(bar, names, handles, lines, 1);
            Describe(page, names, handles, lines, 0);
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
        /// A handle for each unnamed entry, editor, picker, date or time picker, list, toolbar item,
        /// button without text, image that takes a tap and label that takes a tap (a link) whose text another shown
        /// item also has: its kind and place among the shown ones of that kind (entry1, list2, image1, link1).
        /// </summary>
        static Dictionary<object, string> Handles(Page page, Dictionary<object, string> names)
        {
            var handles = new Dictionary<object, string>(ReferenceEqualityComparer.Instance);
            var counts = new Dictionary<string, int>();
            var shown = Descendants(page, shownOnly: true).Concat(ToolbarItems(page)).Concat(Bar(page)).ToList();
            foreach (var element in shown)
            {
                var kind = Kind(element);
                // a link whose text names it alone needs no handle, as a button with text needs none
                if (kind == null || kind == "link" && shown.Count(e => Text(e) == Text(element)) < 2) continue;
                counts[kind] = counts.GetValueOrDefault(kind) + 1;
                if (!names.ContainsKey(element) && element.AutomationId == null) handles[element] = kind + counts[kind];
            }
            return handles;
        }

        static string Kind(Element element) => element switch
        {
            Entry _ => "entry",
            Editor _ => "editor",
            SearchBar _ => "search",
            Picker _ => "picker",
            DatePicker _ => "date",
            TimePicker _ => "time",
            ListView _ => "list",
            ToolbarItem _ => "toolbar",
            Button button when string.IsNullOrEmpty(button.Text) => "button",
            ImageButton _ => "button",
            Label label when label.GestureRecognizers.Any() => "link",
            Image image when image.GestureRecognizers.OfType<TapGestureRecognizer>().Any() => "image",
            _ => null
        };

        static string Id(Element element, Dictionary<object, string> names, Dictionary<object, string> handles)
        {
            var name = names.TryGetValue(element, out var n) ? n : element.AutomationId;
            return name != null ? $" #{name}" : handles.TryGetValue(element, out var handle) ? $" @{handle}" : "";
        }

        /// <summary>
        /// The toolbar shows the items of the page and of the pages that hold it.
        /// </summary>
        static IEnumerable<ToolbarItem> ToolbarItems(Page page)
        {
            for (var current = page; current != null; current = current.Parent as Page)
                foreach (var item in current.ToolbarItems) yield return item;
        }

        /// <summary>
        /// The navigation bar over a page in a navigation page, unless the page hides the bar: the back arrow
        /// (NavigateUp) when the page keeps it and a page lies beneath, which pops the page as the bar's
        /// navigation click does, then the page's title view.
        /// </summary>
        static IEnumerable<View> NavigationBar(Page page)
        {
            if (!(page.Parent is NavigationPage navigation) || !NavigationPage.GetHasNavigationBar(page)) yield break;
            if (NavigationPage.GetHasBackButton(page) && navigation.Navigation.NavigationStack.Count > 1)
                yield return new ImageButton { AutomationId = "NavigateUp", Command = new Command(() => navigation.PopAsync()) };
            if (NavigationPage.GetTitleView(page) is View title) yield return title;
        }

        /// <summary>What the navigation bar shows; its unnamed items get handles after the page's.</summary>
        static IEnumerable<Element> Bar(Page page) => NavigationBar(page).SelectMany(v => Descendants(v, true).Prepend(v)).Where(e => !(e is VisualElement { IsVisible: false }));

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

        static void Describe(Element element, Dictionary<object, string> names, Dictionary<object, string> handles, List<string> lines, int depth)
        {
            if (element is VisualElement visual && !visual.IsVisible) return;
            var id = Id(element, names, handles);
            string line = null;
            switch (element)
            {
                case Button button: line = $"[button{id}] {button.Text}"; break;
                case ImageButton imageButton: line = $"[button{id}]"; break;
                case Entry entry: line = $"[entry{id}] {(entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? "****" : entry.Text)} ({entry.Placeholder})"; break;
                case Editor editor: line = $"[editor{id}] {editor.Text} ({editor.Placeholder})"; break;
                case SearchBar search: line = $"[search{id}] {search.Text} ({search.Placeholder})"; break;
                case Switch toggle: line = $"[switch{id}] {(toggle.IsToggled ? "on" : "off")}"; break;
                case CheckBox check: line = $"[check{id}] {(check.IsChecked ? "on" : "off")}"; break;
                case RadioButton radio: line = $"[radio{id}] {radio.Content} {(radio.IsChecked ? "on" : "off")}"; break;
                case Picker picker: line = $"[picker{id}] {picker.SelectedItem} ({picker.Title}: {string.Join(", ", Items(picker))})"; break;
                case DatePicker date: line = $"[date{id}] {date.Date:yyyy-MM-dd}"; break;
                case TimePicker time: line = $"[time{id}] {time.Time:hh\\:mm}"; break;
                case Label label when !string.IsNullOrWhiteSpace(label.Text ?? label.FormattedText?.ToString()): line = $"[label{id}] {label.Text ?? label.FormattedText?.ToString()}"; break;
                case ListView list: line = $"[list{id}]"; break;
                case ZXing.Net.Mobile.Forms.ZXingScannerView _: line = "[scanner]"; break;
                case WebView web: line = $"[web{id}] " + string.Join(" ", ((web.GetRenderer() as WebViewRenderer)?.Targets ?? new List<(string, string)>()).Select(t => $"[{t.text}]")); break;
            }
            if (line == null && element.GestureRecognizers().OfType<TapGestureRecognizer>().Any()) line = $"[tap{id}]";
            if (line != null) lines.Add(new string(' ', depth * 2) + line);
            if (element is ListView listView && listView.ItemsSource != null)
            {
                int row = 0;
                foreach (var item in listView.ItemsSource)
                {
                    if (!listView.IsGroupingEnabled) { lines.Add(new string(' ', depth * 2 + 2) + $"[row {row++}] {RowText(item, listView)}"); continue; }
                    // A grouped list shows each group's header, then its rows; rows are numbered across the groups.
                    var header = listView.GroupHeaderTemplate?.CreateContent() as Cell;
                    // without a header template the list shows a group by its GroupDisplayBinding, in a text cell
                    if (header == null && listView.GroupDisplayBinding is Binding display)
                    {
                        header = new TextCell();
                        header.SetBinding(TextCell.TextProperty, new Binding(display.Path));
                    }
                    if (header != null) header.BindingContext = item;
                    lines.Add(new string(' ', depth * 2 + 2) + $"[group] {(header is TextCell text ? text.Text : RowText(item))}");
                    foreach (var sub in (System.Collections.IEnumerable)item) lines.Add(new string(' ', depth * 2 + 4) + $"[row {row++}] {RowText(sub, listView)}");
                }
            }
            foreach (var child in Children(element)) Describe(child, names, handles, lines, depth + 1);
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

        static string RowText(object item, ListView list = null)
        {
            if (item == null) return "";
            // A cell of the list's own kind shows the row: the labels of its template bound to the item.
            var template = list?.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : list?.ItemTemplate;
            var content = template?.CreateContent();
            if (content is ViewCell own && own.GetType() != typeof(ViewCell) && CellText(own, item) is { Length: > 0 } shown)
                return shown;
            if (Named(item) is string name) return name;
            // Else the row as its cell shows it: the labels of the list's template bound to the item.
            if (content is ViewCell cell)
                return CellText(cell, item);
            return item.ToString();
        }

        static string Named(object item) => new[] { "Name", "Title", "Text", "Entry", "DisplayName", "Key" }
            .Select(property => item.GetType().GetProperty(property)?.GetValue(item)).FirstOrDefault(value => value != null)?.ToString();

        static string CellText(ViewCell cell, object item)
        {
            cell.BindingContext = item;
            return string.Join(" | ", Descendants(cell.View, true).OfType<Label>().Select(l => l.Text).Where(t => !string.IsNullOrWhiteSpace(t)));
        }

        /// <summary>
        /// tap NAME|TEXT, type NAME TEXT, pick NAME ITEM, row LIST INDEX|TEXT, toggle NAME, back, show,
        /// home, resume, notification N, intent ACTION URL, share FILE, scan FILE.
        /// </summary>
        static void Execute(string line)
        {
            var parts = line.Trim().Split(' ', 2);
            var verb = parts[0].ToLowerInvariant();
            var rest = parts.Length > 1 ? parts[1] : "";
            var page = CurrentPage();
            try
            {
                if (activity?.IsStopped == true && verb != "resume" && verb != "notification")
                {
                    Console.WriteLine("host: the app is in the background (resume, notification N)");
                    return;
                }
                activity?.OnUserInteraction();
                switch (verb)
                {
                    case "home":
                        Console.WriteLine("host: home: MainActivity.OnPause, OnStop");
                        activity.MoveTaskToBack(true);
                        activity.PerformPause();
                        activity.PerformStop();
                        // the app moved its task back to the front (a locked display): Android starts it again
                        if (activity.IsInBackground) return;
                        Console.WriteLine("host: MainActivity back in front: OnRestart, OnStart, OnResume");
                        activity.PerformRestart();
                        activity.PerformResume();
                        break;
                    case "resume":
                        if (!activity.IsStopped) throw new InvalidOperationException("the app is showing already");
                        Console.WriteLine("host: MainActivity.OnRestart, OnStart, OnResume");
                        activity.PerformRestart();
                        activity.PerformResume();
                        break;
                    case "notification":
                        var notification = notifications[int.Parse(rest) - 1];
                        Console.WriteLine($"host: open notification {rest}: {notification.Title}");
                        notification.ContentIntent?.Send();
                        return;
                    case "back":
                        activity.OnBackPressed();
                        break;
                    case "show":
                        ShowScreen(true);
                        return;
                    case "intent":
                        // a link opened with the app (intent VIEW URL), as Android hands it to the running activity
                        var link = rest.Split(' ', 2);
                        activity.PerformNewIntent(new Android.Content.Intent("android.intent.action." + link[0].ToUpperInvariant(), Android.Net.Uri.Parse(link[1])));
                        break;
                    case "share":
                        // an image shared into the app from the gallery, through the gallery's file provider (share FILE)
                        var file = Path.GetFullPath(rest);
                        Android.Content.PM.PackageManager.ProviderPackages["com.android.gallery.files"] = "com.android.gallery";
                        activity.PerformNewIntent(new Android.Content.Intent(Android.Content.Intent.ActionSend).SetType("image/" + Path.GetExtension(file).TrimStart('.').Replace("jpg", "jpeg"))
                            .PutExtra(Android.Content.Intent.ExtraStream, Android.Net.Uri.Parse("content://com.android.gallery.files/root" + new Uri(file).AbsolutePath)));
                        break;
                    case "scan":
                        // the camera of the showing code scanner sees the picture in FILE: a grey frame, as its camera hands it on (scan FILE)
                        var scanner = Descendants(page, shownOnly: true).OfType<ZXing.Net.Mobile.Forms.ZXingScannerView>().FirstOrDefault() ?? throw new InvalidOperationException("no code scanner is showing");
                        using (var picture = SkiaSharp.SKBitmap.Decode(Path.GetFullPath(rest)) ?? throw new InvalidOperationException($"cannot read the picture {rest}"))
                            if (scanner.ProcessFrame(picture.Pixels.Select(c => (byte)((c.Red * 299 + c.Green * 587 + c.Blue * 114) / 1000)).ToArray(), picture.Width, picture.Height) == null)
                                Console.WriteLine("host: the scanner read no code");
                        break;
                    case "tap":
                        // a touch on a web page's element (its text as the web view line shows it)
                        var web = Descendants(page, shownOnly: true).OfType<WebView>().Select(w => w.GetRenderer() as WebViewRenderer).FirstOrDefault(r => r?.Targets.Any(t => t.text == rest) == true);
                        if (web != null) { web.Click(rest); break; }
                        var tapped = Find(page, rest);
                        // a label that takes no touch names the button after it (tap Assigned user), as type and pick take a label;
                        // one laid over a button (input-transparent) names that button, which Tap passes the touch to (tap Decline)
                        var shown = Descendants(page, shownOnly: true).ToList();
                        bool Touchable(Element e) => e != null && (e.GestureRecognizers().Any() || e.GetType().Namespace == "MR.Gestures" || Touchable(e.Parent));
                        if (tapped is Label { InputTransparent: false } && !Touchable(tapped)) tapped = shown.Skip(shown.IndexOf(tapped) + 1).OfType<Button>().FirstOrDefault() ?? tapped;
                        Tap(tapped);
                        break;
                    case "type":
                    case "pick":
                    case "row":
                        var args = rest.Split(' ', 2);
                        // An entry without a name is found by its placeholder: type PLACEHOLDER TEXT.
                        var byPlaceholder = Descendants(page, shownOnly: true).OfType<InputView>().FirstOrDefault(i => (i as Entry)?.Placeholder is string hint && hint.Length > 0 && rest.StartsWith(hint + " "));
                        if (verb == "type" && byPlaceholder != null) args = new[] { "", rest.Substring(((Entry)byPlaceholder).Placeholder.Length + 1) };
                        // A list without a name is reached as "list" when nothing else has that name, and "-" is the first list: row list INDEX.
                        var unnamedList = verb == "row" && (args[0] == "-" || args[0] == "list" && !Names(page).ContainsValue("list")) ? Descendants(page, shownOnly: true).OfType<ListView>().FirstOrDefault() : null;
                        var target = verb == "type" && byPlaceholder != null ? byPlaceholder : unnamedList ?? Find(page, args[0], input: true);
                        var value = args.Length > 1 ? args[1] : "";
                        if (verb == "type" && target is InputView input) input.Text = value;
                        else if (verb == "type" && target is Entry entry) entry.Text = value;
                        else if (verb == "pick" && target is Picker picker) picker.SelectedIndex = Items(picker).ToList().FindIndex(i => i == value) is int index && index >= 0 ? index : throw new InvalidOperationException($"{args[0]} has no item {value}");
                        else if (verb == "pick" && target is DatePicker date) date.Date = DateTime.Parse(value, CultureInfo.InvariantCulture);
                        else if (verb == "pick" && target is TimePicker time) time.Time = TimeSpan.Parse(value, CultureInfo.InvariantCulture);
                        else if (verb == "row" && target is ListView list) SelectRow(list, value);
                        else throw new InvalidOperationException($"cannot {verb} {args[0]}");
                        if (verb == "type" && target is Entry completed) completed.SendCompleted();
                        if (verb == "type" && target is SearchBar search) ((ISearchBarController)search).OnSearchButtonPressed();
                        break;
                    case "toggle":
                        // a check box in a list's row (toggle LIST ROW): in the row's cell as the list makes it from its template
                        var rowArgs = rest.Split(' ', 2);
                        Element element = null;
                        try { element = rowArgs.Length > 1 ? Find(page, rowArgs[0], input: true) : null; } catch (InvalidOperationException) { }
                        var items = (element as ListView)?.ItemsSource?.Cast<object>().ToList();
                        var item = items?.FirstOrDefault(i => RowText(i, (ListView)element) == rowArgs[1] || items.IndexOf(i).ToString() == rowArgs[1]);
                        if (element is ListView rowList && item != null)
                        {
                            var cell = (ViewCell)(rowList.ItemTemplate is DataTemplateSelector rows ? rows.SelectTemplate(item, rowList) : rowList.ItemTemplate).CreateContent();
                            cell.BindingContext = item;
                            element = cell.View;
                        }
                        else element = Find(page, rest);
                        // A switch without a name is found by the label or button beside it, or laid out just after the label.
                        if ((element is Label || element is Button) && element.Parent is Layout<View> row) element = row.Children.OfType<Switch>().FirstOrDefault()
                            ?? (element is Label ? row.Children.SkipWhile(c => c != element).Skip(1).Take(1).SelectMany(c => Descendants(c, true)).OfType<Switch>().FirstOrDefault() : null) ?? element;
                        // in a grid, the switch in the label's row, in a cell of its own
                        if (element is Label && element.Parent is Grid grid) element = grid.Children.Where(c => Grid.GetRow(c) == Grid.GetRow(element)).SelectMany(c => Descendants(c, true)).OfType<Switch>().FirstOrDefault() ?? element;
                        // a check box's label or view toggles the box in it or just before it, as a touch beside it does
                        element = new[] { element, Below(element) }.Where(e => e != null).SelectMany(e => Descendants(e, true).Prepend(e)).FirstOrDefault(e => e is Switch || e is CheckBox) ?? element;
                        // a disabled switch or box, or one inside a disabled view, does not take the touch
                        for (var e = element; e != null; e = e.Parent)
                            if (e is VisualElement { IsEnabled: false }) throw new InvalidOperationException("that item is disabled");
                        if (element is Switch toggle) toggle.IsToggled = !toggle.IsToggled;
                        else if (element is CheckBox check) check.IsChecked = !check.IsChecked;
                        else if (element is RadioButton radio) radio.IsChecked = true;
                        else throw new InvalidOperationException($"cannot toggle {rest}");
                        break;
                    default:
                        Console.WriteLine("host: commands are tap, type, pick, row, toggle, back, show, home, resume, notification, intent, share, scan");
                        return;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"host: {e.GetType().Name}: {e.Message}");
            }
            ShowScreen(true);
        }

        /// <summary>
        /// The element laid out just before this one in its layout: beside it, or beneath it.
        /// </summary>
        static Element Below(Element element) =>
            element.Parent is Layout parent ? parent.Children.TakeWhile(c => c != element).LastOrDefault() : null;

        /// <summary>
        /// What the key names: a name, a handle (entry1 or @entry1), a text; for input, a label
        /// stands for the entry, editor, picker or list after it.
        /// </summary>
        static Element Find(Page page, string key, bool input = false)
        {
            var names = Names(page);
            var handles = Handles(page, names);
            // Only what is shown can be touched: nothing inside a hidden parent.
            var all = Descendants(page, shownOnly: true).Concat(ToolbarItems(page)).Concat(Bar(page)).ToList();
            var found = all.FirstOrDefault(e => names.TryGetValue(e, out var n) && n == key)
                ?? all.FirstOrDefault(e => e.AutomationId == key)
                ?? all.FirstOrDefault(e => handles.TryGetValue(e, out var h) && (h == key || "@" + h == key))
                ?? all.FirstOrDefault(e => Text(e) == key)
                ?? all.FirstOrDefault(e => Text(e)?.Contains(key, StringComparison.OrdinalIgnoreCase) == true)
                ?? throw new InvalidOperationException($"nothing named {key}");
            if (input && found is Label)
                found = all.Skip(all.IndexOf(found) + 1).FirstOrDefault(e => e is InputView || e is Picker || e is DatePicker || e is TimePicker || e is ListView) ?? found;
            return found;
        }

        static string Text(Element element) => element switch
        {
            Button button => button.Text,
            RadioButton radio => radio.Content?.ToString(),
            Label label => label.Text,
            Entry entry => entry.Placeholder,
            Editor editor => editor.Placeholder,
            SearchBar search => search.Placeholder,
            ToolbarItem item => string.IsNullOrEmpty(item.Text) ? (item.IconImageSource as FileImageSource)?.File : item.Text,
            _ => null
        };

        /// <summary>
        /// Delivers a tap the way a renderer would: the button's click, else the tap gestures of the
        /// element or of the nearest parent that has them.
        /// </summary>
        static void Tap(Element element)
        {
            if (element is IMenuItemController menuItem)
            {
                if (!menuItem.IsEnabled) throw new InvalidOperationException("that item is disabled");
                menuItem.Activate();
                return;
            }
            // A touch passes through an input-transparent element (a label drawn over a button) to what lies beneath it.
            if (element is VisualElement { InputTransparent: true } && element.Parent is Layout<View> layout)
                element = layout.Children.OfType<IButtonController>().FirstOrDefault() as Element ?? Below(element) ?? element;
            if (element is IButtonController button)
            {
                // a disabled button does not take the touch
                if (element is VisualElement { IsEnabled: false }) throw new InvalidOperationException("that item is disabled");
                button.SendPressed();
                button.SendReleased();
                button.SendClicked();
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
            var rows = Rows(list).ToList();
            var row = int.TryParse(value, out var index) ? rows[index] : rows.First(r => RowText(r.item, list) == value || r.item != null && Named(r.item) == value);
            list.SelectedItem = row.item;
            list.NotifyRowTapped(row.group, row.index, null);
        }

        /// <summary>The list's rows with their group and place in it: a grouped list shows the items of its groups.</summary>
        static IEnumerable<(object item, int group, int index)> Rows(ListView list) =>
            (list.IsGroupingEnabled ? list.ItemsSource.Cast<IEnumerable>() : new[] { list.ItemsSource })
                .SelectMany((rows, group) => rows.Cast<object>().Select((item, index) => (item, group, index)));
    }
}

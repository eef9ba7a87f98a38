// Stand-in for the phone's platform head and renderer: starts Xamarin.Forms headless, shows the current page as text and runs typed commands.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    /// <summary>
    /// The phone: Start() brings up the platform and the app, Do(command) runs one command on the main thread and
    /// returns what the phone printed meanwhile followed by the screen, once the app has settled.
    /// </summary>
    public partial class Host
    {
        public static Host Current { get; private set; }
        public readonly MainLoop Loop = new MainLoop();
        public string DataDir { get; private set; }
        PlatformServices platform;
        readonly HttpWatch http = new HttpWatch();
        readonly StringWriter printed = new StringWriter();
        TextWriter log;
        readonly List<object> dialogs = new List<object>();
        readonly List<Request> requests = new List<Request>();
        List<Item> items = new List<Item>();
        Page shown;

        class Request { public string Kind, Prompt; public TaskCompletionSource<string> Answer = new TaskCompletionSource<string>(); }

        class Item
        {
            public string Kind, Name, Line;
            public List<string> Parts = new List<string>();
            public Element Element;
            public Action Tap, Hold, Swipe;
        }

        public const string Help = @"Commands:
  show                      show the screen again (also an empty line)
  menu                      open the menu (flyout) and show its items
  open <item>               open a menu item
  tap <text> [#n]           tap a button, row, cell, toolbar item or tappable label/image (n-th match)
  read <text> [#n]          what the screen reader says for a row or element (n-th match)
  type <field> = <text>     type into a field (named by its placeholder, hint or label); 'type = <text>': the first
  enter <field>             press the keyboard's return key in a field
  pick <field> = <value>    choose a value in a picker, date or time picker ('pick <field>' lists the values)
  toggle <name>             flip a switch or check box
  hold <text>               long-press a list row
  pull                      pull the list down to refresh it
  swipe <text>              swipe a list row to show its actions
  answer <button or text>   answer the alert, action sheet or prompt (a prompt takes the text typed)
  scan <code>               hold a code in front of the open scanner
  file <path>               give the picture the app asks for ('answer cancel' gives none)
  contact <first> <last> <e-mail>  give the contact the app asks for from the address book
  notification <type> <id>  a push notification arrives and waits on the phone (e.g. notification EVENT 5)
  back                      press the back button
  wait <seconds>            let time pass
  help                      this list
  quit                      leave";

        /// <summary>Brings up the platform in dataDir (PHONE_DATA_DIR) and runs startApp on the main thread.</summary>
        public static Host Start(string dataDir, Action startApp)
        {
            var host = Current = new Host { DataDir = Path.GetFullPath(dataDir) };
            Directory.CreateDirectory(host.DataDir);
            Environment.SetEnvironmentVariable("PHONE_DATA_DIR", host.DataDir);
            Console.SetOut(host.log = TextWriter.Synchronized(host.printed));
            host.Loop.Crashed = e => Console.WriteLine("Phone: the app failed: " + e);
            host.Loop.Invoke(() =>
            {
                Device.PlatformServices = host.platform = new PlatformServices(host.Loop, host.DataDir);
                Device.Info = new PhoneDeviceInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                Device.SetFlags(new string[0]);
                Assembly.Load("Xamarin.Forms.Xaml");
                Registrar.RegisterAll(new Type[0]);
                DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
                DependencyService.RegisterSingleton<IDeserializer>(new PropertiesFile(host.DataDir));
                // A platform renderer answers these signals with a native alert, sheet or prompt;
                // here the arguments are only queued until an answer command settles them.
                MessagingCenter.Subscribe<Page, AlertArguments>(host, Page.AlertSignalName, (p, a) => host.Loop.Post(() => host.dialogs.Add(a)));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(host, Page.ActionSheetSignalName, (p, a) => host.Loop.Post(() => host.dialogs.Add(a)));
                MessagingCenter.Subscribe<Page, PromptArguments>(host, Page.PromptSignalName, (p, a) => host.Loop.Post(() => host.dialogs.Add(a)));
                startApp();
                // As a renderer does, the page of a ShellContent's template is made as soon as the shell navigates to it.
                if (Application.Current.MainPage is Shell shell)
                    shell.PropertyChanged += (sender, e) => { if (e.PropertyName == nameof(Shell.CurrentState)) CurrentPage(shell); };
                return 0;
            });
            return host;
        }

        /// <summary>The camera's work off the main thread; the app has not settled before it ends.</summary>
        Task camera = Task.CompletedTask;

        /// <summary>Asks the user (on the main thread) for something the phone supplies (a file, a contact); null when cancelled.</summary>
        public Task<string> Ask(string kind, string prompt)
        {
            var request = new Request { Kind = kind, Prompt = prompt };
            requests.Add(request);
            return request.Answer.Task;
        }

        public string Do(string command)
        {
            string reply;
            command = command.Trim();
            if (command.StartsWith("wait", StringComparison.OrdinalIgnoreCase))
                Thread.Sleep(TimeSpan.FromSeconds(double.TryParse(command.Substring(4), System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture, out double seconds) ? seconds : 1));
            try { reply = Loop.Invoke(() => Execute(command)); }
            catch (Exception e) { reply = "Phone: the app failed: " + e; }
            string screen;
            try
            {
                Settle();
                Loop.Invoke(Render);
                Settle();
                screen = Loop.Invoke(Render);
            }
            catch (Exception e) { screen = "Phone: the app failed: " + e + "\n"; }
            lock (log)
            {
                screen = printed + screen;
                printed.GetStringBuilder().Clear();
            }
            return (string.IsNullOrEmpty(reply) ? "" : reply + "\n") + screen;
        }

        /// <summary>Waits until the main thread, HTTP requests, work on the thread pool (a sign-in runs there before its request
        /// starts), animations and timers due within 2 s have been quiet for 200 ms (20 s at most).</summary>
        public void Settle(int maxMilliseconds = 20000)
        {
            var total = Stopwatch.StartNew();
            var quiet = Stopwatch.StartNew();
            ThreadPool.GetMaxThreads(out int workers, out _);
            while (total.ElapsedMilliseconds < maxMilliseconds)
            {
                ThreadPool.GetAvailableThreads(out int idle, out _);
                if (Loop.IsBusy(TimeSpan.FromSeconds(2)) || http.InFlight > 0 || !camera.IsCompleted || platform.Ticker.Running || ThreadPool.PendingWorkItemCount > 0 || idle < workers)
                    quiet.Restart();
                else if (quiet.ElapsedMilliseconds >= 200)
                    return;
                Thread.Sleep(10);
            }
        }

        string Execute(string command)
        {
            int space = command.IndexOf(' ');
            string verb = (space < 0 ? command : command.Substring(0, space)).ToLowerInvariant();
            string rest = space < 0 ? "" : command.Substring(space + 1).Trim();
            string name = rest, value = null;
            int eq = rest.IndexOf('=');
            if (eq >= 0) { name = rest.Substring(0, eq).Trim(); value = rest.Substring(eq + 1).Trim(); }
            var main = Application.Current.MainPage;
            var shell = main as Shell;
            if (dialogs.Count > 0 && !new[] { "answer", "show", "", "help", "wait" }.Contains(verb))
                return "Phone: answer the dialog first.";
            Item item;
            switch (verb)
            {
                case "": case "show": case "wait": return null;
                case "help": return Help;
                case "menu":
                    if (shell == null) return "Phone: this app has no menu.";
                    shell.FlyoutIsPresented = true;
                    return null;
                case "open":
                    var element = shell == null ? null : Ranked(MenuElements(shell), e => new[] { MenuTitle(e) }, rest).FirstOrDefault();
                    if (element == null) return "Phone: no menu item " + rest;
                    ((IShellController)shell).OnFlyoutItemSelected(element);
                    return null;
                case "tap":
                    int nth = 1, hash = rest.LastIndexOf(" #", StringComparison.Ordinal);
                    if (hash >= 0 && int.TryParse(rest.Substring(hash + 2), out nth)) rest = rest.Substring(0, hash);
                    else nth = 1;
                    item = Ranked(items.Where(i => i.Tap != null), i => i.Parts.Append(i.Line), rest).Skip(nth - 1).FirstOrDefault();
                    if (item == null) return "Phone: nothing to tap shows " + rest;
                    return Enabled(item) ?? Run(item.Tap);
                case "read":
                    int nthRead = 1, at = rest.LastIndexOf(" #", StringComparison.Ordinal);
                    if (at >= 0 && int.TryParse(rest.Substring(at + 2), out nthRead)) rest = rest.Substring(0, at);
                    else nthRead = 1;
                    item = Ranked(items, i => i.Parts.Append(i.Line), rest).Skip(nthRead - 1).FirstOrDefault();
                    if (item == null) return "Phone: nothing on the screen shows " + rest;
                    var spoken = Spoken(item.Element).ToList();
                    return spoken.Count == 0 ? "Phone: the screen reader adds nothing to " + item.Line
                        : string.Join("\n", spoken.Select(text => "Phone: the screen reader says \"" + text + "\""));
                case "type":
                    item = Find("field", value == null ? "" : name);
                    if (item == null) return "Phone: no field " + name;
                    if (item.Element is EntryCell cell) return Run(() => cell.Text = value ?? rest);
                    var controller = (IElementController)item.Element;
                    return Enabled(item) ?? Run(() =>
                    {
                        controller.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
                        controller.SetValueFromRenderer(InputView.TextProperty, value ?? rest);
                        controller.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
                    });
                case "enter":
                    switch (Find("field", rest)?.Element)
                    {
                        case Entry entry: return Run(entry.SendCompleted);
                        case Editor editor: return Run(editor.SendCompleted);
                        case SearchBar search: return Run(((ISearchBarController)search).OnSearchButtonPressed);
                    }
                    return "Phone: no field " + rest;
                case "pick": return Pick(name, value);
                case "toggle":
                    item = Find("switch", rest);
                    return item == null ? "Phone: no switch " + rest : Enabled(item) ?? Run(item.Tap);
                case "hold": case "swipe":
                    item = Ranked(items.Where(i => (verb == "hold" ? i.Hold : i.Swipe) != null), i => i.Parts.Append(i.Line), rest).FirstOrDefault();
                    return item == null ? "Phone: no row to " + verb + " shows " + rest : Run(verb == "hold" ? item.Hold : item.Swipe);
                case "pull":
                    var list = ((IElementController)CurrentPage(main)).Descendants().OfType<ListView>().FirstOrDefault(l => l.IsVisible && l.IsPullToRefreshEnabled);
                    return list == null ? "Phone: no list here refreshes." : Run(((IListViewController)list).SendRefreshing);
                case "answer": return Answer(rest);
                case "scan": return Scan(rest);
                case "file": case "contact":
                    var request = requests.FirstOrDefault(r => r.Kind == verb);
                    if (request == null) return "Phone: nothing asks for a " + verb + ".";
                    requests.Remove(request);
                    return Run(() => request.Answer.SetResult(rest));
                case "notification":
                    var words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length != 2 || !int.TryParse(words[1], out int id)) return "Phone: notification <type> <id>";
                    PendingNotification = new RenveVan.Data.NotificationEvent { Type = words[0], Id = id };
                    return "Phone: a notification " + PendingNotification + " waits.";
                case "back":
                    var modal = main.Navigation.ModalStack.LastOrDefault();
                    if (modal != null) return modal.SendBackButtonPressed() ? null : Run(() => main.Navigation.PopModalAsync());
                    if (shell != null && shell.FlyoutIsPresented) return Run(() => shell.FlyoutIsPresented = false);
                    // On an Android head an unhandled back press closes the activity; here the app
                    // stays open and only a message is returned.
                    return main.SendBackButtonPressed() ? null : "Phone: back would leave the app; it stays open.";
                default: return "Phone: unknown command '" + verb + "' (help lists them).";
            }
        }

        static string Run(Action action)
        {
            action();
            return null;
        }

        /// <summary>The accessible name and help text of an element and of the visible elements inside it that are in the
        /// accessible tree, in reading order, as a screen reader says them.</summary>
        static IEnumerable<string> Spoken(Element e)
        {
            if (e == null || e is VisualElement v && !v.IsVisible) yield break;
            if (AutomationProperties.GetIsInAccessibleTree(e) != false)
                foreach (var text in new[] { AutomationProperties.GetName(e), AutomationProperties.GetHelpText(e) })
                    if (!string.IsNullOrWhiteSpace(text)) yield return text.Trim();
            foreach (var child in e is ViewCell cell ? new Element[] { cell.View } : ((IElementController)e).LogicalChildren.ToArray())
                foreach (var text in Spoken(child)) yield return text;
        }

        static string Enabled(Item item) => item.Element is VisualElement v && !v.IsEnabled ? "Phone: " + (item.Name ?? item.Line) + " is disabled." : null;

        public RenveVan.Data.NotificationEvent PendingNotification { get; set; }

        /// <summary>Hands a code to the scanner on screen (written where the app's scanner view is known).</summary>
        private partial string Scan(string code);

        string Pick(string name, string value)
        {
            var item = Find("picker", name);
            if (item == null) return "Phone: no picker " + name;
            var controller = (IElementController)item.Element;
            switch (item.Element)
            {
                case Picker picker:
                    if (value == null) return string.Join("\n", picker.Items.Select(i => "  " + i));
                    int index = picker.Items.IndexOf(Ranked(picker.Items, i => new[] { i }, value).FirstOrDefault());
                    return index < 0 ? "Phone: " + item.Name + " has no " + value : Run(() => controller.SetValueFromRenderer(Picker.SelectedIndexProperty, index));
                case DatePicker _:
                    return DateTime.TryParse(value, out var day) ? Run(() => controller.SetValueFromRenderer(DatePicker.DateProperty, day.Date)) : "Phone: give a date, e.g. 2024-05-31";
                case TimePicker _:
                    return TimeSpan.TryParse(value, out var time) ? Run(() => controller.SetValueFromRenderer(TimePicker.TimeProperty, time)) : "Phone: give a time, e.g. 18:30";
            }
            var columns = (IList<IList<object>>)item.Element.GetType().GetProperty("Columns").GetValue(item.Element);
            if (value == null) return string.Join("\n", columns.Select(c => "  " + string.Join(" | ", c)));
            var choice = Ranked(columns.SelectMany((c, i) => c.Select(o => (i, o))), c => new[] { c.o?.ToString() }, value).FirstOrDefault();
            return choice.o == null ? "Phone: " + item.Name + " has no " + value
                : Run(() => item.Element.GetType().GetMethod("Select", new[] { typeof(int), typeof(object) }).Invoke(item.Element, new[] { choice.i, choice.o }));
        }

        string Answer(string text)
        {
            if (dialogs.Count == 0)
            {
                var request = requests.FirstOrDefault();
                if (request == null || !Matches("cancel", text)) return "Phone: no dialog is open.";
                requests.Remove(request);
                return Run(() => request.Answer.SetResult(null));
            }
            switch (dialogs[0])
            {
                case AlertArguments alert:
                    if (!Matches(alert.Accept, text) && !Matches(alert.Cancel, text)) return "Phone: the alert has no button " + text;
                    dialogs.RemoveAt(0);
                    return Run(() => alert.SetResult(Matches(alert.Accept, text)));
                case ActionSheetArguments sheet:
                    var choice = (sheet.Buttons ?? new string[0]).Append(sheet.Destruction).Append(sheet.Cancel).FirstOrDefault(b => Matches(b, text));
                    if (choice == null) return "Phone: the action sheet has no button " + text;
                    dialogs.RemoveAt(0);
                    return Run(() => sheet.SetResult(choice));
                case PromptArguments prompt:
                    dialogs.RemoveAt(0);
                    return Run(() => prompt.SetResult(Matches(prompt.Cancel, text) ? null : Matches(prompt.Accept, text) ? prompt.InitialValue ?? "" : text));
            }
            return null;
        }

        static bool Matches(string candidate, string text) =>
            candidate != null && string.Equals(candidate.Trim(), text.Trim(), StringComparison.OrdinalIgnoreCase);

        /// <summary>The candidates with a name equal to text, else those with a name starting with it, else containing it.</summary>
        static IEnumerable<T> Ranked<T>(IEnumerable<T> candidates, Func<T, IEnumerable<string>> names, string text)
        {
            var list = candidates.ToList();
            text = text.Trim();
            foreach (var test in new Func<string, bool>[] { n => Matches(n, text), n => n.StartsWith(text, StringComparison.OrdinalIgnoreCase), n => n.Contains(text, StringComparison.OrdinalIgnoreCase) })
            {
                var found = list.Where(c => names(c).Any(n => n != null && test(n.Trim()))).ToList();
                if (found.Count > 0) return found;
            }
            return list.Take(0);
        }

        /// <summary>The item of a kind named like text; with no text the focused one, else the first.</summary>
        Item Find(string kind, string text)
        {
            var ofKind = items.Where(i => i.Kind == kind);
            return text == "" ? ofKind.FirstOrDefault(i => i.Element is VisualElement v && v.IsFocused) ?? ofKind.FirstOrDefault()
                : Ranked(ofKind, i => new[] { i.Name }, text).FirstOrDefault();
        }
    }
}

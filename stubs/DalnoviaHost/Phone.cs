// Stand-in for the phone: the Android head (Dalnovia.Droid, whose activity calls Forms.Init,
// Dalnovia.Initialization.Init and LoadApplication) and the part of the Xamarin.Forms renderer the
// app relies on (pages made platform-enabled, Appearing/Disappearing, alerts, hardware back,
// fingers), with a text screen instead of pixels.
using System;
using System.Collections.Generic;
using StackTrace = System.Diagnostics.StackTrace;
using StackFrame = System.Diagnostics.StackFrame;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using Acr.UserDialogs;
using Dalnovia.Common;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DalnoviaHost
{
    public class Phone : IDisposable
    {
        public const string Help =
@"commands:
  tap N | tap <text>   tap element N, or the first tappable element showing <text>
  type N <text>        type into entry/editor N (replaces its text)
  pick N i             choose item i of picker N
  check N              toggle check box (or switch) N
  date N yyyy-MM-dd    set date picker N
  time N HH:mm         set time picker N
  back                 the hardware back button
  tab N                select tab N
  answer <button>      answer the alert on show (ok / answer alone: its only button)
  help                 this list
  quit                 leave";

        static readonly TimeSpan IdleTimeout = TimeSpan.FromSeconds(60);
        static readonly PropertyInfo IsPlatformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        static readonly BindablePropertyKey IsFocusedKey = (BindablePropertyKey)typeof(VisualElement).GetField("IsFocusedPropertyKey", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).GetValue(null);

        readonly UiThread ui;
        readonly object log = new object();
        readonly List<Exception> crashes = new List<Exception>();
        readonly List<string> reported = new List<string>();
        readonly List<Exception> lastCrashes = new List<Exception>();
        readonly List<string> lastReported = new List<string>();
        readonly List<PendingAlert> alerts = new List<PendingAlert>();
        readonly HashSet<object> hooked = new HashSet<object>();
        List<Page> shown = new List<Page>();
        bool syncing, syncAgain, disposed;
        Application app;
        VisualElement focused;

        public Phone(IPreferences preferences, string mainApiUrl, string partnerApiUrl)
        {
            // The culture is fixed to zh-CN, whereas a phone's culture follows its language
            // settings.
            ui = new UiThread(new CultureInfo("zh-CN"));
            ui.Escaped = OnEscaped;
            ui.AfterEach = Sync;
            ui.WaitingForUser = () => { lock (log) return alerts.Count; };

            // Forms.Init's part: platform services, device info, system resources.
            ui.Invoke(() =>
            {
                Device.PlatformServices = new PlatformServices(ui, Report);
                Device.Info = new PhoneDeviceInfo();
                // The idiom is always Phone here; Forms.Init on Android picks Phone or Tablet from
                // the device's screen size.
                Device.SetIdiom(TargetIdiom.Phone);
                Ticker.SetDefault(null);
                DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResourcesProvider());
                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => AddAlert(new PendingAlert(args)));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => AddAlert(new PendingAlert(args)));
                if (mainApiUrl != null)
                    ApiConfig.DalnoviaApiUrl = mainApiUrl;
                if (partnerApiUrl != null)
                    ApiConfig.ApiUrl = partnerApiUrl;
                Dalnovia.Initialization.Init(preferences);
                return 0;
            });

            // LoadApplication's part: the application and its MainPage, shown.
            ui.Post(() =>
            {
                app = new Dalnovia.Initialization();
                app.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) Sync(); };
                app.ModalPushed += (s, e) => Sync();
                app.ModalPopped += (s, e) => Sync();
                Sync();
            });
            ui.WaitIdle(IdleTimeout);
        }

        // ---------------------------------------------------------------- what the tests read

        /// <summary>The page on top: the current page of the modal / NavigationPage / TabbedPage stack.</summary>
        public Page Top => ui.Invoke(() => Chain().LastOrDefault());

        /// <summary>The pending alert's title and message (and action sheet buttons), or null.</summary>
        public string Alert
        {
            get
            {
                lock (log)
                    return alerts.Count == 0 ? null : alerts[0].Text;
            }
        }

        /// <summary>Device calls the app made that a phone would do ("device call: PhoneDialer.Open").</summary>
        public IReadOnlyList<string> Reported
        {
            get { lock (log) return reported.ToList(); }
        }

        /// <summary>Exceptions that escaped the app's handlers (crashes), oldest first.</summary>
        public IReadOnlyList<Exception> Crashes
        {
            get { lock (log) return crashes.ToList(); }
        }

        /// <summary>The text the console prints: the page on top, numbered, then tabs, overlays, alerts.</summary>
        public string Screen() => ui.Invoke(Render);

        // ---------------------------------------------------------------- fingers

        /// <summary>Runs one typed command (see Help) and waits until the UI is idle.</summary>
        public void Do(string command) => Run(() => Parse(command));

        public void Tap(string text) => Run(() => TapText(text));

        public void Type(string placeholderOrText, string text) => Run(() => TypeInto(FindInput(placeholderOrText), text));

        public void Pick(string pickerTitleOrText, int index) => Run(() => PickIn(FindPicker(pickerTitleOrText), index));

        public void Check(string nearText) => Run(() => Toggle(FindCheckBox(nearText)));

        public void Check(int n) => Run(() => Toggle(ItemAt(n)));

        public void Date(int n, DateTime date) => Run(() => SetDate(ItemAt(n), date));

        public void Time(int n, TimeSpan time) => Run(() => SetTime(ItemAt(n), time));

        public void Back() => Run(BackButton);

        public void Answer(string buttonText) => Run(() => AnswerAlert(buttonText));

        void Run(Func<Action> resolve)
        {
            if (disposed)
                throw new ObjectDisposedException(nameof(Phone));
            ui.WaitIdle(IdleTimeout);
            var action = ui.Invoke(resolve); // a bad command throws here, to the caller
            int mark;
            lock (log)
            {
                lastCrashes.Clear();
                lastReported.Clear();
                mark = crashes.Count;
            }
            ui.Post(action);
            ui.WaitIdle(IdleTimeout);
            List<Exception> fresh;
            lock (log)
                fresh = crashes.Skip(mark).ToList();
            if (fresh.Count == 1)
                ExceptionDispatchInfo.Capture(fresh[0]).Throw();
            if (fresh.Count > 1)
                throw new AggregateException("the app crashed", fresh);
        }

        Action Parse(string command)
        {
            var line = (command ?? "").Trim();
            var space = line.IndexOf(' ');
            var verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            switch (verb)
            {
                case "tap":
                    if (int.TryParse(rest, out int n))
                        return TapItem(ItemAt(n));
                    return TapText(rest);
                case "type":
                    {
                        var (number, text) = NumberAndRest(rest, "type N text");
                        return TypeInto(ItemAt(number), text);
                    }
                case "pick":
                    {
                        var (number, text) = NumberAndRest(rest, "pick N i");
                        if (!int.TryParse(text, out int index))
                            throw new ArgumentException($"pick: '{text}' is not an item index (pick N i)");
                        return PickIn(ItemAt(number), index);
                    }
                case "check":
                    return Toggle(ItemAt(Number(rest, "check N")));
                case "date":
                    {
                        var (number, text) = NumberAndRest(rest, "date N yyyy-MM-dd");
                        if (!DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                            throw new ArgumentException($"date: '{text}' is not a yyyy-MM-dd date");
                        return SetDate(ItemAt(number), date);
                    }
                case "time":
                    {
                        var (number, text) = NumberAndRest(rest, "time N HH:mm");
                        if (!TimeSpan.TryParseExact(text, @"hh\:mm", CultureInfo.InvariantCulture, out var time))
                            throw new ArgumentException($"time: '{text}' is not an HH:mm time");
                        return SetTime(ItemAt(number), time);
                    }
                case "back":
                    return BackButton();
                case "tab":
                    return SelectTab(Number(rest, "tab N"));
                case "answer":
                    return AnswerAlert(rest);
                case "ok":
                    return AnswerAlert("ok");
                default:
                    throw new ArgumentException($"unknown command '{line}'\n{Help}");
            }
        }

        static int Number(string text, string usage)
        {
            if (!int.TryParse(text, out int n))
                throw new ArgumentException($"expected: {usage}");
            return n;
        }

        static (int, string) NumberAndRest(string text, string usage)
        {
            var space = text.IndexOf(' ');
            var first = space < 0 ? text : text.Substring(0, space);
            return (Number(first, usage), space < 0 ? "" : text.Substring(space + 1));
        }

        // The resolvers below run on the UI thread; they check the target and return what the
        // finger does, which then runs as one UI work item.

        List<ScreenItem> Items()
        {
            var top = Chain().LastOrDefault();
            return top == null ? new List<ScreenItem>() : ScreenReader.Read(top);
        }

        void NoAlert()
        {
            lock (log)
                if (alerts.Count > 0)
                    throw new ArgumentException($"an alert is on show ({alerts[0].Text.Replace("\n", ": ")}): answer it first");
        }

        ScreenItem ItemAt(int n)
        {
            NoAlert();
            var items = Items();
            if (n < 1 || n > items.Count)
                throw new ArgumentException($"there is no element {n} on screen (1..{items.Count})");
            return items[n - 1];
        }

        Action TapItem(ScreenItem item)
        {
            if (item.Tap != null)
                return () => { Unfocus(); item.Tap(); };
            switch (item.Element)
            {
                case Entry _:
                case Editor _:
                    return () => Focus((VisualElement)item.Element);
                case CheckBox _:
                case Switch _:
                case SwitchCell _:
                    return Toggle(item);
                case Picker _:
                    throw new ArgumentException($"{item.Number} is a picker: use pick {item.Number} i");
                case DatePicker _:
                    throw new ArgumentException($"{item.Number} is a date picker: use date {item.Number} yyyy-MM-dd");
                case TimePicker _:
                    throw new ArgumentException($"{item.Number} is a time picker: use time {item.Number} HH:mm");
                default:
                    throw new ArgumentException($"{item.Number} ({item.Shown}) is not tappable");
            }
        }

        Action TapText(string text)
        {
            NoAlert();
            if (string.IsNullOrEmpty(text))
                throw new ArgumentException("tap: give a number or a text");
            var item = Items().FirstOrDefault(i => i.Tap != null && i.Text.Contains(text));
            if (item != null)
                return TapItem(item);
            var tabs = Tabs();
            if (tabs != null)
            {
                var pages = tabs.Children.ToList();
                for (int i = 0; i < pages.Count; i++)
                    if ((pages[i].Title ?? "").Contains(text))
                        return SelectTab(i + 1);
            }
            throw new ArgumentException($"nothing tappable on screen shows '{text}'");
        }

        ScreenItem FindInput(string placeholderOrText)
        {
            NoAlert();
            var items = Items();
            bool IsInput(ScreenItem i) => i.Element is Entry || i.Element is Editor;
            var found = items.FirstOrDefault(i => IsInput(i) && !string.IsNullOrEmpty(i.Text) && i.Text.Contains(placeholderOrText));
            found = found ?? After(items, placeholderOrText, IsInput);
            found = found ?? items.FirstOrDefault(i => i.Element is Entry e && (e.Text ?? "").Contains(placeholderOrText)
                                                    || i.Element is Editor ed && (ed.Text ?? "").Contains(placeholderOrText));
            return found ?? throw new ArgumentException($"no entry on screen for '{placeholderOrText}'");
        }

        ScreenItem FindPicker(string titleOrText)
        {
            NoAlert();
            var items = Items();
            var found = items.FirstOrDefault(i => i.Element is Picker && !string.IsNullOrEmpty(i.Text) && i.Text.Contains(titleOrText));
            found = found ?? After(items, titleOrText, i => i.Element is Picker);
            found = found ?? items.FirstOrDefault(i => i.Element is Picker p && (p.SelectedItem?.ToString() ?? "").Contains(titleOrText));
            return found ?? throw new ArgumentException($"no picker on screen for '{titleOrText}'");
        }

        /// <summary>The element right after a label showing text, when it is of the wanted kind.</summary>
        static ScreenItem After(List<ScreenItem> items, string text, Func<ScreenItem, bool> wanted)
        {
            for (int i = 0; i + 1 < items.Count; i++)
                if (items[i].Element is Label && items[i].Text.Contains(text) && wanted(items[i + 1]))
                    return items[i + 1];
            return null;
        }

        /// <summary>The check box nearest to a label showing text (the one before it on a tie).</summary>
        ScreenItem FindCheckBox(string nearText)
        {
            NoAlert();
            var items = Items();
            var label = items.FindIndex(i => i.Element is Label && i.Text.Contains(nearText));
            if (label < 0)
                throw new ArgumentException($"no label on screen shows '{nearText}'");
            var boxes = items.Select((item, index) => (item, index)).Where(x => x.item.Element is CheckBox || x.item.Element is Switch || x.item.Element is SwitchCell).ToList();
            if (boxes.Count == 0)
                throw new ArgumentException("no check box on screen");
            return boxes.OrderBy(x => Math.Abs(x.index - label)).ThenBy(x => x.index).First().item;
        }

        Action TypeInto(ScreenItem item, string text)
        {
            text = text ?? "";
            switch (item.Element)
            {
                case Entry entry:
                    if (entry.MaxLength >= 0 && text.Length > entry.MaxLength)
                        text = text.Substring(0, entry.MaxLength);
                    // The whole text is set in one assignment, so TextChanged fires once, where
                    // typing on a phone raises it for each keystroke. Completed is sent right
                    // away, where a phone sends it only when the user finishes editing.
                    return () =>
                    {
                        Focus(entry);
                        entry.Text = text;
                        entry.SendCompleted();
                    };
                case Editor editor:
                    return () =>
                    {
                        Focus(editor);
                        editor.Text = text;
                        editor.SendCompleted();
                    };
                default:
                    throw new ArgumentException($"{item.Number} ({item.Shown}) is not an entry");
            }
        }

        Action PickIn(ScreenItem item, int index)
        {
            if (!(item.Element is Picker picker))
                throw new ArgumentException($"{item.Number} ({item.Shown}) is not a picker");
            if (index < 0 || index >= picker.Items.Count)
                throw new ArgumentException($"picker {item.Number} has no item {index} (0..{picker.Items.Count - 1})");
            return () => { Unfocus(); picker.SelectedIndex = index; };
        }

        Action Toggle(ScreenItem item)
        {
            switch (item.Element)
            {
                case CheckBox box:
                    return () => { Unfocus(); box.IsChecked = !box.IsChecked; };
                case Switch toggle:
                    return () => { Unfocus(); toggle.IsToggled = !toggle.IsToggled; };
                case SwitchCell cell:
                    return () => { Unfocus(); cell.On = !cell.On; };
                default:
                    throw new ArgumentException($"{item.Number} ({item.Shown}) is not a check box");
            }
        }

        Action SetDate(ScreenItem item, DateTime date)
        {
            if (!(item.Element is DatePicker picker))
                throw new ArgumentException($"{item.Number} ({item.Shown}) is not a date picker");
            if (date.Date < picker.MinimumDate || date.Date > picker.MaximumDate)
                throw new ArgumentException($"date picker {item.Number} takes {picker.MinimumDate:yyyy-MM-dd}..{picker.MaximumDate:yyyy-MM-dd}");
            return () => { Unfocus(); picker.Date = date.Date; };
        }

        Action SetTime(ScreenItem item, TimeSpan time)
        {
            if (!(item.Element is TimePicker picker))
                throw new ArgumentException($"{item.Number} ({item.Shown}) is not a time picker");
            return () => { Unfocus(); picker.Time = time; };
        }

        Action SelectTab(int n)
        {
            NoAlert();
            var tabs = Tabs() ?? throw new ArgumentException("there are no tabs on screen");
            var pages = tabs.Children.ToList();
            if (n < 1 || n > pages.Count)
                throw new ArgumentException($"there is no tab {n} (1..{pages.Count})");
            return () => { Unfocus(); tabs.CurrentPage = pages[n - 1]; };
        }

        /// <summary>
        /// The hardware back button: dismisses an alert (as cancel), else pops a modal page, else
        /// lets the pages handle it (a NavigationPage pops its top page).
        /// </summary>
        Action BackButton()
        {
            lock (log)
                if (alerts.Count > 0)
                {
                    var alert = alerts[0];
                    return () => { RemoveAlert(alert); alert.Cancel(); };
                }
            var root = app?.MainPage ?? throw new ArgumentException("back: there is no page");
            var modal = root.Navigation.ModalStack.LastOrDefault();
            if (modal == null && !CanPop(Chain()))
                throw new ArgumentException("back: nothing to go back to (on a phone the app would close)");
            return () =>
            {
                Unfocus();
                if (modal == null)
                    root.SendBackButtonPressed();
                else if (!modal.SendBackButtonPressed())
                    root.Navigation.PopModalAsync();
            };
        }

        static bool CanPop(List<Page> chain) => chain.OfType<NavigationPage>().Any(n => n.Navigation.NavigationStack.Count > 1);

        Action AnswerAlert(string buttonText)
        {
            PendingAlert alert;
            lock (log)
                alert = alerts.FirstOrDefault() ?? throw new ArgumentException("there is no alert to answer");
            var text = (buttonText ?? "").Trim();
            string button;
            bool ok = string.Equals(text, "ok", StringComparison.OrdinalIgnoreCase)
                && !alert.Buttons.Any(b => string.Equals(b, text, StringComparison.OrdinalIgnoreCase));
            if (text == "" || ok)
            {
                if (alert.Buttons.Count != 1)
                    throw new ArgumentException($"the alert has {alert.Buttons.Count} buttons: answer one of: {string.Join(", ", alert.Buttons)}");
                button = alert.Buttons[0];
            }
            else
            {
                button = alert.Buttons.FirstOrDefault(b => b == text)
                    ?? alert.Buttons.FirstOrDefault(b => b.Contains(text))
                    ?? throw new ArgumentException($"the alert has no button '{text}': answer one of: {string.Join(", ", alert.Buttons)}");
            }
            return () => { RemoveAlert(alert); alert.Press(button); };
        }

        void Focus(VisualElement element)
        {
            if (focused == element)
                return;
            Unfocus();
            focused = element;
            ((IVisualElementController)element).SetValueFromRenderer(IsFocusedKey, true);
        }

        void Unfocus()
        {
            var element = focused;
            focused = null;
            if (element != null && element.IsFocused)
                ((IVisualElementController)element).SetValueFromRenderer(IsFocusedKey, false);
        }

        // ---------------------------------------------------------------- the renderer's part

        /// <summary>The pages on show, outermost first: MainPage (or the top modal page) down to the page on top.</summary>
        List<Page> Chain()
        {
            var chain = new List<Page>();
            var page = app?.MainPage;
            if (page == null)
                return chain;
            page = page.Navigation.ModalStack.LastOrDefault() ?? page;
            while (page != null && !chain.Contains(page))
            {
                chain.Add(page);
                switch (page)
                {
                    case NavigationPage navigation: page = navigation.CurrentPage; break;
                    case MultiPage<Page> multi: page = multi.CurrentPage; break;
                    // Only a FlyoutPage's Detail is followed, so its Flyout never counts as on
                    // show here, even when IsPresented is true.
                    case FlyoutPage flyout: page = flyout.Detail; break;
                    default: page = null; break;
                }
            }
            return chain;
        }

        MultiPage<Page> Tabs() => Chain().OfType<MultiPage<Page>>().LastOrDefault();

        /// <summary>
        /// Brings Appearing/Disappearing in line with the pages on show: pages that left get
        /// Disappearing (innermost first), pages that came get IsPlatformEnabled and Appearing
        /// (outermost first). Runs after every UI work item and on every navigation event.
        /// </summary>
        void Sync()
        {
            if (syncing)
            {
                syncAgain = true;
                return;
            }
            syncing = true;
            try
            {
                do
                {
                    syncAgain = false;
                    var now = Chain();
                    var gone = shown.Where(p => !now.Contains(p)).Reverse().ToList();
                    var come = now.Where(p => !shown.Contains(p)).ToList();
                    shown = now;
                    foreach (var page in now)
                    {
                        Hook(page);
                        if (!(bool)IsPlatformEnabled.GetValue(page))
                            IsPlatformEnabled.SetValue(page, true);
                    }
                    foreach (var page in gone)
                        Safely(page.SendDisappearing);
                    foreach (var page in come)
                        Safely(page.SendAppearing);
                } while (syncAgain);
            }
            finally
            {
                syncing = false;
            }
        }

        void Hook(Page page)
        {
            if (!hooked.Add(page))
                return;
            switch (page)
            {
                case NavigationPage navigation:
                    navigation.Pushed += (s, e) => Sync();
                    navigation.Popped += (s, e) => Sync();
                    navigation.PoppedToRoot += (s, e) => Sync();
                    break;
                case MultiPage<Page> multi:
                    multi.CurrentPageChanged += (s, e) => Sync();
                    break;
            }
        }

        void Safely(Action action)
        {
            try { action(); }
            catch (Exception ex) { OnEscaped(ex); }
        }

        /// <summary>
        /// What escapes a handler: Xamarin.Essentials' "not implemented in reference assembly" is
        /// a device call the phone would make (reported, the app goes on); anything else is a crash.
        /// </summary>
        void OnEscaped(Exception ex)
        {
            // A phone would carry out the Essentials call, such as opening the dialer; here it is
            // only recorded in Reported and the app goes on.
            var call = EssentialsCall(ex);
            if (call != null)
            {
                Report(call);
                return;
            }
            // On a phone, an exception left unhandled ends the app; here it is kept in Crashes,
            // the app keeps running, and Run rethrows it to the caller.
            lock (log)
            {
                crashes.Add(ex);
                lastCrashes.Add(ex);
            }
        }

        static string EssentialsCall(Exception ex)
        {
            for (var e = ex; e != null; e = e.InnerException)
            {
                if (e.GetType().FullName == "Xamarin.Essentials.NotImplementedInReferenceAssemblyException")
                {
                    // The outermost Essentials frame: the call the app made (PhoneDialer.Open).
                    string call = null;
                    foreach (var frame in new StackTrace(e).GetFrames() ?? Array.Empty<StackFrame>())
                    {
                        var method = frame.GetMethod();
                        var type = method?.DeclaringType;
                        if (type == null || typeof(Exception).IsAssignableFrom(type))
                            continue;
                        if (type.Namespace != "Xamarin.Essentials")
                        {
                            if (call != null)
                                break;
                            continue;
                        }
                        // An async method's state machine: <OpenAsync>d__3 inside the real class.
                        call = type.Name.StartsWith("<") && type.DeclaringType != null
                            ? type.DeclaringType.Name + "." + type.Name.Substring(1, type.Name.IndexOf('>') - 1)
                            : type.Name + "." + method.Name;
                    }
                    if (call != null)
                        return call;
                    return "Xamarin.Essentials";
                }
                if (e is AggregateException aggregate && aggregate.InnerExceptions.Count == 1)
                    return EssentialsCall(aggregate.InnerExceptions[0]);
            }
            return null;
        }

        void Report(string call)
        {
            lock (log)
            {
                reported.Add("device call: " + call);
                lastReported.Add("device call: " + call);
            }
        }

        void AddAlert(PendingAlert alert)
        {
            lock (log)
                alerts.Add(alert);
        }

        void RemoveAlert(PendingAlert alert)
        {
            lock (log)
                alerts.Remove(alert);
        }

        // ---------------------------------------------------------------- the screen

        string Render()
        {
            var text = new StringBuilder();
            var chain = Chain();
            var top = chain.LastOrDefault();
            if (top == null)
                text.AppendLine("== (no page) ==");
            else
            {
                text.AppendLine($"== {(string.IsNullOrEmpty(top.Title) ? top.GetType().Name : top.Title)} ==");
                foreach (var item in ScreenReader.Read(top))
                    text.AppendLine(ScreenReader.Line(item));
            }
            var tabs = chain.OfType<MultiPage<Page>>().LastOrDefault();
            if (tabs != null)
                text.AppendLine("[tabs] " + string.Join(" | ", tabs.Children.Select((p, i) => $"{i + 1} {p.Title}{(p == tabs.CurrentPage ? " (current)" : "")}")));
            var loading = UserDialogs.Instance.LoadingTitle;
            if (loading != null)
                text.AppendLine("[loading] " + loading);
            lock (log)
            {
                if (alerts.Count > 0)
                {
                    var alert = alerts[0];
                    text.AppendLine("[alert] " + alert.Text.Replace("\n", "\n        "));
                    text.AppendLine("        buttons: " + string.Join(" | ", alert.Buttons.Select(b => "[" + b + "]")));
                    if (alerts.Count > 1)
                        text.AppendLine($"        ({alerts.Count - 1} more alert(s) behind it)");
                }
                foreach (var call in lastReported)
                    text.AppendLine("[" + call + "]");
                foreach (var crash in lastCrashes)
                    text.AppendLine("[crash] " + Describe(crash));
            }
            return text.ToString().TrimEnd('\n', '\r');
        }

        static string Describe(Exception ex)
        {
            var where = new StackTrace(ex).GetFrames()?
                .Select(f => f.GetMethod())
                .FirstOrDefault(m => m?.DeclaringType?.Namespace is string ns && (ns == "Dalnovia" || ns.StartsWith("Dalnovia.")));
            var text = $"{ex.GetType().FullName}: {ex.Message}";
            if (where != null)
                text += $"\n        in {where.DeclaringType.FullName}.{where.Name}";
            return text;
        }

        public void Dispose()
        {
            if (disposed)
                return;
            disposed = true;
            try
            {
                ui.Invoke(() =>
                {
                    MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
                    MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
                    return 0;
                });
            }
            finally
            {
                ui.Dispose();
            }
        }

        /// <summary>An alert or action sheet on show, waiting for a finger.</summary>
        sealed class PendingAlert
        {
            readonly AlertArguments alert;
            readonly ActionSheetArguments sheet;

            public PendingAlert(AlertArguments alert)
            {
                this.alert = alert;
                Text = string.Join("\n", new[] { alert.Title, alert.Message }.Where(t => !string.IsNullOrEmpty(t)));
                Buttons = new[] { alert.Accept, alert.Cancel }.Where(b => b != null).ToList();
            }

            public PendingAlert(ActionSheetArguments sheet)
            {
                this.sheet = sheet;
                Text = sheet.Title ?? "";
                Buttons = new[] { sheet.Destruction }.Concat(sheet.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { sheet.Cancel })
                    .Where(b => b != null).ToList();
            }

            public string Text { get; }
            public List<string> Buttons { get; }

            public void Press(string button)
            {
                if (alert != null)
                    alert.SetResult(button == alert.Accept);
                else
                    sheet.SetResult(button);
            }

            public void Cancel()
            {
                if (alert != null)
                    alert.SetResult(false);
                else
                    sheet.SetResult(sheet.Cancel);
            }
        }
    }
}

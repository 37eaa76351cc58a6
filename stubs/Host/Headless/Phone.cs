// Stand-in for the phone (Android's MainActivity with the Forms platform): sets up headless
// Xamarin.Forms, plays the renderer's part (IsPlatformEnabled, Appearing/Disappearing, alert and
// action-sheet dialogs) and lets a user or a test drive the app by names: type, tap, pick, item,
// answer, back. Render() gives the page as the user would see it, as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host.Headless
{
    /// <summary>A user's mistake (no such name, nothing to answer...): the app is not touched.</summary>
    public class PhoneException : Exception
    {
        public PhoneException(string message) : base(message) { }
    }

    /// <summary>An alert, action sheet or prompt the app is waiting on.</summary>
    public class Dialog
    {
        public string Kind;
        public string Title;
        public string Message;
        public string Accept;
        public string Cancel;
        public string Destruction;
        public List<string> Buttons = new List<string>();
        /// <summary>Answered with any text (a prompt, a date, a time), not only a button.</summary>
        public bool FreeText;
        internal Action<string> answer;
        internal Func<string, string> check;

        public override string ToString()
        {
            var all = new List<string>(Buttons);
            if (Destruction != null) all.Add(Destruction);
            if (Accept != null) all.Add(Accept);
            if (Cancel != null) all.Add(Cancel);
            return Phone.OneLine(Kind + ": " + (Title ?? "") + (string.IsNullOrEmpty(Message) ? "" : " — " + Message) + " " + string.Join(" ", all.Select(b => "[" + b + "]")));
        }
    }

    public partial class Phone
    {
        /// <summary>The Phone that Start() set up (Forms' state is one per process).</summary>
        public static Phone Current { get; private set; }

        public string DataFolder { get; }
        public MainLoop Loop { get; } = new MainLoop();
        public Application App { get; private set; }

        /// <summary>How long the app may stay silent while work is still running before a command counts as done.</summary>
        public TimeSpan Quiet { get; set; } = TimeSpan.FromSeconds(3);
        /// <summary>The longest a command waits for the app.</summary>
        public TimeSpan MaxWait { get; set; } = TimeSpan.FromSeconds(30);

        /// <summary>
        /// The phone's region and language (formats, date parsing): OBREREL_LOCALE, by default
        /// en-GB, day-first as on the phones the app was made for.
        /// </summary>
        public CultureInfo Culture { get; set; } = new CultureInfo(string.IsNullOrEmpty(Environment.GetEnvironmentVariable("OBREREL_LOCALE")) ? "en-GB" : Environment.GetEnvironmentVariable("OBREREL_LOCALE"));

        /// <summary>Errors the app left unhandled, and what the Phone prints (opened files...).</summary>
        public List<string> Log { get; } = new List<string>();
        public event Action<string> Logged;

        readonly List<Dialog> dialogs = new List<Dialog>();
        readonly List<(string text, Action open)> notices = new List<(string, Action)>();
        List<Page> visible = new List<Page>();
        readonly Func<Application> createApp;

        /// <summary>Registers the device services and package hooks (the app's own platform project).</summary>
        partial void SetUpDevice();

        /// <summary>The next file, photo or recording the pickers return (the QR scanner: the file's text).</summary>
        public partial void File(string path);

        /// <summary>Delivers a push payload (JSON) to the app's notification handlers.</summary>
        public partial void Push(string json);

        /// <summary>Switches the network on or off.</summary>
        public partial void Net(bool on);

        public Phone(string dataFolder, Func<Application> createApp)
        {
            DataFolder = Path.GetFullPath(dataFolder);
            this.createApp = createApp;
            Loop.Error += ex => Write("app error: " + Describe(ex));
            Loop.AfterWork = Refresh;
        }

        public void Write(string text)
        {
            lock (Log)
                Log.Add(text);
            Logged?.Invoke(text);
        }

        static string Describe(Exception ex)
        {
            while ((ex is AggregateException || ex is System.Reflection.TargetInvocationException) && ex.InnerException != null)
                ex = ex.InnerException;
            return ex.GetType().Name + ": " + ex.Message + Environment.NewLine + ex.StackTrace;
        }

        /// <summary>Sets up headless Forms, creates the app and sends it start.</summary>
        public void Start()
        {
            Directory.CreateDirectory(DataFolder);
            if (Current != null)
            {
                MessagingCenter.Unsubscribe<Page, AlertArguments>(Current, Page.AlertSignalName);
                MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(Current, Page.ActionSheetSignalName);
                MessagingCenter.Unsubscribe<Page, PromptArguments>(Current, Page.PromptSignalName);
            }
            Current = this;
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = Culture;
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = Culture;

            Device.PlatformServices = new PlatformServices(Loop, DataFolder, Write);
            Device.Info = new DeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            PropertiesFile.FilePath = Path.Combine(DataFolder, "properties.json");
            DependencyService.Register<IDeserializer, PropertiesFile>();

            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (_, a) => AddDialog(new Dialog
            {
                Kind = "alert", Title = a.Title, Message = a.Message, Accept = a.Accept, Cancel = a.Cancel,
                answer = text => a.SetResult(a.Accept != null && string.Equals(text, a.Accept, StringComparison.OrdinalIgnoreCase)),
            }));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (_, a) => AddDialog(new Dialog
            {
                Kind = "sheet", Title = a.Title, Cancel = a.Cancel, Destruction = a.Destruction,
                Buttons = (a.Buttons ?? Enumerable.Empty<string>()).Where(b => b != null).ToList(),
                answer = text => a.SetResult(text),
            }));
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (_, a) => AddDialog(new Dialog
            {
                Kind = "prompt", Title = a.Title, Message = a.Message, Accept = a.Accept, Cancel = a.Cancel, FreeText = true,
                answer = text => a.SetResult(string.Equals(text, a.Cancel, StringComparison.OrdinalIgnoreCase) ? null : text),
            }));

            SetUpDevice();

            Act(() =>
            {
                App = createApp();
                App.DescendantAdded += (s, e) => EnablePlatform(e.Element);
                NewNavigationModel();
                App.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) NewNavigationModel(); };
                App.SendStart();
            });
        }

        /// <summary>Puts a notification in the phone's tray; tapping it (notification#N or its text) runs open.</summary>
        public void AddNotice(string text, Action open)
        {
            lock (notices)
                notices.Add((text, open));
        }

        /// <summary>The notifications in the tray, as Render numbers them (notification#1 first).</summary>
        public IReadOnlyList<string> Notices
        {
            get { lock (notices) return notices.Select(n => n.text).ToList(); }
        }

        bool TapNotice(string name)
        {
            (string text, Action open) notice;
            lock (notices)
            {
                var i = notices.FindIndex(n => string.Equals(n.text, name, StringComparison.OrdinalIgnoreCase));
                if (i < 0 && name.StartsWith("notification#") && int.TryParse(name.Substring(13), out var n1))
                    i = n1 - 1;
                if (i < 0 || i >= notices.Count)
                    return false;
                notice = notices[i];
                notices.RemoveAt(i);
            }
            Act(notice.open);
            return true;
        }

        void AddDialog(Dialog dialog)
        {
            lock (dialogs)
                dialogs.Add(dialog);
        }

        /// <summary>The alerts, action sheets and prompts waiting for an answer, oldest first.</summary>
        public IReadOnlyList<Dialog> Dialogs
        {
            get { lock (dialogs) return dialogs.ToList(); }
        }

        /// <summary>Runs an action on the app's thread, then lets the app finish what it started.</summary>
        public void Act(Action action)
        {
            Loop.Run(action);
            Settle();
        }

        /// <summary>Lets the app finish what it is doing (network replies, timers, navigation).</summary>
        public void Settle() => Loop.Settle(() => Dialogs.Count > 0, Quiet, MaxWait);

        /// <summary>Lets time pass on the phone (timers, messages from the server).</summary>
        public void Wait(TimeSpan time) => Loop.Pump(time);

        // ---- the renderer's part ----

        /// <summary>
        /// As Android's platform does when MainPage is set, the new main page starts a navigation
        /// model of its own: the modal pages shown over the old main page are gone.
        /// </summary>
        void NewNavigationModel()
        {
            if (App.MainPage?.Navigation is NavigationProxy main && main.Inner is NavigationProxy application)
                application.Inner = new ModalModel();
        }

        /// <summary>The platform's modal pages over one main page (its navigation model).</summary>
        class ModalModel : INavigation
        {
            readonly List<Page> modals = new List<Page>();

            public IReadOnlyList<Page> ModalStack => modals.ToList();
            public IReadOnlyList<Page> NavigationStack => new List<Page>();

            public Task PushModalAsync(Page page) => PushModalAsync(page, true);
            public Task PushModalAsync(Page page, bool animated)
            {
                modals.Add(page);
                return Task.CompletedTask;
            }

            public Task<Page> PopModalAsync() => PopModalAsync(true);
            public Task<Page> PopModalAsync(bool animated)
            {
                var page = modals.LastOrDefault();
                if (page != null)
                    modals.RemoveAt(modals.Count - 1);
                return Task.FromResult(page);
            }

            // as on Android, pages are pushed on a NavigationPage, not on the platform
            public Task PushAsync(Page page) => PushAsync(page, true);
            public Task PushAsync(Page page, bool animated) => throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
            public Task<Page> PopAsync() => PopAsync(true);
            public Task<Page> PopAsync(bool animated) => throw new InvalidOperationException("PopAsync is not supported globally on Android, please use a NavigationPage.");
            public Task PopToRootAsync() => PopToRootAsync(true);
            public Task PopToRootAsync(bool animated) => throw new InvalidOperationException("PopToRootAsync is not supported globally on Android, please use a NavigationPage.");
            public void InsertPageBefore(Page page, Page before) => throw new InvalidOperationException("InsertPageBefore is not supported globally on Android, please use a NavigationPage.");
            public void RemovePage(Page page) => throw new InvalidOperationException("RemovePage is not supported globally on Android, please use a NavigationPage.");
        }

        void EnablePlatform(Element element)
        {
            if (element is VisualElement ve && !ve.IsPlatformEnabled)
            {
                ve.IsPlatformEnabled = true;
                ve.FocusChangeRequested += OnFocusRequested;
            }
        }

        static void SetFocused(VisualElement view, bool focused) => ((IVisualElementController)view).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, focused);

        /// <summary>
        /// Focus() asked of a control: it gets the focus, and a picker, date or time picker opens
        /// its dialog (answered with an item, a date or a time, or Cancel), as on a phone.
        /// </summary>
        void OnFocusRequested(object sender, VisualElement.FocusRequestArgs args)
        {
            var view = (VisualElement)sender;
            args.Result = true;
            SetFocused(view, args.Focus);
            if (!args.Focus)
                return;
            switch (view)
            {
                case Picker picker:
                    AddDialog(new Dialog
                    {
                        Kind = "picker", Title = picker.Title, Buttons = picker.Items.ToList(), Cancel = "Cancel",
                        answer = text =>
                        {
                            var index = picker.Items.IndexOf(text);
                            if (index >= 0)
                                picker.SelectedIndex = index;
                            SetFocused(picker, false);
                        },
                    });
                    break;
                case DatePicker date:
                    AddDialog(new Dialog
                    {
                        Kind = "date", Message = date.Date.ToString("yyyy-MM-dd"), Cancel = "Cancel", FreeText = true,
                        check = text => DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out _) ? null : "a date like 2024-05-01, or Cancel",
                        answer = text =>
                        {
                            if (text != "Cancel")
                                date.Date = DateTime.Parse(text, CultureInfo.InvariantCulture);
                            SetFocused(date, false);
                        },
                    });
                    break;
                case TimePicker time:
                    AddDialog(new Dialog
                    {
                        Kind = "time", Message = time.Time.ToString(@"hh\:mm"), Cancel = "Cancel", FreeText = true,
                        check = text => TimeSpan.TryParse(text, CultureInfo.InvariantCulture, out _) ? null : "a time like 14:30, or Cancel",
                        answer = text =>
                        {
                            if (text != "Cancel")
                                time.Time = TimeSpan.Parse(text, CultureInfo.InvariantCulture);
                            SetFocused(time, false);
                        },
                    });
                    break;
            }
        }

        Page Top()
        {
            var main = App?.MainPage;
            if (main == null)
                return null;
            var modals = main.Navigation.ModalStack;
            return modals.Count > 0 ? modals[modals.Count - 1] : main;
        }

        /// <summary>The pages on screen, outermost first: top modal (else MainPage) and the pages it shows.</summary>
        List<Page> Chain(bool withMenu)
        {
            var chain = new List<Page>();
            Collect(Top(), chain, withMenu);
            return chain;
        }

        static void Collect(Page page, List<Page> chain, bool withMenu)
        {
            if (page == null)
                return;
            chain.Add(page);
            if (page is MasterDetailPage md)
            {
                Collect(md.Detail, chain, withMenu);
                if (withMenu || md.IsPresented)
                    Collect(md.Master, chain, withMenu);
            }
            else if (page is FlyoutPage fp)
            {
                Collect(fp.Detail, chain, withMenu);
                if (withMenu || fp.IsPresented)
                    Collect(fp.Flyout, chain, withMenu);
            }
            else if (page is IPageContainer<Page> container)
                Collect(container.CurrentPage, chain, withMenu);
        }

        /// <summary>
        /// What a renderer does when pages come and go: enables the platform on what is shown and
        /// sends Disappearing to pages that left the screen and Appearing to pages that came on it.
        /// </summary>
        void Refresh()
        {
            if (App == null)
                return;
            // a phone builds the side menu and every tab with the page, so all of them are live
            foreach (var page in Chain(true))
            {
                foreach (var element in Tree(page))
                    EnablePlatform(element);
                if (page is MultiPage<Page> tabs)
                    foreach (var tab in tabs.Children)
                        foreach (var element in Tree(tab))
                            EnablePlatform(element);
            }
            var chain = Chain(false);
            var gone = visible.Where(p => !chain.Contains(p)).Reverse().ToList();
            var come = chain.Where(p => !visible.Contains(p)).ToList();
            visible = chain;
            foreach (var page in gone)
                page.SendDisappearing();
            foreach (var page in come)
                page.SendAppearing();
        }

        static IEnumerable<Element> Tree(Element element)
        {
            yield return element;
            if (element is Page && !(element is ContentPage))
                yield break;
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                foreach (var e in Tree(child))
                    yield return e;
        }

        // ---- commands ----

        void NoDialog()
        {
            var open = Dialogs;
            if (open.Count > 0)
                throw new PhoneException("an alert is open, answer it first: " + open[open.Count - 1]);
        }

        /// <summary>
        /// Types text into an entry, editor or search bar: it takes the focus and keeps it, as a
        /// keyboard does, until another command moves it (Release).
        /// </summary>
        public void Type(string name, string text)
        {
            NoDialog();
            var node = Find(name, n => n.Element is InputView, "an entry");
            var view = (VisualElement)node.Element;
            if (view != typedInto)
                Release();
            Act(() =>
            {
                SetFocused(view, true);
                ((InputView)view).Text = text;
            });
            typedInto = view;
        }

        VisualElement typedInto;

        /// <summary>The view typed into last leaves the focus.</summary>
        public void Release()
        {
            var view = typedInto;
            typedInto = null;
            if (view != null)
                Act(() => SetFocused(view, false));
        }

        /// <summary>
        /// Taps a button, a view with a tap gesture, a toolbar item, a row's context item
        /// ("NAME@ROW"), a tab, or "menu" (the side menu); on an entry it is the keyboard's Done,
        /// on a search bar its search key, on a list the pull to refresh.
        /// </summary>
        public void Tap(string name)
        {
            NoDialog();
            var nodes = Nodes(true);
            if (string.Equals(name, "menu", StringComparison.OrdinalIgnoreCase) && Chain(false).FirstOrDefault(p => p is MasterDetailPage || p is FlyoutPage) is Page menuPage
                && nodes.All(n => n.Name != name))
            {
                Act(() =>
                {
                    if (menuPage is MasterDetailPage md) md.IsPresented = !md.IsPresented;
                    else if (menuPage is FlyoutPage fp) fp.IsPresented = !fp.IsPresented;
                });
                return;
            }
            if (nodes.All(n => n.Name != name && n.Handle != name) && TapNotice(name))
                return;
            var node = Find(nodes, name, n => n.Tappable, "something to tap");
            if (node.Element is VisualElement ve && !ve.IsEnabled || node.Element is MenuItem mi && !mi.IsEnabled)
                throw new PhoneException(node.Label + " is disabled");
            Act(() =>
            {
                switch (node.Element)
                {
                    case Button button:
                        ((IButtonController)button).SendClicked();
                        break;
                    case MenuItem item:
                        ((IMenuItemController)item).Activate();
                        break;
                    case Page tab when tab.Parent is MultiPage<Page> tabs:
                        tabs.CurrentPage = tab;
                        break;
                    case Entry entry:
                        entry.SendCompleted();
                        break;
                    case SearchBar search:
                        ((ISearchBarController)search).OnSearchButtonPressed();
                        break;
                    case ListView list:
                        list.BeginRefresh();
                        break;
                    case View view:
                        foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                            tap.SendTapped(view);
                        break;
                }
            });
        }

        /// <summary>Chooses a value: picker item (text or index), date, time, switch/checkbox (on/off), slider, rating.</summary>
        public void Pick(string name, string value)
        {
            NoDialog();
            var node = Find(name, n => n.Pickable, "a picker, date, time, switch, slider or checkbox");
            var e = node.Element;
            Act(() =>
            {
                switch (e)
                {
                    case Picker picker:
                        var index = picker.Items.ToList().FindIndex(i => string.Equals(i, value, StringComparison.OrdinalIgnoreCase));
                        if (index < 0 && !int.TryParse(value, out index))
                            throw new PhoneException(node.Label + " has no item " + value + ": " + string.Join(", ", picker.Items));
                        picker.SelectedIndex = index;
                        break;
                    case DatePicker date:
                        date.Date = DateTime.Parse(value, CultureInfo.InvariantCulture);
                        break;
                    case TimePicker time:
                        time.Time = TimeSpan.Parse(value, CultureInfo.InvariantCulture);
                        break;
                    case Switch sw:
                        sw.IsToggled = On(value);
                        break;
                    case CheckBox check:
                        check.IsChecked = On(value);
                        break;
                    case Slider slider:
                        slider.Value = double.Parse(value, CultureInfo.InvariantCulture);
                        break;
                    case Stepper stepper:
                        stepper.Value = double.Parse(value, CultureInfo.InvariantCulture);
                        break;
                    // the package stand-ins: a checkbox toggles as a user's touch does, a rating selects
                    case Messier16.Forms.Controls.Checkbox box:
                        if (box.Checked != On(value))
                            box.Toggle();
                        break;
                    case Laavor.RatingImage rating:
                        rating.Select(int.Parse(value, CultureInfo.InvariantCulture));
                        break;
                    default:
                        throw new PhoneException("cannot pick on " + e.GetType().Name);
                }
            });
        }

        static bool On(string value)
        {
            switch (value.Trim().ToLowerInvariant())
            {
                case "on": case "true": case "1": case "yes": case "checked": return true;
                case "off": case "false": case "0": case "no": case "unchecked": return false;
                default: throw new PhoneException("say on or off, not " + value);
            }
        }

        /// <summary>Taps row INDEX of a list (rows numbered as Render shows them, across groups).</summary>
        public void Item(string name, int index)
        {
            NoDialog();
            var node = Find(name, n => n.Element is ListView, "a list");
            var list = (ListView)node.Element;
            var rows = Rows(list);
            if (index < 0 || index >= rows.Count)
                throw new PhoneException(node.Label + " has " + rows.Count + " rows");
            var row = rows[index];
            Act(() =>
            {
                if (row.Group >= 0)
                    list.NotifyRowTapped(row.Group, row.InGroup, row.Cell);
                else
                    list.NotifyRowTapped(row.InGroup, row.Cell);
            });
        }

        /// <summary>Answers the newest alert, action sheet or prompt with one of its buttons (a prompt: with text).</summary>
        public void Answer(string text)
        {
            Dialog dialog;
            lock (dialogs)
                dialog = dialogs.LastOrDefault();
            if (dialog == null)
                throw new PhoneException("no alert is open");
            if (dialog.FreeText && string.Equals(text, dialog.Cancel, StringComparison.OrdinalIgnoreCase))
                text = dialog.Cancel;
            else if (dialog.FreeText && dialog.check?.Invoke(text) is string error)
                throw new PhoneException("answer with " + error);
            if (!dialog.FreeText)
            {
                var buttons = new[] { dialog.Accept, dialog.Cancel, dialog.Destruction }.Concat(dialog.Buttons).Where(b => b != null);
                var match = buttons.FirstOrDefault(b => string.Equals(b, text, StringComparison.OrdinalIgnoreCase));
                if (match == null)
                    throw new PhoneException("the " + dialog.Kind + " has no button " + text + ": " + dialog);
                text = match;
            }
            lock (dialogs)
                dialogs.Remove(dialog);
            Act(() => dialog.answer(text));
        }

        /// <summary>The back key: the top page handles it (closes a modal, pops a page, closes the menu).</summary>
        public void Back()
        {
            var dialog = Dialogs.LastOrDefault();
            if (dialog != null)
            {
                // the back key cancels an open dialog
                lock (dialogs)
                    dialogs.Remove(dialog);
                Act(() => dialog.answer(dialog.Cancel));
                return;
            }
            var top = Top();
            var handled = false;
            Act(() => handled = top != null && top.SendBackButtonPressed());
            if (!handled)
                Write("(back leaves the app)");
        }

        /// <summary>The app goes to the background: as Android's pause, the pages on screen disappear, then the app sleeps.</summary>
        public void Sleep() => Act(() =>
        {
            foreach (var page in Enumerable.Reverse(visible))
                page.SendDisappearing();
            App.SendSleep();
        });

        /// <summary>The app comes back: it resumes, then the pages on screen appear again.</summary>
        public void Resume() => Act(() =>
        {
            App.SendResume();
            foreach (var page in visible)
                page.SendAppearing();
        });

        // ---- reading the screen ----

        /// <summary>One thing on screen: a control, a row's control or a toolbar/context item.</summary>
        public class Node
        {
            public Element Element;
            public string Kind;
            public string Name;
            public string Handle;
            public string Text;
            public string Value;
            public int Row = -1;
            public ListView List;
            public bool Tappable;
            public bool Pickable;
            public bool InMenu;
            public string Label => Name ?? Handle ?? Kind;
        }

        public class Row
        {
            public int Group = -1;
            public int InGroup;
            public Cell Cell;
            public string GroupTitle;
        }

        /// <summary>The rows of a list, realised as the platform would (group headers are not rows).</summary>
        public static List<Row> Rows(ListView list)
        {
            var rows = new List<Row>();
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (list.IsGroupingEnabled)
            {
                for (var g = 0; g < items.Count; g++)
                {
                    var group = items.GetGroup(g);
                    var title = group.Name ?? CellText(group.HeaderContent) ?? group.BindingContext?.ToString();
                    for (var i = 0; i < group.Count; i++)
                        rows.Add(new Row { Group = g, InGroup = i, Cell = group[i], GroupTitle = title });
                }
            }
            else
            {
                for (var i = 0; i < items.Count; i++)
                    rows.Add(new Row { InGroup = i, Cell = items[i] });
            }
            return rows;
        }

        static string CellText(Cell cell)
        {
            switch (cell)
            {
                case TextCell text: return text.Text;
                case ViewCell view when view.View != null:
                    var label = Tree(view.View).OfType<Label>().FirstOrDefault();
                    return label?.Text;
                default: return null;
            }
        }

        /// <summary>Finds a control by x:Name (NAME@ROW inside a list row), handle (kind#n) or text.</summary>
        Node Find(string name, Func<Node, bool> fits, string what) => Find(Nodes(true), name, fits, what);

        /// <summary>As Find, among the nodes of a screen already read.</summary>
        Node Find(List<Node> screen, string name, Func<Node, bool> fits, string what)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new PhoneException("which one? name " + what);
            var row = -1;
            var at = name.LastIndexOf('@');
            if (at > 0 && int.TryParse(name.Substring(at + 1), out var r))
            {
                row = r;
                name = name.Substring(0, at);
            }
            // without a row, what stands outside the lists comes first (the page's record button before a row's)
            var nodes = screen.Where(n => row < 0 || n.Row == row).OrderBy(n => row < 0 && n.Row >= 0 ? 1 : 0).ToList();
            var found =
                nodes.FirstOrDefault(n => fits(n) && n.Handle == name) ??
                nodes.FirstOrDefault(n => fits(n) && n.Name == name) ??
                nodes.FirstOrDefault(n => fits(n) && string.Equals(n.Name, name, StringComparison.OrdinalIgnoreCase)) ??
                nodes.FirstOrDefault(n => fits(n) && string.Equals(n.Text?.Trim(), name.Trim(), StringComparison.OrdinalIgnoreCase));
            if (found != null)
                return found;
            var other = nodes.FirstOrDefault(n => n.Handle == name || n.Name == name || string.Equals(n.Text?.Trim(), name.Trim(), StringComparison.OrdinalIgnoreCase));
            if (other != null)
                throw new PhoneException(other.Label + " is a " + other.Kind + ", not " + what);
            throw new PhoneException("no " + name + (row >= 0 ? "@" + row : "") + " on this page");
        }

        /// <summary>Everything on screen (with the side menu even when closed, for finding).</summary>
        public List<Node> Nodes(bool withMenu = false) => Loop.Use(() => ReadNodes(withMenu));

        List<Node> ReadNodes(bool withMenu) => WalkPages(Chain(withMenu)).Nodes;

        static Walk WalkPages(List<Page> chain)
        {
            var walk = new Walk();
            foreach (var page in chain)
                walk.Page(page, IsMenu(page));
            return walk;
        }

        /// <summary>The screen as text: pages, controls with x:Name and value, list rows, toolbar, open dialogs.</summary>
        public string Render() => Loop.Use(ReadScreen);

        string ReadScreen()
        {
            var text = new System.Text.StringBuilder();
            var chain = Chain(false);
            if (chain.Count == 0)
                return "(no page)\n";
            var modals = App.MainPage.Navigation.ModalStack.Count;
            var walk = WalkPages(chain);
            var header = string.Join(" > ", chain.Where(p => !IsMenu(p)).Select(PageLabel));
            text.Append("== ").Append(header).Append(modals > 0 ? "  (modal " + modals + ")" : "").Append(" ==\n");
            foreach (var page in chain)
            {
                if (page is NavigationPage nav && nav.Navigation.NavigationStack.Count > 1)
                    text.Append("stack: ").Append(string.Join(" > ", nav.Navigation.NavigationStack.Select(PageLabel))).Append('\n');
                if (page is MultiPage<Page> tabs)
                    text.Append("tabs: ").Append(string.Join(" | ", tabs.Children.Select(t => t == tabs.CurrentPage ? "*" + TabTitle(t) + "*" : TabTitle(t)))).Append('\n');
                if (page is MasterDetailPage md && !md.IsPresented || page is FlyoutPage fp && !fp.IsPresented)
                    text.Append("menu: closed (tap menu)\n");
                if (page is MasterDetailPage md1 && md1.IsPresented || page is FlyoutPage fp1 && fp1.IsPresented)
                    text.Append("menu: open (lines marked menu; tap menu closes it)\n");
            }
            foreach (var node in walk.Nodes)
            {
                if (node.Row >= 0 || node.Kind == "toolbar" || node.Kind == "tab")
                    continue;
                text.Append(node.InMenu ? "menu " : "").Append(Line(node)).Append('\n');
                if (node.Element is ListView list)
                    foreach (var line in walk.RowLines(list))
                        text.Append("  ").Append(line).Append('\n');
            }
            var toolbar = walk.Nodes.Where(n => n.Kind == "toolbar").ToList();
            if (toolbar.Count > 0)
                text.Append("toolbar: ").Append(string.Join(" ", toolbar.Select(n => "[" + (n.Text ?? n.Handle) + "]"))).Append('\n');
            var number = 0;
            foreach (var notice in Notices)
                text.Append("notification#").Append(++number).Append(": ").Append(notice).Append('\n');
            foreach (var dialog in Dialogs)
                text.Append(dialog).Append('\n');
            return text.ToString();
        }

        static bool IsMenu(Page page) => page.Parent is MasterDetailPage md && md.Master == page || page.Parent is FlyoutPage fp && fp.Flyout == page;

        static string TabTitle(Page page)
        {
            var badge = Plugin.Badge.Abstractions.TabBadge.GetBadgeText(page);
            if (!string.IsNullOrEmpty(badge))
                return TabName(page) + " (" + badge + ")";
            return TabName(page);
        }

        static string TabName(Page page)
        {
            if (!string.IsNullOrEmpty(page.Title))
                return page.Title;
            return page is NavigationPage nav && nav.CurrentPage != null ? TabName(nav.CurrentPage) : page.GetType().Name;
        }

        static string PageLabel(Page page)
        {
            var type = page.GetType().Name;
            return string.IsNullOrWhiteSpace(page.Title) ? type : type + " \"" + page.Title + "\"";
        }

        /// <summary>Texts with line breaks are shown on one line, the breaks as " / ".</summary>
        public static string OneLine(string text) => text?.Replace("\r\n", "\n").Replace("\n", " / ");

        internal static string Line(Node n)
        {
            var label = n.Name != null ? n.Kind + " " + n.Name : n.Handle ?? n.Kind;
            var line = label + ":";
            if (n.Text != null)
                line += " \"" + OneLine(n.Text) + "\"";
            if (n.Value != null)
                line += " " + n.Value;
            if (n.Element is VisualElement ve && !ve.IsEnabled)
                line += " (disabled)";
            return line;
        }
    }
}

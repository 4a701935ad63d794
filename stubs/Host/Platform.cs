// Stand-in for the Android platform (Xamarin.Forms' Android backend and the app's activity): what
// Forms.Init does on a phone. A main thread (one queue of work run in order, with a
// SynchronizationContext so that awaits come back to it), timers, the animation ticker, named sizes,
// the device info and the system styles. Nothing here draws.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace lansavik.WorkshopAssistant.Host
{
    /// <summary>The UI thread: runs posted work one item at a time, in order.</summary>
    public sealed class MainThread : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback Callback, object State)> m_queue = new BlockingCollection<(SendOrPostCallback, object)>();
        readonly Thread m_thread;
        int m_intQueued;        // posted and not yet finished
        int m_intOperations;    // async void methods started on this thread and not yet finished
        long m_lngLastActivity = Environment.TickCount64;

        /// <summary>Runs after every work item, on the main thread (the screen uses it to follow the top page).</summary>
        public Action AfterWork;
        /// <summary>Exceptions that escaped work items; on a phone each would end the app.</summary>
        public readonly ConcurrentQueue<Exception> Errors = new ConcurrentQueue<Exception>();

        public MainThread()
        {
            m_thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            m_thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == m_thread;
        /// <summary>Async void methods (commands, event handlers) started here and still running.</summary>
        public int PendingOperations => Volatile.Read(ref m_intOperations);

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var (cb, state) in m_queue.GetConsumingEnumerable())
            {
                try { cb(state); }
                catch (Exception ex) { Errors.Enqueue(ex); }
                try { AfterWork?.Invoke(); }
                catch (Exception ex) { Errors.Enqueue(ex); }
                Interlocked.Exchange(ref m_lngLastActivity, Environment.TickCount64);
                Interlocked.Decrement(ref m_intQueued);
            }
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            Interlocked.Increment(ref m_intQueued);
            m_queue.Add((d, state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent) d(state);
            else Invoke(() => { d(state); return 0; });
        }

        public override void OperationStarted() => Interlocked.Increment(ref m_intOperations);
        public override void OperationCompleted() => Interlocked.Decrement(ref m_intOperations);
        public override SynchronizationContext CreateCopy() => this;

        public void Post(Action a) => Post(_ => a(), null);

        /// <summary>Runs f on the main thread and waits for its result (runs it at once when already there).</summary>
        public T Invoke<T>(Func<T> f)
        {
            if (IsCurrent) return f();
            var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() => { try { tcs.SetResult(f()); } catch (Exception ex) { tcs.SetException(ex); } });
            return tcs.Task.GetAwaiter().GetResult();
        }

        public void Invoke(Action a) => Invoke(() => { a(); return 0; });

        /// <summary>
        /// Waits until the queue is empty and the async work started on the main thread has finished
        /// (or nothing has run for <paramref name="quiet"/> while it is still waiting, e.g. for a scan or
        /// an answer), or until stop says so. False when the timeout passes first.
        /// </summary>
        public bool WaitIdle(TimeSpan timeout, TimeSpan quiet, Func<bool> stop = null)
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();
            int intSettled = 0;
            while (sw.Elapsed < timeout)
            {
                bool blnEmpty = Volatile.Read(ref m_intQueued) == 0;
                long lngIdleMs = Environment.TickCount64 - Interlocked.Read(ref m_lngLastActivity);
                if (blnEmpty && (PendingOperations <= 0 || lngIdleMs >= quiet.TotalMilliseconds || (stop != null && stop())))
                {
                    // a few empty looks in a row, so that work finishing on other threads can post back
                    if (++intSettled >= 3) return true;
                }
                else intSettled = 0;
                Thread.Sleep(10);
            }
            return false;
        }
    }

    /// <summary>Device.PlatformServices as the Android backend provides it.</summary>
    public sealed class PlatformServices : IPlatformServices
    {
        readonly MainThread m_main;
        readonly HashSet<Timer> m_timers = new HashSet<Timer>();

        public PlatformServices(MainThread mtMain) { m_main = mtMain; }

        public bool IsInvokeRequired => !m_main.IsCurrent;
        public string RuntimePlatform => Device.Android;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => m_main.Post(action);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            // Like a Handler.PostDelayed chain: each tick runs on the main thread and asks for the next.
            Timer tTimer = null;
            using (ExecutionContext.SuppressFlow())
                tTimer = new Timer(_ => m_main.Post(() =>
                {
                    if (callback()) tTimer.Change(interval, Timeout.InfiniteTimeSpan);
                    else lock (m_timers) { m_timers.Remove(tTimer); tTimer.Dispose(); }
                }), null, Timeout.Infinite, Timeout.Infinite);
            lock (m_timers) m_timers.Add(tTimer);     // a running timer must stay reachable
            tTimer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public Ticker CreateTicker() => new HostTicker(m_main);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            // The sizes Xamarin.Forms uses on Android (sp)
            switch (size)
            {
                case NamedSize.Micro: return useOldSizes ? 9 : 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default: return targetElementType == typeof(Button) ? 14 : 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;
        // Only images from the web (UriImageSource) need these, and the app shows none.
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException("no images from the web here");
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("no image cache here");
        public void OpenUriAction(Uri uri) => Console.WriteLine($"(the phone opens {uri})");
        public void QuitApplication() => Console.WriteLine("(the app quits)");

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // No drawing here: a rough size from the text, enough for layouts that measure.
            string strText = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as Entry)?.Text ?? "";
            double w = Math.Max(40, strText.Length * 8), h = 40;
            if (!double.IsInfinity(widthConstraint) && widthConstraint > 0) w = Math.Min(w, widthConstraint);
            return new SizeRequest(new Size(w, h));
        }
    }

    /// <summary>The animation clock: a frame every 16 ms on the main thread while animations run.</summary>
    sealed class HostTicker : Ticker
    {
        readonly MainThread m_main;
        Timer m_timer;
        public HostTicker(MainThread mtMain) { m_main = mtMain; }

        protected override void EnableTimer()
        {
            using (ExecutionContext.SuppressFlow())
                m_timer = new Timer(_ => m_main.Post(() => SendSignals()), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            m_timer?.Dispose();
            m_timer = null;
        }
    }

    /// <summary>Device.Info of a typical phone held upright.</summary>
    sealed class HostDeviceInfo : DeviceInfo
    {
        public HostDeviceInfo() { CurrentOrientation = DeviceOrientation.Portrait; }
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    /// <summary>The system styles (Device.Styles) that Android's resources provider supplies.</summary>
    sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var rd = new ResourceDictionary();
            void Add(string key, double size) => rd[key] = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = size } } };
            Add(Device.Styles.TitleStyleKey, 24);
            Add(Device.Styles.SubtitleStyleKey, 16);
            Add(Device.Styles.BodyStyleKey, 16);
            Add(Device.Styles.CaptionStyleKey, 12);
            Add(Device.Styles.ListItemTextStyleKey, 16);
            Add(Device.Styles.ListItemDetailTextStyleKey, 14);
            return rd;
        }
    }

    /// <summary>What the platform does before the app's first line runs, and what its renderers do for pages.</summary>
    public static class Phone
    {
        public static MainThread Main { get; private set; }
        public static PlatformServices Services { get; private set; }
        /// <summary>Alerts, action sheets and prompts waiting for an answer, oldest first (main thread only).</summary>
        public static readonly List<Dialog> Dialogs = new List<Dialog>();
        static readonly object ms_objSubscriber = new object();
        static List<Page> ms_lstShown = new List<Page>();
        /// <summary>A page has just been shown (after its Appearing).</summary>
        public static event Action<Page> Shown;

        /// <summary>The page the user sees: the top modal page, else the main page, down through navigation pages.</summary>
        public static Page TopPage
        {
            get
            {
                var lst = ShownChain();
                return lst.Count > 0 ? lst[lst.Count - 1] : null;
            }
        }

        static List<Page> ShownChain()
        {
            var lst = new List<Page>();
            Page p = Application.Current?.MainPage;
            if (p == null) return lst;
            var modals = p.Navigation.ModalStack;
            if (modals.Count > 0) p = modals[modals.Count - 1];
            while (p != null)
            {
                lst.Add(p);
                p = p is NavigationPage np ? np.CurrentPage : p is FlyoutPage fp ? fp.Detail : p is IPageContainer<Page> pc ? pc.CurrentPage : null;
            }
            return lst;
        }

        /// <summary>
        /// After each piece of main-thread work: when the shown pages change, the platform is enabled on
        /// the new ones (which releases their held-back alerts) and they get Appearing; the old get Disappearing.
        /// </summary>
        static void Follow()
        {
            var lstNow = ShownChain();
            if (lstNow.SequenceEqual(ms_lstShown)) return;
            var lstOld = ms_lstShown;
            ms_lstShown = lstNow;
            for (int i = lstOld.Count - 1; i >= 0; i--)
                if (!lstNow.Contains(lstOld[i])) lstOld[i].SendDisappearing();
            foreach (var p in lstNow)
                if (!lstOld.Contains(p))
                {
                    ((IVisualElementController)p).IsPlatformEnabled = true;
                    p.SendAppearing();
                    Shown?.Invoke(p);
                }
        }

        static void Subscribe()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(ms_objSubscriber, Page.AlertSignalName, (p, a) =>
                Dialogs.Add(new Dialog
                {
                    Kind = "alert", Title = a.Title, Message = a.Message,
                    Buttons = new[] { a.Accept, a.Cancel }.Where(b => b != null).ToArray(),
                    Answer = s =>
                    {
                        string strButton = Button(s, new[] { a.Accept, a.Cancel }.Where(b => b != null).ToArray());
                        if (strButton == null) return "answer with a button's number or text";
                        a.SetResult(strButton == a.Accept);
                        return null;
                    },
                    Cancel = () => a.SetResult(false)
                }));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(ms_objSubscriber, Page.ActionSheetSignalName, (p, a) =>
            {
                var lstButtons = new List<string>();
                if (a.Destruction != null) lstButtons.Add(a.Destruction);
                lstButtons.AddRange(a.Buttons ?? Enumerable.Empty<string>());
                if (a.Cancel != null) lstButtons.Add(a.Cancel);
                Dialogs.Add(new Dialog
                {
                    Kind = "action sheet", Title = a.Title, Buttons = lstButtons.ToArray(),
                    Answer = s =>
                    {
                        string strButton = Button(s, lstButtons);
                        if (strButton == null) return "answer with a button's number or text";
                        a.SetResult(strButton);
                        return null;
                    },
                    Cancel = () => a.SetResult(a.Cancel)
                });
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(ms_objSubscriber, Page.PromptSignalName, (p, a) =>
                Dialogs.Add(new Dialog
                {
                    Kind = "prompt", Title = a.Title, Message = a.Message, Buttons = new[] { a.Accept, a.Cancel },
                    Answer = s =>
                    {
                        a.SetResult(string.Equals(s, a.Cancel, StringComparison.OrdinalIgnoreCase) ? null : s);
                        return null;
                    },
                    Cancel = () => a.SetResult(null)
                }));
        }

        /// <summary>The button named by its number (from 1) or its text; null when none.</summary>
        static string Button(string s, IList<string> lstButtons)
        {
            if (int.TryParse(s, out int n) && n >= 1 && n <= lstButtons.Count) return lstButtons[n - 1];
            return lstButtons.FirstOrDefault(b => string.Equals(b, s, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Once per process: the platform services, then registerPlatformClasses (on the main thread).</summary>
        public static void Init(Action registerPlatformClasses = null)
        {
            if (Main != null) return;
            Main = new MainThread();
            Services = new PlatformServices(Main);
            Main.Invoke(() =>
            {
                Device.PlatformServices = Services;
                Device.Info = new HostDeviceInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
                Subscribe();
                registerPlatformClasses?.Invoke();
            });
            Main.AfterWork = Follow;
        }

        /// <summary>Creates the application on the main thread, as the activity's LoadApplication does.</summary>
        public static T Start<T>(Func<T> create) where T : Application => Main.Invoke(() =>
        {
            T app = create();
            app.SendStart();
            Follow();
            return app;
        });
    }
}

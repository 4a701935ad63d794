using System;
using System.IO;
using System.Threading;
using lansavik.WorkshopAssistant.Helpers;
using lansavik.WorkshopAssistant.Host;
using lansavik.WorkshopAssistant.Server;
using Microsoft.AspNetCore.Builder;
using WorkshopServer;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace lansavik.WorkshopAssistant.Tests
{
    /// <summary>
    /// One app per test run, as on a phone: its data folder is a temporary one, the stand-in server runs
    /// in-process on a free loopback port, and the Settings point the app at it before the app starts.
    /// </summary>
    public static class AppFixture
    {
        static readonly object ms_objLock = new object();
        static WebApplication ms_waServer;

        public static string DataFolder { get; private set; }
        public static string ServerUrl { get; private set; }
        public static Store Store => ServerHost.GetStore(ms_waServer);

        /// <summary>Starts the server, the phone and the app once; the screen shows the main view.</summary>
        public static Screen Start()
        {
            lock (ms_objLock)
            {
                if (ms_waServer == null)
                {
                    DataFolder = Path.Combine(Path.GetTempPath(), "wa-tests-" + Guid.NewGuid().ToString("N"));
                    Directory.CreateDirectory(DataFolder);
                    Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);

                    ms_waServer = ServerHost.Start("http://127.0.0.1:0");
                    ServerUrl = ServerHost.BaseUrl(ms_waServer);

                    Settings.SyncUrl = ServerUrl;
                    Settings.Username = "workshop";
                    Settings.Password = "workshop1";

                    Phone.Init(Devices.Register);
                    Phone.Start(() => new App());
                }
            }

            Screen sScreen = new Screen(TextReader.Null, TextWriter.Null);
            Phone.Main.Invoke(() => { Phone.Dialogs.Clear(); return NavService.PopToRootAsync(); });
            sScreen.WaitIdle();
            return sScreen;
        }

        /// <summary>A name no earlier test or run has used: strJob and a short random suffix.</summary>
        public static string NewName(string strJob) => strJob + " " + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>Types strBarcode into an items page's barcode entry and taps Add; returns the reply and the new screen.</summary>
        public static string AddBarcode(Screen s, string strBarcode)
        {
            s.Execute($"type {s.Find("barcode", "entry")} {strBarcode}");
            return s.Execute($"tap {s.Find("Add", "button")}");
        }

        /// <summary>
        /// Runs fnTrigger, a change whose sync pass sends a header and then its items, and runs fnMeanwhile while the
        /// server holds that pass at its item upload (a slow network). A session held open spares the pass its sign-in;
        /// the server's lock holds the header upload, then, once fnHeaderVersion shows the header saved, the phone is
        /// kept busy (the pass waits for it) until the lock is taken back.
        /// </summary>
        public static void DuringItemUpload(Func<long?> fnHeaderVersion, Action fnTrigger, Action fnMeanwhile)
        {
            using (WebService ws = WebService.Create().GetAwaiter().GetResult())
            using (var mresBusy = new ManualResetEventSlim())
            {
                Monitor.Enter(Store.Sync);
                try
                {
                    long? lngVersion = fnHeaderVersion();
                    fnTrigger();
                    Assert.True(SpinWait.SpinUntil(() => SyncManager.SyncStatus.Contains("(Uploading"), 30000), "the pass did not start uploading");
                    Phone.Main.Post(() => mresBusy.Wait());
                    Monitor.Exit(Store.Sync);
                    Assert.True(SpinWait.SpinUntil(() => fnHeaderVersion() != lngVersion, 30000), "the pass did not send the header");
                    Monitor.Enter(Store.Sync);
                    mresBusy.Set();
                    Thread.Sleep(500);   // the pass takes the items it sends
                    fnMeanwhile();
                }
                finally
                {
                    mresBusy.Set();
                    if (Monitor.IsEntered(Store.Sync)) Monitor.Exit(Store.Sync);
                }
            }
        }

        /// <summary>Opens pPage on top of the main view, as a feature's menu button would.</summary>
        public static Screen Open(Func<Page> fnPage)
        {
            Screen sScreen = Start();
            Phone.Main.Invoke(() => NavService.PushAsync(fnPage()));
            sScreen.WaitIdle();
            return sScreen;
        }
    }
}

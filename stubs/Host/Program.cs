// Stand-in for the Android platform's start (the activity): registers the platform classes, creates
// the app as LoadApplication does, then shows its pages as text on standard output and takes the
// user's touches and keys as commands from standard input.
using System;

namespace lansavik.WorkshopAssistant.Host
{
    public static class Program
    {
        public static void Main()
        {
            Phone.Init(Devices.Register);
            Phone.Start(() => new App());
            new Screen(Console.In, Console.Out).Run();
        }
    }
}

// Stand-in for the Android launcher: starts the app's MainLauncher activity on the phone
// stand-in, as a tap on the app's icon does, and keeps the process up until it is stopped.
using System.Threading;
using Android.App;

namespace AndroidHost
{
    public static class Program
    {
        public static void Main()
        {
            ActivityThread.Launch(typeof(KhaneyeMan.Droid.MainActivity).Assembly);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

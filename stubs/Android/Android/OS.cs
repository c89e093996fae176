// Stand-in for Mono.Android's Android.OS types that the app uses.
using System.Collections.Generic;

namespace Android.OS
{
    public class Bundle
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public Java.Lang.Object Get(string key) => Values.TryGetValue(key, out var value) ? value as Java.Lang.Object : null;
    }

    public enum BuildVersionCodes
    {
        Kitkat = 19,
        Tiramisu = 33
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The stand-in phone runs Android 13.</summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }

    public interface IBinder { }
}

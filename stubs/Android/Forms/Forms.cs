// Stand-in for Forms' Android platform (Xamarin.Forms.Platform.Android): Forms.Init gives Forms
// the phone's services (main thread, timers, ticker, named font sizes, screen, Application
// properties kept in a file of the app's data folder) and answers alerts as the phone's user:
// the alert is printed and the answer is the next line of standard input ("y" or the accept text
// accepts; anything else, or no more input, cancels).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo();
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            DependencyService.Register<IDeserializer, Deserializer>();
            MessagingCenter.Unsubscribe<Page, AlertArguments>(typeof(Forms), Page.AlertSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Forms), Page.AlertSignalName, (page, alert) =>
            {
                Console.WriteLine($"Alert: {alert.Title}: {alert.Message} [{alert.Accept}/{alert.Cancel}]");
                Task.Run(() =>
                {
                    var answer = ActivityThread.ReadAnswer();
                    var accepted = alert.Accept != null && (answer == "y" || answer == alert.Accept);
                    ActivityThread.Post(() => alert.SetResult(accepted));
                });
            });
        }

        class AndroidPlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => !ActivityThread.IsMainThread;

            /// <summary>
            /// Always Light here, while Forms on Android follows the system's night mode.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action) => ActivityThread.Post(action);

            public Ticker CreateTicker() => new AndroidTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

            /// <summary>Android's sizes, in device-independent units.</summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    case NamedSize.Caption: return 12;
                    case NamedSize.Title: return 24;
                    case NamedSize.Header: return 96;
                    case NamedSize.Body:
                    case NamedSize.Subtitle: return 16;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name) => Color.Default;

            /// <summary>
            /// Throws here, while Forms on Android downloads the URI's content.
            /// </summary>
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

            /// <summary>
            /// Throws here, while Forms on Android returns the app's isolated storage.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

            /// <summary>
            /// Only prints the URI, while Forms on Android opens it in another app with a view
            /// intent.
            /// </summary>
            public void OpenUriAction(Uri uri) => Console.WriteLine("Open: " + uri);

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                var process = ActivityThread.Process;
                ActivityThread.Post(async () =>
                {
                    do await Task.Delay(interval);
                    while (!process.IsCancellationRequested && callback());
                });
            }

            public void QuitApplication() => ActivityThread.Exit();

            /// <summary>
            /// Returns an empty size, while Forms on Android measures the native view.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
        }

        /// <summary>The display's frames: about 60 a second while an animation runs.</summary>
        class AndroidTicker : Ticker
        {
            int run;

            protected override void EnableTimer()
            {
                var current = ++run;
                ActivityThread.Post(async () =>
                {
                    while (current == run)
                    {
                        SendSignals();
                        await Task.Delay(16);
                    }
                });
            }

            protected override void DisableTimer() => run++;
        }

        /// <summary>A phone screen of 1080 x 2340 pixels at 2.75 pixels a unit.</summary>
        class AndroidDeviceInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 2340);

            public override Size ScaledScreenSize => new Size(1080 / ScalingFactor, 2340 / ScalingFactor);

            public override double ScalingFactor => 2.75;
        }

        class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        /// <summary>Application.Properties, kept beside the app's other data.</summary>
        class Deserializer : IDeserializer
        {
            static readonly DataContractSerializer serializer = new DataContractSerializer(typeof(Dictionary<string, object>));

            static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PropertyStore.forms");

            public Task<IDictionary<string, object>> DeserializePropertiesAsync()
            {
                if (!File.Exists(FilePath))
                    return Task.FromResult<IDictionary<string, object>>(null);
                using (var stream = File.OpenRead(FilePath))
                    return Task.FromResult((IDictionary<string, object>)serializer.ReadObject(stream));
            }

            public Task SerializePropertiesAsync(IDictionary<string, object> properties)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                using (var stream = File.Create(FilePath))
                    serializer.WriteObject(stream, new Dictionary<string, object>(properties));
                return Task.CompletedTask;
            }
        }
    }
}

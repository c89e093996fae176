/*
 * Drives the app from the tests through one static hub. A module initializer points the app's
 * storage at a per-process temp folder and swaps the console for a reader fed by Answer and a
 * writer that records into a shared buffer. Install, Restart and Configure build on Kill and
 * Start, which end the app, wipe its assemblies' static state and launch it again until the main
 * page is printed. UI reads and taps go through OnMain so they run on the app's main thread. Tests
 * wait on output with WaitPrinted or on UI state with WaitFor. The console, the buffer and the app
 * are process-wide, so tests cannot run in parallel.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.Telephony;
using KhaneyeMan.Data.Database;
using KhaneyeMan.Droid;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KhaneyeMan.Tests
{
    /// <summary>
    /// Starts the app on the phone stand-in as AndroidHost does, and plays its user: what the
    /// phone prints is recorded, and the user's answers go to its standard input.
    /// </summary>
    public static class Phone
    {
        public const string PanelNumber = "+989121234567";
        /// <summary>
        /// Keyed by process id, so two test runs never share data; Init routes the app's storage
        /// here and deletes the folder on process exit.
        /// </summary>
        static readonly string dataFolder = Path.Combine(Path.GetTempPath(), "khaneyeman-tests-" + Environment.ProcessId);
        /// <summary>
        /// Answers the app reads as console lines. ReadLine blocks on Take until Answer adds one,
        /// and answers are used in the order they were queued.
        /// </summary>
        static readonly BlockingCollection<string> input = new BlockingCollection<string>();
        /// <summary>
        /// Everything the app writes to the console. Writers and readers may be on different
        /// threads, so every access locks this builder.
        /// </summary>
        static readonly StringBuilder printed = new StringBuilder();

        /// <summary>
        /// Runs before any test code, so storage and console are redirected before the app first
        /// starts. On Unix, .NET takes LocalApplicationData from XDG_DATA_HOME, which is how
        /// StartTests finds PropertyStore.forms in this folder.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataFolder);
            Console.SetIn(new InputReader());
            Console.SetOut(new Recorder());
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => Directory.Delete(dataFolder, true);
        }

        public static MainPage Main => (MainPage)((NavigationPage)Xamarin.Forms.Application.Current.MainPage).RootPage;

        /// <summary>
        /// Null when the modal stack is empty; otherwise the page currently shown inside the top
        /// NavigationPage.
        /// </summary>
        public static Page Modal => OnMain(() => ((NavigationPage)Main.Navigation.ModalStack.LastOrDefault())?.CurrentPage);

        public static T Tab<T>() where T : Page => Main.Children.OfType<T>().Single();

        /// <summary>A first start after the app's data is cleared.</summary>
        public static void Install()
        {
            Kill();
            Directory.CreateDirectory(dataFolder);
            // File.Delete needs the folder to exist, hence CreateDirectory first; a missing file
            // is not an error. CleanupOld(-1) empties the sensor table, as SensorDatabaseTests
            // relies on.
            File.Delete(Path.Combine(dataFolder, "PropertyStore.forms"));
            SensorDatabase.Instance.CleanupOld(-1);
            Start();
        }

        /// <summary>The app's process ends and the launcher starts it again.</summary>
        public static void Restart()
        {
            Kill();
            Start();
        }

        /// <summary>The app's process ends: its static state is gone with it.</summary>
        public static void Kill()
        {
            ActivityThread.Exit();
            // Each static field of both app assemblies that is neither const nor readonly is set
            // to null. Then the static constructor is run again, so field initializers apply as
            // they would in a fresh process.
            var types = new[] { typeof(App), typeof(MainActivity) }.SelectMany(t => t.Assembly.GetTypes()).Where(t => !t.IsGenericTypeDefinition);
            foreach (var type in types)
            {
                foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!field.IsLiteral && !field.IsInitOnly)
                        field.SetValue(null, null);
                type.TypeInitializer?.Invoke(null, null);
            }
        }

        static void Start()
        {
            // Cleared first, so the wait below can only match this launch's output.
            ClearPrinted();
            ActivityThread.Launch(typeof(MainActivity).Assembly);
            WaitPrinted("Page: صفحه اصلی");
        }

        /// <summary>The app's first start, configured by the panel's SMS.</summary>
        public static void Configure(string password = "secret")
        {
            Install();
            RequestSettings();
            Sms(PanelNumber, "پنل_۲۰_12345678_127,0,0,1_" + password);
            WaitPrinted("Toast: پیکربندی انجام شد");
        }

        /// <summary>On the first start's ConfigPage: the panel's number, then its button, which asks the panel by SMS.</summary>
        public static void RequestSettings()
        {
            OnMain(() => ((ConfigPage)Modal).FindByName<Entry>("tbCallNumber").Text = PanelNumber);
            Tap(Modal.FindByName<Button>("btSaveAndConfige"));
            WaitPrinted("SMS to " + PanelNumber + ": کد=۹");
        }

        public static void Sms(string sender, string text) => SmsMessage.Receive(sender, text);

        public static void Answer(params string[] answers)
        {
            foreach (var answer in answers)
                input.Add(answer);
        }

        public static void Tap(Button button) => OnMain(() =>
        {
            // A disabled button fails the test instead of being clicked.
            Assert.True(button.IsEnabled);
            button.SendClicked();
        });

        public static void Tap(ToolbarItem item) => OnMain(() => ((IMenuItemController)item).Activate());

        public static void Tap(View view) => OnMain(() =>
        {
            foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                tap.SendTapped(view);
        });

        /// <summary>
        /// Depth first: each child comes right before its own descendants.
        /// </summary>
        public static Element[] Descendants(Element element) =>
            ((IElementController)element).LogicalChildren.SelectMany(child => Descendants(child).Prepend(child)).ToArray();

        public static T OnMain<T>(Func<T> read)
        {
            T value = default;
            // The value is read once RunOnMainSync returns, so the result depends on the delegate
            // having run by then.
            ActivityThread.RunOnMainSync(() => value = read());
            return value;
        }

        public static void OnMain(Action action) => ActivityThread.RunOnMainSync(action);

        public static void WaitFor(Func<bool> condition, int seconds = 10)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            // The condition runs on the main thread, so it can read UI state. It is checked before
            // the deadline, so a condition that turns true on the last poll still passes.
            while (!OnMain(condition))
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(50);
            }
        }

        public static string Printed
        {
            get { lock (printed) return printed.ToString(); }
        }

        public static void ClearPrinted()
        {
            lock (printed)
                printed.Clear();
        }

        public static void WaitPrinted(string text, int seconds = 10)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!Printed.Contains(text))
            {
                Assert.True(DateTime.Now < end, "not printed: " + text + "\n" + Printed);
                Thread.Sleep(50);
            }
        }

        /// <summary>Lets the main thread run what was posted to it.</summary>
        public static void Settle()
        {
            Thread.Sleep(300);
            // An empty round trip to the main thread after the sleep, so work posted before it has
            // had its turn.
            OnMain(() => { });
        }

        class InputReader : TextReader
        {
            /// <summary>
            /// Blocks the app's reader until a test queues an answer.
            /// </summary>
            public override string ReadLine() => input.Take();
        }

        class Recorder : TextWriter
        {
            public override Encoding Encoding => Encoding.UTF8;

            public override void Write(char value)
            {
                lock (printed)
                    printed.Append(value);
            }

            /// <summary>
            /// Ends lines with '\n' on every platform, which the waits in SmsTests match against.
            /// </summary>
            public override void WriteLine(string value)
            {
                lock (printed)
                    printed.Append(value).Append('\n');
            }
        }
    }
}

/*
 * Launches the Forms app and passes a notification's tab request on to it. When the activity is
 * created, the tab extra goes into App.PendingTabIndex. When the activity is already running and
 * gets a new intent, the tab is sent as a "GoToTab" MessagingCenter message instead.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace KhaneyeMan.Droid
{
    [Activity(Label = "KhaneyeMan", MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// The extra of a notification's intent that names the tab to open.
        /// </summary>
        public const string TabExtra = "tab";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // This is set before LoadApplication so that the App built below can already read it.
            if (Intent.HasExtra(TabExtra))
                App.PendingTabIndex = Intent.GetIntExtra(TabExtra, 0);

            Forms.Init(this, savedInstanceState);
            LoadApplication(new App());
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            if (intent.HasExtra(TabExtra))
                MessagingCenter.Send<object, int>(this, "GoToTab", intent.GetIntExtra(TabExtra, 0));
        }
    }
}

using Xamarin.Forms;

namespace KhaneyeMan
{
    public class App : Application
    {
        /// <summary>
        /// The tab that a notification's tap asked for, shown when MainPage appears.
        /// </summary>
        public static int? PendingTabIndex;

        public App()
        {
            MainPage = new NavigationPage(new MainPage());
        }
    }
}

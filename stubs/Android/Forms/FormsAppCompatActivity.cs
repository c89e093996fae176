// Stand-in for Forms' Android activity: it shows the app's pages as the renderers would, so that
// each page that appears on the phone gets its OnAppearing and can show alerts.
using System;
using System.Linq;
using Android.App;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        protected void LoadApplication(Application application)
        {
            Application.SetCurrentApplication(application);
            application.ModalPushed += (sender, e) => Show(e.Modal);
            application.PageAppearing += (sender, page) =>
            {
                if (!(page is IPageContainer<Page>))
                    Console.WriteLine("Page: " + (page.Title ?? page.GetType().Name));
            };
            application.SendStart();
            Show(application.MainPage);
            foreach (var modal in application.MainPage.Navigation.ModalStack.ToList())
                Show(modal);
        }

        static void Show(Page page)
        {
            Enable(page);
            if (page is NavigationPage navigation)
                navigation.Pushed += (sender, e) => Show(e.Page);
            page.SendAppearing();
        }

        static void Enable(Page page)
        {
            page.IsPlatformEnabled = true;
            foreach (var child in ((IElementController)page).LogicalChildren.OfType<Page>())
                Enable(child);
        }
    }
}

// Stand-in for Forms' Android activity: it shows the app's pages as the renderers would, so that
// each page that comes in front on the phone gets its OnAppearing and can show alerts, the page
// that it covers gets its OnDisappearing, and a page that a pop or a closed modal page uncovers
// appears again.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        protected void LoadApplication(Application application)
        {
            Application.SetCurrentApplication(application);
            var modals = application.MainPage.Navigation.ModalStack;
            application.ModalPushed += (sender, e) => Cover(Below(modals, application.MainPage), e.Modal);
            application.ModalPopped += (sender, e) => Uncover(e.Modal, modals.LastOrDefault() ?? application.MainPage);
            application.PageAppearing += (sender, page) =>
            {
                if (!(page is IPageContainer<Page>))
                    Console.WriteLine("Page: " + (page.Title ?? page.GetType().Name));
            };
            application.SendStart();
            Show(application.MainPage);
            var front = application.MainPage;
            foreach (var modal in modals.ToList())
            {
                Cover(front, modal);
                front = modal;
            }
        }

        static Page Below(IReadOnlyList<Page> stack, Page root) => stack.Count > 1 ? stack[stack.Count - 2] : root;

        static void Cover(Page below, Page page)
        {
            below.SendDisappearing();
            Show(page);
        }

        static void Uncover(Page page, Page below)
        {
            page.SendDisappearing();
            below.SendAppearing();
        }

        static void Show(Page page)
        {
            Enable(page);
            if (page is NavigationPage navigation)
            {
                navigation.Pushed += (sender, e) => Cover(Below(navigation.Navigation.NavigationStack, navigation), e.Page);
                navigation.Popped += (sender, e) => Uncover(e.Page, navigation.CurrentPage);
            }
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

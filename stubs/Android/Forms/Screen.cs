// Stand-in for the phone's screen and touch, which this host lacks: the user types a line on
// standard input instead, and it is done on the page in front with Forms' own calls, as the
// renderers would. "type NAME TEXT" is the keyboard in the Entry named NAME, "tap TARGET" a finger
// on an element, a button, a toolbar item or a tab, "back" the back button, and "screen" prints
// what the page shows and writes each canvas's last painting as <its x:Name>.png in the app's
// data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using SkiaSharp;
using SkiaSharp.Views.Forms;

namespace Xamarin.Forms.Platform.Android
{
    static class Screen
    {
        /// <summary>Does the line on the main thread when it is one of the screen's; false when it isn't.</summary>
        internal static bool Input(string line)
        {
            var words = line.Trim().Split(' ', 2);
            var argument = words.Length > 1 ? words[1] : "";
            Action action;
            switch (words[0])
            {
                case "type": action = () => Type(argument); break;
                case "tap": action = () => Tap(argument); break;
                case "back": action = Back; break;
                case "screen": action = Show; break;
                default: return false;
            }
            ActivityThread.Post(action);
            return true;
        }

        static Page Top => Application.Current.MainPage.Navigation.ModalStack.LastOrDefault() ?? Application.Current.MainPage;

        /// <summary>The page in front; on a TabbedPage, its selected tab and then the TabbedPage itself.</summary>
        static Page[] Front()
        {
            var page = Top;
            if (page is NavigationPage navigation)
                page = navigation.CurrentPage;
            return page is TabbedPage tabs ? new[] { tabs.CurrentPage, tabs } : new[] { page };
        }

        static IEnumerable<Element> Descendants(Element element) =>
            ((IElementController)element).LogicalChildren.SelectMany(child => Descendants(child).Prepend(child));

        static object Find(Page[] pages, string name) =>
            pages.Select(page => Internals.NameScope.GetNameScope(page)?.FindByName(name)).FirstOrDefault(element => element != null);

        static void Unknown(string target, Page[] pages) => Console.WriteLine("Screen: no " + target + " on " + Title(pages));

        static string Title(Page[] pages) => string.Join(" / ", pages.Reverse().Select(page => page.Title ?? page.GetType().Name));

        static void Type(string argument)
        {
            var words = argument.Split(' ', 2);
            var pages = Front();
            if (!(Find(pages, words[0]) is Entry entry))
            {
                Unknown(words[0], pages);
                return;
            }
            var text = words.Length > 1 ? words[1] : "";
            entry.Text = text.Length > entry.MaxLength ? text.Substring(0, entry.MaxLength) : text;
        }

        static void Tap(string target)
        {
            var pages = Front();
            var tabs = pages.Last() as TabbedPage;
            var element = Find(pages, target)
                ?? Descendants(pages[0]).OfType<Button>().FirstOrDefault(button => button.Text == target || button.ClassId == target)
                ?? pages.SelectMany(page => page.ToolbarItems).FirstOrDefault(item => item.Text == target)
                ?? (object)tabs?.Children.FirstOrDefault(tab => tab.Title == target);
            switch (element)
            {
                case Button button:
                    button.SendClicked();
                    break;
                case ToolbarItem item:
                    ((IMenuItemController)item).Activate();
                    break;
                case Page tab:
                    tabs.CurrentPage = tab;
                    break;
                case SKCanvasView canvas:
                    canvas.SendTouch(new SKPoint(canvas.CanvasSize.Width / 2, canvas.CanvasSize.Height / 2));
                    break;
                case View view:
                    foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                        tap.SendTapped(view);
                    break;
                case null:
                    Unknown(target, pages);
                    break;
            }
        }

        /// <summary>The page in front is asked first; what it leaves, the phone does: it closes the modal page.</summary>
        static void Back()
        {
            var navigation = Application.Current.MainPage.Navigation;
            if (!Top.SendBackButtonPressed() && navigation.ModalStack.Count > 0)
                navigation.PopModalAsync();
        }

        static void Show()
        {
            var pages = Front();
            Console.WriteLine("Screen: " + Title(pages));
            foreach (var element in Descendants(pages[0]))
            {
                switch (element)
                {
                    case Label label:
                        Console.WriteLine("  Label: " + label.Text);
                        break;
                    case Button button:
                        Console.WriteLine("  Button: " + (button.Text ?? Source(button.ImageSource)) + (button.ClassId == null ? "" : " [" + button.ClassId + "]"));
                        break;
                    case Entry entry:
                        Console.WriteLine("  Entry: " + entry.Text);
                        break;
                    case Image image:
                        Console.WriteLine("  Image: " + Source(image.Source));
                        break;
                    case SKCanvasView canvas when canvas.LastPainting != null:
                        var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), canvas.StyleId + ".png");
                        using (var png = canvas.LastPainting.Encode(SKEncodedImageFormat.Png, 100))
                        using (var file = File.Create(path))
                            png.SaveTo(file);
                        Console.WriteLine("  Canvas: " + path);
                        break;
                }
            }
        }

        static string Source(ImageSource source) =>
            source is FileImageSource file ? file.File : source is StreamImageSource ? "a picture from a stream" : "";
    }
}

// Stand-in for Android.Widget.Toast: the phone "shows" a toast by printing it.
using System;
using Android.Content;

namespace Android.Widget
{
    public enum ToastLength
    {
        Short
    }

    public class Toast
    {
        readonly string text;

        Toast(string text) { this.text = text; }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => Console.WriteLine("Toast: " + text);
    }
}

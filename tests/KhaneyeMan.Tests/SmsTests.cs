/*
 * Checks the app in SMS mode end to end: the configuration SMS from the panel, a state SMS that
 * fills the device and scenario tabs, and the SMS each button sends once the user confirms its
 * alerts. Each test starts from Configure or Install and feeds messages through Phone.Sms. UseSms
 * switches the toolbar mode, and the tests then read what is printed. Sends and Declines pair
 * queued console answers with the alerts a tap raises and check the outgoing SMS line.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xunit;
using static KhaneyeMan.Tests.Phone;

namespace KhaneyeMan.Tests
{
    public class SmsTests
    {
        /// <summary>
        /// The card titles and button counts expected by AssertStateShown are what the app builds
        /// from this message.
        /// </summary>
        public const string State =
            "کلید_۱_۱_۱_۰؛لامپ_۲_۲_۳_۰؛پرده_۳_۳_۱_۰؛" +
            "ریموت_۵_۱_۱_۰؛حسگر_۶_۲_۰_۱؛سیم_۹_۳_۱_۰؛کولر_۱۱_۴_۰_۰؛" +
            "سناریو_۷_۱_۱؛شب_۸_۲_۰؛دما_۴_۲۳_۴۵؛در_۰؛در۲_۰";

        /// <summary>Each card's title and the number of its buttons.</summary>
        public static string[] Cards(Page page) => OnMain(() =>
            ((StackLayout)((ScrollView)((ContentPage)page).Content).Content).Children
                .Select(card => Descendants(card).OfType<Label>().First().Text + ":" + Descendants(card).OfType<Button>().Count())
                .ToArray());

        public static void AssertStateShown()
        {
            // Page1 must show seven cards and Page2 two, in the order they appear in State.
            Assert.Equal(new[] { "کلید:1", "لامپ:2", "پرده:2", "ریموت:2", "حسگر:2", "سیم:2", "کولر:5" }, Cards(Tab<Page1>()));
            Assert.Equal(new[] { "سناریو:1", "شب:1" }, Cards(Tab<Page2>()));
        }

        static void UseSms()
        {
            Tap(Main.ToolbarItems[0]);
            // The first toolbar item is tapped once, and its icon must then be sms.png.
            Assert.Equal("sms.png", OnMain(() => ((FileImageSource)Main.ToolbarItems[0].IconImageSource).File));
        }

        static void Sends(string text, Func<Button> button, params string[] answers)
        {
            ClearPrinted();
            Answer(answers);
            // The button is looked up on the main thread at tap time, so it is the one currently
            // shown.
            Tap(OnMain(button));
            // The trailing '\n' makes the match cover the whole message, not a prefix of a longer
            // one.
            WaitPrinted("SMS to " + PanelNumber + ": " + text + "\n");
            // Each answer must meet exactly one alert. Two alerts print "Alert: " twice, Split
            // gives three parts, and 3 - 1 = 2 matches two answers.
            Assert.Equal(answers.Length, Printed.Split("Alert: ").Length - 1);
        }

        static void Declines(Func<Button> button)
        {
            ClearPrinted();
            Answer("n");
            Tap(OnMain(button));
            WaitPrinted("Alert: ");
            // Gives the app time to act on the "n" before checking that no SMS went out.
            Settle();
            Assert.DoesNotContain("SMS to", Printed);
        }

        [Fact]
        public void ConfigurationSmsIsTakenOnlyFromThePanelNumber()
        {
            Install();
            RequestSettings();

            // Comes from a number other than PanelNumber, so the app must ignore it: ConfigPage
            // stays up and strUid stays empty.
            Sms("+989120000000", "پنل_۲۰_87654321_10,0,0,9_other");
            Settle();
            Assert.IsType<ConfigPage>(Modal);
            Assert.Equal("", OnMain(() => Xamarin.Forms.Application.Current.Properties["strUid"]));

            Sms(PanelNumber, "پنل_۲۰_12345678_127,0,0,1_secret");
            WaitPrinted("Toast: پیکربندی انجام شد");
            WaitPrinted("Notification: KhaneyeMan: خانه هوشمند");
            Assert.Null(Modal);
            var saved = OnMain(() => Xamarin.Forms.Application.Current.Properties);
            // The address arrives as 127,0,0,1 and is saved with dots.
            Assert.Equal(new object[] { "12345678", "127.0.0.1", "secret" }, new[] { "strUid", "strMqttAddress", "strMqttPass" }.Select(key => saved[key]));
        }

        [Fact]
        public void StateSmsFillsThePagesAndIsShownAgainAfterARestart()
        {
            Configure();
            UseSms();

            Sms(PanelNumber, State);

            WaitPrinted("Toast: فرمان اجرا شد");
            Assert.Contains("Toast: در باز شد", Printed);
            AssertStateShown();
            Assert.Equal("۲۳°", OnMain(() => Tab<Page4>().FindByName<Label>("lbTemp").Text));
            Assert.Equal("۴۵ %", OnMain(() => Tab<Page4>().FindByName<Label>("lbHum").Text));

            // After Restart the cards come from saved state, not from a new SMS.
            Restart();
            AssertStateShown();
        }

        [Fact]
        public void EachCommandAsksAndGoesBySmsAfterARestartInSmsMode()
        {
            Configure();
            UseSms();
            Sms(PanelNumber, State);
            WaitPrinted("Toast: فرمان اجرا شد");
            Restart();

            // A declined command must send nothing; the same button is then accepted below.
            Declines(() => MainPage.devices1[0].btOn1);

            Sends("کلید=۰", () => MainPage.devices1[0].btOn1, "y");
            Sends("لامپ=۱", () => MainPage.devices1[1].btOn2, "y");
            Sends("پرده=۲", () => MainPage.devices1[2].btOn2, "y");
            Sends("ریموت=۰", () => MainPage.dec1[0].btDisable, "y");
            Sends("کولر=۶", () => MainPage.dec1[3].bt3, "y");
            Sends("سناریو=۰", () => MainPage.scn1[0].btEnable, "y");
            var intercom = Tab<Page3>();
            // The intercom's door, call and parking buttons each raise two alerts, so two answers
            // are queued.
            Sends("کد=۳", () => intercom.FindByName<Button>("BtOpenDoor"), "y", "y");
            Sends("کد=۵", () => intercom.FindByName<Button>("BtCall"), "y", "y");
            Sends("کد=۸", () => intercom.FindByName<Button>("BtOpenDoorParking"), "y", "y");
            Sends("کد=۰", () => intercom.FindByName<Button>("BtExit"), "y");
            Sends("کد=۶", () => intercom.FindByName<Button>("BtPanel1"), "y");
            Sends("کد=۷", () => intercom.FindByName<Button>("BtPanel2"), "y");

            // The second toolbar item sends a different code on tabs 0, 2 and 3. On tab 1 it must
            // print nothing, not even an alert.
            foreach (var (tab, text) in new[] { (0, "کد=۴"), (2, "کد=۱"), (3, "کد=۲") })
            {
                OnMain(() => Main.CurrentPage = Main.Children[tab]);
                ClearPrinted();
                Answer("y");
                Tap(Main.ToolbarItems[1]);
                WaitPrinted("SMS to " + PanelNumber + ": " + text + "\n");
            }
            OnMain(() => Main.CurrentPage = Main.Children[1]);
            ClearPrinted();
            Tap(Main.ToolbarItems[1]);
            Settle();
            Assert.Equal("", Printed);
        }

        [Fact]
        public void ButtonsFollowTheirStatusRules()
        {
            Configure();
            UseSms();
            Sms(PanelNumber, "کلید_۱_۱_۰_۰؛لامپ_۲_۲_۰_۰؛پرده_۳_۳_۰_۰؛سناریو_۷_۱_۰");
            // Waits until the scenario card's button exists, which shows that the state SMS has
            // been applied.
            WaitFor(() => MainPage.scn1[0].btEnable != null);

            // The same button sends different texts depending on the state left by the previous
            // command, so these steps only hold in this order.
            Sends("لامپ=۱", () => MainPage.devices1[1].btOn1, "y");
            Sends("لامپ=۳", () => MainPage.devices1[1].btOn2, "y");
            Sends("لامپ=۲", () => MainPage.devices1[1].btOn1, "y");
            Sends("کلید=۱", () => MainPage.devices1[0].btOn1, "y");
            Sends("کلید=۰", () => MainPage.devices1[0].btOn1, "y");
            Sends("پرده=۱", () => MainPage.devices1[2].btOn1, "y");
            Sends("پرده=۲", () => MainPage.devices1[2].btOn2, "y");
            Sends("پرده=۰", () => MainPage.devices1[2].btOn2, "y");
            Declines(() => MainPage.scn1[0].btEnable);
            Sends("سناریو=۱", () => MainPage.scn1[0].btEnable, "y");
            Sends("سناریو=۰", () => MainPage.scn1[0].btEnable, "y");
        }
    }
}

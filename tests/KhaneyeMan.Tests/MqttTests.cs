/*
 * Tests the app's MQTT link against the test Broker. The file name of the first toolbar icon shows
 * the connection state, so ConfigureConnected waits for both a new broker connection and the
 * connected icon. Taps are looked for in Broker.Published under the user's "/in" topic. Panel
 * state and pictures are injected on "out" and "screenshot" and checked on pages, notifications
 * and printed output. Any test that stops the broker starts it again in finally, because the
 * static broker must run for the next test.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Android.App;
using Xamarin.Forms;
using Xunit;
using static KhaneyeMan.Tests.Phone;

namespace KhaneyeMan.Tests
{
    public class MqttTests
    {
        static string Icon => OnMain(() => ((FileImageSource)Main.ToolbarItems[0].IconImageSource).File);

        static void ConfigureConnected()
        {
            Broker.Start();
            // The count is read before Configure, so a connection left over from an earlier test
            // cannot end the wait.
            var connections = Broker.Connections;
            Configure();
            WaitFor(() => Broker.Connections > connections && Icon == "mqttconnect.png");
        }

        /// <summary>Only the intercom's own prompt asks; the connection adds none.</summary>
        static void Publishes(string text, Func<Button> button, params string[] answers)
        {
            // Both are cleared first, so the wait sees only this tap's publish. "Alert: "
            // appearing n times splits the output into n+1 pieces, so the alert count has to equal
            // the number of queued answers.
            Broker.Published.Clear();
            ClearPrinted();
            Answer(answers);
            Tap(OnMain(button));
            WaitFor(() => Broker.Published.Contains(Broker.Topic + "/in " + text));
            Assert.Equal(answers.Length, Printed.Split("Alert: ").Length - 1);
        }

        /// <summary>
        /// Single fails unless exactly one notification has this text. Sending its content intent
        /// does what a tap on the notification would.
        /// </summary>
        static void TapPictureNotification() =>
            NotificationManager.FromContext(Android.App.Application.Context).GetActiveNotifications()
                .Single(n => n.Notification.ToString() == "KhaneyeMan: آیفون تصویری").Notification.ContentIntent.Send();

        [Fact]
        public void ConnectsWithThePanelUserAndAgainWhenTheBrokerIsBack()
        {
            ConfigureConnected();
            try
            {
                Broker.Stop();
                WaitFor(() => Icon == "mqttnoconnect.png");
            }
            finally
            {
                Broker.Start();
            }
            // The limit is raised to 15 because the app has to notice the broker is back and
            // connect again.
            WaitFor(() => Icon == "mqttconnect.png", 15);
        }

        [Fact]
        public void StateMessageFillsThePages()
        {
            ConfigureConnected();
            var updated = Tab<Page4>().FindByName<Label>("lbUpdateTime");
            // The label must first move off its "0 " text, so that the later "0  ثانیه قبل" can
            // only come from the state message.
            WaitFor(() => updated.Text != null && !updated.Text.StartsWith("0 "));

            Broker.Publish("out", Encoding.UTF8.GetBytes(SmsTests.State));

            WaitPrinted("Toast: فرمان اجرا شد");
            SmsTests.AssertStateShown();
            Assert.Equal("۲۳°", OnMain(() => Tab<Page4>().FindByName<Label>("lbTemp").Text));
            WaitFor(() => updated.Text == "0  ثانیه قبل", 3);
        }

        [Fact]
        public void CommandsArePublishedWithoutAsking()
        {
            ConfigureConnected();
            Broker.Publish("out", Encoding.UTF8.GetBytes(SmsTests.State));
            WaitPrinted("Toast: فرمان اجرا شد");

            // Device, remote, cooler and scenario buttons publish with no alert. Of the intercom
            // buttons, the door, call and parking buttons each ask once, answered "y".
            Publishes("لامپ=۱", () => MainPage.devices1[1].btOn2);
            Publishes("ریموت=۰", () => MainPage.dec1[0].btDisable);
            Publishes("کولر=۴", () => MainPage.dec1[3].bt1);
            Publishes("سناریو=۰", () => MainPage.scn1[0].btEnable);
            var intercom = Tab<Page3>();
            Publishes("کد=۳", () => intercom.FindByName<Button>("BtOpenDoor"), "y");
            Publishes("کد=۵", () => intercom.FindByName<Button>("BtCall"), "y");
            Publishes("کد=۸", () => intercom.FindByName<Button>("BtOpenDoorParking"), "y");
            Publishes("کد=۰", () => intercom.FindByName<Button>("BtExit"));
            Publishes("کد=۶", () => intercom.FindByName<Button>("BtPanel1"));
            Publishes("کد=۷", () => intercom.FindByName<Button>("BtPanel2"));
            // The second toolbar item sends a code that depends on the selected tab: tab 0 sends
            // کد=۴, tab 2 کد=۱ and tab 3 کد=۲.
            foreach (var (tab, text) in new[] { (0, "کد=۴"), (2, "کد=۱"), (3, "کد=۲") })
            {
                OnMain(() => Main.CurrentPage = Main.Children[tab]);
                Broker.Published.Clear();
                Tap(Main.ToolbarItems[1]);
                WaitFor(() => Broker.Published.Contains(Broker.Topic + "/in " + text));
            }

            try
            {
                Broker.Stop();
                WaitFor(() => Icon == "mqttnoconnect.png");
                ClearPrinted();
                Tap(Tab<Page3>().FindByName<Button>("BtExit"));
                // With the broker down, a tap gives this toast instead of a publish.
                WaitPrinted("Toast: ارتباط با سرور مقدور نمیباشد");
            }
            finally
            {
                Broker.Start();
            }
        }

        [Fact]
        public void PictureShowsOnTheIntercomAndItsNotificationOpensIt()
        {
            ConfigureConnected();
            var picture = new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 };

            Broker.Publish("screenshot", picture);

            WaitPrinted("Notification: KhaneyeMan: آیفون تصویری");
            var source = OnMain(() => Tab<Page3>().FindByName<Image>("imgIphon").Source) as StreamImageSource;
            var stream = new MemoryStream();
            source.Stream(default).Result.CopyTo(stream);
            // The payload is expected to reach the intercom Image byte for byte.
            Assert.Equal(picture, stream.ToArray());

            TapPictureNotification();
            WaitFor(() => Main.CurrentPage is Page3);

            Restart();
            Assert.IsType<Page4>(OnMain(() => Main.CurrentPage));
            // After Kill, the notification has to start the app anew: the main page appears,
            // printed by the activity, and then the intercom tab is selected.
            Kill();
            TapPictureNotification();
            WaitPrinted("Page: صفحه اصلی");
            WaitFor(() => Main.CurrentPage is Page3);
        }

        [Fact]
        public void ConnectionTypeSwitchesToSmsAndBack()
        {
            ConfigureConnected();
            Broker.Publish("out", Encoding.UTF8.GetBytes(SmsTests.State));
            WaitPrinted("Toast: فرمان اجرا شد");

            // The first toolbar item switches to SMS. Commands then go by SMS, ask for
            // confirmation and reach no broker.
            Tap(Main.ToolbarItems[0]);
            Assert.Equal("sms.png", Icon);
            Broker.Published.Clear();
            Answer("y");
            Tap(MainPage.scn1[0].btEnable);
            WaitPrinted("SMS to " + PanelNumber + ": سناریو=۰");
            Assert.Empty(Broker.Published);

            // Switching back is expected to make a new broker connection before publishing
            // resumes.
            var connections = Broker.Connections;
            Tap(Main.ToolbarItems[0]);
            WaitFor(() => Broker.Connections > connections && Icon == "mqttconnect.png");
            Publishes("سناریو=۱", () => MainPage.scn1[0].btEnable);
        }
    }
}

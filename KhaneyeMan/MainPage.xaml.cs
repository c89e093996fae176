/*
 * Runs the main tabbed screen of a client that exchanges text messages with one remote unit,
 * either over MQTT or by SMS. Settings live in Application.Current.Properties: the constructor
 * seeds defaults and opens ConfigPage, or calls StartApp, which derives topics and credentials
 * from them and restores saved entries. SMS text from the configured number is parsed into the
 * static slot arrays devices1, dec1 and scn1, which are then written back to the properties and
 * announced through GlobalEvents. Refresh sends a request code for the visible tab, and the static
 * fields are shared with the rest of the app.
 */
using KhaneyeMan;
using KhaneyeMan.Data;
using KhaneyeMan.Data.Database;
using KhaneyeMan.Data.Models;
using KhaneyeMan.Events;
using KhaneyeMan.Interfaces;
using KhaneyeMan.Models;
using KhaneyeMan.Services;
using KhaneyeMan.Utils;
using M2Mqtt;
using M2Mqtt.Messages;
using System;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Stream = System.IO.Stream;
using Toast = Android.Widget.Toast;
using ToastLength = Android.Widget.ToastLength;



namespace KhaneyeMan
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : TabbedPage
    {


        /// <summary>
        /// Shared connection state. The handlers here only read IsConnected inside try blocks, so a
        /// null or failing client ends up in a catch.
        /// </summary>
        public static MqttClient MqClient;
        public static string ServerNameMq;
        public static string UsernameMq;
        public static string PasswordMq;
        /// <summary>
        /// Set by StartApp from the stored uid. For uid "123": TopicId "u123", TopicTxCommand
        /// "u123/in", TopicList "u123/screenshot" and "u123/out".
        /// </summary>
        public static string TopicId;
        public static string TopicTxCommand;
        public static string[] TopicList;
        /// <summary>
        /// Holds the titles of the first four tabs. The constructor copies them from Children, so
        /// the page must not have more than four children. Tabs are told apart by comparing titles,
        /// so the titles must be distinct.
        /// </summary>
        private string[] TitlePages = new string[4];

        /// <summary>
        /// A client id that is created once and kept in the application properties.
        /// </summary>
        public static string StableClientId
        {
            get
            {
                // The id is made only when the key is missing, so later reads return the same
                // "android-" plus 32 hex digits. The save is not awaited.
                if (!Application.Current.Properties.ContainsKey("mqtt_client_id"))
                {
                    Application.Current.Properties["mqtt_client_id"] =
                        "android-" + Guid.NewGuid().ToString("N");
                    Application.Current.SavePropertiesAsync();
                }
                return Application.Current.Properties["mqtt_client_id"].ToString();
            }
        }

        /// <summary>
        /// QoS 1 is MQTT at-least-once delivery. Retain false means the broker keeps no copy of
        /// published commands.
        /// </summary>
        public static byte QosMe = 1;
        public static bool RetainMe = false;
        public static ushort KeepaliveMe = 120;

        /// <summary>
        /// Tracks the last time a message was received.
        /// </summary>
        public static DateTime LastMqttMessageTime = DateTime.MinValue;

        public static double receiveTimeoutMultiplier = 1.5;

        public static Stream stream = new System.IO.MemoryStream();

        /// <summary>
        /// Fixed-size slot arrays: 12 devices, 10 dec1 entries and 12 scenarios. An entry with Id N
        /// sits at index N-1, and Id 0 marks an empty slot.
        /// </summary>
        public static Dev[] devices1;
        public static Dec433[] dec1;
        public static Scenarios[] scn1;

        public static string strTemp;
        public static string strHum;
        public static string strCallNumber;

        public static string strCurrentPageTitle;
        public static int SmsWait;

        public MainPage()
        {
            InitializeComponent();
            GlobalEvents.OnMqttStatChanged += GlobalEvents_OnMqttStatChangedProcessed;
            // Every slot gets an object before anything can parse into it, so the parsers can
            // assign fields by index without null checks.
            devices1 = new Dev[12];
            for (int i = 0; i < devices1.Length; i++)
            {
                devices1[i] = new Dev();
            }

            dec1 = new Dec433[10];
            for (int i = 0; i < dec1.Length; i++)
            {
                dec1[i] = new Dec433();
            }

            scn1 = new Scenarios[12];
            for (int i = 0; i < scn1.Length; i++)
            {
                scn1[i] = new Scenarios();
            }

            for (int i = 0; i < Children.Count; i++)
            {
                TitlePages[i] = Children[i].Title;
            }
            
            // Tracks the visible tab by title. Refresh_Clicked relies on this to decide which
            // request to send.
            strCurrentPageTitle = Children[0].Title;

            CurrentPageChanged += (sender, e) =>
            {
                strCurrentPageTitle = Children[Children.IndexOf(CurrentPage)].Title;
            };

            Application.Current.ModalPopping += HandleModalPopping;
            GlobalEvents.OnSMSReceived += GlobalEvents_OnSMSReceived;

            // If any of the five keys is missing, all five are reset to defaults and ConfigPage
            // opens. The push is not awaited because a constructor cannot await.
            if (!Application.Current.Properties.ContainsKey("strConnectionType") ||
                !Application.Current.Properties.ContainsKey("strCallNumber") ||
                !Application.Current.Properties.ContainsKey("strMqttAddress") ||
                !Application.Current.Properties.ContainsKey("strUid") ||
                !Application.Current.Properties.ContainsKey("strMqttPass") 
                )
            {
                Application.Current.Properties["strConnectionType"] = "Mqtt";
                Application.Current.Properties["strCallNumber"] = "+98912*******";
                Application.Current.Properties["strMqttAddress"] = "";
                Application.Current.Properties["strUid"] = "";
                Application.Current.Properties["strMqttPass"] = "";

                Application.Current.SavePropertiesAsync();
                _ = Navigation.PushModalAsync(new NavigationPage(new ConfigPage()));
            }
            else
            {
                // Stored settings start the app only when ConfigPage.IsUidVelrono accepts the uid.
                // Otherwise the configuration page opens again.
                if (ConfigPage.IsUidVelrono(Application.Current.Properties["strUid"].ToString()))
                {
                    StartApp();
                }
                else
                {
                    _ = Navigation.PushModalAsync(new NavigationPage(new ConfigPage()));
                }
            }

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // OnAppearing runs again after each modal page closes; one subscription is enough.
            MessagingCenter.Unsubscribe<object, int>(this, "GoToTab");
            MessagingCenter.Subscribe<object, int>(this, "GoToTab", (sender, index) =>
            {
                // Out-of-range indexes are ignored instead of throwing.
                if (index >= 0 && index < Children.Count)
                    CurrentPage = Children[index];
            });
            // A pending index is used once and cleared, so later appearances do not jump back to
            // that tab.
            if (App.PendingTabIndex.HasValue)
            {
                var idx = App.PendingTabIndex.Value;
                App.PendingTabIndex = null;
                if (idx >= 0 && idx < Children.Count)
                    CurrentPage = Children[idx];
            }
        }

        /// <summary>
        /// Matches exactly 32 lowercase hex digits. Uppercase hex returns false, and so do null and
        /// empty input.
        /// </summary>
        public static bool IsMD5(string input)
        {
            if (string.IsNullOrEmpty(input))
                return false;

            return Regex.IsMatch(input, "^[0-9a-f]{32}$", RegexOptions.Compiled);
        }

        /// <summary>
        /// Returns the MD5 digest as 32 lowercase hex characters, which IsMD5 accepts. The input
        /// goes through Encoding.ASCII, so non-ASCII characters are hashed as '?'.
        /// </summary>
        private static string Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                byte[] text = Encoding.ASCII.GetBytes(input);
                return string.Concat(md5
                    .ComputeHash(text)
                    .Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// Can run more than once, from the constructor and again from HandleModalPopping whenever
        /// the stored credentials change. Each run re-reads all settings, resets the icon, ensures
        /// the foreground service is running, reloads the saved slot entries and the sensor
        /// history, and then raises the data-processed event.
        /// </summary>
        private void StartApp()
        {
            TopicId = "u" + Application.Current.Properties["strUid"].ToString();
            TopicTxCommand = TopicId + "/in";
            TopicList = new string[2] { TopicId + "/screenshot", TopicId + "/out" };

            strCallNumber = Application.Current.Properties["strCallNumber"].ToString();
            ServerNameMq = Application.Current.Properties["strMqttAddress"].ToString();
            // The MQTT user name is the same "u"+uid string as TopicId. HandleModalPopping
            // compares against this exact form.
            UsernameMq = "u" + Application.Current.Properties["strUid"].ToString();
            PasswordMq = Application.Current.Properties["strMqttPass"].ToString();

            if (Application.Current.Properties["strConnectionType"].ToString() == "Sms")
            {
                btConnectionType.IconImageSource = "sms.png";
            }
            else
            {
                ImageSource icon = "mqttnoconnect.png";
                btConnectionType.IconImageSource = icon;
                // If MqClient is null or throws, the catch leaves the no-connect icon in place.
                try
                {
                    if (MqClient.IsConnected)
                    {
                        icon = "mqttconnect.png";
                    }
                    else
                    {
                        icon = "mqttnoconnect.png";
                    }
                }
                catch { }

                btConnectionType.IconImageSource = icon;
            }

            Toast.MakeText(Android.App.Application.Context, "پیکربندی انجام شد", ToastLength.Short).Show();
            Application.Current.SavePropertiesAsync();

            if (!DependencyService.Resolve<IForegroundService>().IsForeGroundServiceRunning())
            {
                DependencyService.Resolve<IForegroundService>().StartMyForegroundService();
            }

            if (Application.Current.Properties.ContainsKey("strDevDec"))
            {
                // Saved records are separated by '؛' and hold the fields
                // title_type_id_status_icon. For example "Lamp_۱_۳_on_x" has type ۱,
                // FaNumToEn("۳") gives "3", so it fills devices1[2] with Id 3.
                string[] strD = Application.Current.Properties["strDevDec"].ToString().Split('؛');
                foreach (string s in strD)
                {
                    string[] str = s.Split('_');
                    if (s.Trim() != "")
                    {
                        // Types ۱ to ۳ go to devices1, types ۵, ۶, ۹ and ۱۱ go to dec1, and any
                        // other type is skipped here. The dec1 id is parsed without FaNumToEn
                        // because the serializer in GlobalEvents_OnSMSReceived writes Id with
                        // ASCII digits.
                        if (str[1] == "۱" || str[1] == "۲" || str[1] == "۳")
                        {
                            int idx = Int32.Parse(FaNumToEn(str[2]));
                            devices1[idx - 1].Id = idx;
                            devices1[idx - 1].Title = str[0];
                            devices1[idx - 1].Type = str[1];
                            devices1[idx - 1].Status = str[3];
                            devices1[idx - 1].Icon1 = str[4];
                        }
                        else if (str[1] == "۵" || str[1] == "۶" || str[1] == "۹" || str[1] == "۱۱")
                        {
                            int idx = Int32.Parse(str[2]);
                            dec1[idx - 1].Id = idx;
                            dec1[idx - 1].Title = str[0];
                            dec1[idx - 1].Type = str[1];
                            dec1[idx - 1].Status = str[3];
                            dec1[idx - 1].Icon = str[4];
                        }
                    }


                }
            }

            // Scenario records have only title_type_id_status, with type ۷ or ۸.
            if (Application.Current.Properties.ContainsKey("strScn"))
            {
                string[] strD = Application.Current.Properties["strScn"].ToString().Split('؛');
                foreach (string s in strD)
                {
                    string[] str = s.Split('_');
                    if (s.Trim() != "")
                    {
                        if (str[1] == "۷" || str[1] == "۸")
                        {
                            int idx = Int32.Parse(str[2]);
                            scn1[idx - 1].Id = idx;
                            scn1[idx - 1].Title = str[0];
                            scn1[idx - 1].Type = str[1];
                            scn1[idx - 1].Status = str[3];
                        }
                    }
                }
            }
            // Replaces the in-memory history with the last 7 days from the database. Incoming
            // readings are then appended to it by the SMS handler.
            SensorHistory.Data = SensorDatabase.Instance.GetLastDays(7)
                .Select(x => new TempHumPoint
                {
                    Time = x.Time,
                    Temp = x.Temp,
                    Hum = x.Hum
                })
                .ToList();
            GlobalEvents.OnDataReceivedProcessed_Event();
        }

        private void GlobalEvents_OnMqttStatChangedProcessed(object sender, EventArgs e)
        {
            // Only changes the icon in MQTT mode. If reading IsConnected throws, icon stays null
            // and the button icon is cleared.
            if (Application.Current.Properties["strConnectionType"].ToString() == "Mqtt")
            {
                ImageSource icon = null;
                try
                {
                    if (MqClient.IsConnected)
                    {
                        icon = "mqttconnect.png";
                    }
                    else
                    {
                        icon = "mqttnoconnect.png";
                    }
                }
                catch { }

                btConnectionType.IconImageSource = icon;
            }

        }

        private void GlobalEvents_OnSMSReceived(object sender, SMSEventArgs e)
        {


            try
            {

                // Messages from any other number are ignored before they can change state, the
                // saved properties or the events.
                if (e.PhoneNumber != strCallNumber)
                {
                    return;
                }

                LastMqttMessageTime = DateTime.Now;

                // The message uses the same record format as the saved strDevDec/strScn strings.
                // Any exception, such as a short record or a bad index, stops the loop inside the
                // empty catch, but slots already filled are still saved below.
                string[] strD = e.Message.Split('؛');
                foreach (string s in strD)
                {
                    string[] str = s.Split('_');
                    if (s.Trim() != "" && str.Length >= 2)
                    {
                        if (str[1] == "۱" || str[1] == "۲" || str[1] == "۳")
                        {
                            int idx = Int32.Parse(FaNumToEn(str[2]));
                            devices1[idx - 1].Id = idx;
                            devices1[idx - 1].Title = str[0];
                            devices1[idx - 1].Type = str[1];
                            devices1[idx - 1].Status = str[3];
                            devices1[idx - 1].Icon1 = str[4];
                        }
                        // Type ۰ marks an acknowledgement and only shows a toast for two known
                        // titles.
                        if (str[1] == "۰")
                        {
                            if (str[0] == "در")
                            {
                                Toast.MakeText(Android.App.Application.Context, "در باز شد", ToastLength.Short).Show();
                            }
                            if (str[0] == "در۲")
                            {
                                Toast.MakeText(Android.App.Application.Context, "فرمان اجرا شد", ToastLength.Short).Show();
                            }
                        }
                        // Type ۴ carries temperature in field 2 and humidity in field 3. The raw
                        // strings are kept for display, and a reading is stored only when both
                        // parse. For example "۲۳.۵" becomes "23.5", and the invariant culture
                        // reads 23.5.
                        if (str[1] == "۴")
                        {
                            strTemp = str[2];
                            strHum = str[3];
                            if (double.TryParse(FaNumToEn(strTemp), NumberStyles.Float, CultureInfo.InvariantCulture, out double temp) &&
                                double.TryParse(FaNumToEn(strHum), NumberStyles.Float, CultureInfo.InvariantCulture, out double hum))
                            {
                                var point = new TempHumPoint { Time = DateTime.Now, Temp = temp, Hum = hum };
                                SensorDatabase.Instance.Insert(new TempHumEntity { Time = point.Time, Temp = temp, Hum = hum });
                                SensorHistory.Data.Add(point);
                                // Trims the database with the same 7 used by GetLastDays in
                                // StartApp. SensorHistory.Data itself is not trimmed here.
                                SensorDatabase.Instance.CleanupOld(7);
                            }
                        }


                        if (str[1] == "۵" || str[1] == "۶" || str[1] == "۹" || str[1] == "۱۱")
                        {
                            int idx = Int32.Parse(FaNumToEn(str[2]));
                            dec1[idx - 1].Id = idx;
                            dec1[idx - 1].Title = str[0];
                            dec1[idx - 1].Type = str[1];
                            dec1[idx - 1].Status = str[3];
                            dec1[idx - 1].Icon = str[4];
                        }
                        if (str[1] == "۷" || str[1] == "۸")
                        {
                            int idx = Int32.Parse(FaNumToEn(str[2]));
                            scn1[idx - 1].Id = idx;
                            scn1[idx - 1].Title = str[0];
                            scn1[idx - 1].Type = str[1];
                            scn1[idx - 1].Status = str[3];
                        }

                        if (str[1] == "۲۰" || str[1] == "20")
                        {
                            if (ConfigPage.IsUidVelrono(str[2]))
                            {
                                Application.Current.Properties["strUid"] = str[2];
                                Application.Current.Properties["strMqttAddress"] = str[3].Replace(',', '.');
                                Application.Current.Properties["strMqttPass"] = str[4];
                                SmsWait = 20;
                                // Closing the modal fires Application.ModalPopping.
                                // HandleModalPopping then sees the new uid, address or password
                                // and calls StartApp.
                                Navigation.PopModalAsync();
                                break;
                            }

                        }
                    }

                }
            }
            catch (Exception)
            {
            }


            // Rebuilds both saved strings from scratch, so they always match the arrays. Only
            // slots with Id above zero are written, and Id is written in ASCII digits.
            string sr = "";
            for (byte i = 0; i < devices1.Length; i++)
            {
                if (devices1[i].Id > 0)
                {
                    sr += devices1[i].Title + "_" + devices1[i].Type + "_"
                    + devices1[i].Id + "_" + devices1[i].Status + "_"
                    + devices1[i].Icon1 + "؛";
                }
            }

            for (byte i = 0; i < dec1.Length; i++)
            {
                if (dec1[i].Id > 0)
                {
                    sr += dec1[i].Title + "_" + dec1[i].Type + "_"
                    + dec1[i].Id + "_" + dec1[i].Status + "_"
                    + dec1[i].Icon + "؛";
                }
            }

            Application.Current.Properties["strDevDec"] = sr;

            sr = "";
            for (byte i = 0; i < scn1.Length; i++)
            {
                if (scn1[i].Id > 0)
                {
                    sr += scn1[i].Title + "_" + scn1[i].Type + "_"
                    + scn1[i].Id + "_" + scn1[i].Status + "؛";
                }
            }

            Application.Current.Properties["strScn"] = sr;

            // Saves the properties without awaiting, then notifies listeners that the arrays have
            // changed.
            Application.Current.SavePropertiesAsync();
            GlobalEvents.OnDataReceivedProcessed_Event();
        }

        /// <summary>
        /// Runs whenever any modal is about to close. StartApp runs only when one of the three
        /// cached credentials differs from the stored value.
        /// </summary>
        private void HandleModalPopping(object sender, ModalPoppingEventArgs e)
        {
            if ((UsernameMq != "u" + Application.Current.Properties["strUid"].ToString()) ||
                 (ServerNameMq != Application.Current.Properties["strMqttAddress"].ToString())
                 || (PasswordMq != Application.Current.Properties["strMqttPass"].ToString())
                )
            {
                StartApp();
            }
        }

        private async void config_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new NavigationPage(new ConfigPage()));
        }
        private async void Refresh_Clicked(object sender, EventArgs e)
        {

            // The second tab has no request code, so refresh does nothing there.
            if (strCurrentPageTitle == TitlePages[1])
            {
                return;
            }

            string TxStr = "";

            if (Application.Current.Properties.ContainsKey("strConnectionType"))
            {
                if (Application.Current.Properties["strConnectionType"].ToString() == "Sms")
                {

                    // In SMS mode every send needs the user's confirmation, because each refresh
                    // sends a text message.
                    if (await DisplayAlert("ارسال فرمان پیامکی", "برای ارسال پیامک موافق هستید؟", "بله", "خیر"))
                    {
                        if (strCurrentPageTitle == TitlePages[2])
                        {
                            // Clearing the slots before requesting a fresh list means entries the
                            // remote side no longer reports do not survive the reply.
                            TxStr = "کد=۱";
                            for (int i = 0; i < devices1.Length; i++)
                            {
                                devices1[i] = new Dev();
                            }

                            for (int i = 0; i < dec1.Length; i++)
                            {
                                dec1[i] = new Dec433();
                            }
                        }

                        if (strCurrentPageTitle == TitlePages[3])
                        {
                            TxStr = "کد=۲";
                            for (int i = 0; i < scn1.Length; i++)
                            {
                                scn1[i] = new Scenarios();
                            }
                        }

                        if (strCurrentPageTitle == TitlePages[0])
                        {
                            TxStr = "کد=۴";
                        }
                        try
                        {
                            // If sending fails for any reason, the handler asks for the SMS
                            // permission instead of retrying. The request is not sent again.
                            DependencyService.Get<ISendSms>().Send(strCallNumber, TxStr);
                        }
                        catch (Exception)
                        {
                            await PermissionUtils.CheckPermissions<Permissions.Sms>();
                        }
                    }
                }
                else
                {
                    try
                    {
                        // The MQTT path sends without confirmation. Slots are cleared only when
                        // the client is connected, and a null client ends silently in the catch.
                        if (MqClient.IsConnected)
                        {
                            if (strCurrentPageTitle == TitlePages[2])
                            {
                                TxStr = "کد=۱";
                                for (int i = 0; i < devices1.Length; i++)
                                {
                                    devices1[i] = new Dev();
                                }

                                for (int i = 0; i < dec1.Length; i++)
                                {
                                    dec1[i] = new Dec433();
                                }
                            }

                            if (strCurrentPageTitle == TitlePages[3])
                            {
                                TxStr = "کد=۲";
                                for (int i = 0; i < scn1.Length; i++)
                                {
                                    scn1[i] = new Scenarios();
                                }
                            }

                            if (strCurrentPageTitle == TitlePages[0])
                            {
                                TxStr = "کد=۴";
                            }
                            
                            // The request goes to TopicTxCommand with the shared QoS and retain
                            // settings. Replies are not handled in this handler.
                            _ = MqClient.Publish(TopicTxCommand, System.Text.Encoding.UTF8.GetBytes(TxStr), QosMe, RetainMe);

                        }
                        else
                        {
                            Toast.MakeText(Android.App.Application.Context, "ارتباط با سرور مقدور نمیباشد", ToastLength.Short).Show();
                        }
                    }
                    catch { }
                }
            }

        }

        /// <summary>
        /// Switches the mode between Sms and Mqtt and saves the choice. Dropping MqClient makes
        /// later IsConnected checks fall into their catch blocks until a client is assigned again.
        /// </summary>
        private void BtConnectionType_Clicked(object sender, EventArgs e)
        {
            if (Application.Current.Properties["strConnectionType"].ToString() == "Sms")
            {
                Application.Current.Properties["strConnectionType"] = "Mqtt";
                btConnectionType.IconImageSource = "mqttnoconnect.png";
            }
            else
            {
                Application.Current.Properties["strConnectionType"] = "Sms";
                btConnectionType.IconImageSource = "sms.png";
            }
            
            MqClient = null;
            Application.Current.SavePropertiesAsync();
        }



        /// <summary>
        /// Returning false lets the default back-button handling run.
        /// </summary>
        protected override bool OnBackButtonPressed() => false;

        /// <summary>
        /// Starts an endless fade-and-scale loop on the main thread, 3600 ms per cycle. It has no
        /// stop condition, so each call adds another loop for that frame.
        /// </summary>
        public static void StartBreathing(Frame frame)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                while (true)
                {
                    await frame.FadeTo(1.0, length: 900, easing: Easing.SinInOut);
                    await frame.ScaleTo(1.08, length: 900, easing: Easing.SinInOut);
                    await frame.FadeTo(0.6, length: 900, easing: Easing.SinInOut);
                    await frame.ScaleTo(1.00, length: 900, easing: Easing.SinInOut);
                }
            });
        }

        /// <summary>
        /// Replaces each Persian digit ۰ to ۹ with its ASCII digit and leaves all other characters
        /// unchanged, so "۱۲" becomes "12" and plain "12" is returned as is. It throws on null.
        /// </summary>
        public static string FaNumToEn(string StrFaNum)
        {
            string StrRet = StrFaNum.Replace("۰", "0");
            StrRet = StrRet.Replace("۱", "1");
            StrRet = StrRet.Replace("۲", "2");
            StrRet = StrRet.Replace("۳", "3");
            StrRet = StrRet.Replace("۴", "4");
            StrRet = StrRet.Replace("۵", "5");
            StrRet = StrRet.Replace("۶", "6");
            StrRet = StrRet.Replace("۷", "7");
            StrRet = StrRet.Replace("۸", "8");
            StrRet = StrRet.Replace("۹", "9");
            return StrRet;
        }

    }
}

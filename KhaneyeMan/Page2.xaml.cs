/*
 * Builds a scrolling list of cards, one for each entry in the shared MainPage.scn1 array whose Id
 * is positive, and rebuilds it each time GlobalEvents.OnDataReceivedProcessed fires. Each card
 * shows the entry's title and a toggle button whose image reflects its Status, which may be
 * written in Western or Persian digits. A click reads the array index back from the button's
 * ClassId, flips the status, and sends "Title=digit" by SMS or by MQTT publish, depending on the
 * stored connection type. The entry's Status is updated only after a send succeeds, so the next
 * redraw shows the new state.
 */
using System;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using KhaneyeMan.Events;
using System.Diagnostics.Contracts;

namespace KhaneyeMan
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page2 : ContentPage
    {
        public Page2()
        {
            InitializeComponent();
            // The page redraws its cards from MainPage.scn1 on every raise of this shared event.
            GlobalEvents.OnDataReceivedProcessed += GlobalEvents_OnDataReceivedProcessed;
        }

        private void GlobalEvents_OnDataReceivedProcessed(object sender, SMSEventArgs e)
        {
            // Any exception stops the loop quietly, and the cards added before it stay on screen.
            try
            {
                // Clearing first makes each event replace the cards rather than add to them.
                StackLayout1.Children.Clear();
                for (byte i = 0; i < MainPage.scn1.Length; i++)
                {
                    // Slots with an Id of zero or less count as empty and get no card.
                    if (MainPage.scn1[i].Id > 0)
                    {
                        #region Frame
                        Frame frBase = new Frame
                        {
                            CornerRadius = 15,
                            Padding = new Thickness(0, 5, 0, 0),
                            BackgroundColor = Color.FromHex("#013383"),
                            HasShadow = true,
                            HorizontalOptions = LayoutOptions.Center,
                            Margin = new Thickness(0, 20, 0, 0)

                        };
                        #endregion

                        #region GridBase
                        Grid grdTxt = new Grid
                        {
                            RowSpacing = 0,
                            ColumnSpacing = 0,
                            HorizontalOptions = LayoutOptions.Center
                        };
                        // The title sits in a 30-unit row and the button grid in a 180-unit row
                        // below it, both in a single 250-unit column.
                        grdTxt.RowDefinitions.Add(new RowDefinition { Height = 30 });
                        grdTxt.RowDefinitions.Add(new RowDefinition { Height = 180 });
                        grdTxt.ColumnDefinitions.Add(new ColumnDefinition { Width = 250 });

                        Label lblTitle = new Label
                        {
                            Text = MainPage.scn1[i].Title,
                            Padding = new Thickness(0),
                            TextColor = Color.White,
                            FontAttributes = FontAttributes.Bold,
                            HorizontalTextAlignment = TextAlignment.Center,
                            VerticalTextAlignment = TextAlignment.Center
                        };

                        grdTxt.Children.Add(lblTitle, 0, 0);
                        #endregion

                        #region GridButtons
                        Grid grdBt = new Grid
                        {
                            RowSpacing = 0,
                            ColumnSpacing = 0,
                            HorizontalOptions = LayoutOptions.Center
                        };
                        grdBt.RowDefinitions.Add(new RowDefinition { Height = 140 });
                        grdBt.ColumnDefinitions.Add(new ColumnDefinition { Width = 105 });

                        // ClassId carries the array index as Id minus one, so this only works
                        // while an entry with Id n sits at position n-1. For example, Id 3 gives
                        // "ScnEnable,2", and the click handler then reads scn1[2].
                        MainPage.scn1[i].btEnable = new Button
                        {
                            ImageSource = "scnTab.png",
                            BackgroundColor = Color.FromHex("#e0e0e0"),
                            ClassId = "ScnEnable," + (MainPage.scn1[i].Id - 1).ToString(),
                            Margin = new Thickness(10, 10, 15, 0),
                            CornerRadius = 10,
                            FontAttributes = FontAttributes.Bold,
                        };
                        MainPage.scn1[i].btEnable.Clicked += BtEnDs_Clicked;
                        grdBt.Children.Add(MainPage.scn1[i].btEnable, 0, 0);
                        // Both digit scripts are accepted because Status may arrive in either. Any
                        // other value keeps the default scnTab image.
                        if (MainPage.scn1[i].Status == "۰" || MainPage.scn1[i].Status == "0")
                        {
                            MainPage.scn1[i].btEnable.ImageSource = "scnBlack.png";
                        }
                        else if (MainPage.scn1[i].Status == "۱" || MainPage.scn1[i].Status == "1")
                        {
                            MainPage.scn1[i].btEnable.ImageSource = "scnGreen50x50.png";
                            MainPage.scn1[i].btEnable.BorderColor = Color.LimeGreen;
                            MainPage.scn1[i].btEnable.BorderWidth = 2;
                        }

                        grdTxt.Children.Add(grdBt, 0, 1);
                        #endregion
                        frBase.Content = grdTxt;
                        StackLayout1.Children.Add(frBase);
                    }
                }
            }
            catch
            {
            }
        }

        private async void BtEnDs_Clicked(object sender, EventArgs e)
        {
            Button btSender = (Button)sender;
            string[] strButtonInfo = btSender.ClassId.Split(',');

            // Status is turned into Western digits before parsing, so "۱" parses as 1.
            byte newStatus = byte.Parse(FaNumToEn(MainPage.scn1[int.Parse(strButtonInfo[1])].Status));
            // Only the "ScnEnable" prefix flips the value. Any other prefix would resend the
            // current status unchanged.
            if (strButtonInfo[0] == "ScnEnable")
            {
                // XOR with 1 flips 0 to 1 and 1 to 0; the new value is written back only once the
                // command has gone out, so cancelling the cost prompt or a failed send keeps the
                // old one.
                newStatus ^= 1;
            }

            // Only the exact string "Sms" selects the text-message path. Every other value goes to
            // MQTT.
            if (Application.Current.Properties["strConnectionType"].ToString() == "Sms")
            {
                // Choosing the second button leaves the method before anything is sent or stored.
                if (await DisplayAlert("هشدار هزینه پیامک", "برای تغییر وضعیت " +
                            MainPage.scn1[int.Parse(strButtonInfo[1])].Title + " مطمعن هستید؟", "بله", "خیر") == false)
                    return;

                try
                {
                    // The message is the title, "=" and the new status in Persian digits, for
                    // example "Title=۱".
                    DependencyService.Get<Interfaces.ISendSms>().Send(MainPage.strCallNumber, MainPage.scn1[int.Parse(strButtonInfo[1])].Title
                                                                            + "=" + EnNumToFa(newStatus.ToString()));
                    MainPage.scn1[int.Parse(strButtonInfo[1])].Status = newStatus.ToString();
                }
                catch (Exception)
                {
                    // If the send throws, a permission check for SMS runs instead, and Status
                    // keeps its old value.
                    await Utils.PermissionUtils.CheckPermissions<Permissions.Sms>();
                }
            }
            else
            {
                try
                {
                    // Publishing only happens on a live broker connection; otherwise a short toast
                    // tells the user, and the status is left as it was.
                    if (MainPage.MqClient.IsConnected)
                    {
                        // The payload is the same "Title=digit" text encoded as UTF-8. It is
                        // published on MainPage's command topic with MainPage's QoS and retain
                        // settings.
                        MainPage.MqClient.Publish(MainPage.TopicTxCommand, Encoding.UTF8.GetBytes(MainPage.scn1[int.Parse(strButtonInfo[1])].Title
                                                                                + "=" + EnNumToFa(newStatus.ToString())),
                                                                                MainPage.QosMe, MainPage.RetainMe);
                        MainPage.scn1[int.Parse(strButtonInfo[1])].Status = newStatus.ToString();
                    }
                    else
                        Android.Widget.Toast.MakeText(Android.App.Application.Context, "ارتباط با سرور مقدور نمیباشد", Android.Widget.ToastLength.Short).Show();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Each ASCII digit is swapped for its Persian form, and other characters pass through
        /// unchanged. For example, "10" becomes "۱۰".
        /// </summary>
        public string EnNumToFa(string StrEnNum)
        {
            return StrEnNum.Replace("0", "۰").Replace("1", "۱").Replace("2", "۲").Replace("3", "۳").Replace("4", "۴").Replace("5", "۵").Replace("6", "۶").Replace("7", "۷").Replace("8", "۸").Replace("9", "۹");
        }
        /// <summary>
        /// This reverses EnNumToFa, so "۱۰" becomes "10", which byte.Parse can then read.
        /// </summary>
        public string FaNumToEn(string StrFaNum)
        {
            return StrFaNum.Replace("۰", "0").Replace("۱", "1").Replace("۲", "2").Replace("۳", "3").Replace("۴", "4").Replace("۵", "5").Replace("۶", "6").Replace("۷", "7").Replace("۸", "8").Replace("۹", "9");
        }
    }
}

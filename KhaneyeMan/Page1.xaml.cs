/*
 * Builds a card for each configured entry in MainPage.devices1 and MainPage.dec1 and turns button
 * taps into text commands for the controller. StackLayout1 is cleared and rebuilt each time
 * GlobalEvents.OnDataReceivedProcessed fires. The page declares no fields of its own and reads and
 * writes the shared arrays on MainPage, and each button carries its action and array index in its
 * ClassId. The three click handlers read that ClassId, ask for confirmation when the stored
 * connection type is Sms, and update Status where the action changes state. They then send
 * "Title=value" either by SMS through ISendSms or by publishing on MainPage.MqClient. Type and
 * Status values are compared in both Persian and ASCII digits, and EnNumToFa and FaNumToEn convert
 * between the two digit sets.
 */
using System;
using KhaneyeMan.Events;
using KhaneyeMan.Models;
using KhaneyeMan.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using KhaneyeMan.Interfaces;

namespace KhaneyeMan
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page1 : ContentPage
    {
        public Page1()
        {
            InitializeComponent();
            // Cards appear only after the event is first raised. Each Page1 instance adds its own
            // subscription, and nothing in this class removes it.
            GlobalEvents.OnDataReceivedProcessed += GlobalEvents_OnDataReceivedProcessed;
        }

        /// <summary>
        /// Rebuilds the whole card list from the two shared arrays, devices1 first and then dec1,
        /// each in array order, skipping entries whose Id is zero or less. Buttons are created anew
        /// on each run and stored back on the entry (btOn1, btEnable, bt1 and so on), so the entry
        /// refers to the buttons currently on screen. Each ClassId holds Id-1 rather than the loop
        /// index, so the click handlers reach the right entry only while an entry with Id n sits at
        /// position n-1.
        /// </summary>
        private void GlobalEvents_OnDataReceivedProcessed(object sender, SMSEventArgs e)
        {
            // Any exception is swallowed without a message, so a failure part way through leaves
            // only the cards that were added before it.
            try
            {
                // Clearing first is what makes repeated events replace the list instead of
                // appending duplicate cards.
                StackLayout1.Children.Clear();

                for (byte i = 0; i < MainPage.devices1.Length; i++)
                {
                    if (MainPage.devices1[i].Id > 0)
                    {
                        // Each card is a rounded Frame holding a 250-wide grid with a 30-high
                        // title row and a 180-high control row.
                        Frame fr = new Frame { CornerRadius = 15 };
                        fr.Padding = new Thickness(0, 5, 0, 0);
                        fr.BackgroundColor = Color.FromHex("#013383");
                        fr.HasShadow = true;
                        fr.HorizontalOptions = LayoutOptions.Center;
                        fr.Margin = new Thickness(0, 20, 0, 0);
                        Grid grdFr = new Grid() { RowSpacing = 0, ColumnSpacing = 0 };
                        grdFr.HorizontalOptions = LayoutOptions.Center;
                        grdFr.RowDefinitions.Add(new RowDefinition { Height = 30 });
                        grdFr.RowDefinitions.Add(new RowDefinition { Height = 180 });
                        grdFr.ColumnDefinitions.Add(new ColumnDefinition { Width = 250 });
                        Label lb1 = new Label { Text = MainPage.devices1[i].Title, Padding = new Thickness(0), TextColor = Color.White, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
                        grdFr.Children.Add(lb1, 0, 0);
                        Grid grdOnOff = new Grid() { RowSpacing = 0, ColumnSpacing = 0 };
                        grdOnOff.HorizontalOptions = LayoutOptions.Center;
                        grdOnOff.VerticalOptions = LayoutOptions.Center;
                        // Type and Status may arrive in Persian or ASCII digits, so every check
                        // accepts both forms of the same digit.
                        if (MainPage.devices1[i].Type == "۱" || MainPage.devices1[i].Type == "1")
                        {
                            // Type 1 has a single text button in column 1 of a two-column grid,
                            // and column 0 is left empty.
                            grdOnOff.RowDefinitions.Add(new RowDefinition { Height = 80 });
                            grdOnOff.ColumnDefinitions.Add(new ColumnDefinition { Width = 120 });
                            grdOnOff.ColumnDefinitions.Add(new ColumnDefinition { Width = 120 });
                            // ClassId is "btOn1," followed by Id-1. BtOnOFF_Clicked splits it on
                            // the comma, uses the first part to choose the bit and the second part
                            // as the devices1 index. For example, Id 3 gives "btOn1,2", which
                            // addresses devices1[2].
                            MainPage.devices1[i].btOn1 = new Button { Text = "روشن", BackgroundColor = Color.FromHex("#e0e0e0"), ClassId = "btOn1," + (MainPage.devices1[i].Id - 1).ToString(), Margin = new Thickness(20, 10, 20, 10), CornerRadius = 10, FontAttributes = FontAttributes.Bold };
                            MainPage.devices1[i].btOn1.Clicked += BtOnOFF_Clicked;
                            grdOnOff.Children.Add(MainPage.devices1[i].btOn1, 1, 0);
                            // Status 0 keeps the default grey, and Status 1 marks the device as on
                            // with a darker background and green text. Any other Status keeps the
                            // default look.
                            if (MainPage.devices1[i].Status == "۰" || MainPage.devices1[i].Status == "0")
                            {
                                MainPage.devices1[i].btOn1.BackgroundColor = Color.FromHex("#e0e0e0");
                            }
                            else if (MainPage.devices1[i].Status == "۱" || MainPage.devices1[i].Status == "1")
                            {
                                MainPage.devices1[i].btOn1.BackgroundColor = Color.FromHex("#8fa3b5");
                                MainPage.devices1[i].btOn1.TextColor = Color.FromHex("#19FF00");
                            }
                        }
                        else if (MainPage.devices1[i].Type == "۲" || MainPage.devices1[i].Type == "2")
                        {
                            // Type 2 has two light buttons, one per column. Status is read as a
                            // two-bit mask, with 1 for the first light and 2 for the second, which
                            // matches the XOR toggling in BtOnOFF_Clicked.
                            grdOnOff.RowDefinitions.Add(new RowDefinition { Height = 140 });
                            grdOnOff.ColumnDefinitions.Add(new ColumnDefinition { Width = 105 });
                            grdOnOff.ColumnDefinitions.Add(new ColumnDefinition { Width = 105 });
                            MainPage.devices1[i].btOn1 = new Button { ImageSource = "lightOff.png", BackgroundColor = Color.FromHex("#e0e0e0"), ClassId = "btOn1," + (MainPage.devices1[i].Id - 1).ToString(), Margin = new Thickness(10, 10, 15, 10), CornerRadius = 10, FontAttributes = FontAttributes.Bold };
                            MainPage.devices1[i].btOn1.Clicked += BtOnOFF_Clicked;
                            grdOnOff.Children.Add(MainPage.devices1[i].btOn1, 0, 0);
                            MainPage.devices1[i].btOn2 = new Button { ImageSource = "lightOff.png", BackgroundColor = Color.FromHex("#e0e0e0"), ClassId = "btOn2," + (MainPage.devices1[i].Id - 1).ToString(), Margin = new Thickness(10, 10, 15, 10), CornerRadius = 10, FontAttributes = FontAttributes.Bold };
                            MainPage.devices1[i].btOn2.Clicked += BtOnOFF_Clicked;
                            grdOnOff.Children.Add(MainPage.devices1[i].btOn2, 1, 0);
                            // Status 0 means both lights are off, 1 the first only, 2 the second
                            // only and 3 both. Each lit button gets the on image and a lime
                            // border. Values above 3 leave both buttons with the off image they
                            // were created with.
                            if (MainPage.devices1[i].Status == "۰" || MainPage.devices1[i].Status == "0")
                            {
                                MainPage.devices1[i].btOn1.ImageSource = "lightOff.png";
                                MainPage.devices1[i].btOn2.ImageSource = "lightOff.png";
                            }
                            else if (MainPage.devices1[i].Status == "۱" || MainPage.devices1[i].Status == "1")
                            {
                                MainPage.devices1[i].btOn1.ImageSource = "light.png";
                                MainPage.devices1[i].btOn2.ImageSource = "lightOff.png";
                                MainPage.devices1[i].btOn1.BorderColor = Color.LimeGreen;
                                MainPage.devices1[i].btOn1.BorderWidth = 2;
                            }
                            else if (MainPage.devices1[i].Status == "۲" || MainPage.devices1[i].Status == "2")
                            {
                                MainPage.devices1[i].btOn1.ImageSource = "lightOff.png";
                                MainPage.devices1[i].btOn2.ImageSource = "light.png";
                                MainPage.devices1[i].btOn2.BorderColor = Color.LimeGreen;
                                MainPage.devices1[i].btOn2.BorderWidth = 2;
                            }
                            else if (MainPage.devices1[i].Status == "۳" || MainPage.devices1[i].Status == "3")
                            {
                                MainPage.devices1[i].btOn1.ImageSource = "light.png";
                                MainPage.devices1[i].btOn2.ImageSource = "light.png";
                                MainPage.devices1[i].btOn1.BorderColor = Color.LimeGreen;
                                MainPage.devices1[i].btOn1.BorderWidth = 2;
                                MainPage.devices1[i].btOn2.BorderColor = Color.LimeGreen;
                                MainPage.devices1[i].btOn2.BorderWidth = 2;
                            }
                        }
                        else if (MainPage.devices1[i].Type == "۳" || MainPage.devices1[i].Type == "3")
                        {
                            // Type 3 has left and right direction buttons. Unlike type 2 they are
                            // exclusive: Status 1 means left, 2 means right and 0 means neither.
                            grdOnOff.RowDefinitions.Add(new RowDefinition { Height = 140 });
                            grdOnOff.ColumnDefinitions.Add(new ColumnDefinition { Width = 120 });
                            grdOnOff.ColumnDefinitions.Add(new ColumnDefinition { Width = 120 });
                            MainPage.devices1[i].btOn1 = new Button { ImageSource = "Left11x19.png", BackgroundColor = Color.FromHex("#e0e0e0"), ClassId = "btOn1," + (MainPage.devices1[i].Id - 1).ToString(), Margin = new Thickness(20, 10, 20, 10), CornerRadius = 10, FontAttributes = FontAttributes.Bold };
                            MainPage.devices1[i].btOn1.Clicked += BtOnOFF_Clicked;
                            grdOnOff.Children.Add(MainPage.devices1[i].btOn1, 0, 0);
                            MainPage.devices1[i].btOn2 = new Button { ImageSource = "Right11x19.png", BackgroundColor = Color.FromHex("#e0e0e0"), ClassId = "btOn2," + (MainPage.devices1[i].Id - 1).ToString(), Margin = new Thickness(20, 10, 20, 10), CornerRadius = 10, FontAttributes = FontAttributes.Bold };
                            MainPage.devices1[i].btOn2.Clicked += BtOnOFF_Clicked;
                            grdOnOff.Children.Add(MainPage.devices1[i].btOn2, 1, 0);
                            // Only one button is highlighted at a time. A Status such as 3 matches
                            // neither inner branch, so both buttons stay plain.
                            if (MainPage.devices1[i].Status != "۰" && MainPage.devices1[i].Status != "0")
                            {
                                if (MainPage.devices1[i].Status == "۱" || MainPage.devices1[i].Status == "1")
                                {
                                    MainPage.devices1[i].btOn1.ImageSource = "LeftGreen.png";
                                    MainPage.devices1[i].btOn1.BorderColor = Color.LimeGreen;
                                    MainPage.devices1[i].btOn1.BorderWidth = 2;
                                }
                                else if (MainPage.devices1[i].Status == "۲" || MainPage.devices1[i].Status == "2")
                                {
                                    MainPage.devices1[i].btOn2.ImageSource = "RightGreen.png";
                                    MainPage.devices1[i].btOn2.BorderColor = Color.LimeGreen;
                                    MainPage.devices1[i].btOn2.BorderWidth = 2;
                                }
                            }
                        }
                        grdFr.Children.Add(grdOnOff, 0, 1);
                        fr.Content = grdFr;
                        StackLayout1.Children.Add(fr);
                    }
                }

                // In the second pass, dec1 entries get the same card frame and are appended after
                // all devices1 cards.
                for (byte i = 0; i < MainPage.dec1.Length; i++)
                {
                    if (MainPage.dec1[i].Id > 0)
                    {
                        Frame fr = new Frame { CornerRadius = 15 };
                        fr.Padding = new Thickness(0, 5, 0, 0);
                        fr.BackgroundColor = Color.FromHex("#013383");
                        fr.HasShadow = true;
                        fr.HorizontalOptions = LayoutOptions.Center;
                        fr.Margin = new Thickness(0, 20, 0, 0);
                        Grid grdFr = new Grid() { RowSpacing = 0, ColumnSpacing = 0 };
                        grdFr.HorizontalOptions = LayoutOptions.Center;
                        grdFr.RowDefinitions.Add(new RowDefinition { Height = 30 });
                        // Type 11 needs a 200-high control row to hold its three 60-high button
                        // rows (180 in total). Every other type uses 180.
                        if (MainPage.dec1[i].Type == "۱۱" || MainPage.dec1[i].Type == "11")
                        {
                            grdFr.RowDefinitions.Add(new RowDefinition { Height = 200 });
                        }
                        else
                        {
                            grdFr.RowDefinitions.Add(new RowDefinition { Height = 180 });
                        }
                        grdFr.ColumnDefinitions.Add(new ColumnDefinition { Width = 250 });
                        Label lb1 = new Label { Text = MainPage.dec1[i].Title, Padding = new Thickness(0), TextColor = Color.White, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
                        grdFr.Children.Add(lb1, 0, 0);
                        Grid grdDec433 = new Grid() { RowSpacing = 0, ColumnSpacing = 0 };
                        grdDec433.HorizontalOptions = LayoutOptions.Center;
                        grdDec433.VerticalOptions = LayoutOptions.Center;
                        // Types 5, 6 and 9 show a picture spanning both rows of column 0, with
                        // Enable and Disable buttons stacked in column 1.
                        if (MainPage.dec1[i].Type == "۵" || MainPage.dec1[i].Type == "۶" || MainPage.dec1[i].Type == "۹" || MainPage.dec1[i].Type == "5" || MainPage.dec1[i].Type == "6" || MainPage.dec1[i].Type == "9")
                        {
                            grdDec433.RowDefinitions.Add(new RowDefinition { Height = 80 });
                            grdDec433.RowDefinitions.Add(new RowDefinition { Height = 80 });
                            grdDec433.ColumnDefinitions.Add(new ColumnDefinition { Width = 120 });
                            grdDec433.ColumnDefinitions.Add(new ColumnDefinition { Width = 120 });
                            var strImageSrc = "";
                            // Types 5 and 9 use fixed pictures. Type 6 picks a picture by Icon 0,
                            // 1 or 2, and any other Icon leaves strImageSrc empty.
                            if (MainPage.dec1[i].Type == "۵" || MainPage.dec1[i].Type == "5")
                            {
                                strImageSrc = "remote.png";
                            }
                            else if (MainPage.dec1[i].Type == "۶" || MainPage.dec1[i].Type == "6")
                            {
                                if (MainPage.dec1[i].Icon == "۰" || MainPage.dec1[i].Icon == "0")
                                {
                                    strImageSrc = "pir.png";
                                }
                                else if (MainPage.dec1[i].Icon == "۱" || MainPage.dec1[i].Icon == "1")
                                {
                                    strImageSrc = "smok.png";
                                }
                                else if (MainPage.dec1[i].Icon == "۲" || MainPage.dec1[i].Icon == "2")
                                {
                                    strImageSrc = "magnet.png";
                                }
                                else
                                {
                                    strImageSrc = "";
                                }
                            }
                            else if (MainPage.dec1[i].Type == "۹" || MainPage.dec1[i].Type == "9")
                            {
                                strImageSrc = "WireDetector.png";
                            }
                            Image img = new Image { Source = ImageSource.FromFile(strImageSrc), Margin = new Thickness(35, 0, 35, 0) };
                            Grid.SetColumn(img, 0);
                            Grid.SetRowSpan(img, 2);
                            grdDec433.Children.Add(img);
                            // Both buttons are routed to BtDec433_Clicked, and the ClassId prefix
                            // tells it which button was pressed.
                            MainPage.dec1[i].btEnable = new Button { Text = "فعال", BackgroundColor = Color.FromHex("#e0e0e0"), ClassId = "Dec433Enable," + (MainPage.dec1[i].Id - 1).ToString(), Margin = new Thickness(20, 10, 20, 10), CornerRadius = 10, FontAttributes = FontAttributes.Bold };
                            MainPage.dec1[i].btEnable.Clicked += BtDec433_Clicked;
                            grdDec433.Children.Add(MainPage.dec1[i].btEnable, 1, 0);
                            MainPage.dec1[i].btDisable = new Button { Text = "غیرفعال", BackgroundColor = Color.FromHex("#e0e0e0"), ClassId = "Dec433Disable," + (MainPage.dec1[i].Id - 1).ToString(), Margin = new Thickness(20, 10, 20, 10), CornerRadius = 10, FontAttributes = FontAttributes.Bold };
                            MainPage.dec1[i].btDisable.Clicked += BtDec433_Clicked;
                            grdDec433.Children.Add(MainPage.dec1[i].btDisable, 1, 1);
                            // Status 1 and Status 2 both highlight Enable, and Status 0 highlights
                            // Disable. Any other value leaves both buttons grey. BtDec433_Clicked
                            // itself only writes 1 or 0.
                            if (MainPage.dec1[i].Status == "۱" || MainPage.dec1[i].Status == "1")
                            {
                                MainPage.dec1[i].btEnable.BackgroundColor = Color.FromHex("#8fa3b5");
                                MainPage.dec1[i].btDisable.BackgroundColor = Color.FromHex("#e0e0e0");
                                MainPage.dec1[i].btEnable.TextColor = Color.FromHex("#19FF00");
                            }
                            else if (MainPage.dec1[i].Status == "۰" || MainPage.dec1[i].Status == "0")
                            {
                                MainPage.dec1[i].btEnable.BackgroundColor = Color.FromHex("#e0e0e0");
                                MainPage.dec1[i].btDisable.BackgroundColor = Color.FromHex("#8fa3b5");
                                MainPage.dec1[i].btDisable.TextColor = Color.FromHex("#19FF00");
                            }
                            else if (MainPage.dec1[i].Status == "۲" || MainPage.dec1[i].Status == "2")
                            {
                                MainPage.dec1[i].btEnable.BackgroundColor = Color.FromHex("#8fa3b5");
                                MainPage.dec1[i].btDisable.BackgroundColor = Color.FromHex("#e0e0e0");
                                MainPage.dec1[i].btEnable.TextColor = Color.FromHex("#19FF00");
                            }
                        }
                        else if (MainPage.dec1[i].Type == "۱۱" || MainPage.dec1[i].Type == "11")
                        {
                            // Type 11 has a 3x3 grid with five buttons in a plus shape.
                            // Grid.Children.Add takes the column before the row, so up sits at
                            // (1,0), left at (0,1), centre at (1,1), right at (2,1) and down at
                            // (1,2). The four corners stay empty.
                            grdDec433.RowDefinitions.Add(new RowDefinition { Height = 60 });
                            grdDec433.RowDefinitions.Add(new RowDefinition { Height = 60 });
                            grdDec433.RowDefinitions.Add(new RowDefinition { Height = 60 });
                            grdDec433.ColumnDefinitions.Add(new ColumnDefinition { Width = 80 });
                            grdDec433.ColumnDefinitions.Add(new ColumnDefinition { Width = 80 });
                            grdDec433.ColumnDefinitions.Add(new ColumnDefinition { Width = 80 });
                            // The ClassId prefix from 4 to 8 is itself the command value.
                            // BtIR_Clicked sends it with only a digit conversion, so changing
                            // these numbers changes what the controller receives.
                            MainPage.dec1[i].bt1 = new Button { ImageSource = "up19x11.png", BackgroundColor = Color.FromHex("#e0e0e0"), ClassId = "4," + (MainPage.dec1[i].Id - 1).ToString(), Margin = new Thickness(2, 2, 2, 2), CornerRadius = 10, FontAttributes = FontAttributes.Bold };
                            MainPage.dec1[i].bt1.Clicked += BtIR_Clicked;
                            grdDec433.Children.Add(MainPage.dec1[i].bt1, 1, 0);
                            MainPage.dec1[i].bt2 = new Button { ImageSource = "Left11x19.png", BackgroundColor = Color.FromHex("#e0e0e0"), ClassId = "5," + (MainPage.dec1[i].Id - 1).ToString(), Margin = new Thickness(2, 2, 2, 2), CornerRadius = 10, FontAttributes = FontAttributes.Bold };
                            MainPage.dec1[i].bt2.Clicked += BtIR_Clicked;
                            grdDec433.Children.Add(MainPage.dec1[i].bt2, 0, 1);
                            MainPage.dec1[i].bt3 = new Button { ImageSource = "Circule19X19.png", BackgroundColor = Color.FromHex("#e0e0e0"), ClassId = "6," + (MainPage.dec1[i].Id - 1).ToString(), Margin = new Thickness(2, 2, 2, 2), CornerRadius = 10, FontAttributes = FontAttributes.Bold };
                            MainPage.dec1[i].bt3.Clicked += BtIR_Clicked;
                            grdDec433.Children.Add(MainPage.dec1[i].bt3, 1, 1);
                            MainPage.dec1[i].bt4 = new Button { ImageSource = "Right11x19.png", BackgroundColor = Color.FromHex("#e0e0e0"), ClassId = "7," + (MainPage.dec1[i].Id - 1).ToString(), Margin = new Thickness(2, 2, 2, 2), CornerRadius = 10, FontAttributes = FontAttributes.Bold };
                            MainPage.dec1[i].bt4.Clicked += BtIR_Clicked;
                            grdDec433.Children.Add(MainPage.dec1[i].bt4, 2, 1);
                            MainPage.dec1[i].bt5 = new Button { ImageSource = "down19x11.png", BackgroundColor = Color.FromHex("#e0e0e0"), ClassId = "8," + (MainPage.dec1[i].Id - 1).ToString(), Margin = new Thickness(2, 2, 2, 2), CornerRadius = 10, FontAttributes = FontAttributes.Bold };
                            MainPage.dec1[i].bt5.Clicked += BtIR_Clicked;
                            grdDec433.Children.Add(MainPage.dec1[i].bt5, 1, 2);
                        }
                        // A dec1 type not handled above still gets a card, showing its title over
                        // an empty control grid.
                        grdFr.Children.Add(grdDec433, 0, 1);
                        fr.Content = grdFr;
                        StackLayout1.Children.Add(fr);
                    }
                }
            }
            catch
            {

            }

        }

        /// <summary>
        /// Changes the Status of the devices1 entry that owns the pressed button and sends the new
        /// value. The entry index comes from the ClassId suffix. Only Status changes here; the
        /// button's look is updated when the rebuild handler next runs.
        /// </summary>
        private async void BtOnOFF_Clicked(object sender, EventArgs e)
        {
            Button button = (Button)sender;
            var strButtonInfo = button.ClassId.Split(',');
            // The Properties indexer throws if "strConnectionType" has never been stored, so it
            // must be set before any button is tapped. In Sms mode, declining the alert returns
            // before Status is touched.
            if (Application.Current.Properties["strConnectionType"].ToString() == "Sms")
            {
                if (!await this.DisplayAlert("هشدار هزینه پیامک", "برای تغییر وضعیت " + MainPage.devices1[int.Parse(strButtonInfo[1])].Title + " مطمعن هستید؟", "بله", "خیر")) return;
            }
            // Status is converted to ASCII digits before byte.Parse, so both digit forms are
            // accepted. A Status that is empty or not a number makes Parse throw here, outside any
            // try block.
            byte p = byte.Parse(FaNumToEn(MainPage.devices1[int.Parse(strButtonInfo[1])].Status));
            // Type 3 keeps the two directions exclusive: pressing the active direction clears
            // Status to 0, and pressing the other one switches to it. For example, with Status 1
            // (left), tapping btOn2 sets p to 2, and tapping btOn2 again sets it to 0.
            if (MainPage.devices1[int.Parse(strButtonInfo[1])].Type == "۳" || MainPage.devices1[int.Parse(strButtonInfo[1])].Type == "3")
            {
                if (strButtonInfo[0] == "btOn1")
                {
                    if (p != 1)
                    {
                        p = 1;
                    }
                    else
                    {
                        p = 0;
                    }
                    MainPage.devices1[int.Parse(strButtonInfo[1])].Status = p.ToString();
                }
                else if (strButtonInfo[0] == "btOn2")
                {
                    if (p != 2)
                    {
                        p = 2;
                    }
                    else
                    {
                        p = 0;
                    }
                    MainPage.devices1[int.Parse(strButtonInfo[1])].Status = p.ToString();
                }
            }
            else
            {
                // Other types treat Status as a bit mask and flip only the pressed button's bit,
                // so the other light keeps its state. For example, with Status 1, tapping btOn2
                // gives 1 XOR 2 = 3, and then tapping btOn1 gives 3 XOR 1 = 2. Type 1 has only
                // btOn1, so its Status toggles between 0 and 1.
                if (strButtonInfo[0] == "btOn1")
                {
                    p ^= 1;
                    // p.ToString() stores ASCII digits, which the rebuild code accepts because it
                    // checks both digit forms.
                    MainPage.devices1[int.Parse(strButtonInfo[1])].Status = p.ToString();
                }
                else if (strButtonInfo[0] == "btOn2")
                {
                    p ^= 2;
                    MainPage.devices1[int.Parse(strButtonInfo[1])].Status = p.ToString();
                }
            }
            if (Application.Current.Properties["strConnectionType"].ToString() == "Sms")
            {
                try
                {
                    // The message is the title, "=" and the Status in Persian digits, so a device
                    // titled Lamp with Status 3 sends "Lamp=۳". Status was already updated before
                    // this send, and the exception path does not restore it.
                    DependencyService.Get<ISendSms>().Send(MainPage.strCallNumber, MainPage.devices1[int.Parse(strButtonInfo[1])].Title + "=" + EnNumToFa(MainPage.devices1[int.Parse(strButtonInfo[1])].Status));
                }
                catch (Exception ex)
                {
                    // This DisplayAlert is not awaited, so the handler returns while the alert is
                    // still showing.
                    this.DisplayAlert("", ex.Message, "OK");
                }
            }
            else
            {
                try
                {
                    // When there is no connection, nothing is published and only a short toast
                    // appears, while Status keeps the value set above. Exceptions thrown by
                    // Publish are swallowed.
                    if (MainPage.MqClient.IsConnected)
                    {
                        // This sends the same Title=value text as the SMS path, encoded as UTF-8
                        // and published on TopicTxCommand with MainPage's QoS and retain settings.
                        MainPage.MqClient.Publish(MainPage.TopicTxCommand, System.Text.Encoding.UTF8.GetBytes(MainPage.devices1[int.Parse(strButtonInfo[1])].Title + "=" + EnNumToFa(MainPage.devices1[int.Parse(strButtonInfo[1])].Status)), MainPage.QosMe, MainPage.RetainMe);
                    }
                    else
                    {
                        Android.Widget.Toast.MakeText(Android.App.Application.Context, "ارتباط با سرور مقدور نمیباشد", Android.Widget.ToastLength.Short).Show();
                    }
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Marks a dec1 entry as enabled or disabled and sends the new value. Unlike
        /// BtOnOFF_Clicked, it writes Status directly in Persian digits, so no conversion is needed
        /// before sending. Pressing Enable on an entry that is already enabled sends the same value
        /// again.
        /// </summary>
        private async void BtDec433_Clicked(object sender, EventArgs e)
        {
            Button button = (Button)sender;
            var strButtonInfo = button.ClassId.Split(',');
            // As in BtOnOFF, SMS asks first, so declining leaves Status unchanged.
            if (Application.Current.Properties["strConnectionType"].ToString() == "Sms")
            {
                if (!await this.DisplayAlert("هشدار هزینه پیامک", "برای تغییر وضعیت " + MainPage.dec1[int.Parse(strButtonInfo[1])].Title + " مطمعن هستید؟", "بله", "خیر")) return;
            }
            if (strButtonInfo[0] == "Dec433Enable")
            {
                // The rebuild handler reads this Persian digit as enabled, the same as its ASCII
                // form.
                MainPage.dec1[int.Parse(strButtonInfo[1])].Status = "۱";
            }
            else if (strButtonInfo[0] == "Dec433Disable")
            {
                MainPage.dec1[int.Parse(strButtonInfo[1])].Status = "۰";
            }
            if (Application.Current.Properties["strConnectionType"].ToString() == "Sms")
            {
                try
                {
                    // The message is the title, "=" and ۱ or ۰. If the send throws, the handler
                    // asks for the SMS permission through PermissionUtils and does not retry, so
                    // the user must tap again once permission is granted.
                    DependencyService.Get<ISendSms>().Send(MainPage.strCallNumber, MainPage.dec1[int.Parse(strButtonInfo[1])].Title + "=" + MainPage.dec1[int.Parse(strButtonInfo[1])].Status);
                }
                catch (Exception)
                {
                    await PermissionUtils.CheckPermissions<Permissions.Sms>();
                }
            }
            else
            {
                try
                {
                    if (MainPage.MqClient.IsConnected)
                    {
                        // This publishes the same text as the SMS path, and when there is no
                        // connection it only shows a toast.
                        MainPage.MqClient.Publish(MainPage.TopicTxCommand, System.Text.Encoding.UTF8.GetBytes(MainPage.dec1[int.Parse(strButtonInfo[1])].Title + "=" + MainPage.dec1[int.Parse(strButtonInfo[1])].Status), MainPage.QosMe, MainPage.RetainMe);
                    }
                    else
                    {
                        Android.Widget.Toast.MakeText(Android.App.Application.Context, "ارتباط با سرور مقدور نمیباشد", Android.Widget.ToastLength.Short).Show();
                    }
                }
                catch
                {
                }

            }
        }

        /// <summary>
        /// Sends a remote-control key for a type 11 dec1 entry without keeping any Status. The
        /// command value is the ClassId prefix (4 to 8) in Persian digits, so the up button of an
        /// entry titled TV sends "TV=۴".
        /// </summary>
        private async void BtIR_Clicked(object sender, EventArgs e)
        {
            Button button = (Button)sender;
            var strButtonInfo = button.ClassId.Split(',');
            if (Application.Current.Properties["strConnectionType"].ToString() == "Sms")
            {
                if (!await this.DisplayAlert("هشدار هزینه پیامک", "برای تغییر وضعیت " + MainPage.dec1[int.Parse(strButtonInfo[1])].Title + " مطمعن هستید؟", "بله", "خیر")) return;
            }
            // The connection type is read a second time, so Sms mode only reaches the send after
            // the confirmation above has been accepted.
            if (Application.Current.Properties["strConnectionType"].ToString() == "Sms")
            {
                try
                {
                    DependencyService.Get<ISendSms>().Send(MainPage.strCallNumber, MainPage.dec1[int.Parse(strButtonInfo[1])].Title + "=" + EnNumToFa(strButtonInfo[0]));
                }
                catch (Exception ex)
                {
                    // As in BtOnOFF_Clicked, this alert is not awaited.
                    this.DisplayAlert("", ex.Message, "OK");
                }
            }
            else
            {
                try
                {
                    if (MainPage.MqClient.IsConnected)
                    {
                        // This publishes the same key text as the SMS path, and when there is no
                        // connection it only shows a toast.
                        MainPage.MqClient.Publish(MainPage.TopicTxCommand, System.Text.Encoding.UTF8.GetBytes(MainPage.dec1[int.Parse(strButtonInfo[1])].Title + "=" + EnNumToFa(strButtonInfo[0])), MainPage.QosMe, MainPage.RetainMe);
                    }
                    else
                    {
                        Android.Widget.Toast.MakeText(Android.App.Application.Context, "ارتباط با سرور مقدور نمیباشد", Android.Widget.ToastLength.Short).Show();
                    }
                }
                catch
                {
                }

            }
        }

        /// <summary>
        /// Replaces each ASCII digit with its Persian counterpart and leaves every other character
        /// as it is, so "12" becomes "۱۲". Each replacement targets a different character, so the
        /// order of the Replace calls does not matter. A null argument throws.
        /// </summary>
        public string EnNumToFa(string StrEnNum)
        {
            return StrEnNum.Replace("0", "۰").Replace("1", "۱").Replace("2", "۲").Replace("3", "۳").Replace("4", "۴").Replace("5", "۵").Replace("6", "۶").Replace("7", "۷").Replace("8", "۸").Replace("9", "۹");
        }

        /// <summary>
        /// Does the reverse of EnNumToFa, so "۱۲" becomes "12", which lets byte.Parse in
        /// BtOnOFF_Clicked work on ASCII digits. Text that is already in ASCII passes through
        /// unchanged.
        /// </summary>
        public string FaNumToEn(string StrFaNum)
        {
            return StrFaNum.Replace("۰", "0").Replace("۱", "1").Replace("۲", "2").Replace("۳", "3").Replace("۴", "4").Replace("۵", "5").Replace("۶", "6").Replace("۷", "7").Replace("۸", "8").Replace("۹", "9");
        }
    }
}

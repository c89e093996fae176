/*
 * Shows a picture held in MainPage's shared stream and sends short text commands chosen by
 * buttons. The picture loads in the constructor and reloads whenever the global image-received
 * event fires. Each button hands its command string to SendCommand, which reads the stored
 * connection type. If the type is "Sms", the command goes out as a text message to
 * MainPage.strCallNumber. Any other stored value publishes the command's UTF-8 bytes through
 * MainPage.MqClient. If no connection type is stored, no command is sent.
 */
using KhaneyeMan.Interfaces;
using KhaneyeMan.Utils;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KhaneyeMan
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page3 : ContentPage
    {
        public Page3()
        {
            InitializeComponent();
            // The page subscribes before the first load, so any image that arrives later replaces
            // the one shown here.
            Events.GlobalEvents.OnImageReceived += GlobalEvents_OnImageReceivedProcessed;
            try
            {
                // An empty stream leaves the image control as the XAML set it, and any exception
                // thrown here is swallowed.
                if (MainPage.stream.Length > 0)
                {
                    // The factory returns a copy of the shared stream's bytes, so each load reads
                    // the whole picture, and disposing the copy leaves the shared stream intact.
                    imgIphon.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(((System.IO.MemoryStream)MainPage.stream).ToArray()));
                }
            }
            catch (Exception)
            {

            }
        }


        private void GlobalEvents_OnImageReceivedProcessed(object sender, EventArgs e)
        {
            try
            {
                if (MainPage.stream.Length > 0)
                {
                    // As in the constructor, each load reads a fresh copy of the bytes, so every
                    // render gets the whole picture from the start.
                    imgIphon.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(((System.IO.MemoryStream)MainPage.stream).ToArray()));
                }
            }
            catch (Exception)
            {

            }
        }

        private async void BtOpenDoor_Clicked(object sender, EventArgs e)
        {
            // A command is sent only after "yes". In SMS mode, this button and the other two that
            // prompt make the user confirm twice.
            bool answer = await DisplayAlert("", "برای باز کردن در مطمئن هستید؟", "بله", "خیر");
            if(answer)
            {
                SendCommand("کد=۳");
            }
        }

        private async void BtCall_Clicked(object sender, EventArgs e)
        {
            bool answer = await DisplayAlert("", "برای تماس تلفنی موافق هستید؟", "بله", "خیر");
            if (answer)
            {
                SendCommand("کد=۵");
            }
        }

        private async void BtOpenDoorParking_Clicked(object sender, EventArgs e)
        {
            bool answer = await DisplayAlert("", "برای ارسال فرمان در پارکینگ مطمئن هستید؟", "بله", "خیر");
            if (answer)
            {
                SendCommand("کد=۸");
            }
        }

        /// <summary>
        /// The exit and panel buttons send with no prompt of their own, though SMS mode still asks
        /// once inside SendCommand.
        /// </summary>
        private void BtExit_Clicked(object sender, EventArgs e)
        {
            SendCommand("کد=۰");
        }

        private void BtPanel1_Clicked(object sender, EventArgs e)
        {
            SendCommand("کد=۶");
        }

        private void BtPanel2_Clicked(object sender, EventArgs e)
        {
            SendCommand("کد=۷");
        }

        private async void SendCommand(string command)
        {
            if (Application.Current.Properties.ContainsKey("strConnectionType"))
            {
                if (Application.Current.Properties["strConnectionType"].ToString() == "Sms")
                {
                    bool answer = await DisplayAlert("ارسال فرمان پیامکی", "برای ارسال پیامک مطمئن هستید؟", "بله", "خیر");
                    if (answer)
                    {
                        try
                        {
                            // If sending fails, the permission check runs and the method returns
                            // without resending, so the user has to press the button again.
                            DependencyService.Get<ISendSms>().Send(MainPage.strCallNumber, command);
                        }
                        catch (Exception)
                        {
                            await PermissionUtils.CheckPermissions<Permissions.Sms>();
                            return;
                        }
                    }
                }
                else
                {
                    try
                    {
                        // The command is published only while the client is connected; otherwise a
                        // short Android toast is shown and the command is dropped.
                        if (MainPage.MqClient.IsConnected)
                        {
                            MainPage.MqClient.Publish(MainPage.TopicTxCommand, System.Text.Encoding.UTF8.GetBytes(command));
                        }
                        else
                        {
                            Android.Widget.Toast.MakeText(Android.App.Application.Context, "ارتباط با سرور مقدور نمیباشد", Android.Widget.ToastLength.Short).Show();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
    }
}

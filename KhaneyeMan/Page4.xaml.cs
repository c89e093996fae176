/*
 * Shows the latest temperature and humidity strings held statically on MainPage, refreshing them
 * whenever the global data-processed event fires. A one-second timer shows the seconds since
 * MainPage's last MQTT message, and tapping either reading opens a chart page.
 */
using KhaneyeMan.Events;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KhaneyeMan
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page4 : ContentPage
    {
        List<double> TempHistory = new List<double>();
        private const int MaxPoints = 10;

        int TimeElapse1Sec;
        public Page4()
        {
            InitializeComponent();
            // Each constructed page adds its own handler to this static event.
            GlobalEvents.OnDataReceivedProcessed += GlobalEvents_OnDataReceivedProcessed;
            Device.StartTimer(TimeSpan.FromMilliseconds(1000), Timer1_Event);

        }

        private async void OnTempTapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new TempChartPage());
        }
        private async void OnHumTapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new TempChartPage());
        }
        private void GlobalEvents_OnDataReceivedProcessed(object sender, SMSEventArgs e)
        {
            try
            {
                lbTemp.Text = MainPage.strTemp+"°";
                lbHum.Text = MainPage.strHum+" %";
            }
            catch { }
        }
        private bool Timer1_Event()
        {
            try
            {
                // The cast truncates, so 2.9 elapsed seconds displays as 2.
                lbUpdateTime.Text = string.Format("{0}  ثانیه قبل", (int)(DateTime.Now - MainPage.LastMqttMessageTime).TotalSeconds);
            }
            catch { }
            // Returning true keeps the timer firing every second.
            return true;
        }
    }
}

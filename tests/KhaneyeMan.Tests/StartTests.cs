/*
 * Checks the first start and the settings page: the defaults saved on install, the panel number's
 * validation, the twenty-second countdown after settings are requested by SMS, the settings item
 * showing saved values, and the breathing animation on a frame. Field and RequestButton look up
 * controls on the current modal page each time they are called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using Xunit;
using static KhaneyeMan.Tests.Phone;

namespace KhaneyeMan.Tests
{
    public class StartTests
    {
        static Entry Field(string name) => Modal.FindByName<Entry>(name);

        static Button RequestButton => Modal.FindByName<Button>("btSaveAndConfige");

        [Fact]
        public void FirstStartSavesDefaultsAndAsksForAValidNumber()
        {
            Install();

            Assert.IsType<ConfigPage>(Modal);
            // The masked default is shown and stored. The button stays off until a full +98 number
            // is entered.
            Assert.Equal("+98912*******", Field("tbCallNumber").Text);
            Assert.False(RequestButton.IsEnabled);
            var saved = File.ReadAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PropertyStore.forms"));
            Assert.Contains("+98912*******", saved);
            Assert.Contains("Mqtt", saved);

            OnMain(() => Field("tbCallNumber").Text = PanelNumber);
            Assert.True(RequestButton.IsEnabled);
            // A number without the +98 prefix disables the button again.
            OnMain(() => Field("tbCallNumber").Text = "09121234567");
            Assert.False(RequestButton.IsEnabled);

            // While it is still unconfigured, the app shows ConfigPage again after a restart.
            Restart();
            Assert.IsType<ConfigPage>(Modal);
        }

        [Fact]
        public void RequestingSettingsSendsTheSmsAndCountsTwentySeconds()
        {
            Install();
            RequestSettings();

            var texts = new List<string>();
            WaitFor(() =>
            {
                // Records each distinct button text in order. The button must be enabled exactly
                // when the retry text is shown.
                if (texts.LastOrDefault() != RequestButton.Text)
                    texts.Add(RequestButton.Text);
                Assert.Equal(texts.Last() == "درخواست مجدد تنظیمات", RequestButton.IsEnabled);
                return RequestButton.IsEnabled;
            }, 25);
            var counted = Enumerable.Range(1, 20).Select(s => "منتظر دریافت پیامک تنظیمات\n" + s + " ثانیه");
            // Skip(1) drops the text seen before the countdown. After it come seconds 1 to 20 and
            // then the retry text.
            Assert.Equal(counted.Append("درخواست مجدد تنظیمات"), texts.Skip(1));

            Restart();
            // The third toolbar item opens ConfigPage, which keeps the number entered before the
            // restart.
            Tap(Main.ToolbarItems[2]);
            WaitFor(() => Modal is ConfigPage);
            Assert.Equal(PanelNumber, Field("tbCallNumber").Text);
        }

        [Fact]
        public void SettingsItemShowsTheSavedSettings()
        {
            Configure();
            WaitFor(() => Modal == null);

            Tap(Main.ToolbarItems[2]);

            WaitFor(() => Modal is ConfigPage);
            Assert.Equal(new[] { PanelNumber, "12345678", "127.0.0.1", "secret" },
                new[] { "tbCallNumber", "tbUid", "tbIp", "tbPass" }.Select(name => Field(name).Text));
        }

        [Fact]
        public void BreathingAnimatesTheFrame()
        {
            Install();
            var frame = new Frame();
            var opacities = new HashSet<double>();
            var scales = new HashSet<double>();

            MainPage.StartBreathing(frame);
            for (int i = 0; i < 40; i++)
            {
                Thread.Sleep(100);
                // Uses & rather than && so the scale is still sampled when the opacity repeats.
                OnMain(() => opacities.Add(frame.Opacity) & scales.Add(frame.Scale));
            }

            // Forty samples 100 ms apart cover about four seconds. More than three distinct values
            // show that the frame kept changing.
            Assert.True(opacities.Count > 3 && opacities.Min() < 0.9, string.Join(",", opacities));
            Assert.True(scales.Count > 3 && scales.Max() > 1.03, string.Join(",", scales));
        }
    }
}

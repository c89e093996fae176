using System;
using System.Linq;
using KhaneyeMan.Data;
using KhaneyeMan.Data.Database;
using KhaneyeMan.Data.Models;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xunit;
using static KhaneyeMan.Tests.Phone;

namespace KhaneyeMan.Tests
{
    public class ChartTests
    {
        /// <summary>
        /// These are the pixel spots where the tests expect the chart's first reading (x = Left) to
        /// be drawn when it is the highest of the range (y = Top) or the lowest (y = Bottom).
        /// </summary>
        const int Top = 45, Bottom = 670, Left = 20;

        static TempChartPage OpenChart(string label)
        {
            Tap(Tab<Page4>().FindByName<Label>(label));
            WaitFor(() => ((NavigationPage)Xamarin.Forms.Application.Current.MainPage).CurrentPage is TempChartPage);
            return OnMain(() => (TempChartPage)((NavigationPage)Xamarin.Forms.Application.Current.MainPage).CurrentPage);
        }

        static SKCanvasView Canvas(Page chart, string name) => chart.FindByName<SKCanvasView>(name);

        /// <summary>What the canvas shows after the action repaints it.</summary>
        static SKBitmap Painted(SKCanvasView canvas, Action repaint)
        {
            SKBitmap shot = null;
            // The stub disposes the surface once PaintSurface returns, so the handler copies a
            // snapshot into a bitmap. If the action paints twice, the last painting wins; if it
            // paints nothing, null is returned.
            EventHandler<SKPaintSurfaceEventArgs> keep = (sender, e) => shot = SKBitmap.FromImage(e.Surface.Snapshot());
            OnMain(() =>
            {
                canvas.PaintSurface += keep;
                repaint();
                canvas.PaintSurface -= keep;
            });
            return shot;
        }

        static void Range(Page chart, string text) =>
            OnMain(() => Descendants(chart).OfType<Button>().Single(b => b.Text == text).SendClicked());

        static int Count(SKBitmap bitmap, SKColor color) => bitmap.Pixels.Count(p => p == color);

        /// <summary>
        /// This checks a 7 by 7 square centred on (x, y), from x-3 to x+3 and y-3 to y+3. The exact
        /// colour only has to appear somewhere in that square.
        /// </summary>
        static bool Near(SKBitmap bitmap, int x, int y, SKColor color) =>
            Enumerable.Range(x - 3, 7).Any(i => Enumerable.Range(y - 3, 7).Any(j => bitmap.GetPixel(i, j) == color));

        /// <summary>
        /// The readings are one minute apart and the last is one minute old. For three
        /// temperatures, i = 0 is dated three minutes ago and i = 2 one minute ago, with humidity
        /// 50, 51 and 52.
        /// </summary>
        static void Readings(params double[] temps) => OnMain(() => SensorHistory.Data.AddRange(
            temps.Select((t, i) => new TempHumPoint { Time = DateTime.Now.AddMinutes(i - temps.Length), Temp = t, Hum = 50 + i })));

        [Fact]
        public void ArrivingReadingsAreStoredAndLoadedAfterARestart()
        {
            Configure();
            // This reading is eight days old. The asserts below expect it to be gone, both from
            // the history and from the database's last 30 days.
            SensorDatabase.Instance.Insert(new TempHumEntity { Time = DateTime.Now.AddDays(-8), Temp = 5, Hum = 5 });

            // Of the three messages, the one with a word in place of the temperature is expected
            // to be dropped. The third uses Latin digits and a decimal point.
            Sms(PanelNumber, "دما_۴_۲۳_۴۵");
            Sms(PanelNumber, "دما_۴_خطا_۴۵");
            Sms(PanelNumber, "دما_۴_24.5_۵۰");
            Settle();

            Assert.Equal(new[] { "23/45", "24.5/50" }, OnMain(() => SensorHistory.Data.Select(p => p.Temp + "/" + p.Hum).ToArray()));
            Assert.Equal(2, SensorDatabase.Instance.GetLastDays(30).Count);
            Restart();
            Assert.Equal(new[] { "23/45", "24.5/50" }, OnMain(() => SensorHistory.Data.Select(p => p.Temp + "/" + p.Hum).ToArray()));
        }

        [Fact]
        public void ChartsOpenFromBothLabelsAndDrawTwoOrMoreReadings()
        {
            Configure();
            Readings(20);
            var chart = OpenChart("lbTemp");
            Assert.Equal(new SKSize(1080, 715), OnMain(() => Canvas(chart, "TempCanvas").CanvasSize));
            // A single reading is expected to leave the canvas fully white.
            var blank = Painted(Canvas(chart, "TempCanvas"), () => Range(chart, "7d"));
            Assert.Equal(blank.Pixels.Length, Count(blank, SKColors.White));

            OnMain(() => chart.Navigation.PopAsync());
            Readings(22);
            chart = OpenChart("lbHum");
            // The chart opened from the humidity label still paints both canvases once there are
            // two readings.
            Assert.True(Count(Painted(Canvas(chart, "TempCanvas"), () => Range(chart, "7d")), SKColors.Red) > 500);
            Assert.True(Count(Painted(Canvas(chart, "HumCanvas"), () => Range(chart, "7d")), SKColors.DodgerBlue) > 500);
        }

        [Fact]
        public void HourRangeDrawsTheLastSixtyReadings()
        {
            Configure();
            // This makes 1002 readings: 30, then 942 readings of 20, then 59 of 25. The 7d and 30d
            // ranges draw all of them, so the 30 sits at Left,Top. The 1h range takes the last 60,
            // one 20 and then the 25s, so its first point is the lowest, drawn at Left,Bottom.
            Readings(Enumerable.Repeat(20.0, 942).Prepend(30).Concat(Enumerable.Repeat(25.0, 59)).ToArray());
            var chart = OpenChart("lbTemp");
            var canvas = Canvas(chart, "TempCanvas");

            var week = Painted(canvas, () => Range(chart, "7d"));
            Assert.True(Near(week, Left, Top, SKColors.Red));

            var hour = Painted(canvas, () => Range(chart, "1h"));
            Assert.False(Near(hour, Left, Top, SKColors.Red));
            Assert.True(Near(hour, Left, Bottom, SKColors.Red));

            var month = Painted(canvas, () => Range(chart, "30d"));
            Assert.True(Near(month, Left, Top, SKColors.Red));
        }

        [Fact]
        public void TouchMarksTheReadingUnderIt()
        {
            Configure();
            Readings(30, 20, 25);
            var chart = OpenChart("lbTemp");
            var canvas = Canvas(chart, "TempCanvas");
            Assert.Equal(0, Count(Painted(canvas, () => Range(chart, "7d")), SKColors.Black));

            // The touch lands on the first reading, 30. The marker is expected there and not at
            // the middle reading, 20, which is drawn at x 540, half of 1080.
            var touched = Painted(canvas, () => canvas.SendTouch(new SKPoint(Left + 2, 300)));

            Assert.True(Near(touched, Left, Top, SKColors.Black));
            Assert.False(Near(touched, 540, Bottom, SKColors.Black));
        }
    }
}

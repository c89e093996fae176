/*
 * Draws temperature and humidity history from SensorHistory.Data as two SkiaSharp line charts.
 * Range buttons choose how many of the newest readings are shown, and touches pick a point for a
 * tooltip. Range buttons and OnAppearing set the range, clear both touch selections and invalidate
 * both canvases. Each canvas's paint handler then calls DrawChart with its own value selector,
 * unit and color. DrawChart sorts and trims the data, scales it into the padded plot area, and
 * layers a grid, the line, min/max text, time labels and an optional marker; touch handlers store
 * a point index computed from the same padding and count, then repaint only their own canvas.
 */
using KhaneyeMan.Data;
using KhaneyeMan.Data.Models;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KhaneyeMan
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TempChartPage : ContentPage
    {
        /// <summary>
        /// Index of the touched point within the trimmed list drawn on the temperature canvas; null
        /// means no marker is drawn. It is kept apart from the humidity index so each chart holds
        /// its own selection.
        /// </summary>
        int? tempTouchIndex = null;
        int? humTouchIndex = null;

        /// <summary>
        /// Padding around the plot area in canvas pixels. Drawing and GetIndex both subtract these,
        /// so changing one side moves the curve and also changes which point a touch selects. The
        /// top and bottom bands also hold the min/max text and the time labels.
        /// </summary>
        const float TopPadding = 45f;
        const float BottomPadding = 45f;
        const float LeftPadding = 20f;
        const float RightPadding = 20f;

        enum ChartRange
        {
            Hour,
            Day,
            Week,
            Month
        }

        ChartRange currentRange = ChartRange.Week;

        public TempChartPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            RefreshCharts();
        }

        void OnHour(object sender, EventArgs e)
        {
            currentRange = ChartRange.Hour;
            RefreshCharts();
        }

        void OnDay(object sender, EventArgs e)
        {
            currentRange = ChartRange.Day;
            RefreshCharts();
        }

        void OnWeek(object sender, EventArgs e)
        {
            currentRange = ChartRange.Week;
            RefreshCharts();
        }

        void OnMonth(object sender, EventArgs e)
        {
            currentRange = ChartRange.Month;
            RefreshCharts();
        }

        /// <summary>
        /// Returns the cap on how many of the newest sorted readings DrawChart keeps and GetIndex
        /// spreads a touch over.
        /// </summary>
        int GetVisiblePoints()
        {
            switch (currentRange)
            {
                case ChartRange.Hour:
                    return 60;

                case ChartRange.Day:
                    return 1440;

                case ChartRange.Week:
                    return 10080;

                case ChartRange.Month:
                    return 43200;

                default:
                    return 300;
            }
        }

        /// <summary>
        /// Both selections are cleared before repainting because a stored index points into the
        /// previous range's trimmed list. After a range change it could mark a different reading,
        /// or lie past the end of a shorter list.
        /// </summary>
        void RefreshCharts()
        {
            tempTouchIndex = null;
            humTouchIndex = null;

            TempCanvas.InvalidateSurface();
            HumCanvas.InvalidateSurface();
        }

        void OnTempPaint(
            object sender,
            SKPaintSurfaceEventArgs e)
        {
            // Only the selector, unit and color differ between the two charts; everything else
            // comes from DrawChart.
            DrawChart(
                e,
                p => (float)p.Temp,
                tempTouchIndex,
                "°C",
                SKColors.Red);
        }

        void OnHumPaint(
            object sender,
            SKPaintSurfaceEventArgs e)
        {
            DrawChart(
                e,
                p => (float)p.Hum,
                humTouchIndex,
                "%",
                SKColors.DodgerBlue);
        }

        void DrawChart(
            SKPaintSurfaceEventArgs e,
            Func<TempHumPoint, float> selector,
            int? touchIndex,
            string unit,
            SKColor lineColor)
        {
            var canvas = e.Surface.Canvas;

            // Clearing first means the early return below still leaves a blank white chart instead
            // of the previous frame.
            canvas.Clear(SKColors.White);

            var data =
                SensorHistory.Data
                .OrderBy(x => x.Time)
                .ToList();

            // Fewer than two points cannot form a line, and the x spacing in DrawLine,
            // DrawTimeAxis and DrawTooltip divides by Count - 1.
            if (data.Count < 2)
                return;

            int visiblePoints = GetVisiblePoints();

            // Because the list is sorted ascending by Time, Skip keeps the newest visiblePoints
            // readings; e.g. 100 readings in Hour range keep indices 40 to 99.
            if (data.Count > visiblePoints)
            {
                data = data
                    .Skip(data.Count - visiblePoints)
                    .ToList();
            }

            float width =
                e.Info.Width - LeftPadding - RightPadding;

            float height =
                e.Info.Height - TopPadding - BottomPadding;

            var values =
                data.Select(selector).ToList();

            float min = values.Min();
            float max = values.Max();

            // A flat series would make max - min zero and the vertical scale divide by zero. For
            // example, readings that are all 22.0 give min 22 and max 23, so the line sits on the
            // bottom edge of the plot.
            if (max - min < 0.1f)
                max = min + 1;

            // The call order sets the layering: the grid is behind the line, and the text and
            // touch marker are drawn on top.
            DrawGrid(canvas, width, height);

            DrawLine(
                canvas,
                values,
                width,
                height,
                min,
                max,
                lineColor);

            DrawMinMax(
                canvas,
                min,
                max,
                unit);

            DrawTimeAxis(
                canvas,
                data,
                width,
                height);

            if (touchIndex.HasValue)
            {
                DrawTooltip(
                    canvas,
                    data,
                    values,
                    touchIndex.Value,
                    width,
                    height,
                    min,
                    max,
                    unit);
            }
        }

        void DrawGrid(
            SKCanvas canvas,
            float width,
            float height)
        {
            using var paint = new SKPaint
            {
                Color = SKColors.LightGray.WithAlpha(70),
                StrokeWidth = 1
            };

            // Draws four lines at the inner fifths of the plot; i starts at 1 and stops before 5,
            // so the top and bottom edges get no line.
            for (int i = 1; i < 5; i++)
            {
                float y = TopPadding + (height / 5) * i;

                canvas.DrawLine(
                    LeftPadding,
                    y,
                    LeftPadding + width,
                    y,
                    paint);
            }
        }

        void DrawLine(
            SKCanvas canvas,
            System.Collections.Generic.List<float> values,
            float width,
            float height,
            float min,
            float max,
            SKColor color)
        {
            using var paint = new SKPaint
            {
                Color = color,
                StrokeWidth = 6,
                IsAntialias = true,
                Style = SKPaintStyle.Stroke
            };

            using var path = new SKPath();

            for (int i = 0; i < values.Count; i++)
            {
                // Points are spread evenly by index, not by timestamp, so gaps between readings do
                // not appear as gaps on the x axis.
                float x =
                    LeftPadding +
                    (i * width / (values.Count - 1));

                // Maps min to the plot bottom and max to its top, flipped because canvas y grows
                // downward; e.g. min 20, max 30, height 200 and value 25 give y = 45 + 200 - 100 =
                // 145.
                float y =
                    TopPadding +
                    height -
                    ((values[i] - min) / (max - min) * height);

                if (i == 0)
                    path.MoveTo(x, y);
                else
                    path.LineTo(x, y);
            }

            canvas.DrawPath(path, paint);
        }

        void DrawMinMax(
            SKCanvas canvas,
            float min,
            float max,
            string unit)
        {
            using var paint = new SKPaint
            {
                Color = SKColors.DarkGreen,
                TextSize = 26,
                IsAntialias = true
            };

            // Both labels sit at y 30, inside the 45-pixel top padding, and the max label starts
            // at a fixed x of 240 whatever the canvas width.
            canvas.DrawText(
                $"Min: {min:0.0}{unit}",
                LeftPadding,
                30,
                paint);

            canvas.DrawText(
                $"Max: {max:0.0}{unit}",
                240,
                30,
                paint);
        }

        void DrawTimeAxis(
    SKCanvas canvas,
    System.Collections.Generic.List<TempHumPoint> data,
    float width,
    float height)
        {
            using var paint = new SKPaint
            {
                Color = SKColors.Gray,
                TextSize = 22,
                IsAntialias = true
            };

            int segments = 4;

            // The span between the first and last shown readings picks the label format: a day or
            // more shows month/day, and less shows hours:minutes.
            TimeSpan totalSpan =
                data.Last().Time - data.First().Time;

            for (int i = 0; i <= segments; i++)
            {
                // Integer division spreads five labels over the point indices; e.g. 101 points
                // give indices 0, 25, 50, 75 and 100, so the first and last labels land on the
                // plot edges.
                int index =
                    i * (data.Count - 1) / segments;

                float x =
                    LeftPadding +
                    (index * width / (data.Count - 1));

                string label;

                if (totalSpan.TotalDays >= 1)
                    label = data[index].Time.ToString("MM/dd");
                else
                    label = data[index].Time.ToString("HH:mm");

                // Each label is shifted left by 20 to sit roughly centered under its point and is
                // drawn 30 pixels into the bottom padding.
                canvas.DrawText(
                    label,
                    x - 20,
                    TopPadding + height + 30,
                    paint);
            }
        }

        void DrawTooltip(
            SKCanvas canvas,
            System.Collections.Generic.List<TempHumPoint> data,
            System.Collections.Generic.List<float> values,
            int index,
            float width,
            float height,
            float min,
            float max,
            string unit)
        {
            // Repeats DrawLine's x and y formulas, so the marker stays on the curve only while
            // both are kept identical.
            float x =
                LeftPadding +
                (index * width / (values.Count - 1));

            float y =
                TopPadding +
                height -
                ((values[index] - min) / (max - min) * height);

            using var dot = new SKPaint
            {
                Color = SKColors.Black,
                IsAntialias = true
            };

            canvas.DrawCircle(
                x,
                y,
                8,
                dot);

            using var paint = new SKPaint
            {
                Color = SKColors.Black,
                TextSize = 24,
                IsAntialias = true
            };

            canvas.DrawText(
                $"{values[index]:0.0}{unit}",
                x + 10,
                y - 10,
                paint);
        }

        void OnTempTouch(
            object sender,
            SKTouchEventArgs e)
        {
            // Every touch event updates the selection, and only this canvas is repainted.
            tempTouchIndex =
                GetIndex(e, TempCanvas);

            TempCanvas.InvalidateSurface();

            // Marking the event handled lets SkiaSharp keep delivering the later events of the
            // same touch, so dragging moves the marker.
            e.Handled = true;
        }

        void OnHumTouch(
            object sender,
            SKTouchEventArgs e)
        {
            humTouchIndex =
                GetIndex(e, HumCanvas);

            HumCanvas.InvalidateSurface();

            e.Handled = true;
        }

        int GetIndex(
            SKTouchEventArgs e,
            SKCanvasView canvas)
        {
            // Turns the touch x into a fraction of the plot width and scales it to the point
            // count, inverting DrawLine's x formula. For example, canvas width 1040, a touch at
            // 520 and 61 points give x 500, width 1000 and index 30.
            float x = e.Location.X - LeftPadding;

            float width =
                canvas.CanvasSize.Width -
                LeftPadding -
                RightPadding;

            // Matches the count DrawChart keeps after trimming, as long as SensorHistory.Data has
            // not changed since the last paint.
            int visibleCount =
                Math.Min(
                    GetVisiblePoints(),
                    SensorHistory.Data.Count);

            // With one point or none, DrawChart returns before drawing a marker, so index 0 is
            // returned without further work.
            if (visibleCount <= 1)
                return 0;

            int index =
                (int)((x / width) * (visibleCount - 1));

            // Clamps touches in the padding or beyond the canvas to the first or last point.
            return Math.Max(
                0,
                Math.Min(
                    visibleCount - 1,
                    index));
        }
    }
}

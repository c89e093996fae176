using System.Collections.Generic;
using KhaneyeMan.Data.Models;

namespace KhaneyeMan.Data
{
    /// <summary>
    /// The temperature and humidity readings that TempChartPage draws.
    /// </summary>
    public static class SensorHistory
    {
        public static List<TempHumPoint> Data = new List<TempHumPoint>();
    }
}

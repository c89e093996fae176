/*
 * A timestamped temperature and humidity reading with plain settable properties.
 */
using System;

namespace KhaneyeMan.Data.Models
{
    public class TempHumPoint
    {
        public DateTime Time { get; set; }
        public double Temp { get; set; }
        public double Hum { get; set; }
    }
}

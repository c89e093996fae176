using System;
using SQLite;

namespace KhaneyeMan.Data.Database
{
    /// <summary>
    /// One stored reading; its table keeps the class name, which CleanupOld's SQL uses.
    /// </summary>
    public class TempHumEntity
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public DateTime Time { get; set; }
        public double Temp { get; set; }
        public double Hum { get; set; }
    }
}

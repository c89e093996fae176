/*
 * Checks that GetLastDays returns the readings inside its window oldest first, and that CleanupOld
 * drops the older ones.
 */
using System;
using System.Linq;
using KhaneyeMan.Data.Database;
using Xunit;

namespace KhaneyeMan.Tests
{
    public class SensorDatabaseTests
    {
        [Fact]
        public void LastDaysAreOldestFirstAndCleanupDropsOlderReadings()
        {
            var db = SensorDatabase.Instance;
            // CleanupOld(-1) empties the table, so only the three readings below count.
            db.CleanupOld(-1);
            db.Insert(new TempHumEntity { Time = DateTime.Now.AddHours(-1), Temp = 23, Hum = 40 });
            db.Insert(new TempHumEntity { Time = DateTime.Now.AddDays(-10), Temp = 18, Hum = 60 });
            db.Insert(new TempHumEntity { Time = DateTime.Now.AddDays(-3), Temp = 20, Hum = 50 });

            // The readings were inserted 1 hour, 10 days and 3 days ago. A 7-day window keeps 20
            // and 23, in time order.
            Assert.Equal(new double[] { 20, 23 }, db.GetLastDays(7).Select(x => x.Temp));
            Assert.Equal(new double[] { 18, 20, 23 }, db.GetLastDays(30).Select(x => x.Temp));

            db.CleanupOld(7);
            Assert.Equal(new double[] { 20, 23 }, db.GetLastDays(30).Select(x => x.Temp));
        }
    }
}

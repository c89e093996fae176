/*
 * Keeps temperature/humidity records in a SQLite file under local app data through one shared
 * instance created on first access; callers insert rows, read a recent window and purge older
 * rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SQLite;

namespace KhaneyeMan.Data.Database
{
    public class SensorDatabase
    {
        private static SensorDatabase instance;
        private SQLiteConnection db;

        public static SensorDatabase Instance =>
            instance ?? (instance = new SensorDatabase());

        private SensorDatabase()
        {
            var path = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "sensor.db");

            db = new SQLiteConnection(path);
            // Makes sure the table exists before any insert or query runs against it.
            db.CreateTable<TempHumEntity>();
        }

        public void Insert(TempHumEntity entity)
        {
            db.Insert(entity);
        }

        public List<TempHumEntity> GetLastDays(int days)
        {
            // The cutoff uses local time, so days = 7 returns rows from exactly seven days before
            // now, oldest first.
            var from = DateTime.Now.AddDays(-days);

            return db.Table<TempHumEntity>()
                     .Where(x => x.Time >= from)
                     .OrderBy(x => x.Time)
                     .ToList();
        }

        public void CleanupOld(int days)
        {
            // Rows exactly at the cutoff are kept, which matches the inclusive bound in
            // GetLastDays.
            var cutoff = DateTime.Now.AddDays(-days);
            db.Execute("DELETE FROM TempHumEntity WHERE Time < ?", cutoff);
        }
    }
}

/*
 * Cuts a time span into equal, back-to-back blocks aligned to a raster whose origin is a given
 * time of day. MakeTimeBlocks checks the input, rounds the start up to the next raster point on
 * the start's day, and counts the whole blocks that fit before the end; GenerateList then builds
 * them in order.
 */
using System;
using System.Collections.Generic;
using SYRATO.Jps2Access.Contracts.DataContracts;

namespace SYRATO.Jps2Access.Executables.Server
{
    public class TimeBlockBuilder
    {
        private static int GetNumberOfBlocks(DateTime start, DateTime end, TimeSpan timeSpan)
        {
            // Counts only whole blocks: from 07:30 to 08:10 with a 15-minute raster, 40/15 floors
            // to 2, so the last block ends at 08:00. A start rounded up past the end gives a
            // negative count.
            return (int)Math.Floor((double)(end.Ticks - start.Ticks) / timeSpan.Ticks);
        }

        public static IEnumerable<TimeBlockBase> MakeTimeBlocks(DateTime initialDayTime, DateTime startTime,
            DateTime endTime, TimeSpan rasterSize)
        {
            if (startTime > endTime)
            {
                throw new ArgumentException("Der Startzeitpunkt darf nicht nach dem Endzeitpunkt liegen.");
            }
            if (initialDayTime.TimeOfDay > startTime.TimeOfDay)
                throw new ArgumentException("Die Startzeit darf nicht vor Raster-Beginn liegen.", "startTime");
            var newStartTime = GetAdjustedStartTime(initialDayTime, rasterSize, startTime);

            var numberOfBlocks = GetNumberOfBlocks(newStartTime, endTime, rasterSize);
            return GenerateList(newStartTime, rasterSize, numberOfBlocks);
        }

        private static DateTime GetAdjustedStartTime(DateTime initialDayTime, TimeSpan rasterSize, DateTime pointInTime)
        {
            var initialDateInSameDay = new DateTime(pointInTime.Year, pointInTime.Month, pointInTime.Day, initialDayTime.Hour, initialDayTime.Minute, initialDayTime.Second);
            // Rounds up: with origin 07:00, raster 15 minutes and start 07:20, 20/15 = 1.33 has a
            // ceiling of 2, giving 07:30. A start already on a raster point stays unchanged. The
            // origin keeps initialDayTime's seconds but drops fractions of a second.
            return new DateTime((int)Math.Ceiling((pointInTime - initialDateInSameDay).Ticks / (double)rasterSize.Ticks) * rasterSize.Ticks + initialDateInSameDay.Ticks);
        }

        private static IEnumerable<TimeBlockBase> GenerateList(DateTime startTime, TimeSpan rasterSize, double numberOfBlocks)
        {
            var timeBlocks = new List<TimeBlockBase>();
            // A zero or negative count yields an empty list.
            if (numberOfBlocks > 0)
            {
                timeBlocks.Add(new TimeBlockBase { TimeFrom = startTime, TimeTo = startTime.Add(rasterSize) });
            }
            for (var i = 1; i < numberOfBlocks; i++)
            {
                timeBlocks.Add(new TimeBlockBase
                {
                    TimeFrom = timeBlocks[i - 1].TimeFrom.Add(rasterSize),
                    TimeTo = timeBlocks[i - 1].TimeTo.Add(rasterSize)
                });
            }
            return timeBlocks;
        }
    }
}

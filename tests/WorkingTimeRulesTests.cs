/*
 * Checks WorkingTimeHelper and TimeBlockBuilder directly: how a working time is shortened, split
 * or emptied by an unavailable range or an absence, and how working times are cut into fixed
 * blocks and counted as free and planned per block. Each case builds working times on one Monday,
 * and Show prints the results as "day HH:mm+minutes" so that expected values read as one string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SYRATO.Jps2Access.Contracts.DataContracts;
using SYRATO.Jps2Access.Executables.Server;
using Xunit;

namespace Tests
{
    /// <summary>How working times are cut by unavailable ranges and absences, and become counted blocks.</summary>
    public class WorkingTimeRulesTests
    {
        /// <summary>
        /// The Monday 7 January 2030.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2030, 1, 7);
        private readonly WorkingTimeHelper _helper = new WorkingTimeHelper();

        private static WorkingTime Time(DateTime from, double minutes)
        {
            // To holds the length of the working time, not its end.
            return new WorkingTime { From = from, To = TimeSpan.FromMinutes(minutes) };
        }

        private static string Show(IEnumerable<WorkingTime> times)
        {
            return string.Join(", ", times.Select(t => $"{t.From:dd HH:mm}+{t.To.TotalMinutes}"));
        }

        [Theory]
        [InlineData(6, 10, "07 10:00+360")]
        [InlineData(14, 18, "07 08:00+360")]
        [InlineData(10, 11, "07 08:00+120, 07 11:00+300")]
        [InlineData(8, 16, "07 00:00+0")]
        [InlineData(16, 18, "07 08:00+480")]
        public void ARangeCutsTheWorkingTimeAtItsStartItsEndInsideOrWhole(int fromHour, int toHour, string expected)
        {
            var times = _helper.ResetUnavailableWorkingTimes(new[] { Time(Day.AddHours(8), 480) }, Day.AddHours(fromHour), Day.AddHours(toHour));
            Assert.Equal(expected, Show(times));
        }

        [Fact]
        public void AWholeDayAbsenceTakesTheDayAndAPartialOneItsDuration()
        {
            var times = new[] { Time(Day.AddHours(8), 480), Time(Day.AddDays(1).AddHours(8), 480) };
            var missing = new[]
            {
                new MissingTime { From = Day.AddHours(12), WholeDay = true },
                new MissingTime { From = Day.AddDays(1).AddHours(9), To = TimeSpan.FromHours(1) }
            };
            // The whole-day absence empties Monday, whatever its hour. The one-hour absence at
            // 09:00 splits Tuesday into 08:00 + 60 and 10:00 + 360.
            Assert.Equal("07 00:00+0, 08 08:00+60, 08 10:00+360", Show(_helper.ResetUnavailableWorkingTimes(times, missing)));
        }

        [Fact]
        public void BlocksAreCountedPerFrameAsFreeAndPlanned()
        {
            // Free times 08:00 to 08:30 and 08:15 to 08:45 overlap in the 08:15 block, which
            // therefore counts 2.
            var free = _helper.GetTimeBlocks(new[] { Time(Day.AddHours(8), 30), Time(Day.AddHours(8.25), 30) }, 15);
            // Planned 08:30 to 08:50 fills only the 08:30 block; 08:45 to 08:50 is not a whole
            // block, so no 08:45 block appears.
            var planned = _helper.GetTimeBlocks(new[] { Time(Day.AddHours(8.5), 20), Time(Day.AddHours(9), 15) }, 15);
            Assert.Equal(
                new[] { "08:00 1/0", "08:15 2/0", "08:30 1/1", "09:00 0/1" },
                WorkingTimeHelper.GetTimeBlocksWithCount(free, planned).Select(b => $"{b.TimeFrom:HH:mm} {b.FreeRessources}/{b.PlannedRessources}"));
        }

        [Fact]
        public void TheStartIsRoundedUpToTheGridAndOnlyWholeBlocksCount()
        {
            // The grid starts at 07:00. A start of 07:05 is rounded up to 07:15, and the 07:45
            // block would end after 07:55, so only two blocks remain.
            var blocks = TimeBlockBuilder.MakeTimeBlocks(Day.AddHours(7), Day.AddHours(7).AddMinutes(5), Day.AddHours(7).AddMinutes(55), TimeSpan.FromMinutes(15));
            Assert.Equal(new[] { "07:15-07:30", "07:30-07:45" }, blocks.Select(b => $"{b.TimeFrom:HH:mm}-{b.TimeTo:HH:mm}"));
        }

        [Fact]
        public void AStartAfterTheEndOrBeforeTheGridIsRefused()
        {
            // The start 09:00 lies after the end 08:00.
            Assert.Throws<ArgumentException>(() => TimeBlockBuilder.MakeTimeBlocks(Day, Day.AddHours(9), Day.AddHours(8), TimeSpan.FromMinutes(15)));
            // The start 06:00 lies before the grid's start 07:00.
            Assert.Throws<ArgumentException>(() => TimeBlockBuilder.MakeTimeBlocks(Day.AddHours(7), Day.AddHours(6), Day.AddHours(8), TimeSpan.FromMinutes(15)));
        }
    }
}

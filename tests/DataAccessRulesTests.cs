/*
 * Checks, without the host or database, the pure rules of DataAccess that the job-group times are
 * built on. These are the week index of a multi-week working-time model, how a differing working
 * time replaces a model day, how a day's free and planned blocks become a compare hash that
 * decides whether a day is sent again, how a stored hash is looked up, and the list of days
 * between two dates. Each test calls one or two DataAccess members directly and asserts their
 * output for fixed dates around one Monday.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SYRATO.Jps2Access.Contracts.DataContracts;
using SYRATO.Jps2Access.Contracts.SharedContracts;
using SYRATO.Jps2Access.Executables.Server;
using Xunit;

namespace Tests
{
    /// <summary>The rules of DataAccess that GetJobgroupTimes rests on.</summary>
    public class DataAccessRulesTests
    {
        /// <summary>
        /// A fixed Monday (1 January 2030 is a Tuesday); every date in these tests is built from it
        /// by adding days or hours.
        /// </summary>
        private static readonly DateTime Monday = new DateTime(2030, 1, 7);
        /// <summary>
        /// Both constructor arguments are null, so every method called here must get by without
        /// them.
        /// </summary>
        private readonly DataAccess _dataAccess = new DataAccess(null, null);

        [Fact]
        public void WeeksAreCountedFromSunday28December1969()
        {
            // Days 0 to 6 from the Sunday of 28 December 1969 are week 0, so Saturday 3 January
            // 1970 is still week 0.
            Assert.Equal(0, _dataAccess.GetWeekBySpecialCalculation(new DateTime(1970, 1, 3), 2));
            // Sunday 4 January 1970 is day 7, the first day of week 1.
            Assert.Equal(1, _dataAccess.GetWeekBySpecialCalculation(new DateTime(1970, 1, 4), 2));
            // 11 January is day 14, week 2, and with a two-week model 2 mod 2 gives week 0 again.
            Assert.Equal(0, _dataAccess.GetWeekBySpecialCalculation(new DateTime(1970, 1, 11), 2));
        }

        [Fact]
        public void ADifferingWorkingTimeReplacesTheModelsForItsDay()
        {
            // Monday is in week 0 of a two-week model, the Monday after in week 1.
            var model = new WorkingTimeModel
            {
                WeeksOfWorkingTimeModel = Enumerable.Range(0, 2).Select(w => new WorkingTimeModelWeek
                {
                    Week = w,
                    DailyWorkingTimes = new List<DailyWorkingTime>
                    {
                        new DailyWorkingTime
                        {
                            // Only Monday has an entry: 08:00 for 4 hours in week 0 and 12:00 for
                            // 4 hours in week 1; From carries the time of day only, and To is a
                            // length, not an end.
                            DayOfWeek = DayOfWeek.Monday,
                            WorkingTimes = new List<WorkingTime> { new WorkingTime { From = new DateTime(1, 1, 1, w == 0 ? 8 : 12, 0, 0), To = TimeSpan.FromHours(4) } }
                        }
                    }
                }).ToList()
            };
            // A 2-hour differing time at 10:00 on the second Monday, the one that falls in week 1.
            var differing = new[] { new WorkingTime { From = Monday.AddDays(7).AddHours(10), To = TimeSpan.FromHours(2) } };

            // The first Monday has no differing time, so week 0's 08:00 is used, moved onto the
            // requested date.
            Assert.Equal(Monday.AddHours(8), _dataAccess.GetWorkingTimes(model, differing, Monday).Single().From);
            // On the second Monday the differing 10:00 entry replaces week 1's 12:00 entry instead
            // of adding to it.
            Assert.Equal(Monday.AddDays(7).AddHours(10), _dataAccess.GetWorkingTimes(model, differing, Monday.AddDays(7)).Single().From);
            // Tuesday has no daily entry in either week, so no working time results.
            Assert.Empty(_dataAccess.GetWorkingTimes(model, differing, Monday.AddDays(1)));
        }

        [Fact]
        public void TheHashTellsFreeFromPlannedBlocksAndDecidesTheTransfer()
        {
            // One 15-minute block, 08:00 to 08:15.
            var block = new[] { new TimeBlockBase { TimeFrom = Monday.AddHours(8), TimeTo = Monday.AddHours(8.25) } };
            var free = DataAccess.GetTimeBlocksHashCode(block, null);
            // The same block passed as planned instead of free must give a different hash, so a
            // booking changes the hash even when the times stay the same.
            var planned = DataAccess.GetTimeBlocksHashCode(null, block);

            // With no blocks at all, the hash is the empty string.
            Assert.Equal(string.Empty, DataAccess.GetTimeBlocksHashCode());
            // A list instead of an array, and an empty planned set instead of null, give the same
            // hash.
            Assert.Equal(free, DataAccess.GetTimeBlocksHashCode(block.ToList(), new TimeBlockBase[0]));
            Assert.NotEqual(free, planned);
            // No stored sync row means the day was never sent, so it needs a transfer.
            Assert.True(DataAccess.NeedsTransfer(null, free));
            Assert.True(DataAccess.NeedsTransfer(new WebAccessSync { CompareHash = planned }, free));
            // Only an equal stored hash lets the day be skipped.
            Assert.False(DataAccess.NeedsTransfer(new WebAccessSync { CompareHash = free }, free));
        }

        [Fact]
        public void TheStoredHashIsFoundByCompanyJobgroupAndDay()
        {
            // Four rows, one for each pair of company 1 or 2 and job group 1 or 2, each with the
            // hash "company/jobgroup", so the row found shows which key matched.
            var stored = new[] { 1, 2 }.SelectMany(company => new[] { 1, 2 }.Select(jobgroup => new WebAccessSync
            {
                CompanyId = company, LinkId = jobgroup, LinkType = WebAccessSyncLinkType.Jobgroup, WorkDate = Monday, CompareHash = company + "/" + jobgroup
            })).ToList();

            // The arguments are company, then job group, then day: (2, 1) finds "2/1", not "1/2".
            Assert.Equal("2/1", DataAccess.FilterWebAccess(stored, 2, 1, Monday).CompareHash);
            // A day with no row gives null rather than throwing.
            Assert.Null(DataAccess.FilterWebAccess(stored, 2, 1, Monday.AddDays(1)));
        }

        [Fact]
        public void TheDaysRunFromDateFromToDateToAndNotBackwards()
        {
            // Both ends are included: Monday to Wednesday gives three days.
            Assert.Equal(new[] { Monday, Monday.AddDays(1), Monday.AddDays(2) }, _dataAccess.GetDays(Monday, Monday.AddDays(2)));
            // A start after the end is refused rather than giving an empty list.
            Assert.Throws<ArgumentException>(() => _dataAccess.GetDays(Monday.AddDays(1), Monday));
        }
    }
}

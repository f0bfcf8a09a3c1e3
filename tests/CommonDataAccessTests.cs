/*
 * Checks, against the test database, how CommonDataAccess bounds the time queries and builds
 * working time models. Each test first registers the maps and puts the shared data, then adds its
 * own rows.
 */
using System;
using System.Linq;
using SYRATO.Jps2Access.Components.CommonDataAccess_;
using SYRATO.Jps2Access.Contracts.SharedContracts;
using SYRATO.Jps2Access.Executables.Server;
using Xunit;

namespace Tests
{
    /// <summary>What CommonDataAccess reads from the database (the data of JobTests.PutPartnerData and more).</summary>
    [Collection("Service")]
    public class CommonDataAccessTests
    {
        /// <summary>
        /// A Monday; the time queries are asked for this one day.
        /// </summary>
        private static readonly DateTime Monday = new DateTime(2030, 1, 7);
        private readonly CommonDataAccess _commonDataAccess = new CommonDataAccess();

        public CommonDataAccessTests()
        {
            Mappings.InitializeMappings();
            JobTests.PutPartnerData();
        }

        [Fact]
        public void TheTimeQueriesTakeWhatTouchesTheDays()
        {
            ServiceFixture.Execute(
                "INSERT INTO missing_time (company_id, ressource_id, missing_time_type, time_from, duration, whole_day) VALUES " +
                "(1, 1, 0, @p0, '0', true), (1, 1, 0, @p1, '2 hours', false), (1, 1, 0, @p2, '0', true), (1, NULL, 1, @p3, '0', true); " +
                "INSERT INTO planned_work_time VALUES (1, 1, @p4, '1 hour'), (1, 1, @p5, '1 hour'), (1, 1, @p2, '1 hour')",
                Monday.AddHours(-12), Monday.AddHours(-1), Monday.AddDays(1), Monday.AddHours(15), Monday.AddHours(-2), Monday.AddHours(23.5));
            var connectionString = ServiceFixture.ConnectionString;

            var missing = _commonDataAccess.GetMissingTimes(connectionString, Monday, Monday).OrderBy(m => m.From).ToList();
            // Of the missing times inserted here, the Sunday whole-day entry ends at Monday 00:00
            // and the Tuesday one starts at the bound, so neither is taken. The Sunday 23:00 entry
            // and the 15:00 entry for all ressources remain; the 08:00 entry is not inserted in
            // this test.
            Assert.Equal(new[] { Monday.AddHours(-1), Monday.AddHours(8), Monday.AddHours(15) }, missing.Select(m => m.From));
            Assert.Equal(MissingTimeType.AllRessources, missing.Last().MissingTimeType);
            Assert.True(missing.Last().WholeDay);
            Assert.Equal(TimeSpan.FromHours(2), missing.First().To);

            // The planned time ending at Sunday 23:00 and the one starting Tuesday 00:00 fall
            // outside the range. The 23:30 one overlaps Monday; 09:00 is not inserted here.
            Assert.Equal(new[] { Monday.AddHours(9), Monday.AddHours(23.5) },
                _commonDataAccess.GetPlannedWorkTimes(connectionString, Monday, Monday).Select(p => p.From).OrderBy(f => f));
        }

        [Fact]
        public void AModelHasItsWeeksUpToTheHighestWeekWithTimes()
        {
            ServiceFixture.Execute(
                "INSERT INTO working_time_model VALUES (1, 2, 'Jede zweite Woche'); " +
                "INSERT INTO working_time_model_time VALUES (1, 2, 1, 1, '07:30', '4 hours'), (1, 2, 1, 1, '13:00', '3 hours')");

            var model = _commonDataAccess.GetWorkingTimeModels(ServiceFixture.ConnectionString).Single(m => m.WorkingTimeModelId == 2);
            // The times are in week 1 only, so week 0 is added and left empty.
            Assert.Equal(new[] { 0, 1 }, model.WeeksOfWorkingTimeModel.Select(w => w.Week));
            Assert.Empty(model.WeeksOfWorkingTimeModel[0].DailyWorkingTimes);
            var monday = model.WeeksOfWorkingTimeModel[1].DailyWorkingTimes.Single();
            Assert.Equal(DayOfWeek.Monday, monday.DayOfWeek);
            // Both rows have day_of_week 1, which is Monday; To holds the duration, 4 and 3 hours,
            // hence 240 and 180 minutes.
            Assert.Equal(new[] { "07:30+240", "13:00+180" }, monday.WorkingTimes.Select(t => $"{t.From:HH:mm}+{t.To.TotalMinutes}").OrderBy(t => t));
        }
    }
}

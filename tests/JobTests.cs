/*
 * Drives every service job the way the front end does, through a WCF client against the host
 * started by ServiceFixture, under the demo user and the partner user. PutPartnerData first
 * rewrites the partner tables into one known state, so the tests do not depend on each other's
 * inserts even though they share one host and one database. The tests cover sign-in faults, the
 * company and job-group lists, and GetJobgroupTimes. For GetJobgroupTimes they check full fetches,
 * fetches of only what changed since the last call, a range starting mid-day, and a reversed
 * range.
 */
using System;
using System.Linq;
using System.ServiceModel;
using Xunit;

namespace Tests
{
    /// <summary>Each job of the service, called over loopback as the front end calls it.</summary>
    [Collection("Service")]
    public class JobTests
    {
        /// <summary>
        /// The demo user's password; used with the partner user's name as well, to provoke the
        /// wrong-password fault.
        /// </summary>
        private const string DemoPassword = "<DEMO_USER_PASSWORD>";
        private const string PartnerPassword = "<PARTNER_USER_PASSWORD>";
        private static readonly DateTime Monday = new DateTime(2030, 1, 7);
        private readonly ServiceFixture _service;

        /// <summary>
        /// xUnit passes in the one ServiceFixture shared by the "Service" collection, so every test
        /// talks to the same running host.
        /// </summary>
        public JobTests(ServiceFixture service)
        {
            _service = service;
        }

        /// <summary>
        /// Company 1 and its job group 1 are active, job group 2 and company 2 (with job group 3) are not.
        /// Resources 1 and 2 of job group 1 work 08:00 to 10:00 every day; on Monday resource 2 is
        /// absent 08:00 to 08:30 and booked 09:00 to 09:30.
        /// </summary>
        internal static void PutPartnerData()
        {
            // The DELETEs come first so that rows left by earlier tests, such as the extra booking
            // of the change test, are gone before the fixed rows go in. generate_series gives one
            // 08:00 + 2 hours row for each day number 0 to 6. @p0 and @p1 are bound by Execute to
            // Monday 08:00 and 09:00.
            ServiceFixture.Execute(
                "DELETE FROM web_access_sync; DELETE FROM planned_work_time; DELETE FROM differing_working_time; DELETE FROM missing_time; " +
                "DELETE FROM jobgroup_ressource; DELETE FROM ressource; DELETE FROM working_time_model_time; DELETE FROM working_time_model; " +
                "DELETE FROM jobgroup; DELETE FROM company; " +
                "INSERT INTO company VALUES (1, 'Partner AG', true), (2, 'Alt GmbH', false); " +
                "INSERT INTO jobgroup VALUES (1, 1, 'Mechanik', true), (1, 2, 'Lack', false), (2, 3, 'HU', true); " +
                "INSERT INTO working_time_model VALUES (1, 1, 'Täglich'); " +
                "INSERT INTO working_time_model_time SELECT 1, 1, 0, d, '08:00', '2 hours' FROM generate_series(0, 6) d; " +
                "INSERT INTO ressource VALUES (1, 1, 1, '2000-01-01', NULL, true), (1, 2, 1, '2000-01-01', NULL, true); " +
                "INSERT INTO jobgroup_ressource VALUES (1, 1, 1), (1, 1, 2); " +
                "INSERT INTO missing_time (company_id, ressource_id, time_from, duration) VALUES (1, 2, @p0, '30 minutes'); " +
                "INSERT INTO planned_work_time VALUES (1, 2, @p1, '30 minutes')",
                Monday.AddHours(8), Monday.AddHours(9));
        }

        [Fact]
        public void SignInLetsTheTwoUsersInAndRefusesOthers()
        {
            PutPartnerData();
            // The demo user signs in and gets companies just like the partner user.
            Assert.NotEmpty(_service.Client("DemoUser", DemoPassword).GetCompanies());
            Assert.NotEmpty(_service.Client("PartnerUser", PartnerPassword).GetCompanies());

            // A known name with the wrong password and an unknown name fail with different fault
            // messages.
            var wrongPassword = Assert.Throws<FaultException>(() => _service.Client("PartnerUser", DemoPassword).GetCompanies());
            Assert.Equal("Das angegebene Passwort ist nicht korrekt.", wrongPassword.Message);
            var unknownUser = Assert.Throws<FaultException>(() => _service.Client("Gast", DemoPassword).GetCompanies());
            Assert.Equal("Der angegebene Benutzername ist nicht korrekt.", unknownUser.Message);
        }

        [Fact]
        public void CompaniesAndJobgroupsAreTheDemoListsOrTheActiveRows()
        {
            PutPartnerData();
            var demo = _service.Client("DemoUser", DemoPassword);
            // The demo user gets three fixed company names that are not among the inserted rows,
            // and nine job groups.
            Assert.Equal(new[] { "Demo AG", "Demo GmbH", "Demo GbR" }, demo.GetCompanies().Select(c => c.Description));
            Assert.Equal(9, demo.GetJobgroups().Length);

            var partner = _service.Client("PartnerUser", PartnerPassword);
            // Only the active company and its active job group come back: Alt GmbH is inactive,
            // Lack is inactive, and HU is active but belongs to inactive company 2.
            Assert.Equal("Partner AG", partner.GetCompanies().Single().Description);
            Assert.Equal("Mechanik", partner.GetJobgroups().Single().Description);
        }

        [Fact]
        public void DemoUserGetsJobgroupTimesOfWeekdaysOnly()
        {
            // Monday through Sunday; with five weekdays and nine demo job groups, that is 45
            // entries.
            var times = _service.Client("DemoUser", DemoPassword).GetJobgroupTimes(Monday, Monday.AddDays(6), true);
            Assert.Equal(5 * 9, times.Length);
            Assert.DoesNotContain(times, t => t.Workdate.DayOfWeek == DayOfWeek.Saturday || t.Workdate.DayOfWeek == DayOfWeek.Sunday);
        }

        [Fact]
        public void PartnerUserGetsJobgroupTimesOfTheDatabaseAndThenOnlyWhatChanged()
        {
            PutPartnerData();
            var partner = _service.Client("PartnerUser", PartnerPassword);
            // Monday and Tuesday for the single active job group give two entries.
            var times = partner.GetJobgroupTimes(Monday, Monday.AddDays(1), true);
            Assert.Equal(2, times.Length);
            // Worked count for Monday: from 08:00 to 08:30 resource 2 is absent, so 1 is free.
            // From 08:30 to 09:00 both are free. From 09:00 to 09:30 resource 2 is booked, giving
            // 1 free and 1 planned. From 09:30 to 10:00 both are free again.
            Assert.Equal(
                new[] { "08:00 1/0", "08:15 1/0", "08:30 2/0", "08:45 2/0", "09:00 1/1", "09:15 1/1", "09:30 2/0", "09:45 2/0" },
                times.Single(t => t.Workdate == Monday).TimeBlocks.Select(b => $"{b.TimeFrom:HH:mm} {b.FreeRessources}/{b.PlannedRessources}"));

            // With false, only days whose blocks differ from what the previous call recorded come
            // back; nothing changed since the full fetch, so nothing returns.
            Assert.Empty(partner.GetJobgroupTimes(Monday, Monday.AddDays(1), false));
            // A 15-minute booking of resource 1 on Tuesday at 08:00 changes only Tuesday.
            ServiceFixture.Execute("INSERT INTO planned_work_time VALUES (1, 1, @p0, '15 minutes')", Monday.AddDays(1).AddHours(8));
            var changed = partner.GetJobgroupTimes(Monday, Monday.AddDays(1), false).Single();
            Assert.Equal((1, Monday.AddDays(1)), (changed.JobgroupId, changed.Workdate));

            // When the range starts at 08:00, Monday's Workdate keeps that time of day.
            var fromTheMorning = partner.GetJobgroupTimes(Monday.AddHours(8), Monday.AddDays(1), true);
            Assert.Equal(new[] { Monday.AddHours(8), Monday.AddDays(1).AddHours(8) }, fromTheMorning.Select(t => t.Workdate).OrderBy(day => day));
            // The 09:00 block of the mid-day range still counts resource 2's booking.
            Assert.Equal(1, fromTheMorning.Single(t => t.Workdate == Monday.AddHours(8)).TimeBlocks.Single(b => b.TimeFrom == Monday.AddHours(9)).PlannedRessources);
            // The previous call recorded both days again, so a change-only fetch right after it is
            // empty.
            Assert.Empty(partner.GetJobgroupTimes(Monday.AddHours(8), Monday.AddDays(1), false));

            // A reversed range reaches the client as a fault with a general message; ThrowsAny
            // also accepts subtypes of FaultException.
            var reversed = Assert.ThrowsAny<FaultException>(() => partner.GetJobgroupTimes(Monday.AddDays(1), Monday, true));
            Assert.Equal("Beim Abrufen der freien Zeitblöcke ist ein Fehler aufgetreten.", reversed.Message);
        }
    }
}

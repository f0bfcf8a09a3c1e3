/*
 * Produces fixed in-memory sample data: three companies, three job groups per company, and, for a
 * date range, a quarter-hour capacity schedule for each job group and weekday. GetJobgroupTimes
 * walks the range day by day through DateTimeRangeEnumerator, drops Saturdays and Sundays, and
 * builds one JobgroupTime per job group for each remaining day. GetJobgroupTimesByDayOfWeek picks
 * that weekday's hard-coded block table, and every table entry goes through GetTimeBlock, which
 * anchors the clock times to the day and derives the planned count. Nothing is cached between
 * calls: each method builds new objects every time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SYRATO.Jps2Access.Contracts.DataContracts;
using SYRATO.Jps2Access.Contracts.SharedContracts;

namespace SYRATO.Jps2Access.Executables.Server
{
    /// <summary>
    /// Holds no state, so two calls never return the same instances.
    /// </summary>
    internal class DemoData
    {
        /// <summary>
        /// Three companies with ids 1 to 3; GetJobgroups uses these as its CompanyId values, though
        /// nothing here enforces that link.
        /// </summary>
        internal Company[] GetCompanies()
        {
            return new[]
                   {
                       new Company
                       {
                           CompanyId = 1,
                           Description = "Demo AG"
                       },
                       new Company
                       {
                           CompanyId = 2,
                           Description = "Demo GmbH"
                       },
                       new Company
                       {
                           CompanyId = 3,
                           Description = "Demo GbR"
                       }
                   };
        }

        /// <summary>
        /// Nine job groups, three per company, each company with the same three descriptions;
        /// JobgroupId runs from 1 to 9 across all companies, so it is unique even without
        /// CompanyId, and company n owns ids 3n-2 to 3n.
        /// </summary>
        internal Jobgroup[] GetJobgroups()
        {
            return new[]
                   {
                       new Jobgroup
                       {
                           CompanyId = 1,
                           Description = "Reifenservice",
                           JobgroupId = 1
                       },
                       new Jobgroup
                       {
                           CompanyId = 1,
                           Description = "HU",
                           JobgroupId = 2
                       },
                       new Jobgroup
                       {
                           CompanyId = 1,
                           Description = "Mechanik",
                           JobgroupId = 3
                       },
                       new Jobgroup
                       {
                           CompanyId = 2,
                           Description = "Reifenservice",
                           JobgroupId = 4
                       },
                       new Jobgroup
                       {
                           CompanyId = 2,
                           Description = "HU",
                           JobgroupId = 5
                       },
                       new Jobgroup
                       {
                           CompanyId = 2,
                           Description = "Mechanik",
                           JobgroupId = 6
                       },
                       new Jobgroup
                       {
                           CompanyId = 3,
                           Description = "Reifenservice",
                           JobgroupId = 7
                       },
                       new Jobgroup
                       {
                           CompanyId = 3,
                           Description = "HU",
                           JobgroupId = 8
                       },
                       new Jobgroup
                       {
                           CompanyId = 3,
                           Description = "Mechanik",
                           JobgroupId = 9
                       }
                   };
        }

        /// <summary>
        /// Returns one JobgroupTime per job group for each weekday in the range, with both ends
        /// included by calendar day, ordered by day and then by job group id. Example: a Friday to
        /// the following Monday covers four days, two of them weekend days, giving 2 × 9 = 18
        /// records. An empty array comes back when dateFrom lies on a later day than dateTo or the
        /// range holds only weekend days.
        /// </summary>
        internal JobgroupTime[] GetJobgroupTimes(DateTime dateFrom, DateTime dateTo)
        {
            var jobgroupTimesList = new List<JobgroupTime>();
            // DateTimeRangeEnumerator is non-generic, so Cast<DateTime> is needed before
            // filtering. Each yielded day keeps dateFrom's time of day, which ends up in Workdate
            // but not in the block times, because GetTimeBlock uses only the date part. Weekend
            // days are removed here, so this path never reaches the weekend case in
            // GetJobgroupTimesByDayOfWeek.
            foreach (var day in new DateTimeRangeEnumerator(dateFrom, dateTo).Cast<DateTime>().Where(day => day.DayOfWeek != DayOfWeek.Saturday && day.DayOfWeek != DayOfWeek.Sunday))
            {
                // All nine job groups of one day receive identical block values, but each record
                // gets its own newly built array, and GetJobgroups is rebuilt for every day.
                jobgroupTimesList.AddRange(GetJobgroups().Select(jobgroup => GetJobgroupTimesByDayOfWeek(day, jobgroup)));
            }

            return jobgroupTimesList.ToArray();
        }

        /// <summary>
        /// Builds the record for one job group on a single day: the ids are copied from the job
        /// group, Workdate is the day as given, and TimeBlocks is chosen by weekday alone, so the
        /// schedule does not depend on company or job group.
        /// </summary>
        private JobgroupTime GetJobgroupTimesByDayOfWeek(DateTime day, Jobgroup jobgroup)
        {
            var resultJobgroupTime = new JobgroupTime
                                     {
                                         CompanyId = jobgroup.CompanyId,
                                         JobgroupId = jobgroup.JobgroupId,
                                         Workdate = day
                                     };
            // Only the weekday selects the table; the date part of day is used later, when
            // GetTimeBlock anchors the clock times.
            switch (day.DayOfWeek)
            {
                case DayOfWeek.Monday:
                    resultJobgroupTime.TimeBlocks = GetMondayTimeBlocks(day);
                    break;
                case DayOfWeek.Tuesday:
                    resultJobgroupTime.TimeBlocks = GetTuesdayTimeBlocks(day);
                    break;
                case DayOfWeek.Wednesday:
                    resultJobgroupTime.TimeBlocks = GetWednesdayTimeBlocks(day);
                    break;
                case DayOfWeek.Thursday:
                    resultJobgroupTime.TimeBlocks = GetThursdayTimeBlocks(day);
                    break;
                case DayOfWeek.Friday:
                    resultJobgroupTime.TimeBlocks = GetFridayTimeBlocks(day);
                    break;
                // Weekend days leave TimeBlocks unassigned, so the property keeps whatever default
                // JobgroupTime gives it; the only caller filters these days out beforehand.
                case DayOfWeek.Saturday:
                case DayOfWeek.Sunday:
                    break;
                default:
                    throw new ArgumentOutOfRangeException("day");
            }
            return resultJobgroupTime;
        }

        /// <summary>
        /// Friday's table covers 07:00 to 15:00 in 32 quarter-hour blocks, each ending where the
        /// next begins. The 09:30–10:00 and 12:00–13:00 blocks pass an explicit zero as the planned
        /// count, so they carry no capacity at all instead of the 5 planned that a free count of
        /// zero would otherwise give. In every other block, free plus planned adds up to 5.
        /// </summary>
        private TimeBlock[] GetFridayTimeBlocks(DateTime day)
        {
            return new[]
                   {
                       GetTimeBlock(day, 7, 00, 7, 15, 0),
                       GetTimeBlock(day, 7, 15, 7, 30, 0),
                       GetTimeBlock(day, 7, 30, 7, 45, 0),
                       GetTimeBlock(day, 7, 45, 8, 00, 0),
                       GetTimeBlock(day, 8, 00, 8, 15, 0),
                       GetTimeBlock(day, 8, 15, 8, 30, 0),
                       GetTimeBlock(day, 8, 30, 8, 45, 0),
                       GetTimeBlock(day, 8, 45, 9, 00, 0),
                       GetTimeBlock(day, 9, 00, 9, 15, 0),
                       GetTimeBlock(day, 9, 15, 9, 30, 0),
                       GetTimeBlock(day, 9, 30, 9, 45, 0, 0),
                       GetTimeBlock(day, 9, 45, 10, 00, 0, 0),
                       GetTimeBlock(day, 10, 00, 10, 15, 1),
                       GetTimeBlock(day, 10, 15, 10, 30, 1),
                       GetTimeBlock(day, 10, 30, 10, 45, 1),
                       GetTimeBlock(day, 10, 45, 11, 00, 1),
                       GetTimeBlock(day, 11, 00, 11, 15, 0),
                       GetTimeBlock(day, 11, 15, 11, 30, 0),
                       GetTimeBlock(day, 11, 30, 11, 45, 0),
                       GetTimeBlock(day, 11, 45, 12, 00, 0),
                       GetTimeBlock(day, 12, 00, 12, 15, 0, 0),
                       GetTimeBlock(day, 12, 15, 12, 30, 0, 0),
                       GetTimeBlock(day, 12, 30, 12, 45, 0, 0),
                       GetTimeBlock(day, 12, 45, 13, 00, 0, 0),
                       GetTimeBlock(day, 13, 00, 13, 15, 2),
                       GetTimeBlock(day, 13, 15, 13, 30, 2),
                       GetTimeBlock(day, 13, 30, 13, 45, 2),
                       GetTimeBlock(day, 13, 45, 14, 00, 2),
                       GetTimeBlock(day, 14, 00, 14, 15, 1),
                       GetTimeBlock(day, 14, 15, 14, 30, 1),
                       GetTimeBlock(day, 14, 30, 14, 45, 1),
                       GetTimeBlock(day, 14, 45, 15, 00, 1)
                   };
        }

        /// <summary>
        /// Thursday runs from 07:00 to 17:00 in 40 quarter-hour blocks. Besides the 09:30–10:00 and
        /// 12:00–13:00 zero blocks, it also zeroes 15:00–15:30. Free counts here reach 4; for
        /// example, 11:00–11:15 with free 4 gets planned 5 − 4 = 1.
        /// </summary>
        private TimeBlock[] GetThursdayTimeBlocks(DateTime day)
        {
            return new[]
                   {
                       GetTimeBlock(day, 7, 00, 7, 15, 1),
                       GetTimeBlock(day, 7, 15, 7, 30, 1),
                       GetTimeBlock(day, 7, 30, 7, 45, 1),
                       GetTimeBlock(day, 7, 45, 8, 00, 1),
                       GetTimeBlock(day, 8, 00, 8, 15, 0),
                       GetTimeBlock(day, 8, 15, 8, 30, 0),
                       GetTimeBlock(day, 8, 30, 8, 45, 0),
                       GetTimeBlock(day, 8, 45, 9, 00, 0),
                       GetTimeBlock(day, 9, 00, 9, 15, 0),
                       GetTimeBlock(day, 9, 15, 9, 30, 0),
                       GetTimeBlock(day, 9, 30, 9, 45, 0, 0),
                       GetTimeBlock(day, 9, 45, 10, 00, 0, 0),
                       GetTimeBlock(day, 10, 00, 10, 15, 2),
                       GetTimeBlock(day, 10, 15, 10, 30, 2),
                       GetTimeBlock(day, 10, 30, 10, 45, 2),
                       GetTimeBlock(day, 10, 45, 11, 00, 2),
                       GetTimeBlock(day, 11, 00, 11, 15, 4),
                       GetTimeBlock(day, 11, 15, 11, 30, 4),
                       GetTimeBlock(day, 11, 30, 11, 45, 4),
                       GetTimeBlock(day, 11, 45, 12, 00, 4),
                       GetTimeBlock(day, 12, 00, 12, 15, 0, 0),
                       GetTimeBlock(day, 12, 15, 12, 30, 0, 0),
                       GetTimeBlock(day, 12, 30, 12, 45, 0, 0),
                       GetTimeBlock(day, 12, 45, 13, 00, 0, 0),
                       GetTimeBlock(day, 13, 00, 13, 15, 4),
                       GetTimeBlock(day, 13, 15, 13, 30, 4),
                       GetTimeBlock(day, 13, 30, 13, 45, 4),
                       GetTimeBlock(day, 13, 45, 14, 00, 4),
                       GetTimeBlock(day, 14, 00, 14, 15, 0),
                       GetTimeBlock(day, 14, 15, 14, 30, 0),
                       GetTimeBlock(day, 14, 30, 14, 45, 0),
                       GetTimeBlock(day, 14, 45, 15, 00, 0),
                       GetTimeBlock(day, 15, 00, 15, 15, 0, 0),
                       GetTimeBlock(day, 15, 15, 15, 30, 0, 0),
                       GetTimeBlock(day, 15, 30, 15, 45, 3),
                       GetTimeBlock(day, 15, 45, 16, 00, 3),
                       GetTimeBlock(day, 16, 00, 16, 15, 3),
                       GetTimeBlock(day, 16, 15, 16, 30, 3),
                       GetTimeBlock(day, 16, 30, 16, 45, 0),
                       GetTimeBlock(day, 16, 45, 17, 00, 0)
                   };
        }

        /// <summary>
        /// Wednesday uses the same 07:00–17:00 frame and the same three explicitly zeroed spans as
        /// Thursday; only the free counts differ, so one weekday's demo capacity can be changed
        /// here without touching the others.
        /// </summary>
        private TimeBlock[] GetWednesdayTimeBlocks(DateTime day)
        {
            return new[]
                   {
                       GetTimeBlock(day, 7, 00, 7, 15, 0),
                       GetTimeBlock(day, 7, 15, 7, 30, 0),
                       GetTimeBlock(day, 7, 30, 7, 45, 1),
                       GetTimeBlock(day, 7, 45, 8, 00, 1),
                       GetTimeBlock(day, 8, 00, 8, 15, 3),
                       GetTimeBlock(day, 8, 15, 8, 30, 3),
                       GetTimeBlock(day, 8, 30, 8, 45, 0),
                       GetTimeBlock(day, 8, 45, 9, 00, 0),
                       GetTimeBlock(day, 9, 00, 9, 15, 3),
                       GetTimeBlock(day, 9, 15, 9, 30, 3),
                       GetTimeBlock(day, 9, 30, 9, 45, 0, 0),
                       GetTimeBlock(day, 9, 45, 10, 00, 0, 0),
                       GetTimeBlock(day, 10, 00, 10, 15, 0),
                       GetTimeBlock(day, 10, 15, 10, 30, 0),
                       GetTimeBlock(day, 10, 30, 10, 45, 2),
                       GetTimeBlock(day, 10, 45, 11, 00, 2),
                       GetTimeBlock(day, 11, 00, 11, 15, 0),
                       GetTimeBlock(day, 11, 15, 11, 30, 0),
                       GetTimeBlock(day, 11, 30, 11, 45, 0),
                       GetTimeBlock(day, 11, 45, 12, 00, 0),
                       GetTimeBlock(day, 12, 00, 12, 15, 0, 0),
                       GetTimeBlock(day, 12, 15, 12, 30, 0, 0),
                       GetTimeBlock(day, 12, 30, 12, 45, 0, 0),
                       GetTimeBlock(day, 12, 45, 13, 00, 0, 0),
                       GetTimeBlock(day, 13, 00, 13, 15, 4),
                       GetTimeBlock(day, 13, 15, 13, 30, 4),
                       GetTimeBlock(day, 13, 30, 13, 45, 4),
                       GetTimeBlock(day, 13, 45, 14, 00, 4),
                       GetTimeBlock(day, 14, 00, 14, 15, 2),
                       GetTimeBlock(day, 14, 15, 14, 30, 2),
                       GetTimeBlock(day, 14, 30, 14, 45, 2),
                       GetTimeBlock(day, 14, 45, 15, 00, 2),
                       GetTimeBlock(day, 15, 00, 15, 15, 0, 0),
                       GetTimeBlock(day, 15, 15, 15, 30, 0, 0),
                       GetTimeBlock(day, 15, 30, 15, 45, 0),
                       GetTimeBlock(day, 15, 45, 16, 00, 0),
                       GetTimeBlock(day, 16, 00, 16, 15, 0),
                       GetTimeBlock(day, 16, 15, 16, 30, 1),
                       GetTimeBlock(day, 16, 30, 16, 45, 1),
                       GetTimeBlock(day, 16, 45, 17, 00, 1)
                   };
        }

        /// <summary>
        /// Tuesday follows the same 40-block frame. Entries are positional, so when editing, each
        /// block's begin must equal the previous block's end to keep the day free of gaps; nothing
        /// checks this at run time.
        /// </summary>
        private TimeBlock[] GetTuesdayTimeBlocks(DateTime day)
        {
            return new[]
                   {
                       GetTimeBlock(day, 7, 00, 7, 15, 1),
                       GetTimeBlock(day, 7, 15, 7, 30, 1),
                       GetTimeBlock(day, 7, 30, 7, 45, 1),
                       GetTimeBlock(day, 7, 45, 8, 00, 0),
                       GetTimeBlock(day, 8, 00, 8, 15, 0),
                       GetTimeBlock(day, 8, 15, 8, 30, 0),
                       GetTimeBlock(day, 8, 30, 8, 45, 0),
                       GetTimeBlock(day, 8, 45, 9, 00, 0),
                       GetTimeBlock(day, 9, 00, 9, 15, 0),
                       GetTimeBlock(day, 9, 15, 9, 30, 3),
                       GetTimeBlock(day, 9, 30, 9, 45, 0, 0),
                       GetTimeBlock(day, 9, 45, 10, 00, 0, 0),
                       GetTimeBlock(day, 10, 00, 10, 15, 2),
                       GetTimeBlock(day, 10, 15, 10, 30, 2),
                       GetTimeBlock(day, 10, 30, 10, 45, 0),
                       GetTimeBlock(day, 10, 45, 11, 00, 0),
                       GetTimeBlock(day, 11, 00, 11, 15, 0),
                       GetTimeBlock(day, 11, 15, 11, 30, 4),
                       GetTimeBlock(day, 11, 30, 11, 45, 4),
                       GetTimeBlock(day, 11, 45, 12, 00, 4),
                       GetTimeBlock(day, 12, 00, 12, 15, 0, 0),
                       GetTimeBlock(day, 12, 15, 12, 30, 0, 0),
                       GetTimeBlock(day, 12, 30, 12, 45, 0, 0),
                       GetTimeBlock(day, 12, 45, 13, 00, 0, 0),
                       GetTimeBlock(day, 13, 00, 13, 15, 4),
                       GetTimeBlock(day, 13, 15, 13, 30, 4),
                       GetTimeBlock(day, 13, 30, 13, 45, 4),
                       GetTimeBlock(day, 13, 45, 14, 00, 4),
                       GetTimeBlock(day, 14, 00, 14, 15, 2),
                       GetTimeBlock(day, 14, 15, 14, 30, 0),
                       GetTimeBlock(day, 14, 30, 14, 45, 0),
                       GetTimeBlock(day, 14, 45, 15, 00, 0),
                       GetTimeBlock(day, 15, 00, 15, 15, 0, 0),
                       GetTimeBlock(day, 15, 15, 15, 30, 0, 0),
                       GetTimeBlock(day, 15, 30, 15, 45, 0),
                       GetTimeBlock(day, 15, 45, 16, 00, 0),
                       GetTimeBlock(day, 16, 00, 16, 15, 0),
                       GetTimeBlock(day, 16, 15, 16, 30, 0),
                       GetTimeBlock(day, 16, 30, 16, 45, 3),
                       GetTimeBlock(day, 16, 45, 17, 00, 3)
                   };
        }

        /// <summary>
        /// Monday again spans 07:00–17:00 with the three zeroed spans. For example, 08:45–09:00
        /// passes free 3 and no explicit planned count, so planned becomes 5 − 3 = 2.
        /// </summary>
        private TimeBlock[] GetMondayTimeBlocks(DateTime day)
        {
            return new[]
                   {
                       GetTimeBlock(day, 7, 00, 7, 15, 1),
                       GetTimeBlock(day, 7, 15, 7, 30, 1),
                       GetTimeBlock(day, 7, 30, 7, 45, 1),
                       GetTimeBlock(day, 7, 45, 8, 00, 0),
                       GetTimeBlock(day, 8, 00, 8, 15, 0),
                       GetTimeBlock(day, 8, 15, 8, 30, 0),
                       GetTimeBlock(day, 8, 30, 8, 45, 0),
                       GetTimeBlock(day, 8, 45, 9, 00, 3),
                       GetTimeBlock(day, 9, 00, 9, 15, 3),
                       GetTimeBlock(day, 9, 15, 9, 30, 3),
                       GetTimeBlock(day, 9, 30, 9, 45, 0, 0),
                       GetTimeBlock(day, 9, 45, 10, 00, 0, 0),
                       GetTimeBlock(day, 10, 00, 10, 15, 2),
                       GetTimeBlock(day, 10, 15, 10, 30, 2),
                       GetTimeBlock(day, 10, 30, 10, 45, 0),
                       GetTimeBlock(day, 10, 45, 11, 00, 0),
                       GetTimeBlock(day, 11, 00, 11, 15, 0),
                       GetTimeBlock(day, 11, 15, 11, 30, 0),
                       GetTimeBlock(day, 11, 30, 11, 45, 4),
                       GetTimeBlock(day, 11, 45, 12, 00, 4),
                       GetTimeBlock(day, 12, 00, 12, 15, 0, 0),
                       GetTimeBlock(day, 12, 15, 12, 30, 0, 0),
                       GetTimeBlock(day, 12, 30, 12, 45, 0, 0),
                       GetTimeBlock(day, 12, 45, 13, 00, 0, 0),
                       GetTimeBlock(day, 13, 00, 13, 15, 4),
                       GetTimeBlock(day, 13, 15, 13, 30, 4),
                       GetTimeBlock(day, 13, 30, 13, 45, 3),
                       GetTimeBlock(day, 13, 45, 14, 00, 3),
                       GetTimeBlock(day, 14, 00, 14, 15, 2),
                       GetTimeBlock(day, 14, 15, 14, 30, 2),
                       GetTimeBlock(day, 14, 30, 14, 45, 1),
                       GetTimeBlock(day, 14, 45, 15, 00, 1),
                       GetTimeBlock(day, 15, 00, 15, 15, 0, 0),
                       GetTimeBlock(day, 15, 15, 15, 30, 0, 0),
                       GetTimeBlock(day, 15, 30, 15, 45, 0),
                       GetTimeBlock(day, 15, 45, 16, 00, 0),
                       GetTimeBlock(day, 16, 00, 16, 15, 1),
                       GetTimeBlock(day, 16, 15, 16, 30, 1),
                       GetTimeBlock(day, 16, 30, 16, 45, 2),
                       GetTimeBlock(day, 16, 45, 17, 00, 2)
                   };
        }

        /// <summary>
        /// Builds one block on day's calendar date; day's own time of day and its DateTime.Kind are
        /// not carried over, so the block times are Unspecified. Hours and minutes must be valid
        /// clock values, or the DateTime constructor throws, which also rules out an end of 24:00.
        /// PlannedRessources takes the explicit value whenever one is given, zero included;
        /// otherwise it tops up to a total of 5, so free 3 gives 2 and free 5 or more gives 0.
        /// </summary>
        private TimeBlock GetTimeBlock(DateTime day, int beginHour, int beginMinute, int endHour, int endMinute, int freeRessources, int? plannedRessourcesExplict = null)
        {
            return new TimeBlock
                   {
                       TimeFrom = new DateTime(day.Year, day.Month, day.Day, beginHour, beginMinute, 0),
                       TimeTo = new DateTime(day.Year, day.Month, day.Day, endHour, endMinute, 0),
                       FreeRessources = freeRessources,
                       PlannedRessources = plannedRessourcesExplict ?? (freeRessources >= 5 ? 0 : 5 - freeRessources)
                   };
        }
    }
}

/*
 * Subtracts unavailable periods from working times and turns the remaining times into counted time
 * blocks. Each WorkingTime is a start (From) plus a duration (To). Removal requests, given as
 * MissingTime entries or as WorkingTime ranges, are normalized and then applied one at a time,
 * each pass taking the previous pass's output. A single pass groups times by day and by how the
 * removed range overlaps them, then keeps, trims, splits or drops each time. GetTimeBlocks slices
 * working times into fixed-length blocks, and GetTimeBlocksWithCount merges free and occupied
 * blocks into per-slot counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SYRATO.CommonExtensions;
using SYRATO.Jps2Access.Contracts.DataContracts;
using SYRATO.Jps2Access.Contracts.SharedContracts;

namespace SYRATO.Jps2Access.Executables.Server
{
    internal class WorkingTimeHelper
    {
        /// <summary>
        /// Set once when the helper is created and passed to TimeBlockBuilder for every block, so a
        /// long-lived instance keeps the day it was created rather than the current day.
        /// </summary>
        private readonly DateTime _initialDayTime = DateTime.Today;

        public WorkingTimeHelper()
        {
        }

        /// <summary>
        /// Removes the range from notAvailableStart to notAvailableEnd from every working time. The
        /// result is an eager List, and within a day the pieces come out grouped by overlap case,
        /// not in time order.
        /// </summary>
        public IEnumerable<WorkingTime> ResetUnavailableWorkingTimes(IEnumerable<WorkingTime> workingTimes,
            DateTime notAvailableStart, DateTime notAvailableEnd)
        {
            if (workingTimes == null)
            {
                throw new ArgumentNullException(nameof(workingTimes));
            }

            List<WorkingTime> result = new List<WorkingTime>();
            // Overlap flags per time, with End = From + To and strict comparisons. The first flag
            // is set when the range starts strictly inside the time, the second when it ends
            // strictly inside, and the third when the range covers the whole time. A range that
            // only touches an edge sets neither of the first two flags. A range starting exactly
            // at From and ending inside sets only the second flag.
            var workingSetToProcess = workingTimes.GroupBy(
                    wt => new {wt.From.Date},
                    (date, workingTimesThatDay) => new
                    {
                        WorkingTimeDate = date,
                        WorkingTimesThatDayGroupedByState = workingTimesThatDay.GroupBy(workingTime =>
                                new TimeStates(
                                    notAvailableStart < (workingTime.From + workingTime.To) &&
                                    notAvailableStart > workingTime.From,
                                    notAvailableEnd < (workingTime.From + workingTime.To) &&
                                    notAvailableEnd > workingTime.From,
                                    notAvailableStart <= workingTime.From &&
                                    notAvailableEnd >= (workingTime.From + workingTime.To)),
                            (k, v) => new TimeStateWithTimes(k, v)).ToList()
                    })
                .ToList().Select(
                    dayGroup =>
                        new
                        {
                            Day = dayGroup.WorkingTimeDate,
                            WorkingTimesThatDay = ProcessGroupByDayAndState(dayGroup.WorkingTimesThatDayGroupedByState.ToList(), notAvailableStart,
                                notAvailableEnd)
                        }).ToList();

            // A day whose times were all removed would vanish from the output, so it gets a
            // zero-length entry at midnight. Adding to it works because each day's times were put
            // into a List that the anonymous object holds.
            foreach (var item in workingSetToProcess.Where(item => !(item.WorkingTimesThatDay.Any())))
            {
                item.WorkingTimesThatDay.Add(new WorkingTime() { From = new DateTime(item.Day.Date.Year, item.Day.Date.Month, item.Day.Date.Day, 0, 0, 0), To = TimeSpan.Zero });
            }

            result.AddRange(workingSetToProcess.SelectMany(a => a.WorkingTimesThatDay));
            return result;
        }

        private List<WorkingTime> ProcessGroupByDayAndState(IList<TimeStateWithTimes> timeStateWithTimes,
            DateTime notAvailableStart,
            DateTime notAvailableEnd)
        {
            if (timeStateWithTimes == null)
            {
                throw new ArgumentNullException(nameof(timeStateWithTimes));
            }

            // Concatenates the four overlap cases. Groups flagged as fully covered match none of
            // them and are dropped, which is how covered times disappear. The covered flag never
            // comes with either inside flag, since it needs the range to start at or before From.
            List<WorkingTime> result = new List<WorkingTime>();
            result.AddRange(ProcessWorkingTimesIncludingNone(timeStateWithTimes));
            result.AddRange(ProcessWorkingTimesIncludingStart(timeStateWithTimes, notAvailableStart));
            result.AddRange(ProcessWorkingTimesIncludingEnd(timeStateWithTimes, notAvailableEnd));
            result.AddRange(ProcessWorkingTimesIncludingStartAndEnd(timeStateWithTimes, notAvailableStart,
                notAvailableEnd));
            return result;
        }

        /// <summary>
        /// Times the range does not reach, including those it only touches at an edge, pass through
        /// unchanged.
        /// </summary>
        private static IEnumerable<WorkingTime> ProcessWorkingTimesIncludingNone(
            IEnumerable<TimeStateWithTimes> timeStateWithTimes)
        {
            if (timeStateWithTimes == null)
            {
                throw new ArgumentNullException(nameof(timeStateWithTimes));
            }

            return
                timeStateWithTimes.Where(
                        stateGroup =>
                            !stateGroup.TimeState.TimeIncludesStart && !stateGroup.TimeState.TimeIncludesEnd &&
                            !stateGroup.TimeState.TimeBetweenLimits)
                    .SelectMany(stateGroup => stateGroup.Time);
        }

        /// <summary>
        /// The whole range lies strictly inside the time, so the time is split in two: 08:00 for 9h
        /// minus 12:00–13:00 yields 08:00 for 4h and 13:00 for 4h.
        /// </summary>
        private static IEnumerable<WorkingTime> ProcessWorkingTimesIncludingStartAndEnd(
            IEnumerable<TimeStateWithTimes> timeStateWithTimes,
            DateTime notAvailableStart, DateTime notAvailableEnd)
        {
            if (timeStateWithTimes == null)
            {
                throw new ArgumentNullException(nameof(timeStateWithTimes));
            }

            return
                timeStateWithTimes.Where(
                        stateGroup =>
                            stateGroup.TimeState.TimeIncludesStart && stateGroup.TimeState.TimeIncludesEnd &&
                            !stateGroup.TimeState.TimeBetweenLimits)
                    .SelectMany(
                        stateGroup =>
                            stateGroup.Time.SelectMany(
                                time =>
                                    new List<WorkingTime>()
                                    {
                                        new WorkingTime()
                                        {
                                            From = time.From,
                                            To = notAvailableStart - time.From
                                        },
                                        new WorkingTime()
                                        {
                                            From = notAvailableEnd,
                                            To = time.From + time.To - notAvailableEnd
                                        }
                                    }));
        }

        /// <summary>
        /// Only the range end falls inside, so the front is cut off: the piece starts at
        /// notAvailableEnd and keeps the original end, e.g. 08:00–17:00 minus 06:00–10:00 gives
        /// 10:00 for 7h.
        /// </summary>
        private static IEnumerable<WorkingTime> ProcessWorkingTimesIncludingEnd(
            IEnumerable<TimeStateWithTimes> timeStateWithTimes, DateTime notAvailableEnd)
        {
            if (timeStateWithTimes == null)
            {
                throw new ArgumentNullException(nameof(timeStateWithTimes));
            }

            return
                timeStateWithTimes.Where(
                        stateGroup =>
                            !stateGroup.TimeState.TimeIncludesStart && stateGroup.TimeState.TimeIncludesEnd &&
                            !stateGroup.TimeState.TimeBetweenLimits)
                    .SelectMany(
                        stateGroup =>
                            stateGroup.Time.Select(
                                time =>
                                    new WorkingTime()
                                    {
                                        From = notAvailableEnd,
                                        To = time.From + time.To - notAvailableEnd
                                    }));
        }

        /// <summary>
        /// Only the range start falls inside, so the tail is cut off: From stays and the duration
        /// shrinks to reach notAvailableStart, e.g. 08:00–17:00 minus 15:00–20:00 gives 08:00 for
        /// 7h.
        /// </summary>
        private static IEnumerable<WorkingTime> ProcessWorkingTimesIncludingStart(
            IEnumerable<TimeStateWithTimes> timeStateWithTimes, DateTime notAvailableStart)
        {
            if (timeStateWithTimes == null)
            {
                throw new ArgumentNullException(nameof(timeStateWithTimes));
            }

            return
                timeStateWithTimes.Where(
                        stateGroup =>
                            stateGroup.TimeState.TimeIncludesStart && !stateGroup.TimeState.TimeIncludesEnd &&
                            !stateGroup.TimeState.TimeBetweenLimits)
                    .SelectMany(
                        stateGroup =>
                            stateGroup.Time.Select(
                                time =>
                                    new WorkingTime()
                                    {
                                        From = time.From,
                                        To = notAvailableStart - time.From
                                    }));
        }

        public IEnumerable<WorkingTime> ResetUnavailableWorkingTimes(IEnumerable<WorkingTime> workingTimes,
            IEnumerable<MissingTime> missingTimes)
        {
            if (workingTimes == null)
            {
                throw new ArgumentNullException(nameof(workingTimes));
            }

            if (missingTimes == null)
            {
                throw new ArgumentNullException(nameof(missingTimes));
            }

            // Whole-day entries become midnight of their From day plus 24 hours, ignoring their
            // own time of day and duration; other entries keep From and To as given.
            List<WorkingTime> unavailableWorkingTimes = missingTimes.Select(
                missingTime =>
                    missingTime.WholeDay
                        ? new WorkingTime
                        {
                            From = new DateTime(missingTime.From.Year, missingTime.From.Month, missingTime.From.Day, 0,
                                0, 0),
                            To = new TimeSpan(1, 0, 0, 0)
                        }
                        : new WorkingTime { From = missingTime.From, To = missingTime.To }).ToList();
            // The list is built in full before it is passed on, so missingTimes is enumerated only
            // once.
            return ResetUnavailableWorkingTimes(workingTimes, unavailableWorkingTimes);
        }

        public IEnumerable<WorkingTime> ResetUnavailableWorkingTimes(IEnumerable<WorkingTime> workingTimes,
            IEnumerable<WorkingTime> workingTimesToRemove)
        {
            if (workingTimes == null)
            {
                throw new ArgumentNullException(nameof(workingTimes));
            }

            if (workingTimesToRemove == null)
            {
                throw new ArgumentNullException(nameof(workingTimesToRemove));
            }

            // Applies each removal to the result of the previous one, starting from workingTimes;
            // with no removals, the input sequence is returned as it is. Each pass adds midnight
            // placeholders of its own, so emptied days are still present after all passes.
            return workingTimesToRemove.Aggregate(workingTimes,
                (result, plannedTime) =>
                    ResetUnavailableWorkingTimes(result, plannedTime.From, plannedTime.From + plannedTime.To));
        }

        public IEnumerable<TimeBlockBase> GetTimeBlocks(IEnumerable<WorkingTime> workingTimes, int minutesPerBlock)
        {
            if (workingTimes == null)
            {
                throw new ArgumentNullException(nameof(workingTimes));
            }

            List<TimeBlockBase> result = new List<TimeBlockBase>();
            foreach (WorkingTime workingTime in workingTimes)
            {
                // Each working time is sliced from From to From + To into blocks of
                // minutesPerBlock minutes, and the blocks from all times are appended in input
                // order.
                result.AddRange(TimeBlockBuilder.MakeTimeBlocks(_initialDayTime, workingTime.From,
                    workingTime.From.Add(workingTime.To), new TimeSpan(0, 0, minutesPerBlock, 0)));
            }

            return result;
        }

        public static TimeBlock[] GetTimeBlocksWithCount(IEnumerable<TimeBlockBase> freeTimeBlocks,
            IEnumerable<TimeBlockBase> occupiedTimeBlocks)
        {
            // Null inputs on either side are treated as empty, so a missing list yields zero
            // counts instead of an exception.
            if (freeTimeBlocks == null)
            {
                freeTimeBlocks = new List<TimeBlockBase>();
            }

            if (occupiedTimeBlocks == null)
            {
                occupiedTimeBlocks = new List<TimeBlockBase>();
            }
            // Free blocks with the same TimeFrom and TimeTo are counted together, so three free
            // blocks for 08:00–08:30 become one TimeBlock with FreeRessources 3.
            var freeTimeframes = freeTimeBlocks.GroupBy(
                timeblock => new {From = timeblock.TimeFrom, To = timeblock.TimeTo},
                (k, v) =>
                    new
                    {
                        Key = k,
                        Value = v
                    }).Select(groupItem =>
                            new TimeBlock
                                {FreeRessources = groupItem.Value.Count(), TimeFrom = groupItem.Key.From, TimeTo = groupItem.Key.To});

            // Occupied blocks are grouped the same way, and the count goes into PlannedRessources.
            var bookedTimeframes = occupiedTimeBlocks.GroupBy(
                timeblock => new { From = timeblock.TimeFrom, To = timeblock.TimeTo },
                (k, v) =>
                    new
                        {
                            Key = k,
                            Value = v
                        }).Select(groupItem =>
                            new TimeBlock
                                {PlannedRessources = groupItem.Value.Count(), TimeFrom = groupItem.Key.From, TimeTo = groupItem.Key.To});

            // Joins the two counts per slot. The selector accepts a null on either side, using 0
            // for the missing count and taking the times from whichever side exists, so a slot
            // that is only booked shows FreeRessources 0. The output is sorted by start, then by
            // end.
            return freeTimeframes.FullOuterJoin(bookedTimeframes, x => new { x.TimeFrom, x.TimeTo }, x => new { x.TimeFrom, x.TimeTo },
                (f, o) => new TimeBlock() { FreeRessources = f?.FreeRessources ?? 0, PlannedRessources = o?.PlannedRessources ?? 0 , TimeFrom = f?.TimeFrom ?? o.TimeFrom, TimeTo = f?.TimeTo ?? o.TimeTo})
                .OrderBy(x => x.TimeFrom)
                .ThenBy(x => x.TimeTo).ToArray();
        }
    }
}

/*
 * Serves companies, jobgroups and per-day jobgroup time blocks as a WCF service, reading from a
 * SQL database through ICommonDataAccess, or from DemoData when the session user is named
 * DemoUser. GetJobgroupTimes loads missing, planned, differing and model working times and derives
 * free and occupied time blocks per active resource and day. It then merges these per jobgroup and
 * day and hashes each result. The hashes are compared with stored WebAccessSync records, so that
 * only changed group-days are returned unless all data is requested, and the new hashes are
 * written back. Failures inside each operation's try block are logged and rethrown as a
 * FaultException with a fixed message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Activation;
using SYRATO.ApplicationFoundation.Contracts.DataContracts;
using SYRATO.ApplicationFoundation.Contracts.OperationContracts;
using SYRATO.Jps2Access.Components.CommonDataAccess_;
using SYRATO.Jps2Access.Contracts.DataContracts;
using SYRATO.Jps2Access.Contracts.OperationContracts;
using SYRATO.Jps2Access.Contracts.SharedContracts;
using SYRATO.Jps2Access.Mappings.DataContractMappings;
using Common.Logging;

namespace SYRATO.Jps2Access.Executables.Server
{
    /// <summary>
    /// The service runs only in ASP.NET compatibility mode, which the hosting configuration must
    /// enable or activation fails.
    /// </summary>
    [AspNetCompatibilityRequirementsAttribute(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
    public class DataAccess : IDataAccess
    {
        #region private Members

        /// <summary>
        /// Reads the connection string from the web app settings on every database call.
        /// </summary>
        private readonly IConfigFileIo _configFileIo;
        /// <summary>
        /// Does all database reads and writes, including the WebAccessSync bookkeeping that decides
        /// which group-days are sent again.
        /// </summary>
        private readonly ICommonDataAccess _commonDataAccess;
        /// <summary>
        /// Holds no per-call data here, so the parallel queries in GetJobgroupTimes share one
        /// instance for their time block calculations.
        /// </summary>
        private readonly WorkingTimeHelper _workingTimeHelper;
        /// <summary>
        /// Stays null until Log is first read.
        /// </summary>
        private ILog _log;
        
        #region Properties

        private ILog Log
        {
            // Creates the logger on first use and caches it in _log; the logger is keyed to the
            // CommonDataAccess type, not to this class.
            get { return _log ?? (_log = LogManager.GetLogger<CommonDataAccess>()); }
        }

        #endregion

        #endregion

        public DataAccess(ICommonDataAccess commonDataAccess, IConfigFileIo configFileIo)
        {
            // Mappings are initialized on every construction, before any contract mapping can be
            // needed by the operations.
            Mappings.InitializeMappings();
            _commonDataAccess = commonDataAccess;
            _configFileIo = configFileIo;
            // Created here rather than injected, so each service instance gets its own helper.
            _workingTimeHelper = new WorkingTimeHelper();
        }

        #region IDataAccess Members

        public Company[] GetCompanies()
        {
            try
            {
                // A session user named exactly DemoUser never touches the database; the comparison
                // is case-sensitive.
                if (GetSessionUserName() == "DemoUser")
                {
                    var demoData = new DemoData();
                    return demoData.GetCompanies();
                }

                // The lazy result of the query is materialized into an array so that the database
                // work runs inside the try block and the caller gets a serializable array.
                return _commonDataAccess.GetActiveCompanies(GetVcsSqlConnectionString()).ToArray();
            }
            catch (Exception ex)
            {
                // The full exception goes only to the log; the client gets only the generic fault
                // message below.
                Log.Error(m => m(ex.Message), ex);
                // Throwing a FaultException sends a SOAP fault to the client instead of an
                // unhandled service error.
                throw new FaultException("Beim Abrufen der Mandanten ist ein Fehler aufgetreten.");
            }
        }

        public Jobgroup[] GetJobgroups()
        {
            try
            {
                // Same demo rule as GetCompanies: the DemoUser session gets fixed demo jobgroups.
                if (GetSessionUserName() == "DemoUser")
                {
                    var demoData = new DemoData();
                    return demoData.GetJobgroups();
                }

                // Only active jobgroups are returned.
                return _commonDataAccess.GetActiveJobgroups(GetVcsSqlConnectionString()).ToArray();
            }
            catch (Exception ex)
            {
                Log.Error(m => m(ex.Message), ex);
                throw new FaultException("Beim Abrufen der Jobgruppen ist ein Fehler aufgetreten.");
            }
        }

        /// <summary>
        /// Returns, for each day in the range and each active jobgroup, the merged free and
        /// occupied time blocks. When getAllData is false, only group-days whose block hash differs
        /// from the stored hash for this user are returned.
        /// </summary>
        public JobgroupTime[] GetJobgroupTimes(DateTime dateFrom, DateTime dateTo, bool getAllData)
        {
            // The demo check runs before the try block, so an error while reading the session
            // identity here is not turned into a FaultException.
            if (GetSessionUserName() == "DemoUser")
            {
                var demoData = new DemoData();
                return demoData.GetJobgroupTimes(dateFrom, dateTo);
            }

            try
            {
                // watch times the whole calculation; innerwatch is reset and restarted for each
                // stage, and each stage's time is written to the console.
                var watch = new Stopwatch();
                var innerwatch = new Stopwatch();

                watch.Start();
                // Read once and reused for every database call below.
                var connectionString = GetVcsSqlConnectionString();

                // Get the needed data from the database
                innerwatch.Reset();
                innerwatch.Start();
                // Each source list is materialized with ToList so that later queries filter in
                // memory instead of repeating database reads.
                var missingTimes = _commonDataAccess.GetMissingTimes(connectionString, dateFrom, dateTo).ToList();
                innerwatch.Stop();
                Console.WriteLine(string.Format("Time-GetMissingTimes: {0}", innerwatch.Elapsed));

                innerwatch.Reset();
                innerwatch.Start();
                var activeRessources = _commonDataAccess.GetActiveRessources(connectionString).ToList();
                innerwatch.Stop();
                Console.WriteLine(string.Format("Time-GetActiveRessources: {0}", innerwatch.Elapsed));

                innerwatch.Reset();
                innerwatch.Start();
                var workingTimeModels = _commonDataAccess.GetWorkingTimeModels(connectionString).ToList();
                innerwatch.Stop();
                Console.WriteLine(string.Format("Time-GetWorkingTimeModels: {0}", innerwatch.Elapsed));

                innerwatch.Reset();
                innerwatch.Start();
                var differingWorkingTimes = _commonDataAccess.GetDifferingWorkingTimes(connectionString, dateFrom, dateTo).ToList();
                innerwatch.Stop();
                Console.WriteLine(string.Format("Time-GetDifferingWorkingTimes: {0}", innerwatch.Elapsed));

                innerwatch.Reset();
                innerwatch.Start();
                var plannedTimes = _commonDataAccess.GetPlannedWorkTimes(connectionString, dateFrom, dateTo).ToList();
                innerwatch.Stop();
                Console.WriteLine(string.Format("Time-GetPlannedWorkTimes: {0}", innerwatch.Elapsed));

                // Materialized so that the free, occupied and merge queries all iterate the same
                // list of days.
                var workDays = GetDays(dateFrom, dateTo).ToList();

                // Free Times
                innerwatch.Reset();
                innerwatch.Start();

                // Builds a deferred query over every day × active resource pair. The start values
                // are the resource's differing times for that day, or else its model times. Each
                // following Select clears a further unavailable range: from dateFrom to the day
                // before AvailableSince, from AvailableUntil to dateTo when AvailableUntil is set,
                // then the resource's missing times, then its planned times. Nothing runs until
                // the ToList below.
                var workRessourcesWithFreeTimeBlocks =
                    workDays.SelectMany(day =>
                    activeRessources.Select(activeRessource =>
                        // Determine the working time model and the working times of the ressource
                        new
                        {
                            activeRessource,
                            WorkingTimes = GetWorkingTimes(GetWorkingTimeModel(workingTimeModels, activeRessource), GetWorkingTimesFromSource(differingWorkingTimes, activeRessource), day),
                            WorkDate = day
                        }))
                    .Select(pair => new
                    {
                        pair.activeRessource,
                        WorkingTimes =
                        _workingTimeHelper.ResetUnavailableWorkingTimes(
                            pair.WorkingTimes,
                            dateFrom,
                            pair.activeRessource.AvailableSince.AddDays(-1)),
                        pair.WorkDate
                    })
                    .Select(
                        pair =>
                        new
                        {
                            pair.activeRessource,
                            WorkingTimes =
                                pair.activeRessource.AvailableUntil.HasValue
                                    ? _workingTimeHelper.ResetUnavailableWorkingTimes(
                                        pair.WorkingTimes,
                                        pair.activeRessource.AvailableUntil.Value,
                                        dateTo)
                                    : pair.WorkingTimes,
                            pair.WorkDate
                        })
                    .Select(
                        pair =>
                        new
                        {
                            pair.activeRessource,
                            WorkingTimes = _workingTimeHelper.ResetUnavailableWorkingTimes(pair.WorkingTimes, GetMissingTimes(missingTimes, pair.activeRessource)),
                            pair.WorkDate
                        })
                    .Select(
                        pair =>
                        new
                        {
                            pair.activeRessource,
                            WorkingTimes =
                                _workingTimeHelper.ResetUnavailableWorkingTimes(
                                    pair.WorkingTimes, GetWorkingTimesFromSource(plannedTimes, pair.activeRessource)),
                            pair.WorkDate
                        });

                // AsParallel runs the deferred chain above and the GetTimeBlocks calls on several
                // threads; ToList materializes the result so the merge step can scan it
                // repeatedly. The order of elements is not preserved.
                var ressourcesWithFreeTimeBlocks = workRessourcesWithFreeTimeBlocks
                       .AsParallel()
                       .Select(pair =>
                               new
                               {
                                   pair.activeRessource,
                                   TimeBlocks = _workingTimeHelper.GetTimeBlocks(pair.WorkingTimes, 15),
                                   pair.WorkDate
                               }).ToList();

                // The FreeBlocks timing therefore covers the whole chain, because it only ran at
                // the ToList above.
                innerwatch.Stop();
                Console.WriteLine(string.Format("Time-FreeBlocks: {0}", innerwatch.Elapsed));

                // Occupied Times
                innerwatch.Reset();
                // Occupied blocks use the raw planned times, with nothing cleared, so they may
                // overlap the free blocks that were reduced by those same planned times.
                innerwatch.Start();

                // Occupied times are taken from the planned times of each ressource and day.
                var workRessourcesWithOccupiedTimeBlocks =
                       workDays.SelectMany(day =>
                                           activeRessources.Select(activeRessource =>
                                                                   new
                                                                   {
                                                                       activeRessource,
                                                                       WorkingTimes = plannedTimes
                                                                           .Where(x => 
                                                                               x.CompanyId == activeRessource.CompanyId &&
                                                                               x.RessourceId == activeRessource.RessourceId &&
                                                                               x.From.Date == day.Date),
                                                                       WorkDate = day
                                                                   }));

                // Each plannedTimes filter stays deferred until GetTimeBlocks enumerates it on the
                // parallel threads.
                var ressourcesWithOccupiedTimeBlocks = workRessourcesWithOccupiedTimeBlocks
                       .AsParallel()
                       .Select(pair =>
                               new
                               {
                                   pair.activeRessource,
                                   TimeBlocks = _workingTimeHelper.GetTimeBlocks(pair.WorkingTimes, 15),
                                   pair.WorkDate,
                               }).ToList();

                // Both block lists are now materialized, which the merge step relies on for
                // repeated lookups.
                innerwatch.Stop();
                Console.WriteLine(string.Format("Time-PlannedBlocks: {0}", innerwatch.Elapsed));

                // Get jobgroups with ressources
                var jobgroups = _commonDataAccess.GetActiveJobgroups(connectionString).ToList();
                // Runs one GetJobgroupRessources call per active jobgroup, one after another,
                // outside any of the timed stages.
                var jobgroupsWithRessources =
                    jobgroups.Select(
                        jobgroup =>
                        new
                        {
                            jobgroup,
                            WorkRessources =
                                _commonDataAccess.GetJobgroupRessources(connectionString, jobgroup)
                        }).ToList();

                innerwatch.Reset();
                innerwatch.Start();

                // For each day × jobgroup, collects the free and occupied blocks of every resource
                // in the jobgroup by matching company, resource and work date. Only the outer list
                // is materialized: the inner TimeBlocks and OccupiedTimeBlocks are still deferred
                // queries that rerun their scans each time they are enumerated. A jobgroup without
                // matching resources gets two empty sequences.
                var mergedFilteredAndSortedRessources = workDays
                    .AsParallel()
                    .SelectMany(workDate => jobgroupsWithRessources.Select(pair => new
                                        {
                                            pair.jobgroup, workDate,
                                            TimeBlocks =
                                                pair.WorkRessources.Select(workRessource => new
                                                                                        {
                                                                                            TimeBlocks=
                                                                                                ressourcesWithFreeTimeBlocks
                                                                                                    .Where(
                                                                                                        x =>
                                                                                                        x.activeRessource.CompanyId ==
                                                                                                        workRessource.CompanyId)
                                                                                                    .Where(
                                                                                                        x =>
                                                                                                        x.activeRessource.RessourceId ==
                                                                                                        workRessource.RessourceId)
                                                                                                    .Where(
                                                                                                        x =>
                                                                                                        x.WorkDate ==
                                                                                                        workDate)
                                                                                                    .SelectMany(
                                                                                                        resWithTimeBlocks
                                                                                                        =>
                                                                                                        resWithTimeBlocks
                                                                                                            .TimeBlocks)
                                                                                        })
                                                    .SelectMany(timeBlocks => timeBlocks.TimeBlocks),
                                            OccupiedTimeBlocks =
                                                pair.WorkRessources.Select(workRessource => new
                                                {
                                                    TimeBlocks=
                                                        ressourcesWithOccupiedTimeBlocks
                                                        .Where(x => x.activeRessource.CompanyId == workRessource.CompanyId)
                                                        .Where(x => x.activeRessource.RessourceId == workRessource.RessourceId)
                                                        .Where(x => x.WorkDate == workDate).SelectMany(resWithTimeBlocks => resWithTimeBlocks.TimeBlocks)
                                                })
                                                .SelectMany(timeBlocks => timeBlocks.TimeBlocks)
                                        })).ToList();

                // Because the inner sequences are deferred, this timing does not include the block
                // scans, which run later during hashing and result building.
                innerwatch.Stop();
                Console.WriteLine(string.Format("Time-Merge: {0}", innerwatch.Elapsed));

                // Calculate the hashcode for each jobgroup here... the reason why restructured this and did not do it in loop above is, that we can use the previous querys above
                // to process asynchronously. If we use the hascode above, we have to wait for synchronization.
                var jobgrouptimes = mergedFilteredAndSortedRessources.AsParallel().Select(
                    pair =>
                    new
                        {
                            pair.jobgroup,
                            pair.workDate,
                            pair.TimeBlocks,
                            pair.OccupiedTimeBlocks,
                            HashCode = GetTimeBlocksHashCode(pair.TimeBlocks, pair.OccupiedTimeBlocks)
                        }).ToList();

                // With getAllData the stored sync records are never read and an empty list is
                // used; otherwise the records for jobgroup links, this range and the current user
                // are loaded. The filter that follows then keeps a group-day when getAllData is
                // set, or when NeedsTransfer finds no record or a different hash.
                var webAccessSync = getAllData ? new List<WebAccessSync>() : _commonDataAccess.GetWebAccessSync(new GetWebAccessSyncParams(connectionString, dateFrom, dateTo, WebAccessSyncLinkType.Jobgroup, GetSessionUserName()));

                // Filter the results

                var resultSet = jobgrouptimes.Where(pair => getAllData || NeedsTransfer(FilterWebAccess(webAccessSync, pair.jobgroup.CompanyId, pair.jobgroup.JobgroupId, pair.workDate), pair.HashCode)).ToList();

                // The resultSet filter has already run, because its ToList materialized it.
                innerwatch.Reset();
                innerwatch.Start();

                // Each returned group-day stores its new hash together with the user name and
                // today's date as SyncDate. The next call without getAllData then skips it while
                // its blocks stay the same. WebAccesSyncId is passed as Guid.Empty, and how the
                // update treats that id is up to UpdateWebAccessSync.
                _commonDataAccess.UpdateWebAccessSync(
                    connectionString,
                    resultSet.Select(
                        pair =>
                        new WebAccessSync
                        {
                            CompanyId = pair.jobgroup.CompanyId,
                            LinkType = WebAccessSyncLinkType.Jobgroup,
                            LinkId = pair.jobgroup.JobgroupId,
                            WorkDate = pair.workDate,
                            Username = GetSessionUserName(),
                            CompareHash = pair.HashCode,
                            WebAccesSyncId = Guid.Empty,
                            SyncDate = DateTime.Today
                        }).ToList());

                // The sync records are written before the return array is built below.
                innerwatch.Stop();
                Console.WriteLine(string.Format("Time-DbUpdate: {0}", innerwatch.Elapsed));

                // Return the results WITHOUT hashcode

                innerwatch.Reset();
                // Times only the conversion into JobgroupTime objects.
                innerwatch.Start();

                // The hash is used only for the sync check and is left out of the returned
                // contract. GetTimeBlocksWithCount enumerates the deferred block sequences once
                // more.
                var returnValue = resultSet.AsParallel().Select(pair => new JobgroupTime
                    {
                        CompanyId = pair.jobgroup.CompanyId,
                        JobgroupId = pair.jobgroup.JobgroupId,
                        Workdate = pair.workDate,
                        TimeBlocks = WorkingTimeHelper.GetTimeBlocksWithCount(pair.TimeBlocks, pair.OccupiedTimeBlocks)
                    }).ToArray();

                // This timing includes the rerun block scans of the merge step.
                innerwatch.Stop();
                Console.WriteLine(string.Format("Time-ReturnValue: {0}", innerwatch.Elapsed));

                // Stops the outer timer after every stage, the database update included.
                watch.Stop();
                Console.WriteLine(string.Format("Time-All: {0}", watch.Elapsed));

                // Because of AsParallel, the order of the array is not guaranteed to follow days
                // or jobgroups.
                return returnValue;
            }
            catch (Exception ex)
            {
                // The message goes to the log and to the console; the inner exception is printed
                // only if one exists.
                Log.Error(m => m(ex.Message), ex);
                Console.WriteLine(ex.Message);
                if (ex.InnerException != null) Console.WriteLine(ex.InnerException);
                // Any failure in the pipeline, such as a resource without exactly one matching
                // working time model, reaches the client only as this generic fault.
                throw new FaultException("Beim Abrufen der freien Zeitblöcke ist ein Fehler aufgetreten.");
            }
        }

        /// <summary>
        /// Finds the stored sync record for one company, jobgroup and day; the day is compared by
        /// date only. It does not check link type or user, so it relies on the caller having loaded
        /// only jobgroup records of the current user. It returns null when none exists, and
        /// SingleOrDefault throws if two records match.
        /// </summary>
        internal static WebAccessSync FilterWebAccess(IEnumerable<WebAccessSync> webAccessSync, int companyId, int jobgroupId, DateTime workDate)
        {
            // An empty list is allowed and gives null; only a null list throws.
            if (webAccessSync == null) throw new ArgumentNullException("webAccessSync");
            return webAccessSync
                .Where(x => x.CompanyId == companyId)
                .Where(x => x.LinkId == jobgroupId)
                .Where(x => x.WorkDate == workDate.Date)
                .SingleOrDefault();
        }

        /// <summary>
        /// Returns the lazy set of missing times for the company that apply to this resource,
        /// either because the ids match or because the entry's type is AllRessources.
        /// </summary>
        internal static IEnumerable<MissingTime> GetMissingTimes(
            IEnumerable<MissingTimeLink> missingTimes,
            WorkRessourceLink workRessource){
            if (missingTimes == null) throw new ArgumentNullException("missingTimes");
            if (workRessource == null) throw new ArgumentNullException("workRessource");

            // For example, a company-wide entry with type AllRessources and another RessourceId
            // still clears time for every resource of that company.
            return missingTimes.Where(
                missingTime =>
                missingTime.CompanyId == workRessource.CompanyId
                && (
                    missingTime.RessourceId == workRessource.RessourceId
                    || missingTime.MissingTimeType == MissingTimeType.AllRessources));
        }

        /// <summary>
        /// Returns the lazy subset of working times for one resource, matched on both company and
        /// resource id; it is used for differing times and for planned times.
        /// </summary>
        internal IEnumerable<WorkingTime> GetWorkingTimesFromSource(
            IEnumerable<WorkingTimeLink> workingTimeSources,
            WorkRessourceLink workRessource)
        {
            if (workingTimeSources == null) throw new ArgumentNullException("workingTimeSources");
            if (workRessource == null) throw new ArgumentNullException("workRessource");

            return
                workingTimeSources.Where(workingTime => workingTime.CompanyId == workRessource.CompanyId).Where(
                    workingTime => workingTime.RessourceId == workRessource.RessourceId);
        }

        /// <summary>
        /// Picks the resource's working time model by company and model id.
        /// </summary>
        internal WorkingTimeModel GetWorkingTimeModel(
            IEnumerable<WorkingTimeModelLink> workingTimeModels,
            WorkRessourceLink workRessource)
        {
            if (workingTimeModels == null) throw new ArgumentNullException("workingTimeModels");
            if (workRessource == null) throw new ArgumentNullException("workRessource");

            // Single throws when no model or more than one model matches, which aborts the whole
            // GetJobgroupTimes call.
            return
                workingTimeModels.Where(workingTimeModel => workingTimeModel.CompanyId == workRessource.CompanyId).Single(
                    workingTimeModel =>
                    workingTimeModel.WorkingTimeModelId == workRessource.WorkingTimeModelId);
        }

        /// <summary>
        /// Gives the working times of one resource on one day. Differing times dated on that day
        /// win outright; otherwise the model's entries for the matching week of the cycle and
        /// weekday are used. No entry gives an empty list.
        /// </summary>
        internal IEnumerable<WorkingTime> GetWorkingTimes(WorkingTimeModel workingTimeModel, IEnumerable<WorkingTime> differingWorkingTimes, DateTime day)
        {
            if (workingTimeModel == null) throw new ArgumentNullException("workingTimeModel");
            if (differingWorkingTimes == null) throw new ArgumentNullException("differingWorkingTimes");

            // Picks which week of a repeating multi-week model applies; a model without weeks
            // makes Count zero, and the modulo then divides by zero.
            int week2Consider = GetWeekBySpecialCalculation(day, workingTimeModel.WeeksOfWorkingTimeModel.Count());

            // Compared by date only, so the time of day of the requested day does not matter.
            var definedWorkTimes = differingWorkingTimes.Where(element => element.From.Date == day.Date).ToList();

            if (definedWorkTimes.Any())
            {
                // Model times are not merged in: any differing entry on the day replaces the whole
                // model day.
                return definedWorkTimes;
            }

            // FirstOrDefault takes only the first matching weekday entry if the week has several
            // entries for that weekday.
            var workingTimesOnRequestedWeekDay = workingTimeModel.WeeksOfWorkingTimeModel
                .Where(element => element.Week == week2Consider)
                .SelectMany(element => element.DailyWorkingTimes)
                .Where(worktimesOfTheDay => worktimesOfTheDay.DayOfWeek == day.DayOfWeek)
                .Select(element => element.WorkingTimes)
                .FirstOrDefault();

            if (workingTimesOnRequestedWeekDay == null)
                return new List<WorkingTime>();

            // The stored From is moved onto the requested day by keeping only its time of day. For
            // example, a model From at 08:00 on any stored date becomes 08:00 on the requested
            // day; To is copied as stored.
            return
                workingTimesOnRequestedWeekDay.Select(
                    workingTime => new WorkingTime { From = day.Date.Add(workingTime.From.TimeOfDay), To = workingTime.To });
        }

        /// <summary>
        /// Counts whole weeks since a fixed reference day and wraps them onto the model's weeks.
        /// Example: a day 15 days after the reference gives 15 / 7 = 2.14, floored to 2, and with a
        /// two-week model 2 % 2 = 0, so week 0 applies.
        /// </summary>
        internal int GetWeekBySpecialCalculation(DateTime dayToCalculateTo, int workingTimeModelWeeks)
        {
            return (int)Math.Floor((dayToCalculateTo - new DateTime(1969, 12, 28)).TotalDays / 7) % workingTimeModelWeeks;
        }

        /// <summary>
        /// Lists the days of the range through DateTimeRangeEnumerator; equal dates are allowed.
        /// </summary>
        internal IEnumerable<DateTime> GetDays(DateTime dateFrom, DateTime dateTo)
        {
            // Only the date parts are compared, so a later time on the same day does not count as
            // reversed.
            if (dateFrom.Date > dateTo.Date)
            {
                throw new ArgumentException("Parameter muss mindestens das Datum des Parameters dateFrom sein (oder danach)!", "dateTo");
            }

            // Materialized so that callers can enumerate the days several times without rerunning
            // the enumerator.
            return new DateTimeRangeEnumerator(dateFrom, dateTo).Cast<DateTime>().ToList();
        }

        /// <summary>
        /// A group-day is sent when no sync record exists or the stored hash differs. Example: a
        /// day with no blocks hashes to an empty string, so a stored empty hash means nothing is
        /// sent again.
        /// </summary>
        internal static bool NeedsTransfer(WebAccessSync webAccessSync, string hashCode)
        {
            // A null hash throws instead of being treated as different.
            if (hashCode == null) throw new ArgumentNullException("hashCode");
            return webAccessSync == null || webAccessSync.CompareHash != hashCode;
        }

        /// <summary>
        /// Builds a Base64 MD5 hash over the free blocks followed by the occupied blocks, each
        /// sorted by TimeFrom. Two null or empty inputs give an empty string instead of a hash.
        /// </summary>
        internal static string GetTimeBlocksHashCode(IEnumerable<TimeBlockBase> freeTimeBlocks = null, IEnumerable<TimeBlockBase> occupiedTimeBlocks = null)
        {
            // handle null's

            if (freeTimeBlocks == null) freeTimeBlocks = new List<TimeBlockBase>();
            if (occupiedTimeBlocks == null) occupiedTimeBlocks = new List<TimeBlockBase>();

            // Existing List instances are reused; other sequences are enumerated once here, which
            // runs any deferred query behind them.
            var freeTimeBlocksColl = freeTimeBlocks as List<TimeBlockBase> ?? freeTimeBlocks.ToList();
            var occupiedTimeBlocksColl = occupiedTimeBlocks as List<TimeBlockBase> ?? occupiedTimeBlocks.ToList();

            // Handle nulls again, if param was an empty list... means both are null

            if (!freeTimeBlocksColl.Any() && !occupiedTimeBlocksColl.Any()) return string.Empty;

            // Clone list, because pass by "ref" would modify the original object

            var occupiedBlocks = CreateListClone(occupiedTimeBlocksColl);

            // Separate time blocks with a 1-day-marker, so different structured timeblocks can be hashed differently
            // e.g. a empty and occupied solution without separating marker would produce the same hash, which is wrong,
            // because timeblocks with different structures should have different hash values!

            if (occupiedBlocks.Any())
            {
                // Without the marker, one free block with no occupied blocks and the same block
                // only occupied would serialize to the same bytes. With it, the occupied part
                // starts with a block at DateTime.MinValue plus one day, which stays first after
                // sorting by TimeFrom.
                AddMarkerToList(occupiedBlocks, 1);
            }

            // The free blocks come first and then the occupied blocks, so the same set of blocks
            // hashes differently depending on the list it is in.
            return Convert.ToBase64String(
                GetHashCode
                    (
                        new List<TimeBlockBase>()
                            .Concat(freeTimeBlocksColl.OrderBy(x => x.TimeFrom))
                            .Concat(occupiedBlocks.OrderBy(x => x.TimeFrom))
                    ));
        }

        /// <summary>
        /// Serializes each block in turn into one memory stream and hashes all of the bytes. MD5
        /// gives 16 bytes, which Base64 turns into a 24-character string.
        /// </summary>
        private static byte[] GetHashCode(IEnumerable<TimeBlockBase> timeBlocks)
        {
            // The serializer is built for TimeBlockBase, so a block of a derived type that the
            // serializer does not know makes WriteObject throw.
            var ser = new DataContractSerializer(typeof(TimeBlockBase));
            using (var stream = new MemoryStream())
            {
                // Order matters: the same blocks in another order give a different hash, which is
                // why the caller sorts first.
                foreach (var timeBlock in timeBlocks)
                {
                    ser.WriteObject(stream, timeBlock);
                }

                // The MD5 instance is not disposed here; only the stream is.
                return MD5.Create().ComputeHash(stream.ToArray());
            }
        }

        /// <summary>
        /// ToList returns a new list that holds the same block objects, so inserting the marker
        /// leaves the caller's list unchanged.
        /// </summary>
        private static List<TimeBlockBase> CreateListClone(List<TimeBlockBase> timeBlocks)
        {
            return timeBlocks.ToList();
        }

        /// <summary>
        /// The marker's From and To are both DateTime.MinValue plus markerId days, so different ids
        /// give different markers.
        /// </summary>
        private static void AddMarkerToList(List<TimeBlockBase> timeBlocks, int markerId)
        {
            var dateTimeMarker = new TimeBlockBase { TimeFrom = DateTime.MinValue.AddDays(markerId), TimeTo = DateTime.MinValue.AddDays(markerId) };
            // Inserted at index 0, although the caller sorts the list again by TimeFrom before
            // hashing.
            timeBlocks.Insert(0, dateTimeMarker);
        }

        #endregion

        #region private Methods

        /// <summary>
        /// Reads the WCF caller identity; it is called again for each sync record and for the demo
        /// check.
        /// </summary>
        private static string GetSessionUserName()
        {
            // Requires an active security context, which WCF provides only for calls made inside a
            // service operation.
            return ServiceSecurityContext.Current.PrimaryIdentity.Name;
        }

        /// <summary>
        /// Looks up the ServerConnectionString web app setting, using the calling assembly's path
        /// to locate the configuration.
        /// </summary>
        private string GetVcsSqlConnectionString()
        {
            // GetCallingAssembly is the assembly that holds the method calling this one.
            var locationCurrentAssembly = Assembly.GetCallingAssembly().Location;
            var connectionString = _configFileIo.GetWebAppSetting(new AppConfigInfo { AssemblyPath = locationCurrentAssembly, Key = "ServerConnectionString" });
            
            // A missing, empty or whitespace value stops the operation here; the public operations
            // catch this and return their generic fault.
            if (String.IsNullOrWhiteSpace(connectionString))
            {
                throw new Exception("In der Web.Config steht kein VCS-Connection-String");
            }

            // Returned as read, without checking its format or whether the database can be
            // reached.
            return connectionString;
        } 

        #endregion
    }
}

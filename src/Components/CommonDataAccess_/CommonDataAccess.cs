/*
 * Reads companies, jobgroups, ressources, working time models and time entries from PostgreSQL and
 * upserts sync hashes, each call on its own connection. Every read goes through Read, which runs
 * one parameterised query and turns each row into a data contract with the map registered in
 * DataContractMapper, so Mappings.InitializeMappings() must have run first. The date-bounded
 * queries take their bounds from DayRange as whole days. GetWorkingTimeModels regroups its flat
 * rows into models, weeks and days in memory.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Npgsql;
using SYRATO.Jps2Access.Contracts.DataContracts;
using SYRATO.Jps2Access.Mappings.DataContractMappings;

namespace SYRATO.Jps2Access.Components.CommonDataAccess_
{
    /// <summary>
    /// The data access on PostgreSQL (schema: Schema.sql); each row becomes a data contract through
    /// <see cref="DataContractMapper"/>. The time queries take what touches the days from dateFrom to dateTo.
    /// </summary>
    public class CommonDataAccess : ICommonDataAccess
    {
        /// <summary>
        /// The select list shared by both ressource queries; it needs the ressource table aliased
        /// as r, and its names are the columns the WorkRessourceLink map reads.
        /// </summary>
        private const string RessourceColumns = "r.company_id, r.ressource_id, r.working_time_model_id, r.available_since, r.available_until";

        public IEnumerable<Company> GetActiveCompanies(string connectionString)
        {
            return Read(connectionString, "SELECT company_id, description FROM company WHERE active ORDER BY company_id", DataContractMapper.Map<Company>);
        }

        /// <summary>
        /// A jobgroup is returned only when both it and its company are active; the inner join also
        /// drops jobgroups without a company row.
        /// </summary>
        public IEnumerable<Jobgroup> GetActiveJobgroups(string connectionString)
        {
            return Read(connectionString,
                "SELECT j.company_id, j.jobgroup_id, j.description FROM jobgroup j JOIN company c ON c.company_id = j.company_id " +
                "WHERE j.active AND c.active ORDER BY j.company_id, j.jobgroup_id",
                DataContractMapper.Map<Jobgroup>);
        }

        /// <summary>
        /// Every ressource linked to the jobgroup, with no check of any active flag; jobgroup must
        /// not be null, as its ids are read before the query runs.
        /// </summary>
        public IEnumerable<WorkRessourceLink> GetJobgroupRessources(string connectionString, Jobgroup jobgroup)
        {
            return Read(connectionString,
                "SELECT " + RessourceColumns + " FROM ressource r JOIN jobgroup_ressource jr " +
                "ON jr.company_id = r.company_id AND jr.ressource_id = r.ressource_id " +
                "WHERE jr.company_id = @companyId AND jr.jobgroup_id = @jobgroupId",
                DataContractMapper.Map<WorkRessourceLink>,
                new NpgsqlParameter("companyId", jobgroup.CompanyId), new NpgsqlParameter("jobgroupId", jobgroup.JobgroupId));
        }

        public IEnumerable<WorkRessourceLink> GetActiveRessources(string connectionString)
        {
            return Read(connectionString, "SELECT " + RessourceColumns + " FROM ressource r WHERE r.active", DataContractMapper.Map<WorkRessourceLink>);
        }

        /// <summary>
        /// A model has the weeks 0 to its highest week number that holds a working time.
        /// </summary>
        public IEnumerable<WorkingTimeModelLink> GetWorkingTimeModels(string connectionString)
        {
            // Each joined row is mapped four times, keeping only what the regrouping needs; adding
            // time_from to the first day of year 1 turns a time of day into a timestamp that the
            // WorkingTime map reads as DateTime. A model with no time rows is dropped by the inner
            // join.
            var rows = Read(connectionString,
                "SELECT m.company_id, m.working_time_model_id, t.week, t.day_of_week, DATE '0001-01-01' + t.time_from AS time_from, t.duration " +
                "FROM working_time_model m JOIN working_time_model_time t " +
                "ON t.company_id = m.company_id AND t.working_time_model_id = m.working_time_model_id",
                r => new
                {
                    Model = DataContractMapper.Map<WorkingTimeModelLink>(r),
                    DataContractMapper.Map<WorkingTimeModelWeek>(r).Week,
                    DataContractMapper.Map<DailyWorkingTime>(r).DayOfWeek,
                    WorkingTime = DataContractMapper.Map<WorkingTime>(r)
                });

            // Weeks run from 0 to the highest week found, so a model with times only in week 1
            // gets weeks 0 and 1, with week 0 empty. A day appears only if it has a time, and days
            // and times keep the order the rows came in, which the query does not fix.
            return rows.GroupBy(row => new { row.Model.CompanyId, row.Model.WorkingTimeModelId })
                .Select(model => new WorkingTimeModelLink
                {
                    CompanyId = model.Key.CompanyId,
                    WorkingTimeModelId = model.Key.WorkingTimeModelId,
                    WeeksOfWorkingTimeModel = Enumerable.Range(0, model.Max(row => row.Week) + 1)
                        .Select(week => new WorkingTimeModelWeek
                        {
                            Week = week,
                            DailyWorkingTimes = model.Where(row => row.Week == week)
                                .GroupBy(row => row.DayOfWeek)
                                .Select(day => new DailyWorkingTime { DayOfWeek = day.Key, WorkingTimes = day.Select(row => row.WorkingTime).ToList() })
                                .ToList()
                        }).ToList()
                }).ToList();
        }

        /// <summary>
        /// A whole-day entry counts until midnight after the day it starts on, whatever its
        /// duration; any other entry ends at time_from plus duration. With both dates Monday, an
        /// entry from Sunday 23:00 lasting 2 hours is taken. A Sunday whole-day entry ends exactly
        /// at Monday 00:00, and an entry starting Tuesday 00:00 starts at the bound, so neither is
        /// taken, since both comparisons are strict.
        /// </summary>
        public IEnumerable<MissingTimeLink> GetMissingTimes(string connectionString, DateTime dateFrom, DateTime dateTo)
        {
            return Read(connectionString,
                "SELECT company_id, ressource_id, missing_time_type, time_from, duration, whole_day FROM missing_time " +
                "WHERE date_trunc('day', time_from) < @dateTo " +
                "AND CASE WHEN whole_day THEN date_trunc('day', time_from) + INTERVAL '1 day' ELSE time_from + duration END > @dateFrom",
                DataContractMapper.Map<MissingTimeLink>, DayRange(dateFrom, dateTo));
        }

        public IEnumerable<WorkingTimeLink> GetDifferingWorkingTimes(string connectionString, DateTime dateFrom, DateTime dateTo)
        {
            return ReadWorkingTimes(connectionString, "differing_working_time", dateFrom, dateTo);
        }

        public IEnumerable<WorkingTimeLink> GetPlannedWorkTimes(string connectionString, DateTime dateFrom, DateTime dateTo)
        {
            return ReadWorkingTimes(connectionString, "planned_work_time", dateFrom, dateTo);
        }

        /// <summary>
        /// Here work_date itself must lie from midnight of DateFrom up to, not including, midnight
        /// after DateTo; the link type goes in as its int value, the same form UpdateWebAccessSync
        /// stores.
        /// </summary>
        public IEnumerable<WebAccessSync> GetWebAccessSync(GetWebAccessSyncParams parameters)
        {
            return Read(parameters.ConnectionString,
                "SELECT * FROM web_access_sync WHERE username = @username AND link_type = @linkType " +
                "AND work_date >= @dateFrom AND work_date < @dateTo",
                DataContractMapper.Map<WebAccessSync>,
                new[] { new NpgsqlParameter("username", parameters.Username), new NpgsqlParameter("linkType", (int)parameters.LinkType) }
                    .Concat(DayRange(parameters.DateFrom, parameters.DateTo)).ToArray());
        }

        /// <summary>
        /// Stores each hash in place of the one stored for the same company, link type, link id, work date and user.
        /// </summary>
        public void UpdateWebAccessSync(string connectionString, IEnumerable<WebAccessSync> webAccessSyncs)
        {
            // All rows share one connection and one transaction, and the commit comes only after
            // every row is written. If any row throws, the transaction is disposed uncommitted and
            // rolled back, so none of the rows is stored. An empty sequence commits an empty
            // transaction.
            using (var connection = new NpgsqlConnection(connectionString))
            {
                connection.Open();
                using (var transaction = connection.BeginTransaction())
                {
                    foreach (var sync in webAccessSyncs)
                    {
                        // ON CONFLICT needs a unique constraint on exactly these five columns. On
                        // a conflict only compare_hash and sync_date change, so the stored id
                        // stays. When two items in one call share a key, the later one's values
                        // win.
                        using (var command = new NpgsqlCommand(
                            "INSERT INTO web_access_sync (web_access_sync_id, company_id, link_type, link_id, work_date, username, compare_hash, sync_date) " +
                            "VALUES (@id, @companyId, @linkType, @linkId, @workDate, @username, @compareHash, @syncDate) " +
                            "ON CONFLICT (company_id, link_type, link_id, work_date, username) " +
                            "DO UPDATE SET compare_hash = EXCLUDED.compare_hash, sync_date = EXCLUDED.sync_date", connection, transaction))
                        {
                            command.Parameters.AddWithValue("id", sync.WebAccesSyncId == Guid.Empty ? Guid.NewGuid() : sync.WebAccesSyncId);
                            command.Parameters.AddWithValue("companyId", sync.CompanyId);
                            command.Parameters.AddWithValue("linkType", (int)sync.LinkType);
                            command.Parameters.AddWithValue("linkId", sync.LinkId);
                            command.Parameters.AddWithValue("workDate", NpgsqlTypes.NpgsqlDbType.Date, sync.WorkDate.Date);
                            command.Parameters.AddWithValue("username", sync.Username);
                            command.Parameters.AddWithValue("compareHash", sync.CompareHash);
                            command.Parameters.AddWithValue("syncDate", NpgsqlTypes.NpgsqlDbType.Date, sync.SyncDate.Date);
                            command.ExecuteNonQuery();
                        }
                    }

                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// The table name is pasted into the SQL, so only the two fixed names passed above reach
        /// it. A 1-hour entry from Sunday 22:00 ends at 23:00 and is not taken for Monday; one from
        /// Monday 23:30 is taken.
        /// </summary>
        private static List<WorkingTimeLink> ReadWorkingTimes(string connectionString, string table, DateTime dateFrom, DateTime dateTo)
        {
            return Read(connectionString,
                "SELECT company_id, ressource_id, time_from, duration FROM " + table +
                " WHERE time_from < @dateTo AND time_from + duration > @dateFrom",
                DataContractMapper.Map<WorkingTimeLink>, DayRange(dateFrom, dateTo));
        }

        /// <summary>From midnight of dateFrom to midnight after dateTo.</summary>
        private static NpgsqlParameter[] DayRange(DateTime dateFrom, DateTime dateTo)
        {
            // Any time of day is dropped and dateTo moves to the midnight after it, so the whole
            // last day is included. For example, with both dates Monday 14:00 the range is Monday
            // 00:00 to Tuesday 00:00.
            return new[] { new NpgsqlParameter("dateFrom", dateFrom.Date), new NpgsqlParameter("dateTo", dateTo.Date.AddDays(1)) };
        }

        /// <summary>
        /// Each row is mapped while the reader is on it and collected before the connection closes.
        /// A query with no rows gives an empty list. A map that throws ends the read, and the
        /// reader, command and connection are disposed.
        /// </summary>
        private static List<T> Read<T>(string connectionString, string sql, Func<IDataRecord, T> map, params NpgsqlParameter[] parameters)
        {
            using (var connection = new NpgsqlConnection(connectionString))
            using (var command = new NpgsqlCommand(sql, connection))
            {
                command.Parameters.AddRange(parameters);
                connection.Open();
                using (var reader = command.ExecuteReader())
                {
                    var result = new List<T>();
                    while (reader.Read())
                    {
                        result.Add(map(reader));
                    }

                    return result;
                }
            }
        }
    }
}

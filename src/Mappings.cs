/*
 * Registers one map per data contract with DataContractMapper; each map reads a row's columns by
 * name through Get. Calling this again replaces every map with an equal one, so tests and the
 * service can both call it. A query must select the columns a map names, under those names, and
 * may select more.
 */
using System;
using System.Data;
using SYRATO.Jps2Access.Contracts.DataContracts;
using SYRATO.Jps2Access.Contracts.SharedContracts;
using SYRATO.Jps2Access.Mappings.DataContractMappings;

namespace SYRATO.Jps2Access.Executables.Server
{
    /// <summary>
    /// Sets up how a database row becomes each data contract (<see cref="DataContractMapper"/>);
    /// calling it again sets the same maps again.
    /// </summary>
    public static class Mappings
    {
        public static void InitializeMappings()
        {
            DataContractMapper.Register(r => new Company { CompanyId = Get<int>(r, "company_id"), Description = Get<string>(r, "description") });
            DataContractMapper.Register(r => new Jobgroup { CompanyId = Get<int>(r, "company_id"), JobgroupId = Get<int>(r, "jobgroup_id"), Description = Get<string>(r, "description") });
            DataContractMapper.Register(r => new WorkRessourceLink
            {
                CompanyId = Get<int>(r, "company_id"),
                RessourceId = Get<int>(r, "ressource_id"),
                WorkingTimeModelId = Get<int>(r, "working_time_model_id"),
                AvailableSince = Get<DateTime>(r, "available_since"),
                AvailableUntil = Get<DateTime?>(r, "available_until")
            });
            DataContractMapper.Register(r => new WorkingTime { From = Get<DateTime>(r, "time_from"), To = Get<TimeSpan>(r, "duration") });
            DataContractMapper.Register(r => new WorkingTimeLink
            {
                CompanyId = Get<int>(r, "company_id"),
                RessourceId = Get<int>(r, "ressource_id"),
                From = Get<DateTime>(r, "time_from"),
                To = Get<TimeSpan>(r, "duration")
            });
            DataContractMapper.Register(r => new MissingTimeLink
            {
                CompanyId = Get<int>(r, "company_id"),
                RessourceId = Get<int?>(r, "ressource_id") ?? 0,
                MissingTimeType = (MissingTimeType)Get<int>(r, "missing_time_type"),
                From = Get<DateTime>(r, "time_from"),
                To = Get<TimeSpan>(r, "duration"),
                WholeDay = Get<bool>(r, "whole_day")
            });
            DataContractMapper.Register(r => new WorkingTimeModelLink { CompanyId = Get<int>(r, "company_id"), WorkingTimeModelId = Get<int>(r, "working_time_model_id") });
            DataContractMapper.Register(r => new WorkingTimeModelWeek { Week = Get<int>(r, "week") });
            // The number is cast to System.DayOfWeek, where 0 is Sunday and 1 is Monday.
            DataContractMapper.Register(r => new DailyWorkingTime { DayOfWeek = (DayOfWeek)Get<int>(r, "day_of_week") });
            DataContractMapper.Register(r => new WebAccessSync
            {
                WebAccesSyncId = Get<Guid>(r, "web_access_sync_id"),
                CompanyId = Get<int>(r, "company_id"),
                LinkType = (WebAccessSyncLinkType)Get<int>(r, "link_type"),
                LinkId = Get<int>(r, "link_id"),
                WorkDate = Get<DateTime>(r, "work_date"),
                Username = Get<string>(r, "username"),
                CompareHash = Get<string>(r, "compare_hash"),
                SyncDate = Get<DateTime>(r, "sync_date")
            });
        }

        /// <summary>
        /// A NULL column gives default(T): 0 for int, false for bool, and null for string and
        /// DateTime?. Any other value is unboxed, which needs the provider's type to be exactly T
        /// or T's non-nullable base. An integer column read as int works, but a bigint column read
        /// as int throws InvalidCastException.
        /// </summary>
        private static T Get<T>(IDataRecord record, string column)
        {
            var value = record[column];
            return value is DBNull ? default(T) : (T)value;
        }
    }
}

/*
 * The data operations behind the service. Each takes the connection string it opens, and in
 * CommonDataAccess every read returns a list built before its connection closes.
 * UpdateWebAccessSync is the only one that writes. The three time reads take dateFrom and dateTo
 * as whole days, both included, and return what overlaps them.
 */
using System;
using System.Collections.Generic;
using SYRATO.Jps2Access.Contracts.DataContracts;

namespace SYRATO.Jps2Access.Components.CommonDataAccess_
{
    /// <summary>
    /// Reads and writes the service's data; every method returns what it read as a finished list.
    /// </summary>
    public interface ICommonDataAccess
    {
        IEnumerable<Company> GetActiveCompanies(string connectionString);

        IEnumerable<Jobgroup> GetActiveJobgroups(string connectionString);

        IEnumerable<WorkRessourceLink> GetJobgroupRessources(string connectionString, Jobgroup jobgroup);

        IEnumerable<WorkRessourceLink> GetActiveRessources(string connectionString);

        IEnumerable<WorkingTimeModelLink> GetWorkingTimeModels(string connectionString);

        IEnumerable<MissingTimeLink> GetMissingTimes(string connectionString, DateTime dateFrom, DateTime dateTo);

        IEnumerable<WorkingTimeLink> GetDifferingWorkingTimes(string connectionString, DateTime dateFrom, DateTime dateTo);

        IEnumerable<WorkingTimeLink> GetPlannedWorkTimes(string connectionString, DateTime dateFrom, DateTime dateTo);

        IEnumerable<WebAccessSync> GetWebAccessSync(GetWebAccessSyncParams parameters);

        void UpdateWebAccessSync(string connectionString, IEnumerable<WebAccessSync> webAccessSyncs);
    }
}

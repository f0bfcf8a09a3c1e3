/*
 * The WCF contract served at the host's endpoint: companies, jobgroups and jobgroup times for a
 * date range, each returned as an array.
 */
using System;
using System.ServiceModel;
using SYRATO.Jps2Access.Contracts.DataContracts;

namespace SYRATO.Jps2Access.Contracts.OperationContracts
{
    [ServiceContract]
    public interface IDataAccess
    {
        [OperationContract]
        Company[] GetCompanies();

        [OperationContract]
        Jobgroup[] GetJobgroups();

        [OperationContract]
        JobgroupTime[] GetJobgroupTimes(DateTime dateFrom, DateTime dateTo, bool getAllData);
    }
}

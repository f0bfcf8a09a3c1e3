using System;
using SYRATO.Jps2Access.Contracts.SharedContracts;

namespace SYRATO.Jps2Access.Components.CommonDataAccess_
{
    /// <summary>Which stored hashes to read: those of one user and link type for the days from DateFrom to DateTo.</summary>
    public class GetWebAccessSyncParams
    {
        public GetWebAccessSyncParams(string connectionString, DateTime dateFrom, DateTime dateTo, WebAccessSyncLinkType linkType, string username)
        {
            ConnectionString = connectionString;
            DateFrom = dateFrom;
            DateTo = dateTo;
            LinkType = linkType;
            Username = username;
        }

        public string ConnectionString { get; private set; }
        public DateTime DateFrom { get; private set; }
        public DateTime DateTo { get; private set; }
        public WebAccessSyncLinkType LinkType { get; private set; }
        public string Username { get; private set; }
    }
}

/*
 * Data contracts that WCF's DataContractSerializer carries between service and client: companies,
 * job groups and their time blocks, working and missing times of resources, working-time models
 * built from weeks of daily times, and per-user sync hashes. Only properties marked [DataMember]
 * are serialized, and a derived contract sends its base contract's members as well.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SYRATO.Jps2Access.Contracts.SharedContracts;

namespace SYRATO.Jps2Access.Contracts.DataContracts
{
    [DataContract]
    public class Company
    {
        [DataMember] public int CompanyId { get; set; }
        [DataMember] public string Description { get; set; }
    }

    [DataContract]
    public class Jobgroup
    {
        [DataMember] public int CompanyId { get; set; }
        [DataMember] public int JobgroupId { get; set; }
        [DataMember] public string Description { get; set; }
    }

    [DataContract]
    public class JobgroupTime
    {
        [DataMember] public int CompanyId { get; set; }
        [DataMember] public int JobgroupId { get; set; }
        [DataMember] public DateTime Workdate { get; set; }
        /// <summary>
        /// Declared as TimeBlock[], so each element carries both the TimeBlockBase interval and the
        /// TimeBlock resource counts.
        /// </summary>
        [DataMember] public TimeBlock[] TimeBlocks { get; set; }
    }

    [DataContract]
    public class TimeBlockBase
    {
        [DataMember] public DateTime TimeFrom { get; set; }
        [DataMember] public DateTime TimeTo { get; set; }
    }

    /// <summary>
    /// Adds two resource counts to the TimeFrom/TimeTo interval inherited from TimeBlockBase, for
    /// one job group's work date.
    /// </summary>
    [DataContract]
    public class TimeBlock : TimeBlockBase
    {
        [DataMember] public int FreeRessources { get; set; }
        [DataMember] public int PlannedRessources { get; set; }
    }

    /// <summary>A working time: its start and its duration.</summary>
    [DataContract]
    public class WorkingTime
    {
        [DataMember] public DateTime From { get; set; }
        /// <summary>
        /// A TimeSpan, unlike From; for example From 08:00 with To 04:00 covers 08:00 to 12:00.
        /// </summary>
        [DataMember] public TimeSpan To { get; set; }
    }

    /// <summary>A working time of one resource (a differing working time or a planned work time).</summary>
    [DataContract]
    public class WorkingTimeLink : WorkingTime
    {
        [DataMember] public int CompanyId { get; set; }
        [DataMember] public int RessourceId { get; set; }
    }

    /// <summary>An absence: its start and its duration, or the whole day of its start.</summary>
    [DataContract]
    public class MissingTime
    {
        [DataMember] public DateTime From { get; set; }
        [DataMember] public TimeSpan To { get; set; }
        /// <summary>
        /// With WholeDay set, only the date part of From decides which day is missing.
        /// </summary>
        [DataMember] public bool WholeDay { get; set; }
    }

    [DataContract]
    public class MissingTimeLink : MissingTime
    {
        [DataMember] public int CompanyId { get; set; }
        [DataMember] public int RessourceId { get; set; }
        [DataMember] public MissingTimeType MissingTimeType { get; set; }
    }

    [DataContract]
    public class WorkRessourceLink
    {
        [DataMember] public int CompanyId { get; set; }
        [DataMember] public int RessourceId { get; set; }
        [DataMember] public int WorkingTimeModelId { get; set; }
        [DataMember] public DateTime AvailableSince { get; set; }
        /// <summary>
        /// Nullable, unlike AvailableSince, so a link may be sent without an end.
        /// </summary>
        [DataMember] public DateTime? AvailableUntil { get; set; }
    }

    [DataContract]
    public class WorkingTimeModel
    {
        /// <summary>
        /// The initializer gives a new object an empty list; DataContractSerializer does not run
        /// initializers when it deserializes, so there the value comes only from the message.
        /// </summary>
        [DataMember] public List<WorkingTimeModelWeek> WeeksOfWorkingTimeModel { get; set; } = new List<WorkingTimeModelWeek>();
    }

    [DataContract]
    public class WorkingTimeModelLink : WorkingTimeModel
    {
        [DataMember] public int CompanyId { get; set; }
        [DataMember] public int WorkingTimeModelId { get; set; }
    }

    /// <summary>One week of a working-time model; weeks are numbered from 0.</summary>
    [DataContract]
    public class WorkingTimeModelWeek
    {
        [DataMember] public int Week { get; set; }
        /// <summary>
        /// Holds the days of this week, each with its own list of times, so a model of several
        /// weeks nests three levels of lists.
        /// </summary>
        [DataMember] public List<DailyWorkingTime> DailyWorkingTimes { get; set; } = new List<DailyWorkingTime>();
    }

    /// <summary>The working times of one day of the week; only their time of day counts.</summary>
    [DataContract]
    public class DailyWorkingTime
    {
        [DataMember] public DayOfWeek DayOfWeek { get; set; }
        [DataMember] public List<WorkingTime> WorkingTimes { get; set; } = new List<WorkingTime>();
    }

    /// <summary>The hash of what a user was last sent for one link (job group) and work date.</summary>
    [DataContract]
    public class WebAccessSync
    {
        /// <summary>
        /// A Guid key for the stored row, separate from the natural key of company, link type,
        /// link, work date and user.
        /// </summary>
        [DataMember] public Guid WebAccesSyncId { get; set; }
        [DataMember] public int CompanyId { get; set; }
        [DataMember] public WebAccessSyncLinkType LinkType { get; set; }
        [DataMember] public int LinkId { get; set; }
        [DataMember] public DateTime WorkDate { get; set; }
        [DataMember] public string Username { get; set; }
        /// <summary>
        /// Compared with a fresh hash of the data for the same link and work date to decide whether
        /// the user must be sent it again.
        /// </summary>
        [DataMember] public string CompareHash { get; set; }
        [DataMember] public DateTime SyncDate { get; set; }
    }
}

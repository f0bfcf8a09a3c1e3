/*
 * These numbers are the int values stored in the database, which Mappings casts back to the enums.
 */
namespace SYRATO.Jps2Access.Contracts.SharedContracts
{
    public enum MissingTimeType
    {
        SingleRessource = 0,
        AllRessources = 1
    }

    public enum WebAccessSyncLinkType
    {
        Jobgroup = 0
    }
}

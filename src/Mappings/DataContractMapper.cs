/*
 * Keeps one map per contract type in a concurrent dictionary. Register replaces any earlier map
 * for the type, and Map looks the map up by typeof(T), throwing InvalidOperationException when
 * none was registered.
 */
using System;
using System.Collections.Concurrent;
using System.Data;

namespace SYRATO.Jps2Access.Mappings.DataContractMappings
{
    /// <summary>
    /// How a database row becomes each data contract; the maps are set by Mappings.InitializeMappings().
    /// </summary>
    public static class DataContractMapper
    {
        private static readonly ConcurrentDictionary<Type, Delegate> Maps = new ConcurrentDictionary<Type, Delegate>();

        public static void Register<T>(Func<IDataRecord, T> map)
        {
            Maps[typeof(T)] = map;
        }

        public static T Map<T>(IDataRecord record)
        {
            Delegate map;
            if (!Maps.TryGetValue(typeof(T), out map))
                throw new InvalidOperationException("Keine Zuordnung für " + typeof(T).Name + " (Mappings.InitializeMappings() aufrufen).");
            // The cast holds because Register stores each map under its own T.
            return ((Func<IDataRecord, T>)map)(record);
        }
    }
}

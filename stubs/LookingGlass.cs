// Stand-in for the LookingGlass plug-in's item stats table. Not LookingGlass: only the members
// that the plug-in fills and the start reads to show the rows.
using System;
using System.Collections.Generic;
using RoR2;

namespace LookingGlass.ItemStatsNameSpace
{
    public class ItemStatsDef
    {
        public enum ValueType { Healing, Damage, Utility, Health }

        public enum MeasurementUnits { Percentage, FlatHealing, Number }

        public List<string> descriptions = new List<string>();
        public List<ValueType> valueTypes = new List<ValueType>();
        public List<MeasurementUnits> measurementUnits = new List<MeasurementUnits>();
        public bool hasChance;
        public Func<CharacterMaster, int, List<float>> calculateValues;
        public Func<float, int, float, List<float>> calculateValuesNew;
        public Func<int, List<float>> calculateValuesFlat;
    }

    public static class ItemDefinitions
    {
        /// <summary>
        /// Stats rows by item catalog index.
        /// </summary>
        public static Dictionary<int, ItemStatsDef> allItemDefinitions = new Dictionary<int, ItemStatsDef>();
    }
}

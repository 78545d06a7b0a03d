// Stand-in for R2API, the modding library that hands the plug-in's content to the game. Not
// R2API: only the members that the plug-in calls.
using System;
using RoR2;
using UnityEngine;

namespace R2API
{
    /// <summary>
    /// Where an item shows on each character; the stand-in draws no models.
    /// </summary>
    public class ItemDisplayRuleDict { }

    public class CustomItem
    {
        public ItemDef ItemDef { get; }

        public CustomItem(ItemDef itemDef, ItemDisplayRuleDict itemDisplayRules)
        {
            ItemDef = itemDef;
        }
    }

    public static class ItemAPI
    {
        public static void Add(CustomItem item) => ItemCatalog.added.Add(item.ItemDef);
    }

    public static class ContentAddition
    {
        public static void AddBuffDef(BuffDef buffDef) => BuffCatalog.added.Add(buffDef);
    }

    public static class LanguageAPI
    {
        public static void Add(string key, string value) => Language.strings[key] = value;
    }

    public static class PrefabAPI
    {
        public static GameObject InstantiateClone(GameObject g, string nameToSet, bool registerNetwork)
        {
            GameObject clone = UnityEngine.Object.Instantiate(g);
            clone.name = nameToSet;
            return clone;
        }
    }

    public static class RecalculateStatsAPI
    {
        public delegate void StatHookEventHandler(CharacterBody sender, StatHookEventArgs args);

        public class StatHookEventArgs
        {
            public float baseRegenAdd;
            public float healthMultAdd;
            public float damageMultAdd;
            public float moveSpeedTotalMult = 1f;
        }

        public static event StatHookEventHandler GetStatCoefficients;

        /// <summary>
        /// Raised by each stat recalculation; the body's stats come from what the handlers add.
        /// </summary>
        internal static StatHookEventArgs Collect(CharacterBody body)
        {
            var args = new StatHookEventArgs();
            GetStatCoefficients?.Invoke(body, args);
            return args;
        }
    }
}

namespace R2API.Utils
{
    public enum CompatibilityLevel { EveryoneMustHaveMod }

    public enum VersionStrictness { EveryoneNeedSameModVersion }

    /// <summary>
    /// Declares who in a multiplayer game needs the plug-in; the stand-in has no multiplayer.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibility : Attribute
    {
        public NetworkCompatibility(CompatibilityLevel compatibility, VersionStrictness versionStrictness) { }
    }
}

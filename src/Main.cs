/*
 * Plugin entry point for the item pack. Awake stores the logger and detects VAPI, then binds every
 * config entry. It then loads the embedded asset bundle and initializes each item whose enable
 * flag is set. Finally it hands LookingGlass integration to LookingGlassCompat. The static config
 * entries are read again later by LookingGlassCompat callbacks, so their values are looked up live
 * rather than copied.
 */
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using System.Reflection;
using R2API.Utils;
using RoR2;
using UnityEngine;
using BepInEx.Logging;

namespace QuanoBex
{
    /// <summary>
    /// R2API is a hard dependency. VAPI and LookingGlass are soft dependencies, so the plugin loads
    /// after them when they are present and still loads without them. Network compatibility
    /// requires every player to run the same version of this mod.
    /// </summary>
    [BepInDependency("com.bepis.r2api", "5.3.0")]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]
    [BepInDependency("com.Nebby.VAPI", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency(LookingGlassCompat.GUID, BepInDependency.DependencyFlags.SoftDependency)]

    [BepInPlugin(ModGuid, ModName, ModVer)]
    public class Main : BaseUnityPlugin
    {
        // Mod data
        public const string ModGuid = "com.ixladex.phreelitemmod";
        public const string ModName = "PhreelsItemPack";
        public const string ModVer = "0.2.11";

        // Other stuff
        public bool VAPILoaded;

        // Declares config properties
        public static ConfigEntry<bool> LookingGlass_Enable { get; set; }
        /// <summary>
        /// Each entry is bound in ConfigInit. Any access before Awake reaches it would find null.
        /// </summary>
        public static ConfigEntry<bool> PirateCoin_Enable { get; set; }
        public static ConfigEntry<float> PirateCoin_PercentageHPWhiteItem { get; set; }
        public static ConfigEntry<float> PirateCoin_PercentageHPWhiteItemMultiplierAtStacks { get; set; }
        public static ConfigEntry<bool> PalmTree_Enable { get; set; }
        public static ConfigEntry<float> PalmTree_AdditionalBaseDamage { get; set; }
        public static ConfigEntry<bool> IntergamemodeChessboard_Enable { get; set; }
        public static ConfigEntry<float> IntergamemodeChessboard_InitialChancetoInflict { get; set; }
        public static ConfigEntry<float> IntergamemodeChessboard_AdditionalChancetoInflict { get; set; }
        public static ConfigEntry<float> IntergamemodeChessboard_DebuffStacks { get; set; }
        public static ConfigEntry<float> IntergamemodeChessboard_MovementSpeedReduction { get; set; }
        public static ConfigEntry<bool> DetachedStinger_Enable { get; set; }
        public static ConfigEntry<float> DetachedStinger_ChancetoInflict { get; set; }
        public static ConfigEntry<float> DetachedStinger_DealExtraDamageToVariants { get; set; }
        public static ConfigEntry<bool> EasternLantern_Enable { get; set; }
        public static ConfigEntry<float> EasternLantern_InitialRegenPerAlly { get; set; }
        public static ConfigEntry<float> EasternLantern_AdditionalRegenPerAlly { get; set; }

        // Setup Config values
        public void ConfigInit()
        {
            // Pirate Coin
            PirateCoin_Enable = Config.Bind("Tier2 - Pirate Coin", "Enable item", true, "Allow the user to find this item in runs.");
            // This is a fraction and is not divided by 100, unlike the other percentage settings.
            // The stack multiplier compounds per extra stack.
            PirateCoin_PercentageHPWhiteItem = Config.Bind("Tier2 - Pirate Coin", "Additional base HP for each Common item", 0.015f, "Percentage increase per Common item of base max health");
            PirateCoin_PercentageHPWhiteItemMultiplierAtStacks = Config.Bind("Tier2 - Pirate Coin", "Stack multiplier", 1.2f, "Each additional stack multiplies the HP increase by this amount");

            // Palm Tree
            PalmTree_Enable = Config.Bind("Tier3 - Palm Tree", "Enable item", true, "Allow the user to find this item in runs.");
            PalmTree_AdditionalBaseDamage = Config.Bind("Tier3 - Palm Tree", "Additional damage", 1f, "Additional base damage % per enemy kill");

            // Intergamemode Chessboard
            IntergamemodeChessboard_Enable = Config.Bind("Tier3 - Devastator Chessboard", "Enable item", true, "Allow the user to find this item in runs.");
            // These combine as initial + additional × (stacks − 1), in percent.
            IntergamemodeChessboard_InitialChancetoInflict = Config.Bind("Tier3 - Devastator Chessboard", "Initial inflict chance", 20f, "Chance to devastate on hit");
            IntergamemodeChessboard_AdditionalChancetoInflict = Config.Bind("Tier3 - Devastator Chessboard", "Additional inflict chance", 20f, "Chance to devastate on hit");
            IntergamemodeChessboard_DebuffStacks = Config.Bind("Tier3 - Devastator Chessboard", "Existing debuff stacks", 10f, "Additional debuff stacks per item stack");
            // This is a fraction between 0 and 1, and the LookingGlass display clamps it to that
            // range.
            IntergamemodeChessboard_MovementSpeedReduction = Config.Bind("Tier3 - Devastator Chessboard", "Movement speed reduction", 0.8f, "Movement speed reduction in decimal");

            // Detached Stinger
            DetachedStinger_Enable = Config.Bind("Tier1 - Detached Stinger", "Enable item", true, "Allow the user to find this item in runs.");
            DetachedStinger_ChancetoInflict = Config.Bind("Tier1 - Detached Stinger", "Chance to inflict poison", 9f, "Chance to inflict Poison");
            DetachedStinger_DealExtraDamageToVariants = Config.Bind("Tier1 - Detached Stinger", "Extra Damage against variants", 10f, "Deal extra damage to variants");

            // Eastern Lantern
            EasternLantern_Enable = Config.Bind("Tier2 - Eastern Lantern", "Enable item", true, "Allow the user to find this item in runs.");
            EasternLantern_InitialRegenPerAlly = Config.Bind("Tier2 - Eastern Lantern", "Initial regen per ally", 2f, "Initial regen per ally in your team");
            EasternLantern_AdditionalRegenPerAlly = Config.Bind("Tier2 - Eastern Lantern", "Additional regen per ally", 1.5f, "Additional regen per ally in your team");

            // This is only checked together with the install test at the end of Awake.
            LookingGlass_Enable = Config.Bind("Mod Compatability: LookingGlass", "Enable Compatability Patches?", true, "Add item stats to LookingGlass (if installed)?");
        }

        public static AssetBundle MainAssets;

        internal static ManualLogSource Log;

        public void Awake()
        {
            // Assigned first so that anything that logs during initialization has a logger.
            Log = Logger;

            // Init config first because configurize stuff is ran inside item files
            VAPILoaded = Chainloader.PluginInfos.ContainsKey("com.Nebby.VAPI");
            ConfigInit();

            // Load assets in
            using (var assetStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("QuanoBex.phreelcontentpack"))
            {
                // The resource name must match the embedded bundle's manifest name. The using
                // block disposes the stream after loading.
                MainAssets = AssetBundle.LoadFromStream(assetStream);
            }

            if (DetachedStinger_Enable.Value)
            {
                // Use the VAPI variant only when VAPI is loaded
                if (VAPILoaded)
                {
                    Items.T1.DetachedStinger.InitiateWithVAPIEnabled();
                }

                else
                {
                    Items.T1.DetachedStinger.Initiate();
                }
            }

            if (PirateCoin_Enable.Value)
            {
                Items.T2.PirateCoin.Initiate();
            }

            if (EasternLantern_Enable.Value)
            {
                Items.T2.EasternLantern.Initiate();
            }

            if (IntergamemodeChessboard_Enable.Value)
            {
                Items.T3.Chessboard.Initiate();
            }

            if (PalmTree_Enable.Value)
            {
                Items.T3.PalmTree.Initiate();
            }

            // Both conditions are required: the plugin must be present and the user setting must
            // be on.
            if (LookingGlassCompat.IsLookingGlassInstalled && LookingGlass_Enable.Value) {
                LookingGlassCompat.Init(VAPILoaded);
            }

        }
    }
}

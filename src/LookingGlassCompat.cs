/*
 * Builds stat lines for five of this mod's items and stores them in LookingGlass's item stat
 * table, so LookingGlass can show per-item numbers. Main calls Init only when LookingGlass is
 * installed and enabled, and Init defers the work until the item catalog is available. At that
 * point each enabled item gets one definition. Each definition pairs display lines with a callback
 * that computes the numbers from the live config values. The callback receives either the stack
 * count alone, luck, count and proc coefficient, or the character master and count.
 */
using BepInEx.Bootstrap;
using LookingGlass.ItemStatsNameSpace;
using QuanoBex.Items.T1;
using QuanoBex.Items.T2;
using QuanoBex.Items.T3;
using RoR2;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace QuanoBex {
    internal static class LookingGlassCompat {

        /// <summary>
        /// Main uses this key both as a soft dependency and, through IsLookingGlassInstalled, to
        /// decide whether to call Init.
        /// </summary>
        public const string GUID = "droppod.lookingglass";

        /// <summary>
        /// Copied from Init so RegisterDetachedStinger, which runs later from the catalog callback,
        /// knows which stat layout to register.
        /// </summary>
        private static bool vapiLoaded;

        public static bool IsLookingGlassInstalled => Chainloader.PluginInfos.ContainsKey(GUID);

        /// <summary>
        /// Registration is deferred because Register needs each item's catalog index, and
        /// ItemIndex.None would make it skip the item.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Init(bool VAPILoaded) {
            vapiLoaded = VAPILoaded;
            ItemCatalog.availability.CallWhenAvailable(RegisterItemStats);
        }

        /// <summary>
        /// Adds one entry per Line to the three parallel lists, in argument order. Each callback
        /// must return its values in that same order and count.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ItemStatsDef Create(Line[] lines) {
            ItemStatsDef def = new ItemStatsDef();

            foreach (Line line in lines) {
                def.descriptions.Add(line.description);
                def.valueTypes.Add(line.valueType);
                def.measurementUnits.Add(line.units);
            }

            return def;
        }

        /// <summary>
        /// For items whose numbers depend only on the stack count.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddItem(ItemDef item, Func<int, List<float>> values, params Line[] lines) {
            var def = Create(lines);
            def.calculateValuesFlat = values;
            Register(item, def);
        }

        /// <summary>
        /// hasChance marks the entry as luck- and proc-dependent. The callbacks below name the
        /// arguments luck, count and proc.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddChanceItem(ItemDef item, Func<float, int, float, List<float>> values, params Line[] lines) {
            var def = Create(lines);
            def.hasChance = true;
            def.calculateValuesNew = values;
            Register(item, def);
        }

        /// <summary>
        /// For numbers that need the holder's live state, such as inventory, body, team or buffs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddMasterItem(ItemDef item, Func<CharacterMaster, int, List<float>> values, params Line[] lines) {
            var def = Create(lines);
            def.calculateValues = values;
            Register(item, def);
        }

        /// <summary>
        /// Writes into the slot at the item's index and replaces any earlier entry there. It does
        /// nothing for a null item or an item with no catalog index.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Register(ItemDef item, ItemStatsDef def) {
            if (!item || item.itemIndex == ItemIndex.None) {
                return;
            }

            ItemDefinitions.allItemDefinitions[(int)item.itemIndex] = def;
        }

        /// <summary>
        /// Linear stacking, for example initial 20, additional 20 and count 3 gives 60.
        /// </summary>
        private static float Stack(float initial, float additional, int count) => initial + additional * (count - 1);

        /// <summary>
        /// Luck is rounded up and counts as extra rolls. Positive luck gives the chance that at
        /// least one of luck+1 rolls succeeds, so 0.5 with luck 1 gives 0.75. Negative luck
        /// requires all rolls to succeed, so 0.5 with luck -1 gives 0.25.
        /// </summary>
        private static float ChanceWithLuck(float chance, float luck) {
            chance = Math.Min(chance, 1.0f);
            int luckInt = (int)Math.Ceiling(luck);
            if (luckInt > 0) {
                return 1.0f - (float)Math.Pow(1.0f - chance, luckInt + 1);
            }
            if (luckInt < 0) {
                return (float)Math.Pow(chance, -luckInt + 1);
            }
            return chance;
        }

        /// <summary>
        /// Counts living members of the body's team, excluding the body itself.
        /// </summary>
        private static int CountAllies(CharacterBody body) {
            int count = 0;
            foreach (TeamComponent ally in TeamComponent.GetTeamMembers(body.teamComponent.teamIndex)) {
                if (ally && ally.body && ally.body != body && ally.body.healthComponent && ally.body.healthComponent.alive) {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Mirrors the enable flags Main uses in Awake. One failure logs an error and skips every
        /// later item in the list.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RegisterItemStats() {
            try {
                if (Main.DetachedStinger_Enable.Value) {
                    RegisterDetachedStinger();
                }

                if (Main.PirateCoin_Enable.Value) {
                    RegisterPirateCoin();
                }

                if (Main.EasternLantern_Enable.Value) {
                    RegisterEasternLantern();
                }

                if (Main.IntergamemodeChessboard_Enable.Value) {
                    RegisterChessboard();
                }

                if (Main.PalmTree_Enable.Value) {
                    RegisterPalmTree();
                }
            } catch (Exception err) {
                Main.Log.LogError("Failed to register LookingGlass item stats: " + err);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RegisterDetachedStinger() {
            // With VAPI a second line shows variant damage, for example 10 × count × 0.01 = 0.2 at
            // two stacks. The poison chance is 9 × count × 0.01 × proc with luck applied.
            if (vapiLoaded) {
                AddChanceItem(DetachedStinger.itemDefinition, (luck, count, proc) => new List<float> {
                        ChanceWithLuck(count * Main.DetachedStinger_ChancetoInflict.Value * 0.01f * proc, luck),
                        count * Main.DetachedStinger_DealExtraDamageToVariants.Value * 0.01f
                    },
                    new Line("Poison Chance: ", ItemStatsDef.ValueType.Damage, ItemStatsDef.MeasurementUnits.Percentage),
                    new Line("Damage vs Variants: ", ItemStatsDef.ValueType.Damage, ItemStatsDef.MeasurementUnits.Percentage)
                );
            } else {
                AddChanceItem(DetachedStinger.itemDefinition, (luck, count, proc) => new List<float> {
                        ChanceWithLuck(count * Main.DetachedStinger_ChancetoInflict.Value * 0.01f * proc, luck)
                    },
                    new Line("Poison Chance: ", ItemStatsDef.ValueType.Damage, ItemStatsDef.MeasurementUnits.Percentage)
                );
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RegisterPirateCoin() {
            AddMasterItem(PirateCoin.itemDefinition, (master, count) => {
                // The bonus grows geometrically, so 0.015 × 1.2^(2-1) = 0.018 at two stacks. Ten
                // common items, regular or void, then give 0.18.
                float hpBonus = Main.PirateCoin_PercentageHPWhiteItem.Value * (float)Math.Pow(Main.PirateCoin_PercentageHPWhiteItemMultiplierAtStacks.Value, count - 1);
                float commons = 0;
                if (master && master.inventory) {
                    commons = master.inventory.GetTotalItemCountOfTier(ItemTier.Tier1) + master.inventory.GetTotalItemCountOfTier(ItemTier.VoidTier1);
                }

                return new List<float> {
                        hpBonus,
                        commons * hpBonus
                    };
            },
            new Line("Health per Common Item: ", ItemStatsDef.ValueType.Health, ItemStatsDef.MeasurementUnits.Percentage),
            new Line("Current Health Bonus: ", ItemStatsDef.ValueType.Health, ItemStatsDef.MeasurementUnits.Percentage)
            );
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RegisterEasternLantern() {
            AddMasterItem(EasternLantern.itemDefinition, (master, count) => {
                // With defaults, two stacks give 2 + 1.5 = 3.5 regen per ally, and three living
                // allies give 10.5.
                float regenBonus = Stack(Main.EasternLantern_InitialRegenPerAlly.Value, Main.EasternLantern_AdditionalRegenPerAlly.Value, count);
                var body = master ? master.GetBody() : null;
                int allies = body && body.teamComponent ? CountAllies(body) : 0;

                return new List<float> {
                        regenBonus,
                        allies,
                        allies * regenBonus
                    };
            },
            new Line("Regen per Ally: ", ItemStatsDef.ValueType.Healing, ItemStatsDef.MeasurementUnits.FlatHealing),
            new Line("Allies: ", ItemStatsDef.ValueType.Utility, ItemStatsDef.MeasurementUnits.Number),
            new Line("Current Regen Bonus: ", ItemStatsDef.ValueType.Healing, ItemStatsDef.MeasurementUnits.FlatHealing)
            );
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RegisterChessboard() {
            // The chance at three stacks is (20+40) × 0.01 × proc = 0.6 before luck. The curse
            // count rises by two per extra stack, so it is 5 at three stacks. The extra debuff
            // stacks are 10 × count, rounded. The speed reduction is clamped to the range 0 to 1.
            AddChanceItem(Chessboard.itemDefinition, (luck, count, proc) => new List<float> {
                    ChanceWithLuck(Stack(Main.IntergamemodeChessboard_InitialChancetoInflict.Value, Main.IntergamemodeChessboard_AdditionalChancetoInflict.Value, count) * 0.01f * proc, luck),
                    1 + 2 * (count - 1),
                    (float)Math.Round(Main.IntergamemodeChessboard_DebuffStacks.Value * count),
                    Math.Min(Math.Max(Main.IntergamemodeChessboard_MovementSpeedReduction.Value, 0.0f), 1.0f)
                },
                new Line("Devastate Chance: ", ItemStatsDef.ValueType.Damage, ItemStatsDef.MeasurementUnits.Percentage),
                new Line("Curse Stacks: ", ItemStatsDef.ValueType.Damage, ItemStatsDef.MeasurementUnits.Number),
                new Line("Extra Debuff Stacks: ", ItemStatsDef.ValueType.Damage, ItemStatsDef.MeasurementUnits.Number),
                new Line("Movement Speed Reduction: ", ItemStatsDef.ValueType.Utility, ItemStatsDef.MeasurementUnits.Percentage)
           );
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RegisterPalmTree() {
            AddMasterItem(PalmTree.itemDefinition, (master, count) => {
                // The number of kills is the stack count of the kill-counter buff. Two stacks and
                // 15 kills give 0.02 and 0.3.
                float dmgBonus = count * Main.PalmTree_AdditionalBaseDamage.Value * 0.01f;
                var body = master ? master.GetBody() : null;
                int kills = body && PalmTree.KillCounterBuff ? body.GetBuffCount(PalmTree.KillCounterBuff) : 0;

                return new List<float> {
                        dmgBonus,
                        kills,
                        kills * dmgBonus
                    };
            },
            new Line("Damage per Kill: ", ItemStatsDef.ValueType.Damage, ItemStatsDef.MeasurementUnits.Percentage),
            new Line("Kills: ", ItemStatsDef.ValueType.Utility, ItemStatsDef.MeasurementUnits.Number),
            new Line("Current Damage Bonus: ", ItemStatsDef.ValueType.Damage, ItemStatsDef.MeasurementUnits.Percentage)
            );
        }

        /// <summary>
        /// One displayed stat row.
        /// </summary>
        private struct Line {
            public string description;
            public ItemStatsDef.ValueType valueType;
            public ItemStatsDef.MeasurementUnits units;

            public Line(string description, ItemStatsDef.ValueType valueType, ItemStatsDef.MeasurementUnits units) {
                this.description = description;
                this.valueType = valueType;
                this.units = units;
            }
        }
    }
}

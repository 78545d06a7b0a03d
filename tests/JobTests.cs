/*
 * Each test feeds a command script, and optionally a config text, through Start.Run. It gets back
 * the printed output and the config. It then checks the numbers that the items produce at the
 * given stack counts. Start.Shown picks out the lines a "show" of one name printed, in order. The
 * worked values below follow from the default or configured numbers that J9 and J10 print.
 */
using System.Linq;
using Xunit;

namespace QuanoBex.Tests
{
    /// <summary>
    /// One test a job of JOBS.md, each run from the start.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void J1_LoadWritesEveryConfigEntryReadsEditedValuesAndRegistersEachItemWithItsTier()
        {
            // The second argument is the config text read at load. The returned config shows every
            // entry written back.
            var (output, config) = Start.Run("load\nitems\n", "[Tier1 - Detached Stinger]\nChance to inflict poison = 12.5\n");

            // Counts entries as lines containing " = ": 17 in all.
            Assert.Equal(17, config.Split('\n').Count(line => line.Contains(" = ")));
            Assert.Contains("[Mod Compatability: LookingGlass]", config);
            Assert.Contains("Chance to inflict poison = 12.5", config);
            // The edited 12.5 reaches the item's description text.
            Assert.Contains("12.5% chance", output);
            foreach (string item in new[] { "DetachedStinger Tier1", "PirateCoin Tier2", "EasternLantern Tier2", "Chessboard Tier3", "PalmTree Tier3" })
            {
                Assert.Contains(item + " |", output);
            }
            Assert.DoesNotContain("error", output);
        }

        [Fact]
        public void J2_DisabledItemIsNeitherInTheCatalogNorInTextsNorInLookingGlass()
        {
            var (output, _) = Start.Run("""
                plugin droppod.lookingglass
                load
                items
                spawn p Player
                give p PalmTree 1
                give p PirateCoin 1
                stats p PalmTree
                """, "[Tier1 - Detached Stinger]\nEnable item = false\n[Tier2 - Pirate Coin]\nEnable item = false\n");

            // A disabled stinger appears nowhere: not in the item list and not in any text.
            Assert.DoesNotContain("DetachedStinger", output);
            Assert.DoesNotContain("Pirate Coin", output);
            // The disabled coin is not in the catalog, so "give" fails on First and prints an
            // error.
            Assert.Contains("error in 'give p PirateCoin 1'", output);
            Assert.Contains("PalmTree Tier3 |", output);
            // One PalmTree stack gives LookingGlass a row of 1% per kill, the J9 default.
            Assert.Contains("Damage per Kill: 1%", output);
        }

        [Fact]
        public void J3_StingerPoisonsWithStacksTimesChanceTimesProc()
        {
            // The chance is 50% per stack times the proc coefficient, so the outcome is certain
            // either way. "without" has no stinger yet, proc0 gets 2 × 50 × 0 = 0, and "hit" gets
            // 2 × 50 × 1 = 100%.
            var (output, _) = Start.Run("""
                load
                spawn p Player
                spawn without Monster
                spawn proc0 Monster
                spawn hit Monster
                hit p without 1 1
                give p DetachedStinger 2
                hit p proc0 1 0
                hit p hit 1 1
                show without
                show proc0
                show hit
                """, "[Tier1 - Detached Stinger]\nChance to inflict poison = 50\n");

            Assert.EndsWith("buffs= ", Start.Shown(output, "without").Single());
            Assert.EndsWith("buffs= ", Start.Shown(output, "proc0").Single());
            Assert.EndsWith("buffs=Poisoned:1 ", Start.Shown(output, "hit").Single());
        }

        [Fact]
        public void J4_StingerWithVarianceApiDealsExtraDamageToVariantsOnly()
        {
            // Three stacks at 10% per stack (J10 shows 20% at two) make the variant take 10 × 1.3
            // = 13, leaving 87. The plain monster takes 10, leaving 90. At 100% configured chance
            // both are poisoned.
            var (output, _) = Start.Run("""
                plugin com.Nebby.VAPI
                load
                items
                spawn p Player
                spawn variant Monster
                spawn plain Monster
                give p DetachedStinger 3
                buff variant bdVariant 1
                hit p variant 10 1
                hit p plain 10 1
                show variant
                show plain
                """, "[Tier1 - Detached Stinger]\nChance to inflict poison = 100\n");

            Assert.Contains("Deal more damage to variants.", output);
            Assert.Contains(" health=87 ", Start.Shown(output, "variant").Single());
            Assert.Contains("buffs=Poisoned:1,bdVariant:1 ", Start.Shown(output, "variant").Single());
            Assert.Contains(" health=90 ", Start.Shown(output, "plain").Single());
            Assert.Contains("buffs=Poisoned:1 ", Start.Shown(output, "plain").Single());
        }

        [Fact]
        public void J5_PirateCoinRaisesMaxHealthPerCommonAndVoidCommonItem()
        {
            // Four CommonItem and two VoidCommonItem make six counted items. Two coins give 1.8%
            // each (J10), so 100 × (1 + 6 × 0.018) = 110.8.
            var (output, _) = Start.Run("""
                load
                spawn p Player
                give p PirateCoin 2
                give p CommonItem 4
                give p VoidCommonItem 2
                show p
                """);

            Assert.StartsWith("p maxHealth=110.8 ", Start.Shown(output, "p").Single());
        }

        [Fact]
        public void J6_LanternRegenFollowsLivingAlliesAsTheySpawnAndDie()
        {
            // Two lanterns give 3.5 regen per ally: 2 + 1.5. With no allies, regen is the base 1.
            // With a1 and a2 it is 1 + 2 × 3.5 = 8. After m kills a1 it is 1 + 3.5 = 4.5.
            var (output, _) = Start.Run("""
                load
                spawn p Player
                spawn m Monster
                give p EasternLantern 2
                show p
                spawn a1 Player
                spawn a2 Player
                show p
                hit m a1 1000 1
                show p
                """);

            string[] shown = Start.Shown(output, "p");
            Assert.Contains(" regen=1 ", shown[0]);
            Assert.Contains(" regen=8 ", shown[1]);
            Assert.Contains("a1 died", output);
            Assert.Contains(" regen=4.5 ", shown[2]);
        }

        [Fact]
        public void J7_ChessboardAddsToStackableDebuffsCursesAndSlows()
        {
            // Two Chessboards at 100% chance devastate m. It gets 3 curse stacks and 20 more
            // Bleeding (2 becomes 22). Poisoned stays at 1 because it cannot stack.
            // DevastateMovement cuts speed by 80%: 7 × 0.2 = 1.4.
            var (output, _) = Start.Run("""
                load
                spawn p Player
                spawn m Monster
                give p Chessboard 2
                buff m Bleeding 2
                buff m Poisoned 1
                hit p m 1 1
                show m
                """, "[Tier3 - Devastator Chessboard]\nInitial inflict chance = 100\n");

            Assert.EndsWith(" moveSpeed=1.4 buffs=PermanentCurse:3,Poisoned:1,Bleeding:22,DevastateMovement:1 ", Start.Shown(output, "m").Single());
        }

        [Fact]
        public void J8_PalmTreeCountsKillsWhileHeldAndKeepsThemForANewBody()
        {
            // The kill of m1 comes before PalmTree is held and is not counted. Three kills at 2%
            // each (two stacks, J10) make 10 × 1.06 = 10.6. The same value after respawn shows the
            // kills are kept for the new body.
            var (output, _) = Start.Run("""
                load
                spawn p Player
                spawn m1 Monster
                spawn m2 Monster
                spawn m3 Monster
                spawn m4 Monster
                hit p m1 1000 1
                give p PalmTree 2
                hit p m2 1000 1
                hit p m3 1000 1
                hit p m4 1000 1
                show p
                respawn p
                show p
                """);

            string[] shown = Start.Shown(output, "p");
            Assert.Contains(" damage=10.6 ", shown[0]);
            Assert.Contains(" damage=10.6 ", shown[1]);
        }

        [Fact]
        public void J9_EachItemsTextsResolveWithTheConfiguredNumbers()
        {
            // No config is given, so every text shows its default number.
            var (output, _) = Start.Run("load\nitems\n");

            Assert.Contains("DetachedStinger Tier1 | Detached Stinger | Chance to inflict poison on hit. | On hit, you have an <style=cIsDamage>9% chance</style>", output);
            Assert.Contains("PirateCoin Tier2 | Pirate Coin | Increase your HP based on the amount of White items you own. | <style=cIsHealing>Increase your base HP by 1.5%</style>", output);
            Assert.Contains("EasternLantern Tier2 | Far Eastern Lantern | Increase your HP regen by the amount of allies you have. | <style=cIsHealing>Increases base health regeneration by +2hp/s</style> <style=cStack>(+1.5 hp/s per stack)</style>", output);
            Assert.Contains("Chessboard Tier3 | Devastator Chessboard | Chance to devastate on hit | On hit, you have a <style=cIsDamage>20% chance</style>", output);
            Assert.Contains("decreasing their movement speed by 80% permanently.", output);
            Assert.Contains("PalmTree Tier3 | Palm Tree | Additional base damage for each kill | For each <style=cIsDamage>kill</style> your base damage is increased by <style=cIsDamage>1</style>%", output);
        }

        [Fact]
        public void J10_LookingGlassShowsEachItemsRows()
        {
            // Every row is at two stacks. Poison is 2 × 9%. Health is 1.8% per item over six Tier1
            // items (DetachedStinger counts too), giving 10.8%. Regen is 3.5 for the single ally
            // a. Devastate is 2 × 20%. Palm is 2% for the one kill of m.
            var (output, _) = Start.Run("""
                plugin droppod.lookingglass
                plugin com.Nebby.VAPI
                load
                spawn p Player
                spawn a Player
                spawn m Monster
                give p DetachedStinger 2
                give p PirateCoin 2
                give p CommonItem 4
                give p EasternLantern 2
                give p Chessboard 2
                give p PalmTree 2
                hit p m 1000 1
                stats p DetachedStinger
                stats p PirateCoin
                stats p EasternLantern
                stats p Chessboard
                stats p PalmTree
                """);

            Assert.Contains("""
                Poison Chance: 18%
                Damage vs Variants: 20%
                Health per Common Item: 1.8%
                Current Health Bonus: 10.8%
                Regen per Ally: 3.5
                Allies: 1
                Current Regen Bonus: 3.5
                Devastate Chance: 40%
                Curse Stacks: 3
                Extra Debuff Stacks: 20
                Movement Speed Reduction: 80%
                Damage per Kill: 2%
                Kills: 1
                Current Damage Bonus: 2%
                """, output.Replace("\r", ""));
        }

        [Fact]
        public void J11_WithoutLookingGlassOrWithItsPatchesOffNothingIsStoredAndItemsStillWork()
        {
            const string script = "load\nspawn p Player\ngive p PirateCoin 1\ngive p CommonItem 10\nshow p\nstats p PirateCoin\n";
            // Both runs must behave alike: with LookingGlass present but its patches switched off,
            // and with no LookingGlass at all.
            foreach (var (output, _) in new[]
            {
                Start.Run("plugin droppod.lookingglass\n" + script, "[Mod Compatability: LookingGlass]\nEnable Compatability Patches? = false\n"),
                Start.Run(script)
            })
            {
                // One coin gives 1.5% for each of ten common items: 100 × 1.15 = 115.
                Assert.StartsWith("p maxHealth=115 ", Start.Shown(output, "p").Single());
                Assert.Contains("no LookingGlass stats for PirateCoin", output);
            }
        }
    }
}

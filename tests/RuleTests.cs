/*
 * Runs a command script through Start.Run with an item config and checks the printed output, so
 * each test pins a rule to exact numbers.
 */
using System.Linq;
using Xunit;

namespace QuanoBex.Tests
{
    /// <summary>
    /// The rules that the jobs rest on, run from the start.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void ChanceRowsRerollForLuckAndNeverPassOneHundredPercent()
        {
            // At a 60% base, luck 1 keeps the better of two rolls (1 - 0.4 × 0.4 = 84%), luck -1
            // the worse (0.6 × 0.6 = 36%), and a second stinger passes 100% but is capped.
            var (output, _) = Start.Run("""
                plugin droppod.lookingglass
                load
                spawn p Player
                give p DetachedStinger 1
                luck p 1
                stats p DetachedStinger
                luck p -1
                stats p DetachedStinger
                give p DetachedStinger 1
                stats p DetachedStinger
                """, "[Tier1 - Detached Stinger]\nChance to inflict poison = 60\n");

            Assert.Contains("Poison Chance: 84%\nPoison Chance: 36%\nPoison Chance: 100%\n", output.Replace("\r", ""));
        }

        [Fact]
        public void ChessboardRoundsFractionalStacksHalfToEvenAndStopsButNeverReversesMovement()
        {
            // Two boards give 2 × 2.25 = 4.5 extra stacks, which half-to-even rounds to 4, so
            // Bleeding 2 becomes 6; the capped speed cut stops m at 0.
            var (output, _) = Start.Run("""
                plugin droppod.lookingglass
                load
                spawn p Player
                spawn m Monster
                give p Chessboard 2
                buff m Bleeding 2
                hit p m 1 1
                show m
                stats p Chessboard
                """, "[Tier3 - Devastator Chessboard]\nInitial inflict chance = 100\nExisting debuff stacks = 2.25\nMovement speed reduction = 1.5\n");

            // Single fails unless exactly one shown line belongs to m.
            Assert.Contains(" moveSpeed=0 buffs=PermanentCurse:3,Bleeding:6,", Start.Shown(output, "m").Single());
            Assert.Contains("Extra Debuff Stacks: 4\nMovement Speed Reduction: 100%\n", output.Replace("\r", ""));
        }
    }
}

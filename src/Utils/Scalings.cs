/*
 * Stack-based chance formulas, both returning 0 for zero or negative stacks.
 */
namespace QuanoBex.Utils {
    internal class Scalings {

        public static float HyperbolicChance(float baseChance, float scaling, int stacks) {
            if (stacks > 0) {
                // Hyperbolic: base 1, scaling 1 and one stack gives 0.5.
                return baseChance * (1 - (1 / (1 + scaling * stacks)));
            }
            return 0;
        }

        public static float LinearChance(float baseChance, float scaling, int stacks) {
            if (stacks > 0) {
                return baseChance + scaling * (stacks - 1);
            }
            return 0;
        }
    }
}

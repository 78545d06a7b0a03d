// Stand-in for VarianceAPI's content. Not VarianceAPI: only the buff that marks a variant body,
// which the host adds to the buff catalog when com.Nebby.VAPI is installed.
using RoR2;

namespace VAPI
{
    public static class VAPIContent
    {
        public static class Buffs
        {
            public static readonly BuffDef bdVariant = new BuffDef { name = "bdVariant" };
        }
    }
}

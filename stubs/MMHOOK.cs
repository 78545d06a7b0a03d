// Stand-in for MMHOOK's On.RoR2 hooks into the game's methods. Not MMHOOK: only the hooks that
// the plug-in adds. Each hook wraps the chain before it, the last added runs first, and orig runs
// the rest of the chain down to the game's own method.
using System.Collections.Generic;
using UnityEngine;

namespace On.RoR2
{
    public static class GlobalEventManager
    {
        public delegate void orig_OnHitEnemy(global::RoR2.GlobalEventManager self, global::RoR2.DamageInfo damageInfo, GameObject victim);
        public delegate void hook_OnHitEnemy(orig_OnHitEnemy orig, global::RoR2.GlobalEventManager self, global::RoR2.DamageInfo damageInfo, GameObject victim);

        private static readonly List<hook_OnHitEnemy> hooks = new List<hook_OnHitEnemy>();

        public static event hook_OnHitEnemy OnHitEnemy
        {
            add => hooks.Add(value);
            remove => hooks.Remove(value);
        }

        internal static void Call(global::RoR2.GlobalEventManager self, global::RoR2.DamageInfo damageInfo, GameObject victim) =>
            Call(hooks.Count - 1, self, damageInfo, victim);

        private static void Call(int hook, global::RoR2.GlobalEventManager self, global::RoR2.DamageInfo damageInfo, GameObject victim)
        {
            if (hook < 0) self.OnHitEnemyProcess(damageInfo, victim);
            else hooks[hook]((s, d, v) => Call(hook - 1, s, d, v), self, damageInfo, victim);
        }
    }

    public static class HealthComponent
    {
        public delegate void orig_TakeDamage(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        public delegate void hook_TakeDamage(orig_TakeDamage orig, global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);

        private static readonly List<hook_TakeDamage> hooks = new List<hook_TakeDamage>();

        public static event hook_TakeDamage TakeDamage
        {
            add => hooks.Add(value);
            remove => hooks.Remove(value);
        }

        internal static void Call(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo) =>
            Call(hooks.Count - 1, self, damageInfo);

        private static void Call(int hook, global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo)
        {
            if (hook < 0) self.TakeDamageProcess(damageInfo);
            else hooks[hook]((s, d) => Call(hook - 1, s, d), self, damageInfo);
        }
    }
}

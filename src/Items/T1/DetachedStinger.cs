/*
 * Defines a Tier1 item that gives hits a chance to poison, scaled by stack count and proc
 * coefficient. Its static fields build the ItemDef the first time the class is used. One of two
 * entry points then registers it: Initiate adds the plain texts and the poison hook.
 * InitiateWithVAPIEnabled adds texts that mention variants and also hooks TakeDamage to raise
 * damage against bodies carrying the VAPI variant buff. The percentages come from config entries
 * on Main.
 */
using System.Runtime.CompilerServices;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using static QuanoBex.Main;
using QuanoBex.HelperClasses;
using QuanoBex;

namespace QuanoBex.Items.T1
{
    internal class DetachedStinger
    {
        //item info
        private static string itemName = "DetachedStinger";
        /// <summary>
        /// Static initializers run in text order, so upperName must stay above itemDefinition;
        /// CreateItem reads it to build the tokens.
        /// </summary>
        private static string upperName = itemName.ToUpper();
        /// <summary>
        /// Built by the type initializer, so MainAssets must already be loaded when anything on
        /// this class is first touched.
        /// </summary>
        public static ItemDef itemDefinition = CreateItem();
       
        public static GameObject LoadPrefab()
        {
            return MainAssets.LoadAsset<GameObject>("Assets/Palm tree/DetachedStinger.prefab");
        }
        
        public static Sprite LoadSprite()
        {
            return MainAssets.LoadAsset<Sprite>("Assets/Palm tree/DetachedStinger.png");
        }
        
        public static ItemDef CreateItem()
        {
            var item = ScriptableObject.CreateInstance<ItemDef>();
            item.name = itemName;
            item.nameToken = "PCP_" + upperName + "_NAME";
            item.pickupToken = "PCP_" + upperName + "_PICKUP";
            item.descriptionToken = "PCP_" + upperName + "_DESC";
            item.loreToken = "PCP_" + upperName + "_LORE";
            item.tags = new ItemTag[]
            {
                ItemTag.Damage,
                ItemTag.AIBlacklist
            };

            item.deprecatedTier = ItemTier.Tier1;
            item.canRemove = true;
            item.hidden = false;
            item.pickupModelPrefab = LoadPrefab();
            item.pickupIconSprite = LoadSprite();
            return item;
        }

        public static ItemDisplayRuleDict CreateDisplayRules()
        {
            // The prefab is loaded twice, once as the clone source and once for its name. The
            // false argument makes the clone without network registration.
            GameObject itemDisplayModel = PrefabAPI.InstantiateClone(LoadPrefab(), LoadPrefab().name + "Display", false);
            helpers.PrepareItemDisplayModel(itemDisplayModel);
            ItemDisplayRuleDict rules = new ItemDisplayRuleDict();
            return rules;
        }

        public static void AddTokens()
        {
            LanguageAPI.Add("PCP_" + upperName + "_NAME", "Detached Stinger");
            LanguageAPI.Add("PCP_" + upperName + "_PICKUP", "Chance to inflict poison on hit.");
            LanguageAPI.Add("PCP_" + upperName + "_DESC", $"On hit, you have an <style=cIsDamage>{Main.DetachedStinger_ChancetoInflict.Value}% chance</style> <style=cStack>(+{Main.DetachedStinger_ChancetoInflict.Value}% per stack)</style> to <style=cIsDamage>poison</style> your target" );
            LanguageAPI.Add("PCP_" + upperName + "_LORE", "Thank you Mr.Bones");
        }
        /// <summary>
        /// NoInlining keeps this a separate JIT unit, like the other VAPI-path methods, so it is
        /// compiled only when that path runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public static void AddTokensWithVAPIEnabled()
        {
            LanguageAPI.Add("PCP_" + upperName + "_NAME", "Detached Stinger");
            LanguageAPI.Add("PCP_" + upperName + "_PICKUP", "Chance to inflict poison on hit. Deal more damage to variants.");
            LanguageAPI.Add("PCP_" + upperName + "_DESC", $"On hit, you have an <style=cIsDamage>{Main.DetachedStinger_ChancetoInflict.Value}% chance</style> <style=cStack>(+{Main.DetachedStinger_ChancetoInflict.Value}% per stack)</style> to <style=cIsDamage>poison</style> your target. Additionally deal <style=cIsDamage>{Main.DetachedStinger_DealExtraDamageToVariants.Value}% more damage</style> <style=cStack>(+{Main.DetachedStinger_DealExtraDamageToVariants.Value}% per stack)</style> to variant enemies.");
            LanguageAPI.Add("PCP_" + upperName + "_LORE", "Thank you Mr.Bones");
        }
        private static void AddHooks(ItemDef itemDefToHooks)
        {
            On.RoR2.GlobalEventManager.OnHitEnemy += InflictPoison;
        }
        private static void InflictPoison(On.RoR2.GlobalEventManager.orig_OnHitEnemy orig, RoR2.GlobalEventManager self, RoR2.DamageInfo damageInfo, UnityEngine.GameObject victim)
        {
            // Only the server applies the effect. The attacker needs a CharacterBody with an
            // inventory and the victim needs a CharacterBody; otherwise the hit passes on
            // unchanged.
            if (NetworkServer.active && damageInfo.attacker && victim && victim.GetComponent<CharacterBody>() && damageInfo.attacker.TryGetComponent<CharacterBody>(out CharacterBody attacker) && attacker.inventory)
            {
                int itemCount = attacker.inventory.GetItemCountEffective(itemDefinition);
                if (itemCount > 0)
                {
		            // Stacks times the configured percent, scaled by the hit's proc coefficient: 3
		            // stacks at 5 with proc 0.5 give 7.5, which CheckRoll treats as a percent
		            // chance.
		            float calculatedInflictChance = ((itemCount * Main.DetachedStinger_ChancetoInflict.Value) * damageInfo.procCoefficient);
		            if (Util.CheckRoll(calculatedInflictChance, attacker.master))
		            {
			            // The flag is set before orig runs, so the game's own on-hit handling sees
			            // PoisonOnHit and applies the poison.
			            damageInfo.damageType |= DamageType.PoisonOnHit;
		            }
                }
            }
            
            // orig is called on every path, whether or not the roll succeeded, so other on-hit
            // effects still run.
            orig(self, damageInfo, victim);
        }

        /// <summary>
        /// Adds the same poison hook plus a TakeDamage hook; the reference to the VAPI variant buff
        /// stays inside this separately compiled method.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        private static void AddHooksWithVAPIEnabled(ItemDef itemDefToHooks)
        {
            On.RoR2.GlobalEventManager.OnHitEnemy += InflictPoison;
            On.RoR2.HealthComponent.TakeDamage += (orig, self, damageInfo) =>
            {
                if (NetworkServer.active && damageInfo.attacker && damageInfo.attacker.GetComponent<CharacterBody>() && self && self.GetComponent<CharacterBody>())
                {
                    
                    CharacterBody victimBody = self.GetComponent<CharacterBody>();
                    Inventory attackerInventory = damageInfo.attacker.GetComponent<CharacterBody>().inventory;
                    if (attackerInventory != null)
                    {
                        int itemCount = attackerInventory.GetItemCountEffective(itemDefToHooks);
                        if (itemCount > 0 && victimBody.HasBuff(VAPI.VAPIContent.Buffs.bdVariant))
                        {
                            // Damage is scaled before orig, so the boosted value is the one
                            // applied. If the configured bonus divided by 100 is 0.2, 2 stacks
                            // give a factor of 1 + 2 * 0.2 = 1.4.
                            damageInfo.damage *= 1 + (itemCount * (Main.DetachedStinger_DealExtraDamageToVariants.Value / 100));
                        }
                    }
                }
                orig(self, damageInfo);
            };
        }
        
        /// <summary>
        /// Call only one of Initiate and InitiateWithVAPIEnabled. Both register the same ItemDef
        /// and both subscribe InflictPoison, so calling both would do each twice.
        /// </summary>
        public static void Initiate()
        {
            ItemAPI.Add(new CustomItem(itemDefinition, CreateDisplayRules()));
            AddTokens();
            AddHooks(itemDefinition);
        }
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public static void InitiateWithVAPIEnabled()
        {
            ItemAPI.Add(new CustomItem(itemDefinition, CreateDisplayRules()));
            AddTokensWithVAPIEnabled();
            AddHooksWithVAPIEnabled(itemDefinition);
        }
    }
}

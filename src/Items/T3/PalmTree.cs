/*
 * Defines a Tier3 item that raises damage for each kill made while holding it. On the server, each
 * qualifying kill increments a counter stored in a component on the killer's master. The count is
 * mirrored into a hidden stackable buff on the body and copied again onto each new body that
 * master starts. The stat hook reads only the buff count, so damage uses stacks times all recorded
 * kills, including kills made before the extra stacks were picked up.
 */
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using static QuanoBex.Main;
using QuanoBex.HelperClasses;
using QuanoBex;

namespace QuanoBex.Items.T3
{
    internal class PalmTree
    {
        //item info
        private static string itemName = "PalmTree";
        /// <summary>
        /// Must stay above itemDefinition, because static initializers run in order and CreateItem
        /// reads it.
        /// </summary>
        private static string upperName = itemName.ToUpper();
        public static ItemDef itemDefinition = CreateItem();
        
        public static GameObject LoadPrefab()
        {
            return MainAssets.LoadAsset<GameObject>("Assets/Palm tree/2.prefabs/palm_tree.prefab");
        }
        
        public static Sprite LoadSprite()
        {
            return MainAssets.LoadAsset<Sprite>("Assets/Palm tree/Palm Tree.png");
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

            item.deprecatedTier = ItemTier.Tier3;
            item.canRemove = true;
            item.hidden = false;
            item.pickupModelPrefab = LoadPrefab();
            item.pickupIconSprite = LoadSprite();
            return item;
        }
        public static ItemDisplayRuleDict CreateDisplayRules()
        {
            GameObject itemDisplayModel = PrefabAPI.InstantiateClone(LoadPrefab(), LoadPrefab().name + "Display", false);
            helpers.PrepareItemDisplayModel(itemDisplayModel);
            ItemDisplayRuleDict rules = new ItemDisplayRuleDict();

            return rules;
        }
        public static void AddTokens()
        {
            LanguageAPI.Add("PCP_" + upperName + "_NAME", "Palm Tree");
            LanguageAPI.Add("PCP_" + upperName + "_PICKUP", "Additional base damage for each kill");
            LanguageAPI.Add("PCP_" + upperName + "_DESC", $"For each <style=cIsDamage>kill</style> your base damage is increased by <style=cIsDamage>{Main.PalmTree_AdditionalBaseDamage.Value}</style>% <style=cStack>(+{Main.PalmTree_AdditionalBaseDamage.Value}% per stack)</style> base damage. Further stacks count in already killed enemies." );
            LanguageAPI.Add("PCP_" + upperName + "_LORE", "Crash Bandicoot palm tree, what the fuck");
        }
        
        public static BuffDef KillCounterBuff { get; private set; }


        /// <summary>
        /// Keeps the kill count on the master rather than the body, so it can be reapplied to each
        /// new body of that master.
        /// </summary>
        private class PalmTreeKillTracker : MonoBehaviour
        {
            public int kills = 0;
        }

        private static void CreateBuff()
        {
            KillCounterBuff = ScriptableObject.CreateInstance<BuffDef>();
            KillCounterBuff.name = "PalmTreeKills";
            KillCounterBuff.buffColor = Color.white;
            KillCounterBuff.canStack = true;
            KillCounterBuff.isDebuff = false;
            // Hidden so the counter does not show as a buff icon; canStack lets its count equal
            // the kill total.
            KillCounterBuff.isHidden = true;
            ContentAddition.AddBuffDef(KillCounterBuff);
        }
       
        
        private static void SyncKillBuff(CharacterBody body, int kills)
        {
            // Writes the count only when it differs, which skips redundant sets.
            if (body.GetBuffCount(KillCounterBuff) != kills)
            {
                body.SetBuffCount(KillCounterBuff.buffIndex, kills);
            }
        }
        private static void AddHooks(ItemDef itemDefToHooks)
        {
            RoR2.GlobalEventManager.onCharacterDeathServer += (damageReport) =>
            {
                CharacterBody attacker = damageReport.attackerBody;
                CharacterMaster attackerMaster = damageReport.attackerMaster;
                if (!attacker || !attackerMaster || !attacker.inventory)
                    return;

                // Kills made without the item are not counted.
                if (attacker.inventory.GetItemCountEffective(itemDefToHooks) > 0)
                {
                    var tracker = attackerMaster.GetComponent<PalmTreeKillTracker>();
                    // The tracker is created on the first counted kill.
                    if (!tracker)
                        tracker = attackerMaster.gameObject.AddComponent<PalmTreeKillTracker>();

                    tracker.kills++;
                    SyncKillBuff(attacker, tracker.kills);
                }
            };

            void OnBodyStartGlobal(RoR2.CharacterBody body)
            {
                // Buff counts are written only on the server, which matches the death hook that
                // fires only there.
                if (!NetworkServer.active) return;
                if (!body.master) return;
                
                var tracker = body.master.GetComponent<PalmTreeKillTracker>();
                // A master without a tracker has no counted kills, so there is nothing to copy.
                if (tracker)
                {
                    SyncKillBuff(body, tracker.kills);
                }
            }
            RoR2.CharacterBody.onBodyStartGlobal += OnBodyStartGlobal;
            
            RecalculateStatsAPI.GetStatCoefficients += (self, args) =>
            {
                if (self.inventory)
                {
                    int stack = self.inventory.GetItemCountEffective(itemDefToHooks);
                    int kills = self.GetBuffCount(KillCounterBuff);
                    if (stack > 0 && kills > 0)
                    {
                        // Example: 2 stacks, 10 kills and a configured value that divides by 100
                        // to 0.01 add 2 * 10 * 0.01 = 0.2 to the damage multiplier.
                        args.damageMultAdd += stack * kills * (Main.PalmTree_AdditionalBaseDamage.Value / 100);
                    }
                }
            };
        }
        
        public static void Initiate()
        {
            ItemAPI.Add(new CustomItem(itemDefinition, CreateDisplayRules()));
            AddTokens();
            // CreateBuff runs before AddHooks, since all three hooks read KillCounterBuff when
            // they fire.
            CreateBuff();
            AddHooks(itemDefinition);
        }
    }
}

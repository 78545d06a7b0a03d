/*
 * Defines an item that adds base health regeneration for each living ally on the holder's team,
 * and the amount per ally grows with stacks. The stat hook counts allies when stats are
 * recalculated. For this reason the other hooks mark every item holder on a team dirty when a body
 * on that team starts, is destroyed or dies on the server, which forces a fresh count.
 */
using R2API;
using RoR2;
using UnityEngine;
using static QuanoBex.Main;
using QuanoBex.HelperClasses;

namespace QuanoBex.Items.T2
{
    internal partial class EasternLantern
    {
        private static string itemName = "EasternLantern";
        /// <summary>
        /// Must stay above itemDefinition, since static initializers run in order and CreateItem
        /// builds tokens from it.
        /// </summary>
        private static string upperName = itemName.ToUpper();
        public static ItemDef itemDefinition = CreateItem();

        public static GameObject LoadPrefab()
        {
            return MainAssets.LoadAsset<GameObject>("Assets/Palm tree/EasternLantern.prefab");
        }
        
        public static Sprite LoadSprite()
        {
            return MainAssets.LoadAsset<Sprite>("Assets/Palm tree/EasternLantern.png");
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
            LanguageAPI.Add("PCP_" + upperName + "_NAME", "Far Eastern Lantern");
            LanguageAPI.Add("PCP_" + upperName + "_PICKUP", "Increase your HP regen by the amount of allies you have.");
            LanguageAPI.Add("PCP_" + upperName + "_DESC", $"<style=cIsHealing>Increases base health regeneration by +{Main.EasternLantern_InitialRegenPerAlly.Value}hp/s</style> <style=cStack>(+{Main.EasternLantern_AdditionalRegenPerAlly.Value} hp/s per stack)</style> for each ally you have.");
            LanguageAPI.Add("PCP_" + upperName + "_LORE", "Did you know that the lanterns in Chinese culture represent family?");
        }
        
        /// <summary>
        /// Counts team members other than body itself that still have a live HealthComponent. Null
        /// or bodiless entries are skipped, so a lone holder gives 0.
        /// </summary>
        internal static int CountLivingAllies(CharacterBody body)
        {
            int count = 0;
            foreach (TeamComponent tc in TeamComponent.GetTeamMembers(body.teamComponent.teamIndex))
            {
                if (!tc || !tc.body || tc.body == body || !tc.body.healthComponent || !tc.body.healthComponent.alive)
                    continue;
                count++;
            }
            return count;
        }

        private static void AddHooks(ItemDef itemDefToHooks)
        {
            // Only holders of the item are marked dirty, because only their stats depend on the
            // ally count.
            void MarkStatsAllies(RoR2.TeamIndex teamIndex)
            {
                foreach (TeamComponent tc in TeamComponent.GetTeamMembers(teamIndex))
                {
                    if (!tc || !tc.body) continue;
                    if (!tc.body.inventory) continue;
                    if (tc.body.inventory.GetItemCountEffective(itemDefToHooks) <= 0) continue;
                    tc.body.MarkAllStatsDirty();
                }
            }

            void MarkStatsForAlliesOfBody(RoR2.CharacterBody body)
            {
                if (!body || !body.teamComponent) return;
                MarkStatsAllies(body.teamComponent.teamIndex);
            }
            
            RecalculateStatsAPI.GetStatCoefficients += (body, args) =>
            {
                // teamComponent is required because CountLivingAllies reads
                // body.teamComponent.teamIndex.
                if (body.inventory && body.teamComponent)
                {
                    int stack = body.inventory.GetItemCountEffective(itemDefToHooks);
                    if (stack > 0)
                    {
                        // The first stack gives the initial amount and each further stack adds the
                        // additional one. With initial 1, additional 0.5 and 3 stacks, eachAlly is
                        // 2, so 2 living allies add 4 hp/s of base regen.
                        float eachAlly = Main.EasternLantern_InitialRegenPerAlly.Value + (stack - 1) * Main.EasternLantern_AdditionalRegenPerAlly.Value;
                        args.baseRegenAdd += CountLivingAllies(body) * eachAlly;
                    }
                }
            };
            
            RoR2.CharacterBody.onBodyStartGlobal += MarkStatsForAlliesOfBody;
            RoR2.CharacterBody.onBodyDestroyGlobal += MarkStatsForAlliesOfBody;
            // Refreshing by the victim's team makes holders drop a dead ally from their count at
            // once, instead of waiting for some other recalculation.
            RoR2.GlobalEventManager.onCharacterDeathServer += (damageReport) =>
            {
                MarkStatsAllies(damageReport.victimTeamIndex);
            };
        }
        public static void Initiate()
        {
            ItemAPI.Add(new CustomItem(itemDefinition, CreateDisplayRules()));
            AddTokens();
            AddHooks(itemDefinition);
        }
    }
}

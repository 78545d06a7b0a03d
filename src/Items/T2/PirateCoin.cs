/*
 * Defines an item that raises max health by a percentage for every Tier1 and VoidTier1 item the
 * holder carries. Extra stacks raise that bonus geometrically. Everything runs in one stat hook.
 * The config percentage is a fraction, which is why the description shows it multiplied by 100.
 */
using R2API;
using RoR2;
using UnityEngine;
using static QuanoBex.Main;
using QuanoBex.HelperClasses;
using QuanoBex;

namespace QuanoBex.Items.T2
{
    internal partial class PirateCoin
    {
        private static string itemName = "PirateCoin";
        private static string upperName = itemName.ToUpper();
        public static ItemDef itemDefinition = CreateItem();

        public static GameObject LoadPrefab()
        {
            return MainAssets.LoadAsset<GameObject>("Assets/DorleVex/PirateCoin/Prefabs/PirateCoin.prefab");
        }
        public static Sprite LoadSprite()
        {
            return MainAssets.LoadAsset<Sprite>("Assets/Palm tree/PirateCoin.png");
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
            LanguageAPI.Add("PCP_" + upperName + "_NAME", "Pirate Coin");
            LanguageAPI.Add("PCP_" + upperName + "_PICKUP", "Increase your HP based on the amount of White items you own.");
            LanguageAPI.Add("PCP_" + upperName + "_DESC", $"<style=cIsHealing>Increase your base HP by {Main.PirateCoin_PercentageHPWhiteItem.Value*100}%</style> for each Common item in your inventory. <style=cStack>Further stacks of the item, multiplies the HP increase effect by {Main.PirateCoin_PercentageHPWhiteItemMultiplierAtStacks.Value} times.</style>" );
            LanguageAPI.Add("PCP_" + upperName + "_LORE", "One shipwrecked man's treasure is another sailor's savior of the day.");
        }
        private static void AddHooks(ItemDef itemDefToHooks)
        {
            RecalculateStatsAPI.GetStatCoefficients += (self, args) =>
            {
                if (self.inventory)
                {
                    int stack = self.inventory.GetItemCountEffective(itemDefToHooks);
                    if (stack > 0)
                    {
                        float totalWhiteItems = 0;
                        // Tier1 and VoidTier1 counts are added together, so void commons count the
                        // same as commons.
                        totalWhiteItems += self.inventory.GetTotalItemCountOfTier(ItemTier.Tier1); //white items
                        totalWhiteItems += self.inventory.GetTotalItemCountOfTier(ItemTier.VoidTier1); //void white items
                        float hpPerWhiteItem = Main.PirateCoin_PercentageHPWhiteItem.Value;
                        // The configured factor is raised to stack - 1, so one stack gives 1 and
                        // the first copy applies the base bonus unchanged.
                        float multiplier = Mathf.Pow(Main.PirateCoin_PercentageHPWhiteItemMultiplierAtStacks.Value, stack - 1);
                        // Example: 10 white items, 0.02 per item, a factor of 2 and 3 stacks give
                        // 10 * 0.02 * 4 = 0.8 added to the health multiplier.
                        args.healthMultAdd += totalWhiteItems * hpPerWhiteItem * multiplier;
                    }
                }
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

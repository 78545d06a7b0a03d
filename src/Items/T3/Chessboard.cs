/*
 * Defines an item whose hits can devastate the target on the server. A roll scaled by stacks and
 * proc coefficient adds more stacks of each stackable debuff the victim already has, several
 * PermanentCurse stacks and one DevastateMovement debuff. A separate stat hook slows any body
 * carrying DevastateMovement, so the slow lasts as long as the buff does. CreateBuff runs in
 * Initiate, so DevastateMovement is set and registered before any hit or stat pass reads it.
 */
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using static QuanoBex.Main;
using QuanoBex.HelperClasses;

namespace QuanoBex.Items.T3
{
    internal partial class Chessboard
    {
        private static string itemName = "Chessboard";
        private static string upperName = itemName.ToUpper();
        public static ItemDef itemDefinition = CreateItem();

        /// <summary>
        /// Non-stacking debuff; having it at all triggers the movement penalty.
        /// </summary>
        public static BuffDef DevastateMovement { get; private set; }
        
        public static GameObject LoadPrefab()
        {
            return MainAssets.LoadAsset<GameObject>("Assets/CyviRa/Prefabs/Chess_Board.prefab");
        }
        
        public static Sprite LoadSprite()
        {
            return MainAssets.LoadAsset<Sprite>("Assets/Palm tree/Chessboard.png");
        }
        
        private static void CreateBuff()
        {
            DevastateMovement = ScriptableObject.CreateInstance<BuffDef>();
            DevastateMovement.name = "DevastateMovement";
            DevastateMovement.buffColor = new Color(0.25f, 0f, 0.25f);
            DevastateMovement.canStack = false;
            DevastateMovement.isDebuff = true;
            // Reuses the icon of the game's VoidFogStrong buff rather than a bundled sprite.
            DevastateMovement.iconSprite = LegacyResourcesAPI.Load<BuffDef>("BuffDefs/VoidFogStrong").iconSprite;
            ContentAddition.AddBuffDef(DevastateMovement);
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
            LanguageAPI.Add("PCP_" + upperName + "_NAME", "Devastator Chessboard");
            LanguageAPI.Add("PCP_" + upperName + "_PICKUP", "Chance to devastate on hit");
            LanguageAPI.Add("PCP_" + upperName + "_DESC", $"On hit, you have a <style=cIsDamage>{Main.IntergamemodeChessboard_InitialChancetoInflict.Value}% chance</style> <style=cStack>(+{Main.IntergamemodeChessboard_AdditionalChancetoInflict.Value}% per stack)</style> to inflict <style=cIsUtility>the Eclipse 8 Permanent Health debuff</style> <style=cStack>(+2 stacks of Curse per item stack)</style> while also <style=cIsDamage>adding +{Main.IntergamemodeChessboard_DebuffStacks.Value} stacks of stackable debuffs already on the enemy</style> <style=cStack>(+{Main.IntergamemodeChessboard_DebuffStacks.Value} per stack)</style> and <style=cIsDamage>decreasing their movement speed by {Main.IntergamemodeChessboard_MovementSpeedReduction.Value * 100}% permanently.</style>" );
            LanguageAPI.Add("PCP_" + upperName + "_LORE", "How the exact fuck is this even a thing, too broken imo");
        }
        private static void AddHooks(ItemDef itemDefToHooks)
        {
            On.RoR2.GlobalEventManager.OnHitEnemy += (On.RoR2.GlobalEventManager.orig_OnHitEnemy orig, RoR2.GlobalEventManager self, RoR2.DamageInfo damageInfo, UnityEngine.GameObject victim) =>
            {
                // orig runs first, so the triggering hit is fully processed before any debuffs are
                // added.
                orig(self, damageInfo, victim);
                // attacker.master is required because the roll below passes it to CheckRoll.
                if (!NetworkServer.active || !damageInfo.attacker || !victim || !damageInfo.attacker.TryGetComponent<CharacterBody>(out CharacterBody attacker) || !attacker.inventory || !attacker.master || !victim.TryGetComponent<CharacterBody>(out CharacterBody victimBody))
                {
                    return;
                }


                int itemCount = attacker.inventory.GetItemCountEffective(itemDefToHooks);
                if (itemCount <= 0)
                {
                    return;
                }

                // The initial chance plus the additional chance per extra stack, times the proc
                // coefficient. With 5 and 2.5 at 3 stacks and proc 1, this gives 10 percent.
                float calculatedInflictChance = ((Main.IntergamemodeChessboard_InitialChancetoInflict.Value + ((itemCount - 1) * Main.IntergamemodeChessboard_AdditionalChancetoInflict.Value)) * damageInfo.procCoefficient);
                if (!Util.CheckRoll(calculatedInflictChance, attacker.master))
                    return;
                // Rounded to the nearest integer: a setting of 0.5 with 3 stacks gives 1.5, which
                // rounds to 2.
                int debuffCountToApply = Mathf.RoundToInt(Main.IntergamemodeChessboard_DebuffStacks.Value * itemCount);
                foreach (BuffDef buffDef in BuffCatalog.buffDefs)
                {
                    // Only debuffs the victim already carries are raised. PermanentCurse is
                    // skipped here because it gets its own count below, and non-stacking debuffs
                    // are left alone.
                    if (buffDef && buffDef.isDebuff && buffDef.canStack && buffDef != RoR2Content.Buffs.PermanentCurse && victimBody.HasBuff(buffDef))
                    {
                        for (int i = 0; i < debuffCountToApply; i++)
                        {
                            victimBody.AddBuff(buffDef);
                        }
                    }
                }
                
                // One curse for the first stack plus two for each extra stack, so 3 stacks give 5.
                int permanentCurseCountToApply = 1 + (2 * (itemCount - 1));
                for (int i = 0; i < permanentCurseCountToApply; i++)
                {
                    victimBody.AddBuff(RoR2Content.Buffs.PermanentCurse);
                }
                
                // DevastateMovement cannot stack, so it is added only when it is missing.
                if (!victimBody.HasBuff(DevastateMovement))
                {
                    victimBody.AddBuff(DevastateMovement);
                }

            };
            RecalculateStatsAPI.GetStatCoefficients += DevastateMovementBuffBehavior;
        }

        private static void DevastateMovementBuffBehavior(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            if (sender.HasBuff(DevastateMovement))
            {
                // Clamp01 keeps the factor between 0 and 1. A reduction of 0.3 multiplies speed by
                // 0.7, and any setting of 1 or more gives 0.
                args.moveSpeedTotalMult *= 1f - Mathf.Clamp01(Main.IntergamemodeChessboard_MovementSpeedReduction.Value);
            }
        }
        
        public static void Initiate()
        {
            ItemAPI.Add(new CustomItem(itemDefinition, CreateDisplayRules()));
            AddTokens();
            CreateBuff();
            AddHooks(itemDefinition);
        }
    }
}

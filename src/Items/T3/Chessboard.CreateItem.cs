/*
 * Builds the Devastator Chessboard's ItemDef as a removable, visible Tier3 item tagged Damage and
 * AIBlacklist. Its four text tokens follow the "PCP_" + upperName + suffix pattern, and its model
 * and icon come from LoadPrefab and LoadSprite.
 */
using RoR2;
using UnityEngine;

namespace QuanoBex.Items.T3
{
    internal partial class Chessboard
    {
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
    }
}

// Stand-in for the game's own code (namespace RoR2). Not the game: only the members that the
// plug-in and the start call, doing the game's part for them: catalogs, masters, bodies, items,
// buffs, stats, hits and deaths.
using System;
using System.Collections.Generic;
using System.Linq;
using R2API;
using UnityEngine;

namespace RoR2
{
    public enum ItemIndex { None = -1 }

    public enum BuffIndex { None = -1 }

    public enum ItemTier { Tier1, Tier2, Tier3, VoidTier1 }

    public enum ItemTag { Damage, Healing, AIBlacklist }

    public enum TeamIndex { Player, Monster }

    [Flags]
    public enum DamageType : uint
    {
        PoisonOnHit = 1
    }

    public class ItemDef : ScriptableObject
    {
        public string nameToken;
        public string pickupToken;
        public string descriptionToken;
        public string loreToken;
        public ItemTag[] tags;
        public ItemTier deprecatedTier;
        public bool canRemove;
        public bool hidden;
        public GameObject pickupModelPrefab;
        public Sprite pickupIconSprite;
        public ItemIndex itemIndex { get; internal set; } = ItemIndex.None;
    }

    public class BuffDef : ScriptableObject
    {
        public Color buffColor;
        public bool canStack;
        public bool isDebuff;
        public bool isHidden;
        public Sprite iconSprite;
        public BuffIndex buffIndex { get; internal set; } = BuffIndex.None;

        internal static BuffDef Game(string name, bool canStack, bool isDebuff) =>
            new BuffDef { name = name, canStack = canStack, isDebuff = isDebuff, iconSprite = new Sprite { name = name } };
    }

    public class ResourceAvailability
    {
        private bool available;
        private Action onAvailable;

        public void CallWhenAvailable(Action callback)
        {
            if (available) callback();
            else onAvailable += callback;
        }

        internal void MakeAvailable()
        {
            available = true;
            onAvailable?.Invoke();
            onAvailable = null;
        }
    }

    public static class ItemCatalog
    {
        public static readonly ResourceAvailability availability = new ResourceAvailability();
        internal static readonly List<ItemDef> added = new List<ItemDef>();
        /// <summary>
        /// The game's catalog holds all of its items. Here only these two come before the added
        /// ones, and they have no name tokens.
        /// </summary>
        private static readonly ItemDef[] gameItemDefs =
        {
            new ItemDef { name = "CommonItem", deprecatedTier = ItemTier.Tier1 },
            new ItemDef { name = "VoidCommonItem", deprecatedTier = ItemTier.VoidTier1 }
        };

        public static ItemDef[] itemDefs { get; private set; } = new ItemDef[0];

        /// <summary>
        /// Builds the catalog from the game's own items and the added ones, assigns their indices
        /// and makes the catalog available.
        /// </summary>
        public static void Init()
        {
            itemDefs = gameItemDefs.Concat(added).ToArray();
            for (int i = 0; i < itemDefs.Length; i++) itemDefs[i].itemIndex = (ItemIndex)i;
            availability.MakeAvailable();
        }
    }

    public static class BuffCatalog
    {
        internal static readonly List<BuffDef> added = new List<BuffDef>();
        /// <summary>
        /// Only these four of the game's buffs exist here.
        /// </summary>
        internal static readonly BuffDef[] gameBuffDefs =
        {
            RoR2Content.Buffs.PermanentCurse,
            RoR2Content.Buffs.Poisoned,
            RoR2Content.Buffs.Bleeding,
            RoR2Content.Buffs.VoidFogStrong
        };

        public static BuffDef[] buffDefs { get; private set; } = new BuffDef[0];

        public static void Init()
        {
            buffDefs = gameBuffDefs.Concat(added).ToArray();
            for (int i = 0; i < buffDefs.Length; i++) buffDefs[i].buffIndex = (BuffIndex)i;
        }
    }

    public static class RoR2Content
    {
        public static class Buffs
        {
            public static readonly BuffDef PermanentCurse = BuffDef.Game("PermanentCurse", true, true);
            public static readonly BuffDef Poisoned = BuffDef.Game("Poisoned", false, true);
            public static readonly BuffDef Bleeding = BuffDef.Game("Bleeding", true, true);
            public static readonly BuffDef VoidFogStrong = BuffDef.Game("VoidFogStrong", true, false);
        }
    }

    public static class LegacyResourcesAPI
    {
        /// <summary>
        /// The game's own assets by resource path; of them only the buff definitions, under
        /// BuffDefs/, are here.
        /// </summary>
        public static T Load<T>(string path) where T : UnityEngine.Object =>
            BuffCatalog.gameBuffDefs.FirstOrDefault(buffDef => "BuffDefs/" + buffDef.name == path) as T;
    }

    public static class Language
    {
        internal static readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        /// <summary>
        /// The text for a token; a token without text shows as itself.
        /// </summary>
        public static string GetString(string token) => strings.TryGetValue(token, out string text) ? text : token;
    }

    public class CharacterMaster : MonoBehaviour
    {
        public float luck;
        internal CharacterBody bodyInstance;

        public Inventory inventory => GetComponent<Inventory>();

        public CharacterBody GetBody() => bodyInstance;
    }

    public class Inventory : MonoBehaviour
    {
        private readonly Dictionary<ItemDef, int> items = new Dictionary<ItemDef, int>();

        public void GiveItem(ItemDef itemDef, int count)
        {
            items[itemDef] = GetItemCountEffective(itemDef) + count;
            CharacterMaster master = GetComponent<CharacterMaster>();
            if (master && master.GetBody()) master.GetBody().MarkAllStatsDirty();
        }

        public int GetItemCountEffective(ItemDef itemDef) => itemDef && items.TryGetValue(itemDef, out int count) ? count : 0;

        public int GetTotalItemCountOfTier(ItemTier itemTier) => items.Where(item => item.Key.deprecatedTier == itemTier).Sum(item => item.Value);
    }

    public class CharacterBody : MonoBehaviour
    {
        public static event Action<CharacterBody> onBodyStartGlobal;
        public static event Action<CharacterBody> onBodyDestroyGlobal;

        public CharacterMaster master;
        public float baseMaxHealth;
        public float baseRegen;
        public float baseDamage;
        public float baseMoveSpeed;
        private readonly Dictionary<BuffIndex, int> buffs = new Dictionary<BuffIndex, int>();
        private bool statsDirty;

        public float maxHealth { get; private set; }
        public float regen { get; private set; }
        public float damage { get; private set; }
        public float moveSpeed { get; private set; }
        public Inventory inventory => master ? master.inventory : null;
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public HealthComponent healthComponent => GetComponent<HealthComponent>();

        /// <summary>
        /// Run by the engine before the body's first update: it becomes its master's body, gets
        /// its stats and full health, and every listener hears of it.
        /// </summary>
        public void Start()
        {
            if (master) master.bodyInstance = this;
            RecalculateStats();
            onBodyStartGlobal?.Invoke(this);
        }

        private void OnDestroy() => onBodyDestroyGlobal?.Invoke(this);

        /// <summary>
        /// Run by the engine at each update; only stats marked dirty are recalculated.
        /// </summary>
        public void FixedUpdate()
        {
            if (statsDirty) RecalculateStats();
        }

        public void MarkAllStatsDirty() => statsDirty = true;

        private void RecalculateStats()
        {
            RecalculateStatsAPI.StatHookEventArgs args = RecalculateStatsAPI.Collect(this);
            float oldMaxHealth = maxHealth;
            // Stats come only from the base values and the R2API hook arguments. The game also
            // adds level growth and the effects of its own items.
            maxHealth = baseMaxHealth * (1 + args.healthMultAdd);
            regen = baseRegen + args.baseRegenAdd;
            damage = baseDamage * (1 + args.damageMultAdd);
            moveSpeed = baseMoveSpeed * args.moveSpeedTotalMult;
            // Health follows a rise of max health and never stays above it.
            healthComponent.health = Math.Min(healthComponent.health + Math.Max(0, maxHealth - oldMaxHealth), maxHealth);
            statsDirty = false;
        }

        public int GetBuffCount(BuffDef buffDef) => buffDef && buffs.TryGetValue(buffDef.buffIndex, out int count) ? count : 0;

        public bool HasBuff(BuffDef buffDef) => GetBuffCount(buffDef) > 0;

        /// <summary>
        /// One more stack; a buff that cannot stack stays at one.
        /// </summary>
        public void AddBuff(BuffDef buffDef)
        {
            if (buffDef.canStack || !HasBuff(buffDef)) SetBuffCount(buffDef.buffIndex, GetBuffCount(buffDef) + 1);
        }

        public void SetBuffCount(BuffIndex buffType, int newCount)
        {
            buffs[buffType] = newCount;
            MarkAllStatsDirty();
        }
    }

    public class TeamComponent : MonoBehaviour
    {
        private static readonly List<TeamComponent> instances = new List<TeamComponent>();

        public TeamIndex teamIndex;

        public CharacterBody body => GetComponent<CharacterBody>();

        private void Awake() => instances.Add(this);

        private void OnDestroy() => instances.Remove(this);

        public static List<TeamComponent> GetTeamMembers(TeamIndex teamIndex) => instances.Where(member => member.teamIndex == teamIndex).ToList();
    }

    public class HealthComponent : MonoBehaviour
    {
        public float health;

        public bool alive => health > 0;

        public void TakeDamage(DamageInfo damageInfo) => On.RoR2.HealthComponent.Call(this, damageInfo);

        /// <summary>
        /// The game's own part of a hit: the damage is taken, and a body brought to 0 health dies.
        /// </summary>
        internal void TakeDamageProcess(DamageInfo damageInfo)
        {
            if (!alive) return;
            // Damage comes off health exactly as given, with none of the armor or critical-hit
            // handling the game applies.
            health = Math.Max(0, health - damageInfo.damage);
            if (alive) return;
            CharacterBody attackerBody = damageInfo.attacker ? damageInfo.attacker.GetComponent<CharacterBody>() : null;
            GlobalEventManager.OnCharacterDeath(new DamageReport
            {
                attackerBody = attackerBody,
                attackerMaster = attackerBody ? attackerBody.master : null,
                victimTeamIndex = GetComponent<TeamComponent>().teamIndex
            });
        }
    }

    public class DamageInfo
    {
        public GameObject attacker;
        public float damage;
        public float procCoefficient;
        public DamageType damageType;
    }

    public class DamageReport
    {
        public CharacterBody attackerBody;
        public CharacterMaster attackerMaster;
        public TeamIndex victimTeamIndex;
    }

    public class GlobalEventManager : MonoBehaviour
    {
        public static event Action<DamageReport> onCharacterDeathServer;

        internal static void OnCharacterDeath(DamageReport damageReport) => onCharacterDeathServer?.Invoke(damageReport);

        public void OnHitEnemy(DamageInfo damageInfo, GameObject victim) => On.RoR2.GlobalEventManager.Call(this, damageInfo, victim);

        /// <summary>
        /// The game's own on-hit effects; of them only the poison of a hit that carries
        /// PoisonOnHit is here.
        /// </summary>
        internal void OnHitEnemyProcess(DamageInfo damageInfo, GameObject victim)
        {
            if ((damageInfo.damageType & DamageType.PoisonOnHit) != 0 && victim && victim.TryGetComponent(out CharacterBody victimBody))
            {
                victimBody.AddBuff(RoR2Content.Buffs.Poisoned);
            }
        }
    }

    public static class Util
    {
        private static readonly Random random = new Random();

        /// <summary>
        /// Rolls percentChance out of 100, once more per point of the master's luck: the best
        /// roll counts for positive luck, the worst for negative.
        /// </summary>
        public static bool CheckRoll(float percentChance, CharacterMaster effectOriginMaster)
        {
            if (percentChance <= 0f) return false;
            if (percentChance >= 100f) return true;
            int luck = effectOriginMaster ? (int)Math.Ceiling(effectOriginMaster.luck) : 0;
            bool success = random.NextDouble() * 100 < percentChance;
            for (int i = 0; i < Math.Abs(luck); i++)
            {
                bool roll = random.NextDouble() * 100 < percentChance;
                success = luck > 0 ? success || roll : success && roll;
            }
            return success;
        }
    }

    public class CharacterModel
    {
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
        }
    }

    public class ItemDisplay : MonoBehaviour
    {
        public CharacterModel.RendererInfo[] rendererInfos;
    }
}

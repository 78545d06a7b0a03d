// The start: a console program that does the host's part and no more, BepInEx's chainloader and
// the game's run, reading one command a line from standard input (see README.md).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using LookingGlass.ItemStatsNameSpace;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace QuanoBex.Example
{
    /// <summary>
    /// Holds the spawned bodies and the event manager between commands. Commands run in input
    /// order, so "load" has to come before anything that uses the catalogs.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Maps a spawn name to its latest body. Respawn overwrites the entry. A body destroyed by
        /// a killing hit keeps its entry, which is why Show filters with the Unity object's truth
        /// test.
        /// </summary>
        private static readonly Dictionary<string, CharacterBody> bodies = new Dictionary<string, CharacterBody>();
        /// <summary>
        /// Set only by Load, so "hit" only works after "load".
        /// </summary>
        private static GlobalEventManager globalEventManager;

        public static void Main()
        {
            // With the invariant culture, float.Parse reads "12.5" the same on every machine, not
            // only Number's output.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Everything from '#' on is a comment. A null separator splits on any whitespace
                // and RemoveEmptyEntries drops the runs, so "give p X 2  # note" gives four words.
                // Blank and comment-only lines are skipped.
                string[] words = line.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                try
                {
                    Run(words);
                }
                catch (Exception err)
                {
                    // Any failure is printed as one line and the loop goes on. This covers a
                    // missing word, an unknown spawn name (KeyNotFoundException) or an item absent
                    // from the catalog (First throws). J2 relies on "error in 'give p PirateCoin
                    // 1'".
                    Console.WriteLine($"error in '{line.Trim()}': {err.Message}");
                }
            }
        }

        private static void Run(string[] words)
        {
            // Arguments are positional. For example, "hit p m 1000 1" gives attacker p, victim m,
            // damage 1000 and proc coefficient 1.
            switch (words[0])
            {
                case "plugin":
                    // Only declares the GUID as installed. It has to precede "load" to matter,
                    // because Load checks PluginInfos there.
                    Chainloader.PluginInfos[words[1]] = new PluginInfo();
                    break;
                case "load":
                    Load();
                    break;
                case "spawn":
                    // The master and its inventory live on their own object. They outlive the
                    // body, so "respawn" can hand the same items and luck to a new body.
                    var master = new GameObject(words[1]).AddComponent<CharacterMaster>();
                    master.gameObject.AddComponent<Inventory>();
                    Spawn(words[1], master, (TeamIndex)Enum.Parse(typeof(TeamIndex), words[2]));
                    break;
                case "give":
                    // The item is found by its internal name in the catalog that "load" built.
                    bodies[words[1]].inventory.GiveItem(ItemCatalog.itemDefs.First(itemDef => itemDef.name == words[2]), int.Parse(words[3]));
                    break;
                case "buff":
                    BuffDef buffDef = BuffCatalog.buffDefs.First(b => b.name == words[2]);
                    // Adds one stack at a time, so a buff that cannot stack stops at one whatever
                    // the count.
                    for (int i = 0; i < int.Parse(words[3]); i++) bodies[words[1]].AddBuff(buffDef);
                    break;
                case "luck":
                    // Luck sits on the master, so it survives respawn and is what Stats passes to
                    // LookingGlass.
                    bodies[words[1]].master.luck = float.Parse(words[2]);
                    break;
                case "hit":
                    Hit(bodies[words[1]], words[2], float.Parse(words[3]), float.Parse(words[4]));
                    break;
                case "respawn":
                    CharacterBody old = bodies[words[1]];
                    // The team is read before Destroy, and the new body reuses the old master.
                    TeamIndex team = old.teamComponent.teamIndex;
                    UnityEngine.Object.Destroy(old.gameObject);
                    Spawn(words[1], old.master, team);
                    break;
                case "show":
                    Show(words[1]);
                    break;
                case "items":
                    // The two built-in stub items have no nameToken, so only added items print:
                    // name, tier, then the name, pickup and description texts.
                    foreach (ItemDef itemDef in ItemCatalog.itemDefs.Where(itemDef => itemDef.nameToken != null))
                    {
                        Console.WriteLine($"{itemDef.name} {itemDef.deprecatedTier} | {Language.GetString(itemDef.nameToken)} | {Language.GetString(itemDef.pickupToken)} | {Language.GetString(itemDef.descriptionToken)}");
                    }
                    break;
                case "stats":
                    Stats(bodies[words[1]], ItemCatalog.itemDefs.First(itemDef => itemDef.name == words[2]));
                    break;
                default:
                    Console.WriteLine($"unknown command '{words[0]}'");
                    break;
            }
        }

        /// <summary>
        /// The chainloader adds the plug-in (its Awake runs), then the game starts: the content of
        /// installed plug-ins is added, the catalogs are built and the item catalog is available.
        /// </summary>
        private static void Load()
        {
            new GameObject("BepInEx_Manager").AddComponent<Main>();
            // The bdVariant buff joins the content only when the VAPI GUID was declared. This must
            // precede BuffCatalog.Init, which gives added buffs their indices.
            if (Chainloader.PluginInfos.ContainsKey("com.Nebby.VAPI")) ContentAddition.AddBuffDef(VAPI.VAPIContent.Buffs.bdVariant);
            NetworkServer.active = true;
            globalEventManager = new GameObject("GlobalEventManager").AddComponent<GlobalEventManager>();
            // Buffs are indexed before ItemCatalog.Init fires its availability callbacks, so code
            // waiting on the item catalog finds every buff index set.
            BuffCatalog.Init();
            ItemCatalog.Init();
        }

        private static void Spawn(string name, CharacterMaster master, TeamIndex team)
        {
            var bodyObject = new GameObject(name);
            bodyObject.AddComponent<TeamComponent>().teamIndex = team;
            bodyObject.AddComponent<HealthComponent>();
            CharacterBody body = bodyObject.AddComponent<CharacterBody>();
            body.master = master;
            body.baseMaxHealth = 100;
            body.baseRegen = 1;
            body.baseDamage = 10;
            body.baseMoveSpeed = 7;
            // A later spawn or respawn of the same name replaces the entry.
            bodies[name] = body;
            // There is no engine loop, so Start is called here. Health starts at 0 and rises with
            // max health: 0 + (100 - 0) gives full health 100. The global start event lets
            // listeners count the new body, for example as an ally.
            body.Start();
        }

        /// <summary>
        /// A hit as the game deals it; a victim brought to 0 health is removed.
        /// </summary>
        private static void Hit(CharacterBody attacker, string victimName, float damage, float procCoefficient)
        {
            CharacterBody victim = bodies[victimName];
            var damageInfo = new DamageInfo { attacker = attacker.gameObject, damage = damage, procCoefficient = procCoefficient };
            // Damage is taken before the on-hit effects, so a killing hit still runs them before
            // the victim is removed.
            victim.healthComponent.TakeDamage(damageInfo);
            globalEventManager.OnHitEnemy(damageInfo, victim.gameObject);
            if (!victim.healthComponent.alive)
            {
                UnityEngine.Object.Destroy(victim.gameObject);
                Console.WriteLine($"{victimName} died");
            }
        }

        private static void Show(string name)
        {
            // "give" and "buff" only mark stats dirty. Each living body is updated first so the
            // printed values are current; for example, J6's regen only changes here.
            foreach (CharacterBody body in bodies.Values.Where(body => body)) body.FixedUpdate();
            CharacterBody shown = bodies[name];
            // Buffs are listed in catalog order as name:count. The game's buffs come before added
            // ones, so Poisoned precedes bdVariant.
            string buffs = string.Join(",", BuffCatalog.buffDefs.Where(shown.HasBuff).Select(buffDef => buffDef.name + ":" + shown.GetBuffCount(buffDef)));
            Console.WriteLine($"{name} maxHealth={Number(shown.maxHealth)} health={Number(shown.healthComponent.health)} regen={Number(shown.regen)} damage={Number(shown.damage)} moveSpeed={Number(shown.moveSpeed)} buffs={buffs}");
        }

        /// <summary>
        /// LookingGlass' rows for the item at the body's stack count, with its master's luck and
        /// proc 1.
        /// </summary>
        private static void Stats(CharacterBody body, ItemDef itemDef)
        {
            // The table is keyed by the item's catalog index as an int.
            if (!ItemDefinitions.allItemDefinitions.TryGetValue((int)itemDef.itemIndex, out ItemStatsDef stats))
            {
                Console.WriteLine($"no LookingGlass stats for {itemDef.name}");
                return;
            }
            int count = body.inventory.GetItemCountEffective(itemDef);
            // A chance-based item gets the master's luck, the count and a proc coefficient of 1.
            // Otherwise the master-aware calculator is used if it is set, and the count-only one
            // if not.
            List<float> values = stats.hasChance ? stats.calculateValuesNew(body.master.luck, count, 1f)
                : stats.calculateValues != null ? stats.calculateValues(body.master, count)
                : stats.calculateValuesFlat(count);
            for (int i = 0; i < stats.descriptions.Count; i++)
            {
                bool percentage = stats.measurementUnits[i] == ItemStatsDef.MeasurementUnits.Percentage;
                // Percentage rows hold fractions: 0.18 prints as "18%". Other rows print as they
                // are, for example "Allies: 1".
                Console.WriteLine(stats.descriptions[i] + (percentage ? Number(values[i] * 100) + "%" : Number(values[i])));
            }
        }

        /// <summary>
        /// Rounds to at most two decimals and drops trailing zeros: 110.8 gives "110.8" and 100
        /// gives "100".
        /// </summary>
        private static string Number(float value) => value.ToString("0.##", CultureInfo.InvariantCulture);
    }
}

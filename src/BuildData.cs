/*
 * Loads a plain-text build file of per-character item tiers, synergy rules and build paths, and
 * turns them into advice for one item. ReloadIfChanged is the entry point callers poll. It rereads
 * the file only when its write time changes, refills the three shared tables in Load, and checks
 * item names against the game catalogs once they exist. Get combines the character's or Default
 * tier with matching synergy and warning rules, void-pair conversions and an optional profile
 * bonus into a final tier. GetPath and CandidateItems read the same tables, and a character's own
 * section takes precedence over Default.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using BepInEx.Logging;
using RoR2;

namespace ItemRecommender
{
    public sealed class BuildData
    {
        /// <summary>
        /// Range for tiers. Load clamps parsed tiers into it, and every adjustment in Get keeps the
        /// result inside it.
        /// </summary>
        public const int MinTier = -2;
        public const int MaxTier = 2;

        /// <summary>
        /// Splits a rule into the have name, zero to two exclamation marks, the operator '&gt;' or
        /// '&lt;&gt;', and the want name. For 'A !&gt; B', group 1 is 'A', group 2 is '!' and group
        /// 3 is '&gt;'.
        /// </summary>
        private static readonly Regex RuleRegex = new Regex(@"^(.+?)\s*(!{0,2})\s*(<>|>)\s*(.+)$");
        /// <summary>
        /// Matches one path step: a name without spaces, optionally followed by 'x' or '*' and a
        /// count. 'A x10' gives name 'A' and count '10', and the ignore-case option also accepts
        /// 'X'.
        /// </summary>
        private static readonly Regex StepRegex = new Regex(@"^(\S+?)(?:\s*[x\*]\s*(\d+))?$", RegexOptions.IgnoreCase);

        private const string DefaultSection = "Default";
        private const string SynergySection = "Synergy";

        private readonly ManualLogSource log;
        private readonly string path;
        /// <summary>
        /// Maps section name to item name to entry, both case-insensitive. A header listing several
        /// names gives each of them the same Entry object.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, Entry>> sections =
            new Dictionary<string, Dictionary<string, Entry>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Rules in file order. A two-way rule is stored as two entries.
        /// </summary>
        private readonly List<Synergy> rules = new List<Synergy>();
        /// <summary>
        /// Maps section name to its build paths, each path an ordered list of steps.
        /// </summary>
        private readonly Dictionary<string, List<List<PathStep>>> paths =
            new Dictionary<string, List<List<PathStep>>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Write time of the last loaded file. MinValue makes the first successful check load.
        /// </summary>
        private DateTime loadedStamp = DateTime.MinValue;
        /// <summary>
        /// Cleared after each load so that the next call rechecks names against the catalogs.
        /// </summary>
        private bool validated;

        public BuildData(string path, ManualLogSource log)
        {
            this.path = path;
            this.log = log;
        }

        // Reloads when builds.txt is edited.
        public void ReloadIfChanged()
        {
            DateTime stamp;
            try
            {
                if (!File.Exists(path)) return; // missing file (its date is a placeholder): keep whatever is loaded
                stamp = File.GetLastWriteTimeUtc(path);
            }
            catch
            {
                return; // unreadable date: keep whatever is loaded
            }
            // Any change in write time, earlier or later, triggers a full reload.
            if (stamp != loadedStamp)
            {
                loadedStamp = stamp;
                Load();
                // Reset after Load so the new names get checked. ValidateOnce runs on every call
                // but does nothing once it has succeeded.
                validated = false;
            }
            ValidateOnce();
        }

        private void Load()
        {
            // All three tables are emptied before reading, so a read failure below leaves nothing
            // loaded rather than the previous data.
            sections.Clear();
            rules.Clear();
            paths.Clear();
            string[] lines;
            try
            {
                lines = File.ReadAllLines(path);
            }
            catch (Exception e)
            {
                log.LogError("Could not read " + path + ": " + e.Message);
                return;
            }
            // "Default" is the base for every character; lines before the first
            // [header] belong to it.
            var current = new List<string> { DefaultSection };
            for (var i = 0; i < lines.Length; i++)
            {
                var line = lines[i].Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;

                // [Sektion], [A, B, C] oder [A,B,C]: Sektionsnamen sind die internen Charakternamen
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    // A header replaces the target list and blank names are dropped. A header such
                    // as '[ ]' or '[,]' leaves no target, so the lines after it are stored nowhere
                    // until the next header.
                    current = new List<string>();
                    foreach (var name in line.Substring(1, line.Length - 2).Split(','))
                        if (name.Trim().Length > 0) current.Add(name.Trim());
                    continue;
                }

                // "Path: Item x10 > Item x5 > ..." adds a build path to the current sections
                if (line.StartsWith("Path:", StringComparison.OrdinalIgnoreCase))
                {
                    // Line numbers passed on are one-based, for the warnings.
                    var steps = ParsePath(line.Substring(5), i + 1);
                    foreach (var name in current)
                    {
                        List<List<PathStep>> list;
                        if (!paths.TryGetValue(name, out list))
                        {
                            // The key is created even when the path parsed to no steps. A section
                            // with only empty Path lines therefore still hides Default in GetPath.
                            paths[name] = list = new List<List<PathStep>>();
                        }
                        if (steps.Count > 0) list.Add(steps);
                    }
                    continue;
                }

                var parts = line.Split('|');
                for (var p = 0; p < parts.Length; p++) parts[p] = parts[p].Trim();

                // "A > B" synergy rule inside the [Synergy] section
                if (current.Count == 1 && current[0].Equals(SynergySection, StringComparison.OrdinalIgnoreCase))
                {
                    ParseRule(parts, i + 1);
                    continue;
                }

                int tier;
                // A line needs at least an item and an integer tier, e.g. 'A | 1'.
                if (parts.Length < 2 || !int.TryParse(parts[1], out tier))
                {
                    log.LogWarning(string.Format(
                        "builds.txt line {0}: expected 'Item | Tier | DE | EN'", i + 1));
                    continue;
                }
                // The tier is clamped, so 5 becomes 2 and -7 becomes -2. When only a German text
                // is given (three parts), the English text falls back to it.
                var entry = new Entry
                {
                    Tier = Math.Max(MinTier, Math.Min(MaxTier, tier)),
                    De = parts.Length > 2 ? parts[2] : "",
                    En = parts.Length > 3 ? parts[3] : (parts.Length > 2 ? parts[2] : ""),
                };
                foreach (var name in current)
                {
                    Dictionary<string, Entry> section;
                    if (!sections.TryGetValue(name, out section))
                    {
                        sections[name] = section = new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);
                    }
                    // A repeated item in the same section overwrites the earlier line.
                    section[parts[0]] = entry;
                }
            }
            log.LogInfo(string.Format("Loaded builds: {0} sections, {1} synergy rules, {2} build paths",
                sections.Count, rules.Count, paths.Count));
        }

        private List<PathStep> ParsePath(string text, int lineNo)
        {
            var steps = new List<PathStep>();
            // Steps may be separated by '>', '<' or ','. Empty pieces from doubled separators are
            // skipped.
            foreach (var raw in text.Split(new[] { '>', '<', ',' }))
            {
                var step = raw.Trim();
                if (step.Length == 0) continue;
                var match = StepRegex.Match(step);
                if (!match.Success)
                {
                    log.LogWarning(string.Format(
                        "builds.txt line {0}: expected 'Path: Item x10 > Item x5 > ...', got '{1}'", lineNo, step));
                    continue;
                }
                // A missing count means one, and counts below one also become one, so 'A x0'
                // targets a single stack.
                var target = match.Groups[2].Success ? Math.Max(1, int.Parse(match.Groups[2].Value)) : 1;
                steps.Add(new PathStep { Item = match.Groups[1].Value, Target = target });
            }
            return steps;
        }

        /// <summary>
        /// A character's own paths replace Default's entirely rather than adding to them. Returns
        /// null when neither section has any.
        /// </summary>
        public List<List<PathStep>> GetPath(string bodyName)
        {
            List<List<PathStep>> list;
            if (bodyName != null && paths.TryGetValue(bodyName, out list)) return list;
            return paths.TryGetValue(DefaultSection, out list) ? list : null;
        }

        // Every item the data has an opinion on for this body.
        public IEnumerable<string> CandidateItems(string bodyName)
        {
            // Union of Default, the character section and the wanted item of every positive rule,
            // whether or not the rule's have item is held. Duplicates collapse case-insensitively.
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            Dictionary<string, Entry> section;
            if (sections.TryGetValue(DefaultSection, out section)) names.UnionWith(section.Keys);
            if (bodyName != null && sections.TryGetValue(bodyName, out section)) names.UnionWith(section.Keys);
            foreach (var rule in rules)
            {
                if (rule.Kind > 0) names.Add(rule.Want);
            }
            return names;
        }

        // Warns (once per load) about item names that don't exist in this game version.
        private void ValidateOnce()
        {
            // Returns without setting the flag while the catalog is empty, so the check is retried
            // on a later call.
            if (validated || ItemCatalog.itemCount == 0) return; // catalog not built yet
            validated = true;
            // Collects names from every section, both sides of every rule and every path step, so
            // each unknown name is warned about once.
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var section in sections.Values)
                foreach (var name in section.Keys) names.Add(name);
            foreach (var rule in rules)
            {
                names.Add(rule.Have);
                names.Add(rule.Want);
            }
            foreach (var list in paths.Values)
                foreach (var steps in list)
                    foreach (var step in steps) names.Add(step.Item);
            foreach (var name in names)
            {
                // A name passes if it is either an item or an equipment.
                if (ItemCatalog.FindItemIndex(name) == ItemIndex.None
                    && EquipmentCatalog.FindEquipmentIndex(name) == EquipmentIndex.None)
                {
                    log.LogWarning("builds.txt: unknown item/equipment name '" + name + "'");
                }
            }
        }

        /// <summary>
        /// A character entry wins over Default, and null is returned when neither has the item. No
        /// other section is consulted.
        /// </summary>
        private Entry Lookup(string bodyName, string itemName)
        {
            Dictionary<string, Entry> section;
            Entry entry;
            if (bodyName != null && sections.TryGetValue(bodyName, out section) &&
                section.TryGetValue(itemName, out entry)) return entry;
            if (sections.TryGetValue(DefaultSection, out section) &&
                section.TryGetValue(itemName, out entry)) return entry;
            return null;
        }

        /// <summary>
        /// Items with no entry count as neutral tier 0.
        /// </summary>
        private int TierOf(string bodyName, string itemName)
        {
            var entry = Lookup(bodyName, itemName);
            return entry != null ? entry.Tier : 0;
        }

        public Advice Get(string bodyName, string itemName, Func<string, int> countOf, bool german, BuildProfile profile = null)
        {
            var advice = new Advice();
            var entry = Lookup(bodyName, itemName);
            var tier = entry != null ? entry.Tier : 0;
            if (entry != null) advice.Reason = german ? entry.De : entry.En;

            // Stays 0 unless a matching warning rule's have item is held. It then holds the most
            // negative Kind, so rules of kind -1 and -2 give -2.
            var trapped = 0;
            foreach (var rule in rules)
            {
                if (!rule.Want.Equals(itemName, StringComparison.OrdinalIgnoreCase)) continue;
                // A rule applies only while countOf reports its have item as held.
                if (countOf(rule.Have) <= 0) continue;
                var reason = DisplayName(rule.Have) + ": " + (german ? rule.De : rule.En);
                if (rule.Kind > 0)
                {
                    advice.SynergyReasons.Add(reason);
                    advice.RuleHaves.Add(rule.Have);
                }
                else
                {
                    advice.Warnings.Add(reason);
                    trapped = Math.Min(trapped, rule.Kind);
                }
            }

            // Void items convert their pair partner on pickup, so weigh the whole
            // item you'd end up with rather than what you hold (Bands, Bundle of
            // Fireworks, Nkuhana's Opinion, ...).
            int outerFloor;
            // VoidWarnings returns its own worst mark and sets outerFloor. The floor stays at
            // MinTier unless a held void partner is worth having.
            trapped = Math.Min(trapped, VoidWarnings(bodyName, itemName, tier, countOf, german, advice, out outerFloor));

            try
            {
                // A null profile is skipped. Any exception from Apply is logged, and the advice
                // built so far is kept.
                profile?.Apply(itemName, advice, german);
            }
            catch (Exception e)
            {
                log.LogWarning("Build analysis failed for " + itemName + ": " + e.Message);
            }

            // Only non-negative tiers are adjusted. Tier 1 with a synergy and Bonus 12 gives
            // 1+2=3, clamped to 2. Tier 0 with no synergy and Bonus 6 becomes 1. Tier 1 with Bonus
            // -10 drops to 0.
            if (tier >= 0)
            {
                // synergies and a strong build bonus lift an item, a weak one lowers it
                var bonus = (advice.SynergyReasons.Count > 0 ? 1 : 0) + (advice.Bonus >= 12 ? 1 : 0);
                tier = Math.Min(MaxTier, tier + bonus);
                if (tier == 0 && advice.Bonus >= 6) tier = 1;
                if (tier > 0 && advice.Bonus <= -10) tier--;
            }
            // The void floor is applied after the bonus steps and the trap cap last, so a held
            // warning wins: a floor of 1 with trapped -1 ends at -1.
            tier = Math.Max(tier, outerFloor);
            if (trapped < 0) tier = Math.Min(tier, trapped);
            advice.Tier = tier;
            return advice;
        }

        private int VoidWarnings(string bodyName, string itemName, int ownTier,
            Func<string, int> countOf, bool german, Advice advice, out int outerFloor)
        {
            // The MinTier default makes the caller's Math.Max a no-op when no pair applies.
            outerFloor = MinTier;
            var self = ItemCatalog.FindItemIndex(itemName);
            // Returns 0 and no floor when the name is not in the item catalog or the relationship
            // type is not loaded.
            if (self == ItemIndex.None || DLC1Content.ItemRelationshipTypes.ContagiousItem == null) return 0;
            var worst = 0;
            foreach (var pair in ItemCatalog.GetItemPairsForRelationship(DLC1Content.ItemRelationshipTypes.ContagiousItem))
            {
                // Pairs with a missing definition on either side are skipped. Marks and floor
                // accumulate across all remaining pairs.
                if (!pair.itemDef1 || !pair.itemDef2) continue;
                var mine = pair.itemDef1.name;
                var other = pair.itemDef2.name;
                // Here the offered item is the itemDef2 side while itemDef1 stacks are held, and
                // picking it up would convert them.
                if (pair.itemDef2.itemIndex == self)
                {
                    var have = countOf(mine);
                    if (have <= 0) continue;
                    var outer = TierOf(bodyName, mine);
                    // A conversion counts as worth it only when the offered item's tier is
                    // strictly higher than the held one's. Equal or lower tiers produce a warning,
                    // marked -2 if the held item is tier 1 or 2, otherwise -1.
                    if (ownTier > outer)
                    {
                        advice.SynergyReasons.Add(german
                            ? string.Format("Ersetzt deine {0}x {1} – hier lohnt es sich.", have, DisplayName(mine))
                            : string.Format("Replaces your {0}x {1} – worth it here.", have, DisplayName(mine)));
                    }
                    else
                    {
                        var mark = outer >= 1 ? -2 : -1;
                        advice.Warnings.Add(german
                            ? string.Format("Wandelt deine {0}x {1} in {2} um!", have, DisplayName(mine), DisplayName(other))
                            : string.Format("Converts your {0}x {1} into {2}!", have, DisplayName(mine), DisplayName(other)));
                        worst = Math.Min(worst, mark);
                    }
                }
                else if (pair.itemDef1.itemIndex == self && countOf(other) > 0)
                {
                    var stacks = countOf(other);
                    var outer = TierOf(bodyName, other);
                    // A partner rated negative passes its tier on as the warning mark. Otherwise
                    // the floor becomes at least 1, so a partner at tier 2 lifts the offered item
                    // to 2.
                    if (outer < 0)
                    {
                        advice.Warnings.Add(german
                            ? "Wird zu " + DisplayName(other) + " – das lohnt sich hier nicht."
                            : "Turns into " + DisplayName(other) + " – not worth it here.");
                        worst = Math.Min(worst, outer);
                    }
                    else
                    {
                        advice.SynergyReasons.Add(german
                            ? string.Format("Wird zu {0} (du hast {1}x) – mehr Stacks!", DisplayName(other), stacks)
                            : string.Format("Becomes {0} (you have {1}x) – more stacks!", DisplayName(other), stacks));
                        outerFloor = Math.Max(outerFloor, Math.Max(1, outer));
                    }
                }
            }
            return worst;
        }

        // Internal name → displayed name (item names or equipment names).
        public static string DisplayName(string internalName)
        {
            // Item names are tried before equipment names. An unknown name is returned unchanged,
            // so messages still show something.
            var item = ItemCatalog.FindItemIndex(internalName);
            if (item != ItemIndex.None)
                return Language.GetString(ItemCatalog.GetItemDef(item).nameToken);
            var equipment = EquipmentCatalog.FindEquipmentIndex(internalName);
            if (equipment != EquipmentIndex.None)
                return Language.GetString(EquipmentCatalog.GetEquipmentDef(equipment).nameToken);
            return internalName;
        }

        private void ParseRule(string[] parts, int lineNo)
        {
            // Only the first '|' part holds the rule. The second part is German text and the third
            // is English, which falls back to the German.
            var match = RuleRegex.Match(parts[0]);
            if (!match.Success)
            {
                log.LogWarning(string.Format("builds.txt line {0}: expected 'A > B', 'A <> B', 'A !> B' or 'A !!> B'", lineNo));
                return;
            }
            var have = match.Groups[1].Value.Trim();
            var want = match.Groups[4].Value.Trim();
            // No exclamation marks gives kind 1, and 'A !!> B' gives -2.
            var kind = match.Groups[2].Value.Length == 0 ? 1 : -match.Groups[2].Value.Length; // ! = -1, !! = -2
            var both = match.Groups[3].Value == "<>";
            var de = parts.Length > 1 ? parts[1] : "";
            var en = parts.Length > 2 ? parts[2] : de;
            rules.Add(new Synergy { Have = have, Want = want, Kind = kind, De = de, En = en });
            // '<>' also stores the reverse rule with the same kind and texts.
            if (both) rules.Add(new Synergy { Have = want, Want = have, Kind = kind, De = de, En = en });
        }
    }
}

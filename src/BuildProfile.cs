using System;
using System.Collections.Generic;
using RoR2;

namespace ItemRecommender
{
    /// <summary>
    /// How you play (damage, health, skill, ...): the permanent stacks the body holds per item role,
    /// applied to each item's advice as a bonus and a reason.
    /// </summary>
    public sealed class BuildProfile
    {
        // Role stacks of a third of the build give Bonus 6 (a neutral item becomes good), half of it 12
        // (a tier more); an item at its cap gets -10 (a tier less).
        const int LeanBonus = 6;
        const int CapPenalty = -10;
        const int MinStacks = 3;   // a build of fewer role stacks leans on nothing yet

        readonly Dictionary<string, (int Stacks, char Role)> held = new Dictionary<string, (int, char)>(StringComparer.OrdinalIgnoreCase);
        int total;

        public static BuildProfile Of(CharacterBody body)
        {
            if (!body || !body.inventory) return null;
            var profile = new BuildProfile();
            foreach (ItemIndex index in body.inventory.itemAcquisitionOrder)
            {
                ItemDef def = ItemCatalog.GetItemDef(index);
                int stacks = body.inventory.GetItemCountPermanent(index);
                if (!def || stacks <= 0) continue;
                profile.held[def.name] = (stacks, Roles.Get(def.name, 0).Role);
                profile.total += stacks;
            }
            return profile;
        }

        public void Apply(string item, Advice advice, bool german)
        {
            char role = Roles.Get(item, 0).Role;

            // Stacks already named by a synergy rule for this item gave their reason there.
            int own = 0, defence = 0;
            foreach (var pair in held)
            {
                if (pair.Value.Role == 'H') defence += pair.Value.Stacks;
                if (pair.Value.Role == role && !advice.RuleHaves.Contains(pair.Key)) own += pair.Value.Stacks;
            }

            // A capped item's own stacks lean on nothing, or the lean would cancel its cap penalty.
            int cap = Roles.Cap(item);
            bool capped = held.TryGetValue(item, out var have) && have.Stacks >= cap;
            if (capped && !advice.RuleHaves.Contains(item)) own -= have.Stacks;

            if (own >= MinStacks && own * 3 >= total)
            {
                advice.Bonus += own * 2 >= total ? 2 * LeanBonus : LeanBonus;
                advice.BuildReasons.Add(german
                    ? string.Format("Dein Build setzt auf {0} ({1} Stacks).", RoleName(role, true), own)
                    : string.Format("Your build leans on {0} ({1} stacks).", RoleName(role, false), own));
            }
            else if (role == 'H' && defence == 0)
            {
                advice.Bonus += LeanBonus;
                advice.BuildReasons.Add(german ? "Dein Build hat noch keine Verteidigung." : "Your build has no defence yet.");
            }

            if (capped)
            {
                advice.Bonus += CapPenalty;
                advice.Notes.Add(german
                    ? string.Format("Schon am Maximum ({0}x) – mehr Stacks bringen nichts.", cap)
                    : string.Format("Already at its cap ({0}x) – more stacks add nothing.", cap));
            }
        }

        static string RoleName(char role, bool german)
        {
            switch (role)
            {
                case 'D': return german ? "Schaden" : "damage";
                case 'P': return german ? "On-Hit-Effekte" : "on-hit procs";
                case 'F': return german ? "Flächen- und On-Kill-Effekte" : "area and on-kill effects";
                case 'H': return german ? "Leben und Verteidigung" : "health and defence";
                case 'S': return german ? "Skills" : "skills";
                case 'M': return german ? "Mobilität" : "mobility";
                default: return german ? "Nutzen" : "utility";
            }
        }
    }
}

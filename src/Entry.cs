using System;
using System.Collections.Generic;

namespace ItemRecommender
{
    // One line of builds.txt: a tier (2 core, 1 good, 0 neutral, -1/-2 trap) plus
    // why. Section name is the character's internal name.
    public sealed class Entry
    {
        public int Tier;
        public string De;
        public string En;
    }

    // "Have > Want = reason" synergy rule; "<>" adds both directions,
    // "!" and "!!" turn it into a warning.
    public sealed class Synergy
    {
        public string Have;
        public string Want;
        public int Kind;
        public string De;
        public string En;
    }

    /// <summary>
    /// Result of BuildData.Get for one item. Tier ends up in -2..2 unless a synergy rule carries an
    /// out-of-range kind.
    /// </summary>
    public sealed class Advice
    {
        public int Tier;
        public string Reason;
        public int Bonus;
        public readonly List<string> SynergyReasons = new List<string>();
        public readonly List<string> Warnings = new List<string>();
        public readonly List<string> BuildReasons = new List<string>();
        public readonly List<string> Notes = new List<string>();
        public readonly HashSet<string> RuleHaves = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Tier dominates. Tier 1 with 3 synergies and Bonus 9 gives 10 + 3 + 2 = 15, and integer
        /// division drops Bonus below 4.
        /// </summary>
        public int Score => Tier * 10 + SynergyReasons.Count + Bonus / 4;
    }
}

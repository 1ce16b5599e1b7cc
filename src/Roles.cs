using System;
using System.Collections.Generic;

namespace ItemRecommender
{
    /// <summary>
    /// What each item does for a build (its role), how the community rates it (Consensus) and where
    /// more stacks stop helping (Cap), by the game's internal item names.
    /// Roles: D damage, P proc/on-hit, F area and on-kill effects, H health and defence, S skills,
    /// U utility, M mobility.
    /// </summary>
    public static class Roles
    {
        public sealed class Info
        {
            public char Role;
            public int Consensus;
        }

        const int NoCap = int.MaxValue;

        static readonly Dictionary<string, (char Role, int Consensus, int Cap)> Table =
            new Dictionary<string, (char, int, int)>(StringComparer.OrdinalIgnoreCase)
        {
            // common
            ["Syringe"] = ('D', 4, NoCap), ["Crowbar"] = ('D', 3, NoCap), ["NearbyDamageBonus"] = ('D', 3, NoCap),
            ["BossDamageBonus"] = ('D', 2, NoCap), ["FragileDamageBonus"] = ('D', 2, NoCap), ["AttackSpeedAndMoveSpeed"] = ('D', 3, NoCap),
            ["CritGlasses"] = ('P', 4, 10), ["BleedOnHit"] = ('P', 3, 10), ["StickyBomb"] = ('P', 3, 20), ["StunChanceOnHit"] = ('P', 1, NoCap),
            ["IgniteOnKill"] = ('F', 2, NoCap),
            ["Bear"] = ('H', 4, NoCap), ["Mushroom"] = ('H', 2, NoCap), ["Medkit"] = ('H', 2, NoCap), ["Tooth"] = ('H', 2, NoCap),
            ["PersonalShield"] = ('H', 2, NoCap), ["FlatHealth"] = ('H', 2, NoCap), ["HealWhileSafe"] = ('H', 1, NoCap),
            ["OutOfCombatArmor"] = ('H', 2, NoCap), ["BarrierOnKill"] = ('H', 2, NoCap),
            ["SecondarySkillMagazine"] = ('S', 3, NoCap),
            ["Hoof"] = ('M', 3, NoCap), ["SprintBonus"] = ('M', 2, NoCap),
            ["WardOnLevel"] = ('U', 2, NoCap), ["TreasureCache"] = ('U', 1, NoCap), ["Firework"] = ('U', 1, NoCap),
            ["BleedOnHitVoid"] = ('P', 2, 10), ["CritGlassesVoid"] = ('P', 2, NoCap), ["TreasureCacheVoid"] = ('U', 1, NoCap),
            // uncommon
            ["ChainLightning"] = ('P', 5, NoCap), ["Missile"] = ('P', 4, NoCap), ["FireRing"] = ('P', 4, NoCap), ["IceRing"] = ('P', 3, NoCap),
            ["DeathMark"] = ('P', 2, NoCap), ["AttackSpeedOnCrit"] = ('D', 3, NoCap), ["ExecuteLowHealthElite"] = ('D', 2, NoCap),
            ["ExplodeOnDeath"] = ('F', 3, NoCap), ["Thorns"] = ('F', 1, NoCap),
            ["Seed"] = ('H', 3, NoCap), ["Infusion"] = ('H', 3, NoCap), ["Phasing"] = ('H', 2, NoCap), ["HealOnCrit"] = ('H', 2, NoCap),
            ["TPHealingNova"] = ('H', 1, NoCap), ["Bandolier"] = ('S', 2, NoCap),
            ["SprintOutOfCombat"] = ('M', 2, NoCap), ["JumpBoost"] = ('M', 2, NoCap), ["Feather"] = ('M', 3, NoCap),
            ["EquipmentMagazine"] = ('U', 2, NoCap), ["BonusGoldPackOnKill"] = ('U', 1, 25), ["SlowOnHit"] = ('U', 1, NoCap), ["Squid"] = ('U', 1, NoCap),
            ["MissileVoid"] = ('P', 4, NoCap), ["ChainLightningVoid"] = ('P', 4, NoCap), ["ElementalRingVoid"] = ('P', 4, NoCap),
            ["MushroomVoid"] = ('H', 2, NoCap), ["ExplodeOnDeathVoid"] = ('F', 2, NoCap), ["SlowOnHitVoid"] = ('U', 2, NoCap),
            ["EquipmentMagazineVoid"] = ('S', 3, NoCap),
            // legendary and boss
            ["Behemoth"] = ('F', 5, NoCap), ["Dagger"] = ('F', 3, NoCap), ["LaserTurbine"] = ('F', 3, NoCap), ["ShockNearby"] = ('F', 2, NoCap),
            ["Icicle"] = ('F', 2, NoCap), ["HeadHunter"] = ('F', 2, NoCap),
            ["Clover"] = ('P', 4, NoCap), ["BounceNearby"] = ('P', 4, NoCap), ["MoreMissile"] = ('P', 3, NoCap),
            ["PermanentDebuffOnHit"] = ('D', 3, NoCap), ["AlienHead"] = ('S', 4, NoCap), ["UtilitySkillMagazine"] = ('S', 3, NoCap),
            ["ImmuneToDebuff"] = ('H', 3, NoCap), ["ExtraLife"] = ('H', 2, NoCap), ["BarrierOnOverHeal"] = ('H', 2, NoCap),
            ["CloverVoid"] = ('U', 2, NoCap), ["Knurl"] = ('H', 2, NoCap), ["BeetleGland"] = ('U', 1, NoCap),
        };

        // The table's item names.
        public static IEnumerable<string> Items => Table.Keys;

        // An item not in the table is utility, rated by the advice tier (tier 2 rates 3, tier 0 rates 1).
        public static Info Get(string item, int tier)
        {
            return item != null && Table.TryGetValue(item, out var row)
                ? new Info { Role = row.Role, Consensus = row.Consensus }
                : new Info { Role = 'U', Consensus = Math.Max(0, tier + 1) };
        }

        // Stacks past which the item adds nothing.
        public static int Cap(string item)
        {
            return item != null && Table.TryGetValue(item, out var row) ? row.Cap : NoCap;
        }

        /// <summary>
        /// Pick order: the advice score first, then the rating, then fewer owned stacks. Ratings stay
        /// below 10 and owned stacks count up to 99, so each part only breaks ties of the one before.
        /// </summary>
        public static int Score(string item, Advice advice, int have)
        {
            return advice.Score * 1000 + Get(item, advice.Tier).Consensus * 100 + 99 - Math.Min(Math.Max(have, 0), 99);
        }

        /// <summary>
        /// Count entries from a list sorted best first: the best of each role until count - free roles
        /// are in, then the best of the rest whatever their role, kept in score order.
        /// </summary>
        public static List<T> TopMixed<T>(List<T> sorted, Func<T, string> nameOf, int count, int free)
        {
            var picked = new bool[sorted.Count];
            var roles = new HashSet<char>();
            int taken = 0;
            for (int i = 0; i < sorted.Count && taken < count && roles.Count < count - free; i++)
                if (roles.Add(Get(nameOf(sorted[i]), 0).Role)) { picked[i] = true; taken++; }
            for (int i = 0; i < sorted.Count && taken < count; i++)
                if (!picked[i]) { picked[i] = true; taken++; }
            var result = new List<T>();
            for (int i = 0; i < sorted.Count; i++)
                if (picked[i]) result.Add(sorted[i]);
            return result;
        }
    }
}

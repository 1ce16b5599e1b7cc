/*
 * Tests the build-file rules directly, without starting a game. The constructor loads the item
 * catalogs, writes the Builds text into the test's config folder and reads it into a BuildData.
 * Get asks for advice on one item and takes held stacks from the held dictionary, which counts a
 * missing item as zero. Profile gives items both to a new body's inventory and to held, so both
 * sources agree. Nothing clears held within a test, so each Profile call adds to what earlier
 * calls put there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx.Logging;
using Example;
using RoR2;
using UnityEngine;
using Xunit;

namespace ItemRecommender.Tests
{
    public class RuleTests : Harness
    {
        /// <summary>
        /// Each line holds item, tier, a field the tests never check, and reason; a line with one
        /// field fewer takes its last field as the reason, as Crowbar shows. Lines before the first
        /// header go to Default.
        /// </summary>
        const string Builds = @"Syringe | 5 | a | b
[Default]
Crowbar | 1 | nur deutsch
CritGlasses | 1 | k | crits
Hoof | 1 | h | hoof
MissileVoid | -1 | x | x
ExplodeOnDeath | -2 | x | x
CritGlassesVoid | 2 | x | x
[CommandoBody, HuntressBody]
Hoof | -1 | c | commando
Path: Syringe x0 > Bad Name x2 > Hoof*3
[Synergy]
FireRing <> IceRing | z | together
Crowbar > Mushroom | s | heals
ShieldOnly !> Mushroom | w | poor
ShieldOnly !!> Seed | w | bad
";

        readonly BuildData data;
        readonly Dictionary<string, int> held = new Dictionary<string, int>();

        public RuleTests()
        {
            Game.LoadCatalogs(Path.Combine(AppContext.BaseDirectory, "items.txt"));
            Directory.CreateDirectory(ConfigDir);
            string file = Path.Combine(ConfigDir, "builds.txt");
            File.WriteAllText(file, Builds);
            data = new BuildData(file, new ManualLogSource("test"));
            data.ReloadIfChanged();
        }

        Advice Get(string body, string item, BuildProfile profile = null) =>
            data.Get(body, item, name => held.TryGetValue(name, out int n) ? n : 0, false, profile);

        [Fact]
        public void BuildFile_SectionsTiersAndPaths()
        {
            // Syringe's tier of 5 comes back as 2, the top tier.
            Assert.Equal((2, "b"), (Get(null, "Syringe").Tier, Get(null, "Syringe").Reason));   // before any header: Default, clamped
            Assert.Equal("nur deutsch", Get(null, "Crowbar").Reason);
            // HuntressBody shares the CommandoBody section, which overrides Hoof to -1; MageBody
            // falls back to Default's 1.
            Assert.Equal((-1, "commando"), (Get("HuntressBody", "Hoof").Tier, Get("HuntressBody", "Hoof").Reason));
            Assert.Equal(1, Get("MageBody", "Hoof").Tier);

            var steps = data.GetPath("CommandoBody")[0];
            // The path worked through: Syringe x0 becomes a target of 1, the unknown Bad Name step
            // is dropped, and Hoof*3 gives 3.
            Assert.Equal(new[] { "Syringe:1", "Hoof:3" }, steps.ConvertAll(s => s.Item + ":" + s.Target));
            Assert.Null(data.GetPath("MageBody"));
            // IceRing appears only in a <> rule and is still a candidate; Seed, named only after
            // !!>, is not.
            Assert.Contains("IceRing", data.CandidateItems(null));
            Assert.DoesNotContain("Seed", data.CandidateItems(null));
        }

        [Fact]
        public void SynergyRules_LiftItemsAndWarningsWin()
        {
            // FireRing has no tier line; holding IceRing lifts it to 1 through the two-way rule,
            // and the partner's display name is put before the reason.
            held["IceRing"] = 1;
            Advice fire = Get(null, "FireRing");
            Assert.Equal((1, "Runald's Band: together"), (fire.Tier, fire.SynergyReasons[0]));
            held["FireRing"] = 1;
            Assert.Equal(1, Get(null, "IceRing").Tier);

            // Crowbar > Mushroom would lift Mushroom, but ShieldOnly's !> warning sets it to -1
            // instead, and !!> sets Seed to -2.
            held["Crowbar"] = 1;
            held["ShieldOnly"] = 1;
            Advice mushroom = Get(null, "Mushroom");
            Assert.Equal((-1, "Transcendence: poor"), (mushroom.Tier, mushroom.Warnings[0]));
            Assert.Equal(-2, Get(null, "Seed").Tier);
        }

        [Fact]
        public void VoidPairs_WeighTheItemYouEndUpWith()
        {
            held["CritGlasses"] = 2;
            Advice lenses = Get(null, "CritGlassesVoid");   // rated above what it converts
            Assert.Equal((2, "Replaces your 2x Lens-Maker's Glasses – worth it here."), (lenses.Tier, lenses.SynergyReasons[0]));

            // ExplodeOnDeath is -2 in Default, yet with 3 of its void form held it comes back as
            // tier 1.
            held["ExplodeOnDeathVoid"] = 3;   // a neutral void item held: even a trap adds to its stacks
            Advice wisp = Get(null, "ExplodeOnDeath");
            Assert.Equal((1, "Becomes Voidsent Flame (you have 3x) – more stacks!"), (wisp.Tier, wisp.SynergyReasons[0]));

            // Missile has no line of its own; while MissileVoid, rated -1, is held, Missile gets
            // -1 and a warning.
            held["MissileVoid"] = 1;
            Advice missile = Get(null, "Missile");
            Assert.Equal((-1, "Turns into Plasma Shrimp – not worth it here."), (missile.Tier, missile.Warnings[0]));
        }

        BuildProfile Profile(params (string Item, int Count)[] items)
        {
            var go = new GameObject("Body");
            var body = go.AddComponent<CharacterBody>();
            body.inventory = go.AddComponent<Inventory>();
            foreach (var (item, count) in items)
            {
                body.inventory.GiveItemPermanent(ItemCatalog.FindItemIndex(item), count);
                held[item] = count;
            }
            return BuildProfile.Of(body);
        }

        [Fact]
        public void BuildProfile_LeansCapsAndCountsRuleItemsOnce()
        {
            Assert.Null(BuildProfile.Of(null));

            BuildProfile procs = Profile(("FireRing", 3), ("Syringe", 2));   // on-hit procs are 3 of 5 stacks
            // StickyBomb has no tier line; the on-hit lean gives it a bonus of 12 and tier 1.
            Advice bomb = Get(null, "StickyBomb", procs);
            Assert.Equal((12, 1, "Your build leans on on-hit procs (3 stacks)."), (bomb.Bonus, bomb.Tier, bomb.BuildReasons[0]));
            Assert.Equal((0, 1), (Get(null, "IceRing", procs).Bonus, Get(null, "IceRing", procs).Tier));   // FireRing counted by its rule
            Assert.Equal((6, 1, "Your build has no defence yet."), (Get(null, "Medkit", procs).Bonus, Get(null, "Medkit", procs).Tier, Get(null, "Medkit", procs).BuildReasons[0]));

            BuildProfile mixed = Profile(("CritGlasses", 10), ("Syringe", 12), ("Bear", 10));   // no role has a third
            Advice crit = Get(null, "CritGlasses", mixed);
            // 10 stacks is the cap, so the bonus is -10 and the tier drops from Default's 1 to 0.
            Assert.Equal((-10, 0), (crit.Bonus, crit.Tier));
            Assert.Equal("Already at its cap (10x) – more stacks add nothing.", crit.Notes[0]);
            Assert.Empty(Get(null, "Medkit", mixed).BuildReasons);

            Advice capped = Get(null, "CritGlasses", Profile(("CritGlasses", 10), ("Bear", 2)));   // its own stacks are the lean
            Assert.Equal((-10, 0, 0), (capped.Bonus, capped.Tier, capped.BuildReasons.Count));
            // One stack under the cap, with its own stacks as the lean, it gets +12 and rises from
            // tier 1 to 2.
            Advice below = Get(null, "CritGlasses", Profile(("CritGlasses", 9), ("Bear", 2)));
            Assert.Equal((12, 2), (below.Bonus, below.Tier));
        }

        [Fact]
        public void Roles_OrderPicksAndMixRoles()
        {
            // BFG has role U, a consensus of 3 and no cap, which Cap reports as int.MaxValue.
            Assert.Equal(('U', 3, int.MaxValue), (Roles.Get("BFG", 2).Role, Roles.Get("BFG", 2).Consensus, Roles.Cap("BFG")));

            var core = new Advice { Tier = 2 };
            var good = new Advice { Tier = 1 };
            Assert.True(Roles.Score("StunChanceOnHit", core, 0) > Roles.Score("ChainLightning", good, 0));   // tier first
            Assert.True(Roles.Score("ChainLightning", good, 5) > Roles.Score("Missile", good, 0));           // then the rating
            Assert.True(Roles.Score("Missile", good, 0) > Roles.Score("Missile", good, 1));                  // then fewer stacks

            var sorted = new List<string> { "ChainLightning", "Missile", "Syringe", "FireRing", "Bear", "Hoof" };
            // With 4 picks and a last argument of 1, FireRing and Hoof are passed over while Bear,
            // later in the list, is taken, so the result is not simply the first four.
            Assert.Equal(new[] { "ChainLightning", "Missile", "Syringe", "Bear" }, Roles.TopMixed(sorted, s => s, 4, 1));
        }
    }
}

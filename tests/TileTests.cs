/*
 * These tests cover the build-path HUD tile: where it sits, the text it shows, how hotkeys page
 * and swap items, how later pages are generated, and how page state and build-file edits carry
 * through. Each test starts a Commando run through the harness. It then drives game frames, key
 * presses, item grants or config values and compares the tile's rendered text. DamageSteps reads
 * the saved state file to count damage and proc steps on the current page.
 */
using System;
using System.IO;
using Example;
using UnityEngine;
using Xunit;

namespace ItemRecommender.Tests
{
    public class TileTests : Harness
    {
        /// <summary>
        /// Footer ending every build-path page; the rarity view ends with "F6: build path" instead.
        /// </summary>
        const string Hint = "F6: rarity · F7: swap · F5/F8: page back/next\n";

        [Fact]
        public void Tile_ShowsTheFirstPathPageUnderTheObjectives()
        {
            StartCommando();
            // Inactive children are searched too, so the tile is found even while hidden.
            PathTile tile = Hud.GetComponentInChildren<PathTile>(true);
            Transform objective = Hud.GetComponentInChildren<RoR2.UI.ObjectivePanelController>(true).transform;
            Assert.Same(objective.parent, tile.transform.parent);
            // The tile must sit right after the objective panel, under the same parent.
            Assert.Equal(objective.GetSiblingIndex() + 1, tile.transform.GetSiblingIndex());
            // Counts read held/target, and '*' marks the one highlighted step.
            Assert.Equal("Build path 1:\n"
                + "  Soldier's Syringe* 2/3 > Lens-Maker's Glasses 3/10 > Tri-Tip Dagger 1/3 > Paul's Goat Hoof 1/2 > Tougher Times 0/3 > "
                + "Predatory Instincts 0/2 > Ukulele 0/2 > AtG Missile Mk. 1 0/1 > Hopoo Feather 0/1\n  Leeching Seed 0/1\n" + Hint,
                View.Tile(Hud));

            // A met step is passed; the next unmet one is highlighted.
            Game.Give("Syringe", 1);
            // Frames are advanced so the change shows up before the text is read.
            Game.Frames(40);
            Assert.Contains("Soldier's Syringe 3/3 > Lens-Maker's Glasses* 3/10", View.Tile(Hud));

            Plugin.ShowBuildPath.Value = false;
            Game.Frames(40);
            Assert.Equal("Build path tile: hidden\n", View.Tile(Hud));
        }

        [Fact]
        public void Hotkeys_SkipPageGoBackSwapItemAndSwitchView()
        {
            StartCommando();
            string page2 = Press(KeyCode.F8);
            Assert.StartsWith("Build path 2:\n", page2);
            // Going back labels page 1 "(back)", and F8 then returns the same page 2 text rather
            // than a new one.
            Assert.StartsWith("Build path 1 (back):\n  Soldier's Syringe* 2/3", Press(KeyCode.F5));
            Assert.Equal(page2, Press(KeyCode.F8));

            // The swapped item leaves the page and the page is topped up again.
            string first = page2.Split('\n')[1].Trim().Split('*')[0];
            // first is the page's first step name, cut at the '*' mark.
            string swapped = Press(KeyCode.F7);
            Assert.DoesNotContain(first, swapped);
            // Eight pieces between " > " separators means the page holds eight steps again after
            // the swap.
            Assert.Equal(8, swapped.Split(" > ").Length);

            string rarity = Press(KeyCode.F6);
            Assert.Equal("By rarity:\n"
                + "  common: Sticky Bomb* 0x  Tri-Tip Dagger 1x  Lens-Maker's Glasses 3x  Tougher Times 0x  Soldier's Syringe 2x\n"
                + "  uncommon: Ukulele* 0x  AtG Missile Mk. 1 0x  Predatory Instincts 0x  Kjaro's Band 0x  Harvester's Scythe 0x\n"
                + "F6: build path\n", rarity);
            // In the rarity view F8 leaves the text unchanged.
            Assert.Equal(rarity, Press(KeyCode.F8));   // no paging in the rarity view
            // Switching back shows the swapped page as it was.
            Assert.Equal(swapped, Press(KeyCode.F6));
        }

        [Fact]
        public void CompletedBasePage_IsFollowedByGeneratedPagesOrTheLastFilePage()
        {
            StartCommando();
            // These grants meet every base step, for example Syringe 2+1 = 3/3 and CritGlasses 3+7
            // = 10/10.
            foreach (var (item, count) in new[] { ("Syringe", 1), ("CritGlasses", 7), ("BleedOnHit", 2), ("Hoof", 1), ("Bear", 3),
                ("AttackSpeedOnCrit", 2), ("ChainLightning", 2), ("Missile", 1), ("Feather", 1), ("Seed", 1) })
                Game.Give(item, count);
            Game.Frames(40);
            string page2 = View.Tile(Hud);
            Assert.StartsWith("Build path 2:\n", page2);
            Assert.DoesNotContain("Lens-Maker's Glasses", page2);   // at its cap of 10

            // With live pages off, the next page comes from the build file instead.
            Plugin.LivePages.Value = false;
            Game.Frames(40);
            Assert.Equal("Build path:\n  Brilliant Behemoth* 0/1 > Alien Head 0/1 > 57 Leaf Clover 0/1\n" + Hint, View.Tile(Hud));
        }

        // Damage and proc items on the page being built, by the saved state.
        int DamageSteps()
        {
            // The page= line lists steps as comma-separated "name:..." entries, and Substring(5)
            // drops "page=".
            string page = Array.Find(File.ReadAllLines(Path.Combine(ConfigDir, "ItemRecommender.state.txt")), l => l.StartsWith("page="));
            // A step counts when its role, looked up by the name before ':', is D or P.
            return Array.FindAll(page.Substring(5).Split(','), st => "DP".Contains(Roles.Get(st.Split(':')[0], 0).Role)).Length;
        }

        [Fact]
        public void LatePageFocus_SharesPageThreeOnwardByRole()
        {
            StartCommando();
            Press(KeyCode.F8);
            // This is the page 2 state after one F8.
            Assert.Equal(4, DamageSteps());   // pages 1 and 2 are balanced
            Assert.StartsWith("Build path 3:", Press(KeyCode.F8));
            Assert.Equal(3, DamageSteps());   // sustain

            // A new seed gives a fresh run, so the damage focus applies from page 3.
            StartCommando(seed: 2);
            Plugin.LatePageFocus.Value = "damage";
            Press(KeyCode.F8);
            Press(KeyCode.F8);
            Assert.Equal(5, DamageSteps());
        }

        [Fact]
        public void PageState_IsKeptForTheSameRunAndBodyOnly()
        {
            StartCommando();
            string page2 = Press(KeyCode.F8);
            // The same run and body restore page 2, and page 1 can still be reached going back.
            StartCommando();
            Assert.Equal(page2, View.Tile(Hud));
            Assert.StartsWith("Build path 1 (back):", Press(KeyCode.F5));

            // Another seed starts again at page 1.
            StartCommando(seed: 2);
            Assert.StartsWith("Build path 1:", View.Tile(Hud));
        }

        [Fact]
        public void BuildFileEdits_AreReadWhileTheGameRuns()
        {
            StartCommando();
            File.WriteAllText(UserBuilds, "[CommandoBody]\nStunChanceOnHit | 2 | Gut. | Good.\n");
            // The write time is moved ahead so the file reads as changed.
            File.SetLastWriteTimeUtc(UserBuilds, DateTime.UtcNow.AddMinutes(1));
            Game.Frames(40);
            // The new file has no Path: lines, so the tile hides, yet its item still gets the menu
            // overlay.
            Assert.Equal("Build path tile: hidden\n", View.Tile(Hud));   // no Path: lines
            var menu = Game.OpenCommandMenu(false, "StunChanceOnHit");
            Assert.Equal("gold frame, star (pulsing)", View.Overlay(menu.buttonContainer.GetChild(0)));
        }
    }
}

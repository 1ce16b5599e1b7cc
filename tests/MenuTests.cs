/*
 * Opens the item-choice menu in a game started by StartCommando and reads back what the plug-in
 * adds to it: each button's overlay as described by View.Overlay, its tooltip text, and the
 * pick-order and legend boxes found by name. Each test sets the settings, mouse or language it
 * checks before opening the menu. Options gives the buttons their indices, so index 0 is
 * BleedOnHit and index 4 is CritGlasses throughout.
 */
using Example;
using RoR2;
using RoR2.UI;
using UnityEngine;
using Xunit;

namespace ItemRecommender.Tests
{
    public class MenuTests : Harness
    {
        static readonly string[] Options = { "BleedOnHit", "BleedOnHitVoid", "StunChanceOnHit", "Medkit", "CritGlasses" };

        static string Tooltip(PickupPickerPanel menu, int i) =>
            menu.buttonContainer.GetChild(i).GetComponent<TooltipProvider>().bodyText;

        static string Overlay(PickupPickerPanel menu, int i) => View.Overlay(menu.buttonContainer.GetChild(i));

        [Fact]
        public void CommandMenu_FramesExplainsAndOrdersTheOptions()
        {
            StartCommando();
            PickupPickerPanel menu = Game.OpenCommandMenu(false, Options);

            // Worked through the five options: BleedOnHit is the best pick and pulses, its void
            // form and the stun item get crosses, Medkit gets a lighter good-tier frame, and
            // CritGlasses a plain core star.
            Assert.Equal("gold frame, star (pulsing), synergy dot", Overlay(menu, 0));
            Assert.Equal("red frame, cross", Overlay(menu, 1));
            Assert.Equal("orange frame, cross", Overlay(menu, 2));
            Assert.Equal("light gold frame", Overlay(menu, 3));
            Assert.Equal("gold frame, star", Overlay(menu, 4));

            string best = Tooltip(menu, 0);
            // Tooltips keep the item's own text first, then a blank line and hint lines wrapped in
            // rich-text colour tags.
            Assert.StartsWith("A chance to make hits bleed.\n\n<color=#FFCC26>RECOMMENDED – best pick here</color>\nMany hits, many bleeds.", best);
            Assert.Contains("<color=#40F2E6>+ Soldier's Syringe: More hits, more bleeds.</color>", best);
            Assert.Contains("<color=#9CF27A>+ Your build leans on on-hit procs (4 stacks).</color>", best);
            Assert.Contains("<color=#FF5A4A>! Converts your 1x Tri-Tip Dagger into Needletick!</color>", Tooltip(menu, 1));
            Assert.Contains("RATHER NOT", Tooltip(menu, 2));
            Assert.Contains("+ Your build has no defence yet.", Tooltip(menu, 3));

            // Traps are left out of the pick order; the best pick and then the rating lead it.
            Assert.Equal("Pick order\n  1. Tri-Tip Dagger (1x)\n  2. Lens-Maker's Glasses (3x)\n  3. Medkit\n",
                View.Box(menu, "ItemRecommenderOrder"));
            Assert.StartsWith("ItemRecommender – Commando\n  Core item – build it!\n", View.Box(menu, "ItemRecommenderLegend"));

            // Taking an option refreshes the menu: the hints are replaced, not added again.
            menu.RemovePickupButtonAvailability(2);
            Assert.Equal("no overlay", Overlay(menu, 2));
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(Tooltip(menu, 0), "RECOMMENDED"));

            // A taken option loses its overlay and hint; the best pick and its pulse move on.
            menu.RemovePickupButtonAvailability(0);
            Assert.Equal("no overlay", Overlay(menu, 0));
            Assert.Equal("A chance to make hits bleed.", Tooltip(menu, 0));
            Assert.Equal("gold frame, star (pulsing)", Overlay(menu, 4));

            // Refilled in another order: the button that held the best pick stops pulsing.
            menu.SetPickupOptions(new[] { Option("CritGlasses"), Option("BleedOnHit") });
            // CritGlasses now sits at index 0 and BleedOnHit, available again, at index 1, so the
            // best pick returns to BleedOnHit together with its synergy dot.
            Assert.Equal("gold frame, star", Overlay(menu, 0));
            Assert.Equal("gold frame, star (pulsing), synergy dot", Overlay(menu, 1));
        }

        /// <summary>
        /// Builds an available option from an item's internal name by looking up its item index and
        /// then its pickup index in the catalogs.
        /// </summary>
        static PickupPickerController.Option Option(string item) => new PickupPickerController.Option
        {
            pickup = new UniquePickup(PickupCatalog.FindPickupIndex(ItemCatalog.FindItemIndex(item))),
            available = true,
        };

        [Fact]
        public void Settings_TurnPartsOfTheMenuOff()
        {
            StartCommando();
            // Settings are changed before the menu opens; with ShowGoodTier off, Medkit at index 3
            // loses its light gold frame.
            Plugin.ShowGoodTier.Value = false;
            Plugin.ShowMenuOrder.Value = false;
            Plugin.ShowLegend.Value = false;
            PickupPickerPanel menu = Game.OpenCommandMenu(false, Options);
            Assert.Equal("no overlay", Overlay(menu, 3));
            Assert.Equal("ItemRecommenderOrder: hidden\n", View.Box(menu, "ItemRecommenderOrder"));
            Assert.Equal("ItemRecommenderLegend: hidden\n", View.Box(menu, "ItemRecommenderLegend"));

            // The scrapper destroys items: no recommendations there, and none while disabled.
            Plugin.ShowLegend.Value = true;
            // The first argument opens the scrapper's menu: even with the legend turned back on,
            // no hints are drawn there.
            menu = Game.OpenCommandMenu(true, Options);
            Assert.Equal("no overlay", Overlay(menu, 0));
            Assert.Equal("A chance to make hits bleed.", Tooltip(menu, 0));
            Assert.Equal("ItemRecommenderLegend: hidden\n", View.Box(menu, "ItemRecommenderLegend"));
            // With the whole plug-in disabled, an ordinary menu gets no overlay either.
            Plugin.Enabled.Value = false;
            menu = Game.OpenCommandMenu(false, Options);
            Assert.Equal("no overlay", Overlay(menu, 0));
        }

        [Fact]
        public void Tooltip_WaitsUntilTheMouseMoves()
        {
            StartCommando();
            // Moves are measured from this point, which is where the mouse sits both when the menu
            // opens and when the pointer enters the button.
            Input.mousePosition = new Vector3(960f, 540f, 0f);
            PickupPickerPanel menu = Game.OpenCommandMenu(false, Options);
            var middle = menu.buttonContainer.GetChild(2).GetComponent<TooltipProvider>();
            middle.OnPointerEnter();
            Game.Frames(30);
            Assert.Null(TooltipProvider.current);

            // A jitter within 25 pixels is no move; past it the tooltip opens, and stays allowed.
            Input.mousePosition = new Vector3(980f, 540f, 0f);
            Game.Frames(2);
            Assert.Null(TooltipProvider.current);
            Input.mousePosition = new Vector3(990f, 540f, 0f);
            Game.Frames(2);
            Assert.Same(middle, TooltipProvider.current);

            // Off: the next menu shows it at once.
            middle.OnPointerExit();
            // Turned off after the first menu, the setting applies to the next menu opened.
            Plugin.HideTooltipUntilMouseMoves.Value = false;
            menu = Game.OpenCommandMenu(false, Options);
            menu.buttonContainer.GetChild(2).GetComponent<TooltipProvider>().OnPointerEnter();
            Game.Frames(30);
            Assert.NotNull(TooltipProvider.current);
        }

        [Fact]
        public void German_FollowsTheGameLanguageUnlessPinned()
        {
            StartCommando();
            // The game's language is static state shared by every test, so finally resets it to
            // English; tests in this assembly run one at a time.
            Language.currentLanguageName = "de";
            try
            {
                PickupPickerPanel menu = Game.OpenCommandMenu(false, Options);
                Assert.Contains("EMPFOHLEN – beste Wahl hier", Tooltip(menu, 0));
                Assert.Contains("+ Dein Build setzt auf On-Hit-Effekte (4 Stacks).", Tooltip(menu, 0));
                Assert.Contains("Kern-Item – bauen!", View.Box(menu, "ItemRecommenderLegend"));
                Assert.StartsWith("Reihenfolge", View.Box(menu, "ItemRecommenderOrder"));

                // Pinning the plug-in's own language setting overrides the game's German for the
                // next menu.
                Plugin.LanguageSetting.Value = "en";
                menu = Game.OpenCommandMenu(false, Options);
                Assert.Contains("RECOMMENDED", Tooltip(menu, 0));
            }
            finally { Language.currentLanguageName = "en"; }
        }
    }
}

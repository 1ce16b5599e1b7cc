/*
 * Loads settings and the build list at startup, then hooks the game's item picker so each option
 * gets an overlay, a tooltip hint, a pick-order list and a legend. Awake binds every config entry,
 * installs or updates the user's build file, creates the shared BuildData, optionally registers
 * Risk of Options settings, and only then applies the Harmony patches. That order means the static
 * config fields and Data are set before any patch runs. PickerPatches recomputes everything after
 * the picker receives options or loses a button, and tells TooltipPatches when a new panel opens
 * so the hover tooltip can be held back until the mouse moves. Update polls the HUDs once a second
 * to attach the build path tile.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Text;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.EventSystems;
#pragma warning disable CS0618 // Input.mousePosition: optional tooltip extension, not worth legacy input system work.

namespace ItemRecommender
{
    /// <summary>
    /// The soft dependency lets the plugin load without Risk of Options, while ordering it after
    /// that mod when it is installed.
    /// </summary>
    [BepInPlugin(Guid, Name, Version)]
    [BepInDependency(RiskOfOptionsCompat.Guid, BepInDependency.DependencyFlags.SoftDependency)]
    public sealed class Plugin : BaseUnityPlugin
    {
        public const string Guid = "Landania.ItemRecommender";
        // Takeover from the original ItemRecommender: its config is reused.
        const string OldGuid = "evvofen.ItemRecommender";
        public const string Name = "ItemRecommender";
        public const string Version = "0.9.0";

        /// <summary>
        /// Static handles set in Awake and read by the static patch classes; they stay null until
        /// Awake has run.
        /// </summary>
        internal static Plugin Instance;
        internal static new ManualLogSource Log;
        internal static BuildData Data;

        /// <summary>
        /// Patches read .Value on every refresh, so a setting changed at runtime takes effect on
        /// the next menu update.
        /// </summary>
        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<bool> ShowGoodTier;
        internal static ConfigEntry<string> LanguageSetting;
        internal static ConfigEntry<bool> ShowLegend;
        internal static ConfigEntry<bool> HideTooltipUntilMouseMoves;

        internal static ConfigEntry<bool> ShowBuildPath;
        internal static ConfigEntry<string> PathSeparator;
        internal static ConfigEntry<bool> LivePages;
        internal static ConfigEntry<string> LatePageFocus;
        internal static ConfigEntry<KeyboardShortcut> SkipItemKey;
        internal static ConfigEntry<KeyboardShortcut> SkipPageKey;
        internal static ConfigEntry<KeyboardShortcut> BackPageKey;
        internal static ConfigEntry<bool> ShowSkipHint;
        internal static ConfigEntry<KeyboardShortcut> SwitchViewKey;
        internal static ConfigEntry<int> RarityRowSize;
        internal static ConfigEntry<bool> ShowMenuOrder;

        /// <summary>
        /// Unscaled time before which Update does nothing; it starts at zero, so the first frame
        /// checks at once.
        /// </summary>
        float nextHudCheck;

        void Awake()
        {
            Instance = this;

            // Took over from the original ItemRecommender: its config file becomes this one.
            try
            {
                string oldCfg = Path.Combine(Paths.ConfigPath, OldGuid + ".cfg");
                // Copies only when no file exists under the current name, so an existing config is
                // never overwritten. Reload runs before the Bind calls below, so the bound entries
                // pick up the copied values.
                if (File.Exists(oldCfg) && !File.Exists(Config.ConfigFilePath))
                {
                    File.Copy(oldCfg, Config.ConfigFilePath);
                    Config.Reload();
                }
            }
            catch (Exception e) { Logger.LogWarning("Could not take over old config: " + e.Message); }

            // Gives the static classes access to the logger; it must be set before the patches can
            // run.
            Log = Logger;

            Enabled = Config.Bind("General", "Enabled", true, "Show item recommendations in the Command menu.");
            ShowGoodTier = Config.Bind("General", "ShowGoodTier", true,
                "Also frame tier-1 ('good') items, not only tier-2 core items with a star.");
            // "auto" follows the game's language (see German); the two codes pin it.
            LanguageSetting = Config.Bind("General", "Language", "auto",
                new ConfigDescription("Language of the tooltip hints.", new AcceptableValueList<string>("auto", "de", "en")));
            ShowLegend = Config.Bind("General", "ShowLegend", true, "Show the legend next to the Command menu.");
            HideTooltipUntilMouseMoves = Config.Bind("General", "HideTooltipUntilMouseMoves", true,
                "The cursor starts in the middle of the screen, so it always lands on an item when the Command menu opens. "
                + "Hide that item's description until you move the mouse.");

            ShowBuildPath = Config.Bind("General", "ShowBuildPath", true,
                "Show the survivor's build path (the 'Path:' lines in the build file) under the objectives.");
            LivePages = Config.Bind("General", "LivePages", true,
                "After page 1 of the build path, generate new pages from item roles, community ratings and your synergies.");
            LatePageFocus = Config.Bind("Build path", "LatePageFocus", "sustain",
                new ConfigDescription("What generated pages from page 3 on focus on.", new AcceptableValueList<string>("sustain", "balanced", "damage")));
            SkipItemKey = Config.Bind("Build path", "SkipItemKey", new KeyboardShortcut(KeyCode.F7),
                "Swap the highlighted item of the build path for another one. Remembered for the whole run.");
            SkipPageKey = Config.Bind("Build path", "SkipPageKey", new KeyboardShortcut(KeyCode.F8),
                "Skip the whole page (remembered for the whole run). While looking at an older page: one page forward.");
            BackPageKey = Config.Bind("Build path", "BackPageKey", new KeyboardShortcut(KeyCode.F5),
                "Look at the previous page of the build path. Press it again to go further back.");
            SwitchViewKey = Config.Bind("Build path", "SwitchViewKey", new KeyboardShortcut(KeyCode.F6),
                "Switch the tile between the build path and the rarity view (one row white, one row green).");
            // The same 3–8 limits are repeated in the Risk of Options slider.
            RarityRowSize = Config.Bind("Build path", "RarityRowSize", 5,
                new ConfigDescription("Items per row in the rarity view (3-8).", new AcceptableValueRange<int>(3, 8)));
            ShowMenuOrder = Config.Bind("General", "ShowMenuOrder", true,
                "Show the pick order for the items in the open Command menu above the legend.");
            ShowSkipHint = Config.Bind("Build path", "ShowSkipHint", true,
                "Show the hotkey hint under the build path.");
            PathSeparator = Config.Bind("General", "PathSeparator", ">", "Symbol drawn between the steps of the build path.");

            // The user copy lives in the config folder; the bundled file sits next to the plugin
            // DLL.
            string userBuilds = Path.Combine(Paths.ConfigPath, "ItemRecommender.builds.txt");
            string bundled = Path.Combine(Path.GetDirectoryName(Info.Location), "builds.txt");
            // The bundled build list is copied on first run and replaces the user copy when it is newer.
            try { InstallBuildFile(bundled, userBuilds); }
            catch (Exception e) { Logger.LogError("Could not create " + userBuilds + ": " + e.Message); }

            // Uses the user copy when it exists, otherwise the bundled file, for example when the
            // install above threw.
            Data = new BuildData(File.Exists(userBuilds) ? userBuilds : bundled, Logger);

            // Setup is called only when Risk of Options is loaded, so its types are never touched
            // without it.
            if (BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey(RiskOfOptionsCompat.Guid))
            {
                try { RiskOfOptionsCompat.Setup(Path.GetDirectoryName(Info.Location)); }
                catch (Exception e) { Logger.LogWarning("Risk of Options setup failed: " + e.Message); }
            }

            // Patching comes last, so Data and the config entries the patches read are already
            // assigned.
            var harmony = new Harmony(Guid);
            harmony.PatchAll(typeof(PickerPatches));
            harmony.PatchAll(typeof(TooltipPatches));
            Logger.LogInfo(Name + " " + Version + " loaded. Build file: " + userBuilds);
        }

        // --- Build-file install and updates -----------------------------------------

        void InstallBuildFile(string bundled, string userFile)
        {
            // With no bundled file there is nothing to install, and any user file is left as is.
            if (!File.Exists(bundled)) return;
            if (!File.Exists(userFile))
            {
                File.Copy(bundled, userFile);                         // first run
                return;
            }
            // Example: bundled 7 and user 5 leads to a backup and a copy, while user 7 or 9 is
            // kept. A file without a version line counts as 0, so an unversioned user file is
            // replaced by any versioned bundle.
            int bundledVersion = FileVersion(bundled), userVersion = FileVersion(userFile);
            if (bundledVersion <= userVersion) return;                // user file is current (or edited past it)
            // The .bak file is overwritten on each update, so only the most recent old copy is
            // kept.
            File.Copy(userFile, userFile + ".bak", true);             // keep the old copy
            File.Copy(bundled, userFile, true);
            Logger.LogInfo($"Updated build list v{userVersion} -> v{bundledVersion} (old copy: {userFile}.bak)");
        }

        static int FileVersion(string file)
        {
            // Returns the number from the first line that starts with "#@version" and whose rest
            // parses as an int. Substring(9) skips exactly the nine marker characters, so
            // "#@version 12" gives 12. Lines that don't parse are skipped and the scan continues;
            // no match gives 0.
            foreach (string line in File.ReadLines(file))
                if (line.StartsWith("#@version") && int.TryParse(line.Substring(9).Trim(), out int v)) return v;
            return 0;
        }

        void Update()
        {
            // Unscaled time keeps the check running while the game is paused with timeScale 0.
            if (Time.unscaledTime < nextHudCheck) return;
            nextHudCheck = Time.unscaledTime + 1f; // cheap catch-up check; HUDs also appear mid-round
            try
            {
                // Ensure is called again on every check for HUDs it has already seen.
                foreach (HUD hud in HUD.readOnlyInstanceList) PathTile.Ensure(hud);
            }
            catch (Exception e) { Logger.LogError(e); nextHudCheck = Time.unscaledTime + 30f; }
        }

        // Tooltip language: the game's own language, or the Language setting when it is pinned.
        internal static bool German()
        {
            // A pinned "de" or "en" wins. Any other value checks whether the game's language name
            // begins with "de" (case-insensitive), and a null name counts as not German.
            string setting = LanguageSetting.Value;
            if (setting == "de") return true;
            if (setting == "en") return false;
            return Language.currentLanguageName != null
                && Language.currentLanguageName.StartsWith("de", StringComparison.OrdinalIgnoreCase);
        }

        // Changes whenever one of the settings shown in the hotkey hint changes.
        internal static string HintSignature() =>
            $"{ShowSkipHint.Value}{SwitchViewKey.Value}{SkipItemKey.Value}{SkipPageKey.Value}{BackPageKey.Value}";

        // Logged once per body - shows which [Name] header of the build file a survivor matched against.
        static readonly HashSet<string> loggedBodies = new HashSet<string>();
        internal static void LogBodyOnce(string bodyName)
        {
            // HashSet.Add returns false for a name already present, and the set is never cleared,
            // so each body is logged at most once per session; null names are ignored.
            if (bodyName != null && loggedBodies.Add(bodyName))
                Log.LogInfo("Survivor for recommendations: [" + bodyName + "]");
        }
    }

    // --- Patches ---------------------------------------------------------------

    [HarmonyPatch]
    static class PickerPatches
    {
        /// <summary>
        /// Runs after the game fills the panel with options. MenuOpened comes first, so tooltip
        /// suppression is armed for this panel before the overlays are drawn.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(PickupPickerPanel), "SetPickupOptions")]
        static void AfterSetOptions(PickupPickerPanel __instance)
        {
            TooltipPatches.MenuOpened(__instance);
            Safe(__instance);
        }

        /// <summary>
        /// Redraws after a button becomes unavailable, so the best pick and the order are
        /// recomputed from the remaining options.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(PickupPickerPanel), "RemovePickupButtonAvailability")]
        static void AfterRemove(PickupPickerPanel __instance) => Safe(__instance);

        /// <summary>
        /// Catches and logs every exception, so an error in the overlay code never escapes into the
        /// game's panel code.
        /// </summary>
        static void Safe(PickupPickerPanel panel)
        {
            try { Refresh(panel); }
            catch (Exception e) { Plugin.Log.LogError(e); }
        }

        /// <summary>
        /// Accessors for the panel's private button allocator and option array, read by field name
        /// on each refresh.
        /// </summary>
        static readonly AccessTools.FieldRef<PickupPickerPanel, UIElementAllocator<MPButton>> AllocatorRef =
            AccessTools.FieldRefAccess<PickupPickerPanel, UIElementAllocator<MPButton>>("buttonAllocator");
        static readonly AccessTools.FieldRef<PickupPickerPanel, PickupPickerController.Option[]> OptionsRef =
            AccessTools.FieldRefAccess<PickupPickerPanel, PickupPickerController.Option[]>("pickupOptions");

        static void Refresh(PickupPickerPanel panel)
        {
            // Buttons and options are paired by index. Both must be present; otherwise nothing is
            // redrawn.
            UIElementAllocator<MPButton> allocator = AllocatorRef(panel);
            PickupPickerController.Option[] options = OptionsRef(panel);
            if (allocator == null || options == null) return;

            var buttons = allocator.elements;
            // When applies is false (feature off or a scrapper), every button still gets null
            // advice: UpdateTooltip strips its old hint, and the order panel and legend are
            // hidden.
            bool applies = Plugin.Enabled.Value && !IsScrapper(panel);

            // Null when the local user has no body; bodyName, profile and survivorName are then
            // null too.
            CharacterBody body = LocalUserManager.GetFirstLocalUser()?.cachedBody;
            string bodyName = body ? BodyCatalog.GetBodyName(body.bodyIndex) : null;
            if (applies)
            {
                Plugin.Data.ReloadIfChanged();
                Plugin.LogBodyOnce(bodyName);
            }
            bool german = Plugin.German();
            // How many of an item (by internal name) the player owns.
            Func<string, int> countOf = name => PlayerCount(body, name);
            // The survivor's build profile, only when recommendations apply.
            BuildProfile profile = applies ? BuildProfile.Of(body) : null;

            // Only pairs that exist on both sides are handled.
            int n = Math.Min(buttons.Count, options.Length);

            // The best pick in the menu: the highest-scoring tier-2 item
            Advice[] adviceCache = new Advice[n];
            // Only available options with a known item name get advice. Among those with Tier 2 or
            // higher, only a strictly higher Score replaces the current best, so on a tie the
            // earliest button stays best. Example: tier-2 scores 5, 8 and 8 give bestIndex 1.
            int bestIndex = -1;
            for (int i = 0; i < n; i++)
            {
                if (applies && options[i].available)
                {
                    string itemName = InternalName(PickupCatalog.GetPickupDef(options[i].pickup.pickupIndex));
                    if (itemName != null)
                    {
                        adviceCache[i] = Plugin.Data.Get(bodyName, itemName, countOf, german, profile);
                        if (adviceCache[i].Tier >= 2)
                            if (bestIndex < 0 || adviceCache[i].Score > adviceCache[bestIndex].Score) bestIndex = i;
                    }
                }
            }

            // Every button up to n is visited, including those without advice, so marks from an
            // earlier refresh are replaced.
            for (int i = 0; i < n; i++)
            {
                Advice advice = adviceCache[i];
                Overlay overlay = Overlay.GetOrCreate(buttons[i].gameObject);
                overlay.Show(advice, Plugin.ShowGoodTier.Value, i == bestIndex);
                UpdateTooltip(buttons[i], overlay, advice, german, i == bestIndex);
            }

            // The pick order for the menu, above the legend. A heuristic - the best pick is no command.
            Transform orderT = panel.transform.Find("ItemRecommenderOrder");
            if (applies && Plugin.ShowMenuOrder.Value)
            {
                // Each option with advice of Tier 0 or higher is ranked by Roles.Score, highest
                // first; negative tiers are left out.
                var order = new List<KeyValuePair<int, int>>(); // score, button index
                for (int i = 0; i < n; i++)
                    if (adviceCache[i] != null && adviceCache[i].Tier >= 0)
                    {
                        string item = InternalName(PickupCatalog.GetPickupDef(options[i].pickup.pickupIndex));
                        order.Add(new KeyValuePair<int, int>(Roles.Score(item, adviceCache[i], countOf(item)), i));
                    }
                order.Sort((a, b) => b.Key.CompareTo(a.Key));

                var lines = new List<string>();
                // At most five entries. Each is coloured by tier and followed by the owned count
                // when above zero, for example "2. Name (3x)".
                for (int rank = 0; rank < order.Count && rank < 5; rank++)
                {
                    int i = order[rank].Value;
                    Advice ad = adviceCache[i];
                    string internalName = InternalName(PickupCatalog.GetPickupDef(options[i].pickup.pickupIndex));
                    string hex = ad.Tier >= 2 ? "#FFCC26" : ad.Tier == 1 ? "#FFEE8C" : "#DDDDDD";
                    string countSuffix = countOf(internalName) is int c && c > 0 ? $" <color=#999999>({c}x)</color>" : "";
                    lines.Add($"{rank + 1}. <color={hex}>{BuildData.DisplayName(internalName)}</color>{countSuffix}");
                }
                OrderPanel orderPanel = OrderPanel.GetOrCreate(panel);
                // The panel is created even when empty, but it is shown only if at least one
                // option qualified.
                orderPanel.gameObject.SetActive(lines.Count > 0);
                orderPanel.SetLines(german ? "Reihenfolge" : "Pick order", lines);
            }
            else if (orderT) orderT.gameObject.SetActive(false);

            // Find only locates an existing child by this name; when the legend should be off and
            // one exists, it is hidden rather than destroyed.
            Transform legendT = panel.transform.Find("ItemRecommenderLegend");
            if (applies && Plugin.ShowLegend.Value)
            {
                string survivorName = body ? Language.GetString(body.baseNameToken) : null;
                Legend legend = Legend.GetOrCreate(panel);
                legend.gameObject.SetActive(true);
                legend.SetTexts(survivorName, german);
            }
            else if (legendT) legendT.gameObject.SetActive(false);
        }

        // The hint is appended to the normal tooltip text, so it disappears when the panel closes.
        static void UpdateTooltip(MPButton button, Overlay overlay, Advice advice, bool german, bool isBest)
        {
            // Buttons without a TooltipProvider get no hint. The hint written last time is kept on
            // the overlay and cut off the end of bodyText before a new one is added, so repeated
            // refreshes don't stack hints.
            if (!button.TryGetComponent(out TooltipProvider provider)) return;
            string baseText = provider.bodyText ?? "";
            if (!string.IsNullOrEmpty(overlay.AppendedTooltip) && baseText.EndsWith(overlay.AppendedTooltip))
                baseText = baseText.Substring(0, baseText.Length - overlay.AppendedTooltip.Length);
            overlay.AppendedTooltip = null;

            // A neutral item with nothing to say gets no hint, but the base text is still written
            // back so a stale hint disappears.
            if (advice == null || (advice.Tier == 0 && advice.Warnings.Count == 0
                && advice.SynergyReasons.Count == 0 && advice.BuildReasons.Count == 0 && advice.Notes.Count == 0))
            {
                provider.overrideBodyText = baseText;
                return;
            }

            // Starts with a blank line to separate the hint from the game's text. Then come the
            // heading, warnings, reason, synergy reasons, build reasons and notes, in that order.
            var sb = new StringBuilder("\n\n");
            string head;
            string color = advice.Tier == 2 ? "#FFCC26"   // lime-gold - clearly different from the white item names
                : advice.Tier == 1 ? "#FFEE8C"           // soft light gold - the lighter companion
                : advice.Tier == -1 ? "#FF8C1A"          // orange - "not for this build"
                : advice.Tier == -2 ? "#F2261F"          // red - do not build
                : "#BBBBBB";
            if (advice.Tier == 2) head = german ? "EMPFOHLEN" : "RECOMMENDED";
            else if (advice.Tier == 1) head = german ? "Gute Wahl" : "Good pick";
            else if (advice.Tier == -1) head = german ? "EHER NICHT" : "RATHER NOT";
            else if (advice.Tier == -2) head = german ? "NICHT BAUEN" : "DON'T BUILD";
            else head = german ? "Hinweis" : "Note";
            // bestIndex only ever points at Tier 2 or higher, so this suffix appears only after
            // the RECOMMENDED heading.
            if (isBest) head += german ? " – beste Wahl hier" : " – best pick here";
            sb.Append("<color=").Append(color).Append(">").Append(head).Append("</color>");

            foreach (string w in advice.Warnings)
                sb.Append("\n<color=#FF5A4A>! ").Append(w).Append("</color>");

            if (!string.IsNullOrEmpty(advice.Reason))
                sb.Append("\n").Append(advice.Reason);

            foreach (string r in advice.SynergyReasons) sb.Append("\n<color=#40F2E6>+ ").Append(r).Append("</color>");
            foreach (string r in advice.BuildReasons) sb.Append("\n<color=#9CF27A>+ ").Append(r).Append("</color>");
            foreach (string n in advice.Notes) sb.Append("\n<color=#A8A8A8>- ").Append(n).Append("</color>");

            overlay.AppendedTooltip = sb.ToString();
            provider.overrideBodyText = baseText + overlay.AppendedTooltip;
        }

        // In the scrapper panel gold is not spent, items are destroyed - a build recommendation makes no sense there.
        static bool IsScrapper(PickupPickerPanel panel)
        {
            PickupPickerController ctrl = panel.pickerController;
            // Unity's bool conversion: true only when a controller exists and carries a
            // ScrapperController component.
            return ctrl && ctrl.GetComponent<ScrapperController>();
        }

        // Internal game name of an item or equipment, e.g. "CritGlasses", "TitanGold", "BFG".
        static string InternalName(PickupDef def)
        {
            // Items are checked first, then equipment. A def with neither index gives null, and
            // such options get no advice.
            if (def == null) return null;
            if (def.itemIndex != ItemIndex.None) return ItemCatalog.GetItemDef(def.itemIndex)?.name;
            if (def.equipmentIndex != EquipmentIndex.None) return EquipmentCatalog.GetEquipmentDef(def.equipmentIndex)?.name;
            return null;
        }

        // How many the player already owns: permanent item stacks, or 1 for the equipment currently held.
        internal static int PlayerCount(CharacterBody body, string name)
        {
            // An item name returns its permanent stack count. An equipment name counts 1 only when
            // it is the equipment in the body's equipment slot.
            if (!body || !body.inventory) return 0;
            ItemIndex item = ItemCatalog.FindItemIndex(name);
            if (item != ItemIndex.None) return body.inventory.GetItemCountPermanent(item);
            EquipmentIndex equip = EquipmentCatalog.FindEquipmentIndex(name);
            if (equip != EquipmentIndex.None && body.equipmentSlot && body.equipmentSlot.equipmentIndex == equip) return 1;
            return 0;
        }
    }

    // The game creates the item tooltip delayed (hover hold time), not on menu open.
    // With the cursor being centered on open, this delayed tooltip always lands on the middle item.
    // Reveal it only once the player actually moves the mouse.
    [HarmonyPatch]
    static class TooltipPatches
    {
        /// <summary>
        /// Compared as a squared distance, so the cutoff is 625 squared pixels.
        /// </summary>
        const float MoveThreshold = 25f; // pixels, smaller jitter counts as "didn't move"

        static readonly AccessTools.FieldRef<TooltipProvider, Vector2?> EnterPosRef =
            AccessTools.FieldRefAccess<TooltipProvider, Vector2?>("pointerEnterPosition");

        /// <summary>
        /// panelId is the last panel seen, so repeated SetPickupOptions calls on the same panel
        /// don't re-arm suppression or reset startMouse.
        /// </summary>
        static int panelId;
        static bool suppressed;
        static Vector3 startMouse;

        internal static void MenuOpened(PickupPickerPanel panel)
        {
            int id = panel.GetInstanceID();
            if (id == panelId) return;
            panelId = id;
            // Suppression is re-armed from the setting each time a different panel opens.
            suppressed = Plugin.HideTooltipUntilMouseMoves.Value;
            startMouse = Input.mousePosition;
        }

        /// <summary>
        /// Returning false skips the game's SetTooltip, so the tooltip doesn't appear. While
        /// suppressed, only providers with a pointer-enter position and an ItemRecommenderOverlay
        /// child are held back. Once the mouse is more than 25 pixels from startMouse, suppression
        /// ends for the rest of this panel. Any exception also ends it, so tooltips are not left
        /// hidden.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch(typeof(TooltipProvider), "SetTooltip")]
        static bool BeforeSetTooltip(TooltipProvider __instance)
        {
            if (!suppressed) return true;

            try
            {
                // only the cursor-over tooltip; everything else (UI elements) is untouched
                if (EnterPosRef(__instance) == null) return true;
                if (!__instance.transform.Find("ItemRecommenderOverlay")) return true; // not one of our tiles
                if ((Input.mousePosition - startMouse).sqrMagnitude > MoveThreshold * MoveThreshold)
                {
                    suppressed = false;
                    return true;
                }
                return false;
            }
            catch (Exception e) { suppressed = false; Plugin.Log.LogError(e); return true; }
        }
    }
}

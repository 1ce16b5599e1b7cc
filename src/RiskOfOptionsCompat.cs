/*
 * Registers the plugin's config entries with Risk of Options so they can be edited in the game's
 * settings menu. Plugin.Awake calls Setup only when that mod is loaded and after all entries are
 * bound, because each option wraps an existing ConfigEntry. Each registration is guarded, so a
 * failing option is logged and the rest still appear.
 */
using System.IO;
using System.Runtime.CompilerServices;
using BepInEx.Configuration;
using RiskOfOptions;
using RiskOfOptions.OptionConfigs;
using RiskOfOptions.Options;
using UnityEngine;

namespace ItemRecommender
{
    // Loaded only when Risk of Options is installed (soft dependency): the game's own settings menu.
    static class RiskOfOptionsCompat
    {
        /// <summary>
        /// Matched against the loaded plugin list and used for the soft dependency declaration.
        /// </summary>
        internal const string Guid = "com.rune580.riskofoptions";

        /// <summary>
        /// NoInlining keeps the references to Risk of Options types inside this method, so they are
        /// resolved only when Setup actually runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Setup(string pluginDir)
        {
            ModSettingsManager.SetModDescription(
                "Item recommendations in the Command menu and a build path tile in the HUD. "
                + "Item-Empfehlungen im Command-Menü und eine Build-Pfad-Kachel im HUD.");

            try
            {
                string iconFile = Path.Combine(pluginDir, "icon.png");
                if (File.Exists(iconFile))
                {
                    // The starting size doesn't matter: LoadImage resizes the texture to the PNG,
                    // and the sprite spans the whole texture with a centred pivot.
                    var tex = new Texture2D(2, 2);
                    if (ImageConversion.LoadImage(tex, File.ReadAllBytes(iconFile)))
                        ModSettingsManager.SetModIcon(Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f)));
                }
            }
            catch (System.Exception e) { Plugin.Log.LogWarning("Risk of Options icon: " + e.Message); }

            Add(new CheckBoxOption(Plugin.Enabled));
            Add(new CheckBoxOption(Plugin.ShowGoodTier));
            AddChoice(Plugin.LanguageSetting);
            Add(new CheckBoxOption(Plugin.ShowLegend));
            Add(new CheckBoxOption(Plugin.ShowMenuOrder));
            Add(new CheckBoxOption(Plugin.HideTooltipUntilMouseMoves));
            Add(new CheckBoxOption(Plugin.ShowBuildPath));
            Add(new CheckBoxOption(Plugin.LivePages));
            Add(new StringInputFieldOption(Plugin.PathSeparator));
            Add(new KeyBindOption(Plugin.SwitchViewKey));
            Add(new KeyBindOption(Plugin.SkipItemKey));
            Add(new KeyBindOption(Plugin.SkipPageKey));
            Add(new KeyBindOption(Plugin.BackPageKey));
            Add(new CheckBoxOption(Plugin.ShowSkipHint));
            AddChoice(Plugin.LatePageFocus);
            // The slider limits repeat the 3–8 range of the entry's AcceptableValueRange.
            Add(new IntSliderOption(Plugin.RarityRowSize, new IntSliderConfig { min = 3, max = 8 }));
        }

        static void Add(BaseOption option)
        {
            try { ModSettingsManager.AddOption(option); }
            catch (System.Exception e) { Plugin.Log.LogWarning("Risk of Options: " + e.Message); }
        }

        // Fixed vocabularies as dropdowns when the RiskOfOptions version offers ChoiceOption, otherwise text fields.
        static void AddChoice(ConfigEntry<string> entry)
        {
            // If building or adding a ChoiceOption throws, the entry falls back to a text field,
            // which goes through the guarded Add.
            try { ModSettingsManager.AddOption(new ChoiceOption(entry)); }
            catch { Add(new StringInputFieldOption(entry)); }
        }
    }
}

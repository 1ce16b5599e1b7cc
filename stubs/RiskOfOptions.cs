// Stand-in for the settings-menu plug-in (namespace RiskOfOptions): it keeps the mod's description,
// icon and the options added, in order, each option holding the config entry it edits.
using System.Collections.Generic;
using BepInEx.Configuration;
using RiskOfOptions.OptionConfigs;
using RiskOfOptions.Options;
using UnityEngine;

namespace RiskOfOptions
{
    public static class ModSettingsManager
    {
        static readonly List<BaseOption> options = new List<BaseOption>();

        public static string Description { get; private set; }
        public static Sprite Icon { get; private set; }
        public static IReadOnlyList<BaseOption> Options => options;

        public static void SetModDescription(string description) => Description = description;
        public static void SetModIcon(Sprite icon) => Icon = icon;
        /// <summary>
        /// This stub only appends the option to a list that Options exposes and builds no control,
        /// unlike the settings-menu plug-in, which shows the option in its menu.
        /// </summary>
        public static void AddOption(BaseOption option) => options.Add(option);
    }
}

namespace RiskOfOptions.OptionConfigs
{
    public class IntSliderConfig
    {
        public int min;
        public int max;
    }
}

namespace RiskOfOptions.Options
{
    public abstract class BaseOption
    {
        protected BaseOption(ConfigEntryBase entry) => Entry = entry;

        public ConfigEntryBase Entry { get; }
    }

    public sealed class CheckBoxOption : BaseOption
    {
        public CheckBoxOption(ConfigEntry<bool> entry) : base(entry) { }
    }

    public sealed class StringInputFieldOption : BaseOption
    {
        public StringInputFieldOption(ConfigEntry<string> entry) : base(entry) { }
    }

    public sealed class KeyBindOption : BaseOption
    {
        public KeyBindOption(ConfigEntry<KeyboardShortcut> entry) : base(entry) { }
    }

    // A dropdown of the entry's acceptable values.
    public sealed class ChoiceOption : BaseOption
    {
        public ChoiceOption(ConfigEntryBase entry) : base(entry) { }
    }

    public sealed class IntSliderOption : BaseOption
    {
        public IntSliderOption(ConfigEntry<int> entry, IntSliderConfig config) : base(entry) => Config = config;

        public IntSliderConfig Config { get; }
    }
}

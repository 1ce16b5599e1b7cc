/*
 * Checks the plug-in's start-up work on disk and in the settings menu. Start is called several
 * times on one config folder, so each start sees what the previous one left there. The user's
 * build file is replaced by the bundled one, with a .bak copy kept, only when it carries a lower
 * version line. An older config file is taken over only while the plug-in has no config of its
 * own.
 */
using System;
using System.IO;
using System.Linq;
using RiskOfOptions;
using RiskOfOptions.Options;
using Xunit;

namespace ItemRecommender.Tests
{
    public class LoaderTests : Harness
    {
        string Bundled => File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "builds.txt"));

        [Fact]
        public void BuildFile_IsInstalledOnFirstRunAndReplacedOnlyByAHigherVersion()
        {
            Start();
            Assert.Equal(Bundled, File.ReadAllText(UserBuilds));

            File.WriteAllText(UserBuilds, "#@version 0\nSyringe | -2 | alt | old\n");
            Start();
            Assert.Equal(Bundled, File.ReadAllText(UserBuilds));
            Assert.Equal("#@version 0\nSyringe | -2 | alt | old\n", File.ReadAllText(UserBuilds + ".bak"));

            File.WriteAllText(UserBuilds, "#@version 1\nSyringe | -2 | eigen | mine\n");
            Start();
            Assert.Equal("#@version 1\nSyringe | -2 | eigen | mine\n", File.ReadAllText(UserBuilds));
        }

        [Fact]
        public void OldPluginsConfig_IsTakenOverOnlyWithoutAnOwnOne()
        {
            Directory.CreateDirectory(ConfigDir);
            File.WriteAllText(Path.Combine(ConfigDir, "evvofen.ItemRecommender.cfg"), "[General]\nShowGoodTier = false\n");
            Start();
            Assert.False(Plugin.ShowGoodTier.Value);
            Assert.Contains("ShowGoodTier = false", File.ReadAllText(Path.Combine(ConfigDir, "Landania.ItemRecommender.cfg")));

            // This value goes into the plug-in's own config, which now exists, so the old file
            // written next is ignored and ShowLegend keeps its default.
            Plugin.ShowGoodTier.Value = true;
            File.WriteAllText(Path.Combine(ConfigDir, "evvofen.ItemRecommender.cfg"), "[General]\nShowLegend = false\n");
            Start();
            Assert.True(Plugin.ShowGoodTier.Value);
            Assert.True(Plugin.ShowLegend.Value);
        }

        [Fact]
        public void SettingsMenu_ListsEveryOptionWhenItsPluginIsLoaded()
        {
            // The options list is static and grows with every start, so only the entries added by
            // this start are counted.
            int before = ModSettingsManager.Options.Count;
            Start();
            var added = ModSettingsManager.Options.Skip(before).ToList();
            Assert.Equal(16, added.Count);
            Assert.Same(Plugin.Enabled, added[0].Entry);
            Assert.IsType<ChoiceOption>(added[2]);
            Assert.Same(Plugin.LanguageSetting, added[2].Entry);
            var slider = Assert.IsType<IntSliderOption>(added[15]);
            Assert.Equal((3, 8), (slider.Config.min, slider.Config.max));
            Assert.Contains("Command", ModSettingsManager.Description);
        }
    }
}

using System;
using System.IO;
using Example;
using HarmonyLib;
using ItemRecommender;
using RoR2.UI;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ItemRecommender.Tests
{
    // Each test gets its own config folder and a game started the way the start program starts it.
    public abstract class Harness : IDisposable
    {
        protected readonly string ConfigDir = Path.Combine(Path.GetTempPath(), "itemrecommender-tests", Guid.NewGuid().ToString("N"));
        protected Game Game;

        protected string UserBuilds => Path.Combine(ConfigDir, "ItemRecommender.builds.txt");
        protected HUD Hud => Game.HudObject.GetComponent<HUD>();

        // Quits a running game first, as a game restart does; the loader's patches go with it.
        protected Game Start(ulong seed = 1, string body = "CommandoBody")
        {
            Quit();
            Game = Game.Start(ConfigDir, seed, body);
            return Game;
        }

        // The start program's survivor: on-hit procs and a little damage and speed, no defence.
        protected Game StartCommando(ulong seed = 1)
        {
            Start(seed);
            Game.Give("CritGlasses", 3);
            Game.Give("Syringe", 2);
            Game.Give("BleedOnHit", 1);
            Game.Give("Hoof", 1);
            Game.Frames(60);
            return Game;
        }

        protected string Press(KeyCode key)
        {
            EngineLoop.Press(key);
            Game.Frames(40);
            return View.Tile(Hud);
        }

        void Quit()
        {
            Game?.Quit();
            new Harmony(Plugin.Guid).UnpatchAll(Plugin.Guid);
        }

        public void Dispose()
        {
            Quit();
            Directory.Delete(ConfigDir, true);
        }
    }
}

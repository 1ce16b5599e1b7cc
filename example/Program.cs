using System;
using System.IO;
using RiskOfOptions;
using RoR2.UI;
using UnityEngine;

namespace Example
{
    // Start program: loads the plug-in as the loader does, plays a short run and prints what it drew.
    // Argument: the config folder (default ./config). Then key names from standard input, one a line
    // (F5, F6, F7, F8): each is pressed for one frame and the tile is printed again.
    public static class Program
    {
        public static void Main(string[] args)
        {
            string configDir = Path.GetFullPath(args.Length > 0 ? args[0] : "config");
            Game game = Game.Start(configDir);
            Console.WriteLine("Settings menu: " + ModSettingsManager.Options.Count + " options");

            // A Commando with a few items; the tile appears under the objective panel.
            game.Give("CritGlasses", 10);
            game.Give("Syringe", 2);
            game.Give("BleedOnHit", 1);
            game.Give("Hoof", 1);
            Game.Frames(60);
            HUD hud = game.HudObject.GetComponent<HUD>();
            Console.WriteLine();
            Console.Write(View.Tile(hud));

            // The Command menu: a good pick, a trap, a void pair (Tri-Tip Dagger and Needletick).
            Input.mousePosition = new Vector3(960f, 540f, 0f);
            PickupPickerPanel menu = game.OpenCommandMenu(false, "BleedOnHit", "BleedOnHitVoid", "StunChanceOnHit", "Medkit", "CritGlasses");
            Game.Frames(2);
            Console.WriteLine();
            Console.Write(View.Menu(menu));
            Console.WriteLine();
            Console.Write(View.Box(menu, "ItemRecommenderOrder"));
            Console.WriteLine();
            Console.Write(View.Box(menu, "ItemRecommenderLegend"));

            // The cursor starts on the middle button: its tooltip waits until the mouse moves.
            TooltipProvider middle = menu.buttonContainer.GetChild(2).GetComponent<TooltipProvider>();
            middle.OnPointerEnter();
            Game.Frames(30);
            Console.WriteLine();
            Console.WriteLine("Tooltip open before the mouse moved: " + (TooltipProvider.current != null));
            Input.mousePosition = new Vector3(1000f, 540f, 0f);
            Game.Frames(2);
            Console.WriteLine("Tooltip open after the mouse moved: " + (TooltipProvider.current != null));

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (!Enum.TryParse(line.Trim(), true, out KeyCode key) || key == KeyCode.None)
                {
                    if (line.Trim().Length > 0) Console.WriteLine("Unknown key: " + line.Trim());
                    continue;
                }
                EngineLoop.Press(key);
                Game.Frames(40);
                Console.WriteLine();
                Console.WriteLine("[" + key + "]");
                Console.Write(View.Tile(hud));
            }
        }
    }
}

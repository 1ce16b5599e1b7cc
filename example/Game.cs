/*
 * Sets up a headless game session around the plug-in. LoadCatalogs turns a '|'-separated text file
 * into language strings, body, item and equipment catalogs, pickups and void item pairs. Start
 * loads them first, points the loader's config path at the given folder, marks the settings-menu
 * mod as loaded, puts Plugin on its own object, and then StartRun creates the run, one body as the
 * only local user, and a small HUD tree. Give, OpenCommandMenu and Frames then change and advance
 * that session by internal item names, and Quit destroys its objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using ItemRecommender;
using RoR2;
using RoR2.Items;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Does the loader's and the game's part: fills the catalogs from items.txt, loads the plug-in
    /// as the loader does, starts a run with one survivor and its HUD, and opens the Command menu.
    /// </summary>
    public sealed class Game
    {
        /// <summary>
        /// Start adds this key to Chainloader.PluginInfos, so a lookup of loaded plug-ins by it
        /// finds the settings-menu mod.
        /// </summary>
        public const string SettingsMenuGuid = "com.rune580.riskofoptions";

        public GameObject Manager, RunObject, BodyObject, HudObject, MenuObject;
        public CharacterBody Body;
        public PickupPickerPanel Menu;

        static bool catalogsLoaded;

        // The loader's part: the config folder, the loaded plug-ins, then the plug-in on its own object.
        public static Game Start(string configDir, ulong seed = 1, string bodyName = "CommandoBody")
        {
            LoadCatalogs(Path.Combine(AppContext.BaseDirectory, "items.txt"));
            Directory.CreateDirectory(configDir);
            // Set before Plugin is added, so anything the plug-in reads from Paths.ConfigPath
            // while it is created already sees configDir.
            Paths.ConfigPath = configDir;
            Chainloader.PluginInfos[SettingsMenuGuid] = new PluginInfo();

            var game = new Game { Manager = new GameObject("BepInEx_Manager") };
            game.Manager.AddComponent<Plugin>();
            game.StartRun(seed, bodyName);
            return game;
        }

        public static void LoadCatalogs(string file)
        {
            // Only the first call in the process reads its file; later calls return at once,
            // whatever path they pass.
            if (catalogsLoaded) return;
            catalogsLoaded = true;
            var items = new List<ItemDef>();
            var equipment = new List<EquipmentDef>();
            var voidOf = new List<KeyValuePair<ItemDef, string>>();
            // Each line holds five fields. They are the internal name, the kind (Body, a name
            // ending in Equipment, or an ItemTier name), the display name, the name of the item it
            // is the void of (empty for none), and the description. Fields four and five are read
            // for every kind, so a shorter line throws.
            foreach (string line in File.ReadAllLines(file))
            {
                // Only a '#' in the first column marks a comment; an indented '#' line is parsed
                // as data.
                if (line.Trim().Length == 0 || line.StartsWith("#")) continue;
                string[] f = line.Split('|');
                for (int i = 0; i < f.Length; i++) f[i] = f[i].Trim();
                // The name Syringe gives SYRINGE_NAME and SYRINGE_DESC, and StartRun builds a
                // body's name token the same way.
                string name = f[0], token = name.ToUpperInvariant() + "_NAME", desc = name.ToUpperInvariant() + "_DESC";
                Language.SetString(token, f[2]);
                Language.SetString(desc, f[4]);
                if (f[1] == "Body") BodyCatalog.Register(name);
                else if (f[1].EndsWith("Equipment")) equipment.Add(new EquipmentDef { name = name, nameToken = token, descriptionToken = desc });
                else
                {
                    var def = new ItemDef { name = name, nameToken = token, descriptionToken = desc, tier = Enum.Parse<ItemTier>(f[1]) };
                    items.Add(def);
                    // Void links are kept as names and resolved after the loop, since the item
                    // named may come later in the file.
                    if (f[3].Length > 0) voidOf.Add(new KeyValuePair<ItemDef, string>(def, f[3]));
                }
            }
            ItemCatalog.SetItemDefs(items.ToArray());
            EquipmentCatalog.SetEquipmentDefs(equipment.ToArray());
            PickupCatalog.Init();
            DLC1Content.ItemRelationshipTypes.ContagiousItem = new ItemRelationshipType { name = "ContagiousItem" };
            // itemDef1 is the void item and itemDef2 the item named in its fourth field: a
            // BleedOnHitVoid line naming BleedOnHit gives the pair (BleedOnHitVoid, BleedOnHit).
            ItemCatalog.SetItemPairs(DLC1Content.ItemRelationshipTypes.ContagiousItem, voidOf.ConvertAll(p => new ItemDef.Pair
            {
                itemDef1 = p.Key,
                itemDef2 = ItemCatalog.GetItemDef(ItemCatalog.FindItemIndex(p.Value)),
            }).ToArray());
        }

        // The game's part: a run, the survivor with its inventory, and the HUD whose objective panel
        // sits in a vertical layout group.
        void StartRun(ulong seed, string bodyName)
        {
            RunObject = new GameObject("Run");
            RunObject.AddComponent<Run>().seed = seed;

            BodyObject = new GameObject(bodyName);
            Body = BodyObject.AddComponent<CharacterBody>();
            Body.bodyIndex = BodyCatalog.Register(bodyName);
            // This uses the same token scheme as LoadCatalogs, so the body's display name is the
            // third field of its Body line.
            Body.baseNameToken = bodyName.ToUpperInvariant() + "_NAME";
            Body.inventory = BodyObject.AddComponent<Inventory>();
            Body.equipmentSlot = BodyObject.AddComponent<EquipmentSlot>();
            // Cleared first so this body is the only local user, also after an earlier Start in
            // the same process.
            LocalUserManager.localUsers.Clear();
            LocalUserManager.localUsers.Add(new LocalUser { cachedBody = Body });

            HudObject = new GameObject("HUDSimple", typeof(RectTransform));
            var column = new GameObject("RightInfoBar", typeof(RectTransform), typeof(VerticalLayoutGroup));
            column.transform.SetParent(HudObject.transform, false);
            var objective = new GameObject("ObjectivePanel", typeof(RectTransform), typeof(ObjectivePanelController));
            objective.transform.SetParent(column.transform, false);
            ((RectTransform)objective.transform).sizeDelta = new Vector2(280f, 90f);
            var background = objective.AddComponent<Image>();
            background.sprite = Sprite.Create(new Texture2D(4, 4), new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
            background.sprite.name = "texUIPanel";
            var heading = new GameObject("Label", typeof(RectTransform), typeof(HGTextMeshProUGUI), typeof(LanguageTextMeshController));
            heading.transform.SetParent(objective.transform, false);
            heading.GetComponent<HGTextMeshProUGUI>().fontSize = 18f;
            // HUD is added last, once the panel tree below it exists, and follows the body made
            // above.
            HudObject.AddComponent<HUD>().targetBodyObject = BodyObject;
        }

        /// <summary>
        /// These are permanent stacks, the count BuildProfile reads through GetItemCountPermanent.
        /// </summary>
        public void Give(string item, int count) => Body.inventory.GiveItemPermanent(ItemCatalog.FindItemIndex(item), count);

        // Opens the Command menu with one option per item; the menu of an earlier call is closed.
        public PickupPickerPanel OpenCommandMenu(bool scrapper, params string[] items)
        {
            if (MenuObject) UnityEngine.Object.Destroy(MenuObject);
            MenuObject = new GameObject(scrapper ? "ScrapperPickerPanel" : "CommandPickerPanel", typeof(RectTransform));
            var controller = MenuObject.AddComponent<PickupPickerController>();
            if (scrapper) MenuObject.AddComponent<ScrapperController>();
            Menu = MenuObject.AddComponent<PickupPickerPanel>();
            Menu.pickerController = controller;
            var options = new PickupPickerController.Option[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                // A name is tried as an item first, then as equipment, so an item and an equipment
                // of the same name resolve to the item.
                ItemIndex item = ItemCatalog.FindItemIndex(items[i]);
                PickupIndex pickup = item != ItemIndex.None
                    ? PickupCatalog.FindPickupIndex(item)
                    : PickupCatalog.FindPickupIndex(EquipmentCatalog.FindEquipmentIndex(items[i]));
                options[i] = new PickupPickerController.Option { pickup = new UniquePickup(pickup), available = true };
            }
            // The buttons View.Menu reads come from these options, in the order of the items
            // argument.
            Menu.SetPickupOptions(options);
            return Menu;
        }

        public static void Frames(int count) => EngineLoop.RunFrames(count);

        // Ends the session: every object of this game goes, as when the game quits.
        public void Quit()
        {
            foreach (GameObject go in new[] { Manager, RunObject, BodyObject, HudObject, MenuObject })
                if (go) UnityEngine.Object.Destroy(go);
        }
    }
}

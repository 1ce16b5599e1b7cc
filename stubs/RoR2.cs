// Stand-in for the game (namespaces RoR2 and RoR2.Items): the item, equipment, pickup and body
// catalogs that the start program fills, language strings, the run, the player's body with its
// inventory and equipment slot, and the pickup picker's controller.
using System;
using System.Collections.Generic;
using RoR2.Items;
using UnityEngine;

namespace RoR2.Items
{
    // A kind of link between two items, such as a void item and the normal item it converts.
    public sealed class ItemRelationshipType : ScriptableObject
    {
    }
}

namespace RoR2
{
    public enum ItemIndex { None = -1 }
    public enum EquipmentIndex { None = -1 }
    public enum BodyIndex { None = -1 }
    public enum ItemTier { Tier1, Tier2, Tier3, Lunar, Boss, NoTier, VoidTier1, VoidTier2, VoidTier3, VoidBoss }

    public sealed class ItemDef : ScriptableObject
    {
        public struct Pair
        {
            public ItemDef itemDef1;   // the normal item
            public ItemDef itemDef2;   // the item it turns into
        }

        public ItemIndex itemIndex { get; internal set; } = ItemIndex.None;
        public string nameToken;
        public string descriptionToken;
        public ItemTier tier;
        public bool hidden;
    }

    public sealed class EquipmentDef : ScriptableObject
    {
        public EquipmentIndex equipmentIndex { get; internal set; } = EquipmentIndex.None;
        public string nameToken;
        public string descriptionToken;
    }

    public static class ItemCatalog
    {
        static ItemDef[] defs = new ItemDef[0];
        static readonly Dictionary<string, ItemIndex> byName = new Dictionary<string, ItemIndex>();
        static readonly Dictionary<ItemRelationshipType, ItemDef.Pair[]> relationships = new Dictionary<ItemRelationshipType, ItemDef.Pair[]>();

        public static int itemCount => defs.Length;

        // Fills the catalog; each def's index is its place in the array.
        public static void SetItemDefs(ItemDef[] newDefs)
        {
            defs = newDefs;
            byName.Clear();
            for (int i = 0; i < defs.Length; i++)
            {
                defs[i].itemIndex = (ItemIndex)i;
                byName[defs[i].name] = (ItemIndex)i;
            }
        }

        public static void SetItemPairs(ItemRelationshipType type, ItemDef.Pair[] pairs) => relationships[type] = pairs;

        public static ItemDef GetItemDef(ItemIndex index) => index >= 0 && (int)index < defs.Length ? defs[(int)index] : null;

        public static ItemIndex FindItemIndex(string name) =>
            name != null && byName.TryGetValue(name, out ItemIndex index) ? index : ItemIndex.None;

        public static ItemDef.Pair[] GetItemPairsForRelationship(ItemRelationshipType type) =>
            type != null && relationships.TryGetValue(type, out ItemDef.Pair[] pairs) ? pairs : new ItemDef.Pair[0];
    }

    public static class EquipmentCatalog
    {
        static EquipmentDef[] defs = new EquipmentDef[0];
        static readonly Dictionary<string, EquipmentIndex> byName = new Dictionary<string, EquipmentIndex>();

        public static int equipmentCount => defs.Length;

        public static void SetEquipmentDefs(EquipmentDef[] newDefs)
        {
            defs = newDefs;
            byName.Clear();
            for (int i = 0; i < defs.Length; i++)
            {
                defs[i].equipmentIndex = (EquipmentIndex)i;
                byName[defs[i].name] = (EquipmentIndex)i;
            }
        }

        public static EquipmentDef GetEquipmentDef(EquipmentIndex index) => index >= 0 && (int)index < defs.Length ? defs[(int)index] : null;

        public static EquipmentIndex FindEquipmentIndex(string name) =>
            name != null && byName.TryGetValue(name, out EquipmentIndex index) ? index : EquipmentIndex.None;
    }

    public struct PickupIndex
    {
        public readonly int value;

        public PickupIndex(int value) => this.value = value;

        public static readonly PickupIndex none = new PickupIndex(-1);
    }

    public sealed class PickupDef
    {
        public PickupIndex pickupIndex;
        public string internalName;
        public ItemIndex itemIndex = ItemIndex.None;
        public EquipmentIndex equipmentIndex = EquipmentIndex.None;
        public string nameToken;
        public string descriptionToken;
        public Sprite iconSprite;   // set while the icon is resident; else AsyncImage loads it
    }

    // One pickup per item, then one per equipment, built from the two catalogs.
    public static class PickupCatalog
    {
        static readonly List<PickupDef> defs = new List<PickupDef>();

        /// <summary>
        /// This builds pickups for items and equipment only, items first. The game's catalog also
        /// holds pickups of other kinds, such as lunar coins, so pickup indices here need not match
        /// the game's.
        /// </summary>
        public static void Init()
        {
            defs.Clear();
            for (int i = 0; i < ItemCatalog.itemCount; i++)
            {
                ItemDef d = ItemCatalog.GetItemDef((ItemIndex)i);
                defs.Add(new PickupDef { pickupIndex = new PickupIndex(defs.Count), internalName = "ItemIndex." + d.name, itemIndex = d.itemIndex, nameToken = d.nameToken, descriptionToken = d.descriptionToken });
            }
            for (int i = 0; i < EquipmentCatalog.equipmentCount; i++)
            {
                EquipmentDef d = EquipmentCatalog.GetEquipmentDef((EquipmentIndex)i);
                defs.Add(new PickupDef { pickupIndex = new PickupIndex(defs.Count), internalName = "EquipmentIndex." + d.name, equipmentIndex = d.equipmentIndex, nameToken = d.nameToken, descriptionToken = d.descriptionToken });
            }
        }

        public static PickupDef GetPickupDef(PickupIndex index) => index.value >= 0 && index.value < defs.Count ? defs[index.value] : null;

        public static PickupIndex FindPickupIndex(ItemIndex item) =>
            defs.Find(d => d.itemIndex == item && item != ItemIndex.None)?.pickupIndex ?? PickupIndex.none;

        public static PickupIndex FindPickupIndex(EquipmentIndex equipment) =>
            defs.Find(d => d.equipmentIndex == equipment && equipment != EquipmentIndex.None)?.pickupIndex ?? PickupIndex.none;
    }

    public static class BodyCatalog
    {
        static readonly List<string> names = new List<string>();

        // Adds a body prefab name (e.g. "CommandoBody") and returns its index; a known name keeps its index.
        public static BodyIndex Register(string bodyName)
        {
            int i = names.IndexOf(bodyName);
            if (i < 0) { names.Add(bodyName); i = names.Count - 1; }
            return (BodyIndex)i;
        }

        public static string GetBodyName(BodyIndex index) => index >= 0 && (int)index < names.Count ? names[(int)index] : null;
    }

    public static class Language
    {
        static readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public static string currentLanguageName { get; set; } = "en";

        public static void SetString(string token, string text) => strings[token] = text;

        // The text for a token, or the token itself when the language has none.
        public static string GetString(string token) => token != null && strings.TryGetValue(token, out string s) ? s : token;
    }

    public static class DLC1Content
    {
        public static class ItemRelationshipTypes
        {
            public static ItemRelationshipType ContagiousItem;
        }
    }

    public sealed class Run : MonoBehaviour
    {
        readonly HashSet<ItemIndex> availableItems = new HashSet<ItemIndex>();

        public static Run instance { get; private set; }
        public ulong seed;

        void Awake()
        {
            instance = this;
            // This stub marks every item then in the catalog as available. The game's run leaves
            // out items whose expansion or rule is turned off, so IsItemAvailable can return false
            // there for items it accepts here.
            for (int i = 0; i < ItemCatalog.itemCount; i++) availableItems.Add((ItemIndex)i);
        }

        void OnDestroy()
        {
            if (instance == this) instance = null;
        }

        public bool IsItemAvailable(ItemIndex index) => availableItems.Contains(index);
    }

    public sealed class Inventory : MonoBehaviour
    {
        readonly Dictionary<ItemIndex, int> permanent = new Dictionary<ItemIndex, int>();

        public readonly List<ItemIndex> itemAcquisitionOrder = new List<ItemIndex>();

        public int GetItemCountPermanent(ItemIndex index) => permanent.TryGetValue(index, out int n) ? n : 0;

        public void GiveItemPermanent(ItemIndex index, int count)
        {
            if (count <= 0 || ItemCatalog.GetItemDef(index) == null) return;
            if (!permanent.ContainsKey(index)) itemAcquisitionOrder.Add(index);
            permanent[index] = GetItemCountPermanent(index) + count;
        }
    }

    public sealed class EquipmentSlot : MonoBehaviour
    {
        public EquipmentIndex equipmentIndex = EquipmentIndex.None;
    }

    public sealed class CharacterBody : MonoBehaviour
    {
        public BodyIndex bodyIndex = BodyIndex.None;
        public string baseNameToken;
        public Inventory inventory;
        public EquipmentSlot equipmentSlot;
    }

    public sealed class LocalUser
    {
        public CharacterBody cachedBody;
    }

    public static class LocalUserManager
    {
        public static readonly List<LocalUser> localUsers = new List<LocalUser>();

        public static LocalUser GetFirstLocalUser() => localUsers.Count > 0 ? localUsers[0] : null;
    }

    public sealed class PickupPickerController : MonoBehaviour
    {
        public struct Option
        {
            public UniquePickup pickup;
            public bool available;
        }
    }

    public struct UniquePickup
    {
        public PickupIndex pickupIndex;

        public UniquePickup(PickupIndex pickupIndex) => this.pickupIndex = pickupIndex;
    }

    // Marks the scrapper's picker.
    public sealed class ScrapperController : MonoBehaviour
    {
    }
}

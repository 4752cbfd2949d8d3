// Stand-in for the game (RoR2, .UI, .ContentManagement): the catalogs, strings and local users hold
// what the host gives them, and the notification queue keeps what it is pushed, as the default HUD's.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace RoR2
{
    public enum ItemIndex { None = -1 }
    public enum EquipmentIndex { None = -1 }

    public struct PickupIndex
    {
        public readonly int value;
        public PickupIndex(int value) { this.value = value; }
        public static readonly PickupIndex none = new PickupIndex(-1);
    }

    public class ItemDef
    {
        public ItemIndex itemIndex = ItemIndex.None;
        public bool hidden;
        public string nameToken;
        public string pickupToken;
        public Sprite pickupIconSprite;
        public AssetReferenceT<Sprite> pickupIconSpriteReference;
    }

    public class EquipmentDef
    {
        public EquipmentIndex equipmentIndex = EquipmentIndex.None;
        public string nameToken;
        public string pickupToken;
        public Sprite pickupIconSprite;
        public AssetReferenceT<Sprite> pickupIconSpriteReference;
    }

    public class PickupDef
    {
        public ItemIndex itemIndex = ItemIndex.None;
        public EquipmentIndex equipmentIndex = EquipmentIndex.None;
        public Color baseColor;
    }

    public static class ItemCatalog
    {
        static ItemDef[] itemDefs = new ItemDef[0];
        public static int itemCount => itemDefs.Length;

        /// <summary>Host: the game's items; each gets its position as its index.</summary>
        public static void SetItemDefs(ItemDef[] defs)
        {
            itemDefs = defs;
            for (int i = 0; i < defs.Length; i++) defs[i].itemIndex = (ItemIndex)i;
        }

        public static ItemDef GetItemDef(ItemIndex index) => At(itemDefs, (int)index);

        internal static T At<T>(T[] defs, int i) where T : class => i >= 0 && i < defs.Length ? defs[i] : null;
    }

    public static class EquipmentCatalog
    {
        static EquipmentDef[] equipmentDefs = new EquipmentDef[0];

        /// <summary>Host: the game's equipment; each gets its position as its index.</summary>
        public static void SetEquipmentDefs(EquipmentDef[] defs)
        {
            equipmentDefs = defs;
            for (int i = 0; i < defs.Length; i++) defs[i].equipmentIndex = (EquipmentIndex)i;
        }

        public static EquipmentDef GetEquipmentDef(EquipmentIndex index) => ItemCatalog.At(equipmentDefs, (int)index);
    }

    public static class PickupCatalog
    {
        static PickupDef[] pickupDefs = new PickupDef[0];

        /// <summary>Host: the pickups; each one's PickupIndex is its position.</summary>
        public static void SetEntries(PickupDef[] defs) => pickupDefs = defs;

        public static PickupDef GetPickupDef(PickupIndex index) => ItemCatalog.At(pickupDefs, index.value);
        public static PickupIndex FindPickupIndex(ItemIndex index) => Find(d => d.itemIndex == index && index != ItemIndex.None);
        public static PickupIndex FindPickupIndex(EquipmentIndex index) => Find(d => d.equipmentIndex == index && index != EquipmentIndex.None);

        static PickupIndex Find(Predicate<PickupDef> match)
        {
            int i = Array.FindIndex(pickupDefs, match);
            return i < 0 ? PickupIndex.none : new PickupIndex(i);
        }
    }

    public static class Language
    {
        /// <summary>Host: the text of each token.</summary>
        public static readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public static string GetString(string token)
            => token != null && strings.TryGetValue(token, out string text) ? text : token;
    }

    public class Inventory : MonoBehaviour
    {
        readonly Dictionary<ItemIndex, int> stacks = new Dictionary<ItemIndex, int>();

        /// <summary>Host: the player picks up count of the item.</summary>
        public void GiveItem(ItemIndex index, int count = 1) => stacks[index] = GetItemCountEffective(index) + count;

        public int GetItemCountEffective(ItemIndex index) => stacks.TryGetValue(index, out int count) ? count : 0;
    }

    public class CharacterMaster : MonoBehaviour
    {
        public Inventory inventory;
        public PlayerCharacterMasterController playerCharacterMasterController;
    }

    public class PlayerCharacterMasterController : MonoBehaviour
    {
        public NetworkUser networkUser;
    }

    public class NetworkUser : MonoBehaviour
    {
        /// <summary>The LocalUser on this machine that the network user is; null for a remote player.</summary>
        public LocalUser localUser;
    }

    public class LocalUser
    {
        public CharacterMaster cachedMaster;
    }

    public static class LocalUserManager
    {
        /// <summary>Host: the players on this machine.</summary>
        public static readonly List<LocalUser> localUsersList = new List<LocalUser>();
        public static ReadOnlyCollection<LocalUser> readOnlyLocalUsersList => localUsersList.AsReadOnly();
    }

    public class CharacterMasterNotificationQueue : MonoBehaviour
    {
        public class NotificationInfo
        {
            public object data;
            public object transformation;
        }

        /// <summary>Host: what the default HUD was given to show.</summary>
        public readonly List<NotificationInfo> notifications = new List<NotificationInfo>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PushNotification(NotificationInfo info, float duration) => notifications.Add(info);
    }
}

namespace RoR2.UI
{
    public class HGTextMeshProUGUI : TMPro.TextMeshProUGUI { }
}

namespace RoR2.ContentManagement
{
    public class AssetOrDirectReference<T> where T : UnityEngine.Object
    {
        T asset;
        Action<T> onReleased;

        /// <summary>Loads the asset behind a valid reference, else takes the direct one, and hands it to onLoaded.</summary>
        public static AssetOrDirectReference<T> GetNewInstance(AssetReferenceT<T> address, bool async, T directRef, Action<T> onLoaded, Action<T> onReleased)
        {
            var instance = new AssetOrDirectReference<T> { asset = address != null && address.RuntimeKeyIsValid() ? address.asset : directRef, onReleased = onReleased };
            onLoaded?.Invoke(instance.asset);
            return instance;
        }

        /// <summary>Releases the asset and tells onReleased.</summary>
        public void Reset()
        {
            onReleased?.Invoke(asset);
            asset = null;
        }
    }
}

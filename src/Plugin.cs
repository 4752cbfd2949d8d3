/*
 * Intercepts the local player's pickup notifications and sends them to a custom HUD list instead
 * of the game's default popup. Awake binds the config entries, registers the Risk of Options
 * controls and icon, creates the list UI, and then Harmony-patches each matching PushNotification
 * overload with NotificationPrefix. The prefix turns the notification payload into PickupData
 * through TryBuildData, TryItem and TryEquipment, and it suppresses the default HUD only when the
 * list accepts the entry. Static config entries and reflected FieldInfos are shared between the
 * plugin instance and the static prefix, so PatchNotifications must fill those fields before any
 * patched call can read them. PickupIconLoader shows a direct sprite at once and swaps in an
 * addressable sprite when that load completes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using RiskOfOptions;
using RiskOfOptions.Options;
using RiskOfOptions.OptionConfigs;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.Events;

namespace ItemPickupList
{
    /// <summary>
    /// With a hard dependency, BepInEx will not load this plugin without Risk of Options, which
    /// RegisterOptions and RegisterModIcon call directly.
    /// </summary>
    [BepInDependency("com.rune580.riskofoptions", BepInDependency.DependencyFlags.HardDependency)]
    [BepInPlugin("talterio.ItemPickupList", "ItemPickupList", "0.3.10")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// The config entries are static so static members such as NotificationPrefix can read them
        /// without a plugin instance.
        /// </summary>
        public static ConfigEntry<bool>  Enabled;
        public static ConfigEntry<ListPosition> Position;
        public static ConfigEntry<float> OffsetX;
        public static ConfigEntry<float> OffsetY;
        public static ConfigEntry<float> Scale;
        public static ConfigEntry<float> BaseDuration;
        public static ConfigEntry<float> SpeedPerQueued;
        public static ConfigEntry<float> MaxSpeed;
        public static ConfigEntry<float> SpawnInterval;
        public static ConfigEntry<int>   MaxVisible;
        public static ConfigEntry<KeyboardShortcut> TestKey;

        internal static BepInEx.Logging.ManualLogSource Log;
        /// <summary>
        /// Kept so OnDestroy can remove exactly the patches this instance applied.
        /// </summary>
        Harmony harmony;
        /// <summary>
        /// The plugin owns the icon texture and sprite and destroys them itself, either on a failed
        /// registration or in OnDestroy.
        /// </summary>
        Texture2D modIconTexture;
        Sprite modIconSprite;
        /// <summary>
        /// These are resolved in PatchNotifications from the NotificationInfo parameter type. If
        /// several overloads match, the last one resolved is the one kept.
        /// </summary>
        static FieldInfo notificationDataField;
        static FieldInfo transformationField;
        /// <summary>
        /// Makes sure the first notification is logged only once per session.
        /// </summary>
        static bool receivedNotification;
        /// <summary>
        /// HashSet.Add returns false for a type it already holds, so each unhandled payload type is
        /// logged only once.
        /// </summary>
        static readonly HashSet<Type> unknownDataTypes = new HashSet<Type>();
        /// <summary>
        /// Holds the key state from the previous frame, so the preview fires on the press edge and
        /// not on every frame the key is held.
        /// </summary>
        bool keyWasDown;

        void Awake()
        {
            // Assigned first so every later setup step can log.
            Log = Logger;

            Enabled  = Config.Bind("General", "Enabled", true,
                "Enable the pickup list. When disabled, use the default game notifications.");
            Position = Config.Bind("Position", "Preset", ListPosition.MiddleLeft,
                "Screen anchor for the pickup list.");
            OffsetX  = Config.Bind("Position", "X", 0f,
                "Horizontal offset from the selected anchor (positive = right).");
            OffsetY  = Config.Bind("Position", "Y", 0f,
                "Vertical offset from the selected anchor (positive = up).");
            Scale    = Config.Bind("Position", "Scale", 1f,
                "Scale of the pickup list.");
            BaseDuration = Config.Bind("List", "Base duration", 4f,
                "Seconds each entry remains visible without queue acceleration.");
            SpeedPerQueued = Config.Bind("List", "Acceleration per item", 0.35f,
                "Speed increase for each additional queued or visible entry.");
            MaxSpeed = Config.Bind("List", "Maximum speed", 6f,
                "Maximum notification speed multiplier.");
            SpawnInterval = Config.Bind("List", "Entry interval", 0.35f,
                "Seconds between new entries without queue acceleration.");
            MaxVisible = Config.Bind("List", "Maximum visible", 6,
                "Maximum number of entries visible at the same time.");
            TestKey = Config.Bind("Preview", "Preview shortcut",
                new KeyboardShortcut(KeyCode.F8),
                "Shortcut to preview example items in the list.");
            TestKey.SettingChanged += TestKeyChanged;

            // PatchNotifications runs last so the list exists before the prefix can enqueue. If no
            // list exists, Enqueue returns false and the notification stays on the default HUD.
            RegisterOptions();
            RegisterModIcon();
            PickupListUI.Create();
            PatchNotifications();
        }

        void Update()
        {
            if (!Application.isFocused)
            {
                // While the window is unfocused, the key counts as held. A key still down when
                // focus returns then needs a release before it can trigger the preview.
                keyWasDown = true;
                return;
            }

            KeyboardShortcut shortcut = TestKey.Value;
            if (shortcut.MainKey == KeyCode.None)
            {
                // MainKey None turns the shortcut off. Resetting the state means the next binding
                // starts from "not held".
                keyWasDown = false;
                return;
            }

            bool isDown = Input.GetKey(shortcut.MainKey);
            // True only on the up-to-down transition. For example, holding F8 for 30 frames
            // triggers one preview.
            bool pressed = isDown && !keyWasDown;
            keyWasDown = isDown;

            if (!pressed)
                return;

            // Modifiers are checked only on the press frame. keyWasDown is already true at this
            // point, so a missing modifier uses up the press and the main key must be released and
            // pressed again.
            foreach (KeyCode modifier in shortcut.Modifiers)
            {
                if (modifier != KeyCode.None && !Input.GetKey(modifier))
                {
                    Log.LogInfo("Preview skipped: hold " + modifier + ". Configured shortcut: " + shortcut);
                    return;
                }
            }

            Log.LogInfo("Preview shortcut pressed: " + shortcut);
            TestList();
        }

        void TestKeyChanged(object sender, EventArgs args)
        {
            KeyCode key = TestKey.Value.MainKey;
            // A new key that is already down when it is bound counts as held, so binding it does
            // not start a preview at once.
            keyWasDown = key != KeyCode.None && Input.GetKey(key);
            Log.LogInfo("Preview shortcut updated: " + TestKey.Value);
        }

        void RegisterModIcon()
        {
            try
            {
                const string resource = "ItemPickupList.ModIcon.png";
                using (Stream stream = typeof(Plugin).Assembly.GetManifestResourceStream(resource))
                {
                    if (stream == null)
                        throw new FileNotFoundException("Embedded mod icon was not found.");

                    // LoadImage needs a byte array, so the resource stream is first copied into
                    // memory.
                    using (MemoryStream png = new MemoryStream())
                    {
                        stream.CopyTo(png);
                        // The 2x2 size is only a placeholder, because LoadImage resizes the
                        // texture to the PNG's dimensions. Passing true for markNonReadable drops
                        // the CPU-side copy after upload.
                        modIconTexture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                        if (!modIconTexture.LoadImage(png.ToArray(), true))
                            throw new InvalidOperationException("Embedded mod icon is not a valid image.");
                    }
                }

                modIconTexture.name = "ItemPickupList Mod Icon";
                // With HideAndDontSave, Unity does not unload or clean up these objects on its
                // own, which is why OnDestroy and the catch block destroy them by hand.
                modIconTexture.hideFlags = HideFlags.HideAndDontSave;
                modIconTexture.wrapMode = TextureWrapMode.Clamp;
                modIconTexture.filterMode = FilterMode.Bilinear;
                // The pivot is centred and the sprite uses 100 pixels per unit, covering the whole
                // texture.
                modIconSprite = Sprite.Create(
                    modIconTexture,
                    new Rect(0f, 0f, modIconTexture.width, modIconTexture.height),
                    new Vector2(0.5f, 0.5f),
                    100f);
                modIconSprite.name = "ItemPickupList Mod Icon";
                modIconSprite.hideFlags = HideFlags.HideAndDontSave;

                ModSettingsManager.SetModIcon(modIconSprite, "talterio.ItemPickupList", "ItemPickupList");
            }
            catch (Exception e)
            {
                // Removes any partly built objects so that a failure leaves only the settings page
                // without an icon.
                if (modIconSprite) Destroy(modIconSprite);
                if (modIconTexture) Destroy(modIconTexture);
                modIconSprite = null;
                modIconTexture = null;
                Log.LogWarning("Failed to register the Risk of Options mod icon: " + e);
            }
        }

        void ResetToDefaults()
        {
            // Auto-save is switched off so each assignment does not rewrite the file. One Save
            // runs at the end, and the finally block restores the caller's setting even if
            // something throws.
            bool saveOnSet = Config.SaveOnConfigSet;
            try
            {
                Config.SaveOnConfigSet = false;
                // Resets every entry bound in this plugin's config file, including TestKey, by
                // copying each DefaultValue through the untyped BoxedValue.
                foreach (KeyValuePair<ConfigDefinition, ConfigEntryBase> entry in Config)
                    entry.Value.BoxedValue = entry.Value.DefaultValue;

                Config.Save();
                Log.LogInfo("All ItemPickupList settings have been restored to defaults.");
            }
            catch (Exception e)
            {
                Log.LogError("Failed to restore default settings: " + e);
            }
            finally
            {
                Config.SaveOnConfigSet = saveOnSet;
            }
        }

        void RegisterOptions()
        {
            ModSettingsManager.SetModDescription(
                "Displays pickups in a configurable HUD list that speeds up as the queue grows.");

            ModSettingsManager.AddOption(new CheckBoxOption(Enabled));
            // The button text warns that the settings page may show stale values until it is
            // reopened after a reset.
            ModSettingsManager.AddOption(new GenericButtonOption(
                "Reset to defaults", "General",
                "Restore all ItemPickupList settings to their original defaults, including position, speed, visibility, and the F8 preview shortcut. Changes are saved immediately. If a control still shows its old value, reopen the mod settings page.",
                "Reset all", ResetToDefaults));
            ModSettingsManager.AddOption(new ChoiceOption(Position));
            // The slider bounds limit only the settings controls. This code does not clamp values
            // typed directly into the config file.
            ModSettingsManager.AddOption(new StepSliderOption(OffsetX, new StepSliderConfig { min = -1200f, max = 1200f, increment = 5f, FormatString = "{0:0}" }));
            ModSettingsManager.AddOption(new StepSliderOption(OffsetY, new StepSliderConfig { min = -700f, max = 700f, increment = 5f, FormatString = "{0:0}" }));
            ModSettingsManager.AddOption(new SliderOption(Scale, new SliderConfig { min = 0.5f, max = 2f, FormatString = "{0:0.00}x" }));
            ModSettingsManager.AddOption(new GenericButtonOption(
                "Preview list", "Position", "Show five random example items to preview the list position.", "Preview",
                TestList));
            ModSettingsManager.AddOption(new KeyBindOption(TestKey));
            ModSettingsManager.AddOption(new SliderOption(BaseDuration, new SliderConfig { min = 0.5f, max = 15f, FormatString = "{0:0.0}s" }));
            ModSettingsManager.AddOption(new SliderOption(SpeedPerQueued, new SliderConfig { min = 0f, max = 2f, FormatString = "{0:0.00}" }));
            ModSettingsManager.AddOption(new SliderOption(MaxSpeed, new SliderConfig { min = 1f, max = 15f, FormatString = "{0:0.0}x" }));
            ModSettingsManager.AddOption(new SliderOption(SpawnInterval, new SliderConfig { min = 0.05f, max = 2f, FormatString = "{0:0.00}s" }));
            ModSettingsManager.AddOption(new IntSliderOption(MaxVisible, new IntSliderConfig { min = 1, max = 15 }));
        }

        /// <summary>
        /// Maps a preset to a normalised anchor where (0,0) is bottom-left and (1,1) is top-right.
        /// For example, TopCenter gives (0.5, 1). Any value not matched by a case, including an
        /// undefined enum value, falls to the default and gets (1, 0).
        /// </summary>
        public static void GetAnchor(ListPosition p, out float ax, out float ay)
        {
            switch (p)
            {
                case ListPosition.TopLeft:      ax = 0.0f; ay = 1.0f; break;
                case ListPosition.TopCenter:    ax = 0.5f; ay = 1.0f; break;
                case ListPosition.TopRight:     ax = 1.0f; ay = 1.0f; break;
                case ListPosition.MiddleLeft:   ax = 0.0f; ay = 0.5f; break;
                case ListPosition.Center:       ax = 0.5f; ay = 0.5f; break;
                case ListPosition.MiddleRight:  ax = 1.0f; ay = 0.5f; break;
                case ListPosition.BottomLeft:   ax = 0.0f; ay = 0.0f; break;
                case ListPosition.BottomCenter: ax = 0.5f; ay = 0.0f; break;
                default:                        ax = 1.0f; ay = 0.0f; break;
            }
        }

        void PatchNotifications()
        {
            harmony = new Harmony("talterio.ItemPickupList");
            int patched = 0;

            // Overloads are matched by shape: the method must return void and take two parameters.
            // The first parameter's type must be named NotificationInfo (compared by name, not by
            // Type) and the second must be a float.
            foreach (MethodInfo m in typeof(CharacterMasterNotificationQueue).GetMethods(
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                if (m.Name != "PushNotification" || m.ReturnType != typeof(void))
                    continue;

                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length != 2 || ps[0].ParameterType.Name != "NotificationInfo" || ps[1].ParameterType != typeof(float))
                    continue;

                Type notificationType = ps[0].ParameterType;
                // Both fields must exist on the parameter type for the prefix to read the payload
                // and its transformation.
                notificationDataField = AccessTools.Field(notificationType, "data");
                transformationField = AccessTools.Field(notificationType, "transformation");

                // Without both fields, this overload is skipped and the fields it does have are
                // logged for diagnosis.
                if (notificationDataField == null || transformationField == null)
                {
                    Log.LogError("Unsupported NotificationInfo format. Available fields:");
                    foreach (FieldInfo field in notificationType.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
                        Log.LogError(field.FieldType.FullName + " " + field.Name);
                    continue;
                }

                try
                {
                    // The prefix is looked up by name as a private static method, so renaming
                    // NotificationPrefix or changing its visibility breaks this lookup.
                    MethodInfo prefix = typeof(Plugin).GetMethod("NotificationPrefix", BindingFlags.NonPublic | BindingFlags.Static);
                    harmony.Patch(m, new HarmonyMethod(prefix));
                    patched++;
                    Log.LogInfo("Hooked local notification queue: " + m);
                }
                catch (Exception e)
                {
                    Log.LogError("Failed to hook " + m + ": " + e);
                }
            }

            // When nothing is hooked, every Push* method, including static ones, is logged so the
            // mismatch can be diagnosed.
            if (patched == 0)
            {
                Log.LogError("No notification queue was hooked. Include this log in your bug report.");
                foreach (MethodInfo m in typeof(CharacterMasterNotificationQueue).GetMethods(
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static))
                {
                    if (m.Name.StartsWith("Push"))
                        Log.LogInfo("Available API: " + m);
                }
            }
        }

        /// <summary>
        /// This is the Harmony prefix: returning true lets the original method show the default
        /// HUD, and returning false skips it. __0 is the first argument bound by position, typed as
        /// object. Any exception falls back to true.
        /// </summary>
        static bool NotificationPrefix(CharacterMasterNotificationQueue __instance, object __0)
        {
            try
            {
                // A disabled plugin, a destroyed queue or a missing argument all leave the
                // notification on the default HUD.
                if (!Enabled.Value || !__instance || __0 == null)
                    return true;

                if (!receivedNotification)
                {
                    receivedNotification = true;
                    Log.LogInfo("The queue received a game notification.");
                }

                // Any notification with a non-null transformation value is left to the default
                // HUD.
                if (transformationField.GetValue(__0) != null)
                    return true;

                // The master is read from the queue's GameObject, and only masters controlled on
                // this machine go to the list.
                CharacterMaster master = __instance.GetComponent<CharacterMaster>();
                if (!master || !IsLocalMaster(master))
                    return true;

                object arg = notificationDataField.GetValue(__0);
                PickupData data;
                if (!TryBuildData(master, arg, out data))
                {
                    if (arg != null && unknownDataTypes.Add(arg.GetType()))
                        Log.LogInfo("Notification kept on the default HUD: " + arg.GetType().FullName);
                    return true;
                }

                bool handled = Enqueue(master, data);
                Log.LogInfo("Pickup: " + data.Name + " -> " + (handled ? "list" : "default HUD"));
                // Inverted because a true return from the prefix means "run the original".
                return !handled;
            }
            catch (Exception e)
            {
                Log.LogError("Failed to process notification (using the default HUD): " + e);
                return true;
            }
        }

        /// <summary>
        /// Undoes Awake's setup: it detaches the handler, removes the patches, destroys the list
        /// and clears its static Instance, then frees the icon objects.
        /// </summary>
        void OnDestroy()
        {
            if (TestKey != null)
                TestKey.SettingChanged -= TestKeyChanged;

            if (harmony != null)
                harmony.UnpatchSelf();

            if (PickupListUI.Instance)
                Destroy(PickupListUI.Instance.gameObject);

            PickupListUI.Instance = null;
            if (modIconSprite) Destroy(modIconSprite);
            if (modIconTexture) Destroy(modIconTexture);
        }

        /// <summary>
        /// Payload types are tried in order: ItemDef, EquipmentDef, PickupDef, ItemIndex,
        /// EquipmentIndex, then PickupIndex, and the first match wins. A PickupDef with neither
        /// index set falls through to the later checks and ends at false. For example, a
        /// PickupIndex for an equipment resolves to a def whose itemIndex is None, so it goes to
        /// TryEquipment.
        /// </summary>
        static bool TryBuildData(CharacterMaster master, object arg, out PickupData data)
        {
            data = default(PickupData);

            ItemDef itemDef = arg as ItemDef;
            if (itemDef != null) return TryItem(master, itemDef.itemIndex, out data);

            EquipmentDef equipmentDef = arg as EquipmentDef;
            if (equipmentDef != null) return TryEquipment(equipmentDef.equipmentIndex, out data);

            PickupDef pickupDef = arg as PickupDef;
            if (pickupDef != null)
            {
                if (pickupDef.itemIndex != ItemIndex.None)
                    return TryItem(master, pickupDef.itemIndex, out data);
                if (pickupDef.equipmentIndex != EquipmentIndex.None)
                    return TryEquipment(pickupDef.equipmentIndex, out data);
            }

            // The is checks test the boxed enum type exactly, so an ItemIndex payload never
            // matches the EquipmentIndex branch.
            if (arg is ItemIndex)
                return TryItem(master, (ItemIndex)arg, out data);
            if (arg is EquipmentIndex)
                return TryEquipment((EquipmentIndex)arg, out data);

            if (arg is PickupIndex)
            {
                PickupDef def = PickupCatalog.GetPickupDef((PickupIndex)arg);
                if (def == null) return false;
                if (def.itemIndex != ItemIndex.None)
                    return TryItem(master, def.itemIndex, out data);
                if (def.equipmentIndex != EquipmentIndex.None)
                    return TryEquipment(def.equipmentIndex, out data);
            }

            return false;
        }

        /// <summary>
        /// Builds display data from the item catalog. The count is the master's effective inventory
        /// count, or 1 when there is no master or inventory, as in the preview.
        /// </summary>
        static bool TryItem(CharacterMaster master, ItemIndex idx, out PickupData data)
        {
            data = default(PickupData);
            ItemDef def = ItemCatalog.GetItemDef(idx);
            if (def == null) return false;

            // The tint comes from the item's pickup definition and falls back to white when none
            // is found.
            PickupDef pickup = PickupCatalog.GetPickupDef(PickupCatalog.FindPickupIndex(idx));
            int count = master != null && master.inventory != null
                ? master.inventory.GetItemCountEffective(idx) : 1;

            data = new PickupData
            {
                Icon = def.pickupIconSprite,
                IconReference = def.pickupIconSpriteReference,
                Name = Language.GetString(def.nameToken),
                Desc = Language.GetString(def.pickupToken),
                Color = pickup != null ? pickup.baseColor : Color.white,
                Count = count
            };
            return true;
        }

        static bool TryEquipment(EquipmentIndex idx, out PickupData data)
        {
            data = default(PickupData);
            EquipmentDef def = EquipmentCatalog.GetEquipmentDef(idx);
            if (def == null) return false;

            PickupDef pickup = PickupCatalog.GetPickupDef(PickupCatalog.FindPickupIndex(idx));
            // Equipment always reports a count of 1, since nothing here reads an inventory for it.
            data = new PickupData
            {
                Icon = def.pickupIconSprite,
                IconReference = def.pickupIconSpriteReference,
                Name = Language.GetString(def.nameToken),
                Desc = Language.GetString(def.pickupToken),
                Color = pickup != null ? pickup.baseColor : Color.white,
                Count = 1
            };
            return true;
        }

        /// <summary>
        /// A master is local if any local user's cached master is this master. Otherwise it is
        /// local if its player controller has a network user tied to a local user. Unity's bool
        /// conversion treats destroyed objects as false here.
        /// </summary>
        static bool IsLocalMaster(CharacterMaster master)
        {
            foreach (LocalUser user in LocalUserManager.readOnlyLocalUsersList)
            {
                if (user != null && user.cachedMaster == master)
                    return true;
            }

            PlayerCharacterMasterController controller = master.playerCharacterMasterController;
            return controller && controller.networkUser && controller.networkUser.localUser != null;
        }

        /// <summary>
        /// Returns false when no list exists or the master is not local, which tells the prefix to
        /// keep the default HUD.
        /// </summary>
        static bool Enqueue(CharacterMaster master, PickupData data)
        {
            PickupListUI ui = PickupListUI.Instance;
            if (!ui || !IsLocalMaster(master)) return false;
            ui.Enqueue(data);
            return true;
        }

        /// <summary>
        /// Queues up to five random non-hidden items for previewing. Since no master is passed,
        /// every entry shows a count of 1.
        /// </summary>
        static void TestList()
        {
            PickupListUI ui = PickupListUI.Instance;
            if (!ui)
            {
                Log.LogWarning("Preview: the list has not been created yet.");
                return;
            }
            if (ItemCatalog.itemCount <= 0)
            {
                Log.LogWarning("Preview: the item catalog is still loading. Try again once the menu has loaded.");
                return;
            }

            int added = 0;
            // The cap of 200 attempts keeps the loop bounded when most random indices are hidden
            // or invalid.
            for (int attempt = 0; added < 5 && attempt < 200; attempt++)
            {
                // Random.Range with integers excludes the upper bound, so the index always falls
                // in 0 to itemCount - 1.
                ItemIndex idx = (ItemIndex)UnityEngine.Random.Range(0, ItemCatalog.itemCount);
                try
                {
                    ItemDef def = ItemCatalog.GetItemDef(idx);
                    if (def == null || def.hidden) continue;

                    PickupData data;
                    if (!TryItem(null, idx, out data)) continue;
                    ui.Enqueue(data);
                    added++;
                }
                catch (Exception e)
                {
                    // A failure on one item is logged and the loop moves on to the next attempt.
                    Log.LogWarning("Preview: failed to prepare item " + idx + ": " + e);
                }
            }

            if (added == 0)
            {
                Log.LogWarning("Preview: no valid items were found in the catalog.");
                return;
            }

            Log.LogInfo("Preview: " + added + " items added to the list.");
        }
    }

    /// <summary>
    /// Added to a list entry to manage its icon. Load shows the direct sprite at once, then, given
    /// a valid addressable reference, passes Show as the callback that swaps in the loaded sprite.
    /// OnDestroy resets the reference.
    /// </summary>
    public class PickupIconLoader : MonoBehaviour
    {
        AssetOrDirectReference<Sprite> loadedIcon;
        UnityEngine.UI.Image image;

        public void Load(UnityEngine.UI.Image target, UnityEngine.AddressableAssets.AssetReferenceT<Sprite> reference, Sprite direct)
        {
            image = target;
            Show(direct);
            // With no reference or an invalid one, the direct sprite stays as the final icon.
            if (reference == null || !reference.RuntimeKeyIsValid()) return;

            try
            {
                loadedIcon = AssetOrDirectReference<Sprite>.GetNewInstance(reference, true, direct, Show, null);
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Failed to load icon: " + e);
            }
        }

        void Show(Sprite sprite)
        {
            // Guards callbacks that arrive after OnDestroy has cleared image.
            if (!image) return;
            image.sprite = sprite;
            // With no sprite, the image is hidden rather than drawn as a plain rectangle.
            image.enabled = sprite != null;
        }

        void OnDestroy()
        {
            // Cleared before the reset so any callback that arrives late does nothing.
            image = null;
            if (loadedIcon != null)
            {
                loadedIcon.Reset();
                loadedIcon = null;
            }
        }
    }
}

// The start: plays the mod loader's and the game's part through the stand-ins in stubs/. It gives the
// game's content to the catalogs, makes a local player and another player, loads the mod as the loader
// does and then runs the commands read from standard input (see the README).
using System;
using System.Globalization;
using System.Linq;
using BepInEx.Configuration;
using RiskOfOptions;
using RiskOfOptions.OptionConfigs;
using RiskOfOptions.Options;
using RoR2;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using NotificationInfo = RoR2.CharacterMasterNotificationQueue.NotificationInfo;

namespace ItemPickupList.Example;

public class Game
{
    /// <summary>
    /// Tier colours for the pickups: the constructor gives each item White, Green or Red by its
    /// position, and gives every equipment Orange.
    /// </summary>
    static readonly Color White = new Color(1f, 1f, 1f, 1f), Green = new Color(0.47f, 0.84f, 0.26f, 1f),
        Red = new Color(0.89f, 0.23f, 0.21f, 1f), Orange = new Color(1f, 0.5f, 0f, 1f);

    public readonly ItemDef[] Items;
    public readonly EquipmentDef[] Equipment;
    /// <summary>
    /// Player has a LocalUser in LocalUserManager and Ally does not, so only Player counts as the
    /// player on this machine.
    /// </summary>
    public readonly CharacterMaster Player, Ally;
    public GameObject Mod;

    public Game()
    {
        // A new game starts from nothing: what an earlier one left is gone.
        foreach (GameObject old in Resources.FindObjectsOfTypeAll<GameObject>())
            Object.Destroy(old);
        LocalUserManager.localUsersList.Clear();
        ModSettingsManager.Options.Clear();
        Language.strings.Clear();
        Input.held.Clear();
        // Focus is set back to on, so a focus off left by an earlier game does not carry over.
        Application.isFocused = true;

        Items = new[]
        {
            Item("Swift Boots", "Run a little faster."),
            Item("Ember Ring", "Burn what you hit."),
            Item("Storm Crown", "Call lightning on kills."),
            Item("Old Ticket", "Nobody sees this one."),
            Item("Glow Moss", "Heal in the dark."),
        };
        // Old Ticket (index 3) is marked hidden, and Glow Moss (index 4) loses its direct sprite,
        // which leaves the addressable reference as its only icon source.
        Items[3].hidden = true;
        Items[4].pickupIconSprite = null;
        Items[4].pickupIconSpriteReference = new AssetReferenceT<Sprite>("Items/GlowMoss.png", Icon("Glow Moss icon (addressable)"));
        Equipment = new[] { EquipmentOf("Jet Pack", "Fly for a moment."), EquipmentOf("Frost Lantern", "Freeze what is near.") };
        // SetItemDefs and SetEquipmentDefs write each def's index from its array position. They
        // must run before the pickup entries below read itemIndex and equipmentIndex, or every
        // entry would carry None.
        ItemCatalog.SetItemDefs(Items);
        EquipmentCatalog.SetEquipmentDefs(Equipment);
        // One colour per item, matched by position: Swift Boots is White, Ember Ring Green, Storm
        // Crown Red, and the last two White.
        Color[] tiers = { White, Green, Red, White, White };
        // Items take pickup indexes 0 to 4 and equipment takes 5 and 6, so Jet Pack is pickup 5
        // with the Orange colour.
        PickupCatalog.SetEntries(Items.Select((d, i) => new PickupDef { itemIndex = d.itemIndex, baseColor = tiers[i] })
            .Concat(Equipment.Select(d => new PickupDef { equipmentIndex = d.equipmentIndex, baseColor = Orange })).ToArray());

        Player = Master("Player", true);
        Ally = Master("Ally", false);
    }

    /// <summary>Gives the name and description their tokens in Language.</summary>
    static string Token(string name, string description)
    {
        // For example, "Swift Boots" gives SWIFT_BOOTS, and SWIFT_BOOTS_NAME and
        // SWIFT_BOOTS_PICKUP are stored. Two names that differ only in case, or in a space against
        // an underscore, would share a token, and the later one would overwrite the earlier.
        string token = name.ToUpperInvariant().Replace(' ', '_');
        Language.strings[token + "_NAME"] = name;
        Language.strings[token + "_PICKUP"] = description;
        return token;
    }

    static ItemDef Item(string name, string description)
    {
        string token = Token(name, description);
        // The name token maps back to the display name, which is what NameOf and the command
        // lookups compare against.
        return new ItemDef { nameToken = token + "_NAME", pickupToken = token + "_PICKUP", pickupIconSprite = Icon(name + " icon") };
    }

    static EquipmentDef EquipmentOf(string name, string description)
    {
        string token = Token(name, description);
        return new EquipmentDef { nameToken = token + "_NAME", pickupToken = token + "_PICKUP", pickupIconSprite = Icon(name + " icon") };
    }

    static Sprite Icon(string name)
    {
        // Every icon is a blank 128 by 128 sprite, so only its name tells icons apart in Show and
        // Menu.
        Sprite sprite = Sprite.Create(new Texture2D(128, 128, TextureFormat.RGBA32, false), new Rect(0f, 0f, 128f, 128f), new Vector2(0.5f, 0.5f), 100f);
        sprite.name = name;
        return sprite;
    }

    /// <summary>
    /// Builds the components the game looks up from a master: an inventory, a notification queue
    /// and a controller whose network user is local only when local is true.
    /// </summary>
    static CharacterMaster Master(string name, bool local)
    {
        var body = new GameObject(name);
        var master = body.AddComponent<CharacterMaster>();
        master.inventory = body.AddComponent<Inventory>();
        body.AddComponent<CharacterMasterNotificationQueue>();
        master.playerCharacterMasterController = body.AddComponent<PlayerCharacterMasterController>();
        var user = new GameObject(name + " network user").AddComponent<NetworkUser>();
        master.playerCharacterMasterController.networkUser = user;
        if (local)
        {
            // Only the local master gets a LocalUser, whose cachedMaster points back to that
            // master; Ally's network user keeps localUser null.
            user.localUser = new LocalUser { cachedMaster = master };
            LocalUserManager.localUsersList.Add(user.localUser);
        }
        return master;
    }

    /// <summary>Loads the mod as the mod loader does.</summary>
    public void LoadMod()
    {
        // Adding Plugin runs its BaseUnityPlugin constructor, which reads the BepInPlugin
        // attribute and opens the config file. The unload command destroys this same object.
        Mod = new GameObject("ItemPickupList");
        Mod.AddComponent<Plugin>();
    }

    /// <summary>The game pushes a notification to the master's queue.</summary>
    public static void Push(CharacterMaster master, object data, object transformation = null)
        => Queue(master).PushNotification(new NotificationInfo { data = data, transformation = transformation }, 6f);

    /// <summary>The master picks up the item: its stack grows by one, then the game tells the player.</summary>
    public static void PickUp(CharacterMaster master, ItemDef item)
    {
        // The stack grows before the push, so anything that runs on the push already sees the new
        // count.
        master.inventory.GiveItem(item.itemIndex);
        Push(master, item);
    }

    public static CharacterMasterNotificationQueue Queue(CharacterMaster master) => master.GetComponent<CharacterMasterNotificationQueue>();

    /// <summary>Game time passes at 60 frames a second.</summary>
    public static void Wait(float seconds)
    {
        // Runs round(seconds × 60) frames of 1/60 s each: wait 0.5 runs 30 frames, while wait
        // 0.005 rounds to 0 and runs none.
        for (int frame = 0; frame < Math.Round(seconds * 60f); frame++)
            Engine.RunFrame(1f / 60f);
    }

    /// <summary>
    /// The list's root is the first child of the mod's list object; Show checks that Instance
    /// exists before it reaches here.
    /// </summary>
    public static RectTransform ListRoot => (RectTransform)PickupListUI.Instance.transform.GetChild(0);

    /// <summary>The list's entries, oldest first.</summary>
    public static RectTransform[] Entries
        => Enumerable.Range(0, ListRoot.childCount).Select(i => (RectTransform)ListRoot.GetChild(i)).ToArray();

    /// <summary>
    /// Each entry holds its Image as child 0 and its text as child 1.
    /// </summary>
    public static string Text(Transform entry) => entry.GetChild(1).GetComponent<TextMeshProUGUI>().text;
    public static Image Icon(Transform entry) => entry.GetChild(0).GetComponent<Image>();

    /// <summary>
    /// Items and equipment are named through Language; any other data is named by ToString, and
    /// null as nothing.
    /// </summary>
    public static string NameOf(object data) => data switch
    {
        ItemDef item => Language.GetString(item.nameToken),
        EquipmentDef equipment => Language.GetString(equipment.nameToken),
        _ => data?.ToString() ?? "nothing",
    };

    /// <summary>
    /// Only the three slider configs have a range, and an int slider's bounds become floats. Other
    /// options give null and skip the range check.
    /// </summary>
    static (float Min, float Max)? Range(BaseOption option) => option.Config switch
    {
        SliderConfig c => (c.min, c.max),
        StepSliderConfig c => (c.min, c.max),
        IntSliderConfig c => (c.min, c.max),
        _ => null,
    };

    /// <summary>Runs one command line.</summary>
    public void Run(string line)
    {
        // Splits into at most two parts: the command and everything after it. The second part is
        // trimmed because it can keep leading spaces. Main skips blank lines, which would leave
        // words empty and make words[0] throw.
        string[] words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        string rest = words.Length > 1 ? words[1].Trim() : "";
        // The item lookup runs for every command, by display name and ignoring case, so "item
        // ember ring" finds Ember Ring. It is null when nothing matches.
        ItemDef item = Items.FirstOrDefault(d => string.Equals(NameOf(d), rest, StringComparison.OrdinalIgnoreCase));
        switch (words[0])
        {
            // This guarded case must stay ahead of the item, ally and transform cases, which use
            // item without a null check.
            case "item" or "ally" or "transform" when item == null:
                Console.WriteLine("No item named " + rest + ".");
                break;
            case "item":
                PickUp(Player, item);
                break;
            case "ally":
                PickUp(Ally, item);
                break;
            case "transform":
                // Gives the item as a pickup does, but pushes with a transformation set, which
                // Show marks as (transformed).
                Player.inventory.GiveItem(item.itemIndex);
                Push(Player, item, "transformation");
                break;
            case "equipment":
                EquipmentDef equipment = Equipment.FirstOrDefault(d => string.Equals(NameOf(d), rest, StringComparison.OrdinalIgnoreCase));
                if (equipment == null) Console.WriteLine("No equipment named " + rest + ".");
                else Push(Player, equipment);
                break;
            case "keys":
                // Replaces the whole held set, so a bare keys releases every key. Names parse
                // ignoring case; unknown ones are reported and skipped, while the rest still
                // count.
                Input.held.Clear();
                foreach (string key in rest.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                {
                    if (Enum.TryParse(key, true, out KeyCode code)) Input.held.Add(code);
                    else Console.WriteLine("No key named " + key + ".");
                }
                break;
            // Only exactly on or off matches; anything else falls to the unknown-command case.
            case "focus" when rest is "on" or "off":
                Application.isFocused = rest == "on";
                break;
            case "menu":
                Menu();
                break;
            case "click":
                var button = ModSettingsManager.Options.OfType<GenericButtonOption>()
                    .FirstOrDefault(b => string.Equals(b.ButtonText, rest, StringComparison.OrdinalIgnoreCase));
                if (button == null) Console.WriteLine("No button reads " + rest + ".");
                else button.OnButtonPressed();
                break;
            // Splits at the first =, so set Size = 1.5 gives key Size and value 1.5. A set without
            // = falls to the unknown-command case.
            case "set" when rest.Contains('='):
                Set(rest.Substring(0, rest.IndexOf('=')).Trim(), rest.Substring(rest.IndexOf('=') + 1).Trim());
                break;
            // The number is read in the invariant culture, so wait 1,5 fails to parse and is
            // reported as an unknown command.
            case "wait" when float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds):
                Wait(seconds);
                break;
            case "show":
                Show();
                break;
            case "unload":
                Object.Destroy(Mod);
                break;
            default:
                Console.WriteLine("Unknown command: " + line);
                break;
        }
    }

    static void Set(string key, string value)
    {
        // Buttons have no Entry, so the null-conditional makes their key null and they never match
        // a setting name.
        BaseOption option = ModSettingsManager.Options.FirstOrDefault(o => string.Equals(o.Entry?.Definition.Key, key, StringComparison.OrdinalIgnoreCase));
        // Slider options are range-checked first: with a range of 0.5 to 2, both 3 and abc get the
        // range message and the value stays. Other options hand the text to SetSerializedValue,
        // which logs any text it cannot read.
        if (option == null)
            Console.WriteLine("No setting named " + key + ".");
        else if (Range(option) is (float min, float max)
                 && (!float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float number) || number < min || number > max))
            Console.WriteLine("The menu takes " + key + " from " + min + " to " + max + ".");
        else
            option.Entry.SetSerializedValue(value);
    }

    static void Menu()
    {
        Sprite icon = ModSettingsManager.Icon;
        Console.WriteLine("Mod: " + ModSettingsManager.Description);
        // Using icon as a condition is the Unity object test, so a menu with no icon set prints
        // none.
        Console.WriteLine("Icon: " + (icon ? icon.name + " " + icon.rect.width + "x" + icon.rect.height : "none"));
        foreach (BaseOption option in ModSettingsManager.Options)
        {
            if (option is GenericButtonOption button)
            {
                Console.WriteLine("  [" + button.ButtonText + "] " + button.Category + " / " + button.Name + ": " + button.Description);
                continue;
            }
            // Buttons were handled above, so Entry is set here.
            ConfigDefinition setting = option.Entry.Definition;
            string range = Range(option) is (float min, float max) ? " (" + min + " to " + max + ")" : "";
            Console.WriteLine("  " + option.GetType().Name + " " + setting.Section + " / " + setting.Key + " = " + option.Entry.GetSerializedValue() + range);
        }
    }

    void Show()
    {
        if (!PickupListUI.Instance)
            Console.WriteLine("No list.");
        else
        {
            RectTransform root = ListRoot;
            Console.WriteLine("List: anchor " + root.anchorMin + ", position " + root.anchoredPosition + ", scale " + root.localScale);
            // Sorted by height, highest first, so the printout follows the on-screen order
            // whatever the child order is.
            foreach (RectTransform entry in Entries.OrderByDescending(e => e.anchoredPosition.y))
            {
                Image icon = Icon(entry);
                // Line breaks become " | " so each entry prints on one line; a disabled icon
                // prints as hidden.
                Console.WriteLine("  " + Text(entry).Replace("\n", " | ") + "  icon: " + (icon.enabled ? icon.sprite.name : "hidden")
                    + "  at " + entry.anchoredPosition + "  alpha " + entry.GetComponent<CanvasGroup>().alpha.ToString("0.##", CultureInfo.InvariantCulture));
            }
        }
        // Both masters' queues are printed, so what the default HUD was given can be compared with
        // the mod's list.
        foreach (CharacterMaster master in new[] { Player, Ally })
            Console.WriteLine("Default HUD of " + master.gameObject.name + ": " + string.Join(", ", Queue(master).notifications
                .Select(n => NameOf(n.data) + (n.transformation != null ? " (transformed)" : ""))));
    }

    public static void Main()
    {
        var game = new Game();
        // The mod is loaded once, before any command runs.
        game.LoadMod();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Blank lines and lines starting with # are skipped; every other line is echoed after
            // "> " before it runs.
            if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
            Console.WriteLine("> " + line.Trim());
            game.Run(line.Trim());
        }
    }
}

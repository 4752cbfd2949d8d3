using System.IO;
using System.Linq;
using BepInEx.Configuration;
using ItemPickupList.Example;
using RiskOfOptions;
using RiskOfOptions.Options;
using UnityEngine;
using Xunit;

namespace ItemPickupList.Tests;

public class LoadingTests : ModTest
{
    [Fact]
    public void LoadedPluginRegistersItsOptionsAndTakesALocalPickupOffTheQueue()
    {
        // "Reset all" and "Preview" are buttons with no config entry, so they are named by their
        // text.
        Assert.Equal(new[] { "Enabled", "Reset all", "Preset", "X", "Y", "Scale", "Preview", "Preview shortcut", "Base duration",
                "Acceleration per item", "Maximum speed", "Entry interval", "Maximum visible" },
            ModSettingsManager.Options.Select(o => o.Entry?.Definition.Key ?? ((GenericButtonOption)o).ButtonText));

        Game.PickUp(game.Player, game.Items[0]);
        Engine.RunFrame(1f / 60f);

        Assert.Equal(new[] { "Swift Boots" }, Names);
        // The list takes the pickup, so the default HUD's queue is left empty.
        Assert.Empty(Game.Queue(game.Player).notifications);
    }

    [Fact]
    public void SettingsTakeTheirDefaultsOrWhatTheConfigFileHolds()
    {
        Assert.True(Plugin.Enabled.Value);
        Assert.Equal((ListPosition.MiddleLeft, 0f, 0f, 1f), (Plugin.Position.Value, Plugin.OffsetX.Value, Plugin.OffsetY.Value, Plugin.Scale.Value));
        Assert.Equal((4f, 0.35f, 6f, 0.35f, 6), (Plugin.BaseDuration.Value, Plugin.SpeedPerQueued.Value, Plugin.MaxSpeed.Value,
            Plugin.SpawnInterval.Value, Plugin.MaxVisible.Value));
        Assert.Equal("F8", Plugin.TestKey.Value.ToString());

        Directory.CreateDirectory(ConfigFolder);
        // The file is written before the next load, so its values replace the defaults.
        File.WriteAllText(Path.Combine(ConfigFolder, "talterio.ItemPickupList.cfg"), string.Join("\n",
            "[General]", "Enabled = false", "[Position]", "Preset = TopRight", "X = -12.5", "Y = 40", "Scale = 1.5",
            "[List]", "Base duration = 8", "Acceleration per item = 0.5", "Maximum speed = 3", "Entry interval = 1", "Maximum visible = 3",
            "[Preview]", "Preview shortcut = G + LeftShift"));
        // A new game destroys the mod loaded by the constructor before this load reads the file.
        game = new Game();
        game.LoadMod();

        Assert.False(Plugin.Enabled.Value);
        Assert.Equal((ListPosition.TopRight, -12.5f, 40f, 1.5f), (Plugin.Position.Value, Plugin.OffsetX.Value, Plugin.OffsetY.Value, Plugin.Scale.Value));
        Assert.Equal((8f, 0.5f, 3f, 1f, 3), (Plugin.BaseDuration.Value, Plugin.SpeedPerQueued.Value, Plugin.MaxSpeed.Value,
            Plugin.SpawnInterval.Value, Plugin.MaxVisible.Value));
        Assert.Equal("G + LeftShift", Plugin.TestKey.Value.ToString());
    }

    [Fact]
    public void ResetAllRestoresEveryDefaultWritesTheFileAndKeepsAutosave()
    {
        ConfigFile config = game.Mod.GetComponent<Plugin>().Config;
        Plugin.Enabled.Value = false;
        Plugin.Position.Value = ListPosition.BottomCenter;
        Plugin.Scale.Value = 2f;
        Plugin.MaxVisible.Value = 3;
        Plugin.TestKey.Value = new KeyboardShortcut(KeyCode.G, KeyCode.LeftAlt);

        Click("Reset all");

        // Every entry, including those not changed above, must equal its default.
        Assert.All(config, setting => Assert.Equal(setting.Value.DefaultValue, setting.Value.BoxedValue));
        // Reset must leave autosave on, or later changes would not be written.
        Assert.True(config.SaveOnConfigSet);
        string file = File.ReadAllText(config.ConfigFilePath);
        Assert.Contains("Enabled = true", file);
        Assert.Contains("Preset = MiddleLeft", file);
        Assert.Contains("Maximum visible = 6", file);
        Assert.Contains("Preview shortcut = F8", file);
    }

    [Fact]
    public void EmbeddedPngBecomesTheMenuIconAtItsOwnSize()
    {
        // src/ModIcon.png is 64 x 64.
        Sprite icon = ModSettingsManager.Icon;
        Assert.Equal((64f, 64f), (icon.rect.width, icon.rect.height));
        Assert.Equal((64, 64), (icon.texture.width, icon.texture.height));
    }

    [Fact]
    public void UnloadedModLeavesPickupsToTheDefaultHudAndUnhooksTheQueue()
    {
        // Destroying the mod must remove its hook, so the pickup stays on the default queue.
        Object.Destroy(game.Mod);
        Game.PickUp(game.Player, game.Items[0]);

        Assert.Single(Game.Queue(game.Player).notifications);
        Assert.Null(PickupListUI.Instance);
        Assert.Empty(Resources.FindObjectsOfTypeAll<PickupListUI>());
        HarmonyLib.Patches hook = HarmonyLib.Harmony.GetPatchInfo(typeof(RoR2.CharacterMasterNotificationQueue).GetMethod("PushNotification"));
        // Harmony gives null for a method that was never patched.
        Assert.True(hook == null || hook.Prefixes.Count == 0);
    }
}

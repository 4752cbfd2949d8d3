using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx;
using ItemPickupList.Example;
using RiskOfOptions;
using RiskOfOptions.Options;
using UnityEngine;
using Xunit;

// The mod keeps static state (its settings, the list, the Harmony patch): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ItemPickupList.Tests;

/// <summary>Each test gets a new game with the mod loaded as the mod loader does, and its own config folder.</summary>
public abstract class ModTest : IDisposable
{
    protected readonly string ConfigFolder = Path.Combine(Path.GetTempPath(), "ItemPickupList-" + Guid.NewGuid());
    protected Game game;

    protected ModTest()
    {
        Paths.ConfigPath = ConfigFolder;
        game = new Game();
        game.LoadMod();
    }

    public void Dispose()
    {
        // A new game destroys what this one left: the mod, its list and, through OnDestroy, its hook.
        new Game();
        if (Directory.Exists(ConfigFolder)) Directory.Delete(ConfigFolder, true);
    }

    protected static void Click(string buttonText)
        => ModSettingsManager.Options.OfType<GenericButtonOption>().Single(b => b.ButtonText == buttonText).OnButtonPressed();

    /// <summary>The names that the list shows, oldest entry first.</summary>
    protected static string[] Names => Game.Entries.Select(e => Regex.Match(Game.Text(e), ">([^<]+)</color>").Groups[1].Value).ToArray();

    /// <summary>Runs one frame with these keys held.</summary>
    protected static void Keys(params KeyCode[] keys)
    {
        Input.held.Clear();
        Input.held.UnionWith(keys);
        Engine.RunFrame(1f / 60f);
    }
}

using System;
using System.Linq;
using ItemPickupList.Example;
using RoR2;
using UnityEngine;
using Xunit;

namespace ItemPickupList.Tests;

public class ListTests : ModTest
{
    void PickUp(int count)
    {
        for (int i = 0; i < count; i++)
            Game.PickUp(game.Player, game.Items[i % 3]);
    }

    [Fact]
    public void EntriesArriveOnePerIntervalAndLeaveAfterTheBaseDuration()
    {
        // With no acceleration, entries come every 0.35 s: the first in the first frame, the next
        // once 0.4 s ≥ 0.35 s.
        Plugin.SpeedPerQueued.Value = 0f;
        PickUp(3);
        Engine.RunFrame(0.1f);
        Assert.Single(Game.Entries);
        for (int frame = 0; frame < 3; frame++) Engine.RunFrame(0.1f);
        Assert.Single(Game.Entries);
        Engine.RunFrame(0.1f);
        Assert.Equal(2, Game.Entries.Length);

        // At 3.9 s all three have arrived, and the first has been shown for 3.8 s, under the 4 s
        // base duration.
        for (int frame = 0; frame < 34; frame++) Engine.RunFrame(0.1f);
        Assert.Equal(new[] { "Swift Boots", "Ember Ring", "Storm Crown" }, Names);
        // 0.2 s more brings the first to 4 s, so it leaves and the other two stay.
        Engine.RunFrame(0.2f);
        Assert.Equal(new[] { "Ember Ring", "Storm Crown" }, Names);
    }

    [Fact]
    public void BacklogSpeedsTheListUpToMaximumSpeedAndMaximumVisibleCapsIt()
    {
        Plugin.SpeedPerQueued.Value = 1f;
        Plugin.MaxSpeed.Value = 3f;
        Plugin.MaxVisible.Value = 2;
        PickUp(10);
        // At speed 3 the 0.35 s interval passes in the third 0.1 s frame; uncapped (10) in the second.
        Engine.RunFrame(0.1f);
        Engine.RunFrame(0.1f);
        Assert.Single(Game.Entries);
        Engine.RunFrame(0.1f);
        Assert.Equal(2, Game.Entries.Length);

        int most = 0;
        for (int frame = 0; frame < 60; frame++)
        {
            Engine.RunFrame(0.1f);
            most = Math.Max(most, Game.Entries.Length);
        }
        // Ten are queued, but no frame shows more than two at once.
        Assert.Equal(2, most);
    }

    [Fact]
    public void EachPresetAnchorsTheListWithItsMarginOffsetAndScale()
    {
        Plugin.OffsetX.Value = 30f;
        Plugin.OffsetY.Value = -10f;
        Plugin.Scale.Value = 1.5f;
        // An undefined preset such as 42 must land on the bottom-right anchors.
        var expected = new (ListPosition Preset, float X, float Y)[]
        {
            (ListPosition.TopLeft, 0f, 1f), (ListPosition.TopCenter, 0.5f, 1f), (ListPosition.TopRight, 1f, 1f),
            (ListPosition.MiddleLeft, 0f, 0.5f), (ListPosition.Center, 0.5f, 0.5f), (ListPosition.MiddleRight, 1f, 0.5f),
            (ListPosition.BottomLeft, 0f, 0f), (ListPosition.BottomCenter, 0.5f, 0f), (ListPosition.BottomRight, 1f, 0f),
            ((ListPosition)42, 1f, 0f),
        };
        foreach ((ListPosition preset, float x, float y) in expected)
        {
            Plugin.Position.Value = preset;
            Engine.RunFrame(0.02f);
            // With an X offset of 30, the list sits at 50 on a left anchor, 30 when centred and 10
            // on a right one.
            RectTransform root = Game.ListRoot;
            Assert.Equal((x, y, x, y, x, y), (root.anchorMin.x, root.anchorMin.y, root.anchorMax.x, root.anchorMax.y, root.pivot.x, root.pivot.y));
            // 20 from the screen edge that the list is anchored to, none on a centred axis.
            Assert.Equal((30f + 20f - 40f * x, -10f + 20f - 40f * y), (root.anchoredPosition.x, root.anchoredPosition.y));
            Assert.Equal(1.5f, root.localScale.y);
        }
    }

    /// <summary>
    /// Entries are 62 apart, going downward from a top anchor, upward from a bottom one, and
    /// centred (±62) on a middle one.
    /// </summary>
    [Theory]
    [InlineData(ListPosition.TopLeft, -28f, -90f, -152f)]
    [InlineData(ListPosition.MiddleRight, 62f, 0f, -62f)]
    [InlineData(ListPosition.BottomCenter, 152f, 90f, 28f)]
    public void EntriesStackOldestFirstFromTheAnchor(ListPosition preset, float first, float second, float third)
    {
        Plugin.Position.Value = preset;
        Plugin.BaseDuration.Value = 15f;
        PickUp(3);
        // 2 s lets all three arrive and fade fully in; the 15 s duration keeps them shown.
        Game.Wait(2f);

        Assert.Equal(new[] { first, second, third }, Game.Entries.Select(e => (float)Math.Round(e.anchoredPosition.y, 2)));
        Assert.All(Game.Entries, e => Assert.Equal((0f, 1f), (e.anchoredPosition.x, e.GetComponent<CanvasGroup>().alpha)));
    }

    [Fact]
    public void PreviewButtonAddsFiveVisibleCatalogItemsAndNothingFromAnEmptyCatalog()
    {
        Plugin.BaseDuration.Value = 15f;
        // Only game.Items[2] is previewed from this catalog, so all five entries name it.
        ItemCatalog.SetItemDefs(new[] { game.Items[3], game.Items[2] });
        Click("Preview");
        Game.Wait(2f);
        Assert.Equal(Enumerable.Repeat("Storm Crown", 5), Names);

        // An empty catalog adds nothing, so the count stays at the first five.
        ItemCatalog.SetItemDefs(new ItemDef[0]);
        Click("Preview");
        Game.Wait(2f);
        Assert.Equal(5, Game.Entries.Length);
    }

    [Fact]
    public void ShortcutPreviewsOncePerPressWithItsModifiersAndNeverOnAKeyHeldFromBefore()
    {
        Plugin.BaseDuration.Value = 15f;
        Plugin.SpeedPerQueued.Value = 0f;
        Plugin.SpawnInterval.Value = 0.05f;
        Plugin.MaxVisible.Value = 15;
        // Each preview adds five entries. The 15-entry cap and the 0.05 s interval let three
        // previews show within the second.
        int Previews()
        {
            Game.Wait(1f);
            return Game.Entries.Length / 5;
        }

        Keys(KeyCode.F8);
        // Holding the key into a second frame is the same press, so there is still one preview.
        Keys(KeyCode.F8);
        Assert.Equal(1, Previews());
        Keys();
        Keys(KeyCode.F8);
        Assert.Equal(2, Previews());

        // Rebinding to a key that is held: the menu's key press is no preview.
        Keys(KeyCode.G);
        Plugin.TestKey.Value = new BepInEx.Configuration.KeyboardShortcut(KeyCode.G);
        // G is already held when it becomes the shortcut, so no press starts.
        Keys(KeyCode.G);
        Assert.Equal(2, Previews());

        // A press without its modifier is used up.
        Plugin.TestKey.Value = new BepInEx.Configuration.KeyboardShortcut(KeyCode.F8, KeyCode.LeftControl);
        Keys(KeyCode.F8);
        // Adding Control while F8 stays down does not turn the used-up press into a preview.
        Keys(KeyCode.F8, KeyCode.LeftControl);
        Assert.Equal(2, Previews());

        // A key held while the window had no focus is no press.
        Keys();
        Application.isFocused = false;
        Keys(KeyCode.F8, KeyCode.LeftControl);
        Application.isFocused = true;
        Keys(KeyCode.F8, KeyCode.LeftControl);
        Assert.Equal(2, Previews());

        Keys(KeyCode.LeftControl);
        Keys(KeyCode.F8, KeyCode.LeftControl);
        // Modifier first, then the key, gives the third preview.
        Assert.Equal(3, Previews());
    }
}

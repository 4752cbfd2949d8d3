using System.Linq;
using ItemPickupList.Example;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

namespace ItemPickupList.Tests;

public class PickupTests : ModTest
{
    [Fact]
    public void ItemShowsItsNameInThePickupColourItsDescriptionAndItsStackAboveOne()
    {
        Game.PickUp(game.Player, game.Items[1]);
        // The first entry shows no count; only a stack above one adds "x2".
        Game.PickUp(game.Player, game.Items[1]);
        Game.Wait(1f);

        Assert.Equal(new[]
        {
            "<color=#78D642>Ember Ring</color>\n<size=70%><color=#CCCCCC>Burn what you hit.</color></size>",
            "<color=#78D642>Ember Ring</color> <size=80%>x2</size>\n<size=70%><color=#CCCCCC>Burn what you hit.</color></size>",
        }, Game.Entries.Select(Game.Text));
    }

    [Fact]
    public void EquipmentAndEveryOtherDataFormGoToTheList()
    {
        Plugin.BaseDuration.Value = 15f;
        // Each pickup form is pushed: an EquipmentDef, item and equipment indexes, a PickupIndex
        // and PickupDefs.
        Game.Push(game.Player, game.Equipment[0]);
        Game.Push(game.Player, game.Items[2].itemIndex);
        Game.Push(game.Player, game.Equipment[1].equipmentIndex);
        Game.Push(game.Player, PickupCatalog.FindPickupIndex(game.Items[0].itemIndex));
        Game.Push(game.Player, PickupCatalog.GetPickupDef(PickupCatalog.FindPickupIndex(game.Items[1].itemIndex)));
        Game.Push(game.Player, PickupCatalog.GetPickupDef(PickupCatalog.FindPickupIndex(game.Equipment[0].equipmentIndex)));
        Game.Wait(2f);

        Assert.Equal(new[] { "Jet Pack", "Storm Crown", "Frost Lantern", "Swift Boots", "Ember Ring", "Jet Pack" }, Names);
        // Equipment takes its own pickup colour, not the item green.
        Assert.Contains("<color=#FF8000>Jet Pack", Game.Text(Game.Entries[0]));
        Assert.Empty(Game.Queue(game.Player).notifications);
    }

    [Fact]
    public void TransformationsOtherPlayersUnsupportedDataAndADisabledListStayOnTheDefaultHud()
    {
        // The player's five notifications stay: the transformation, the chat line, the empty
        // PickupDef, index 99 and the pickup made while disabled.
        Game.Push(game.Player, game.Items[0], "transformation");
        Game.PickUp(game.Ally, game.Items[1]);
        Game.Push(game.Player, "a chat line");
        Game.Push(game.Player, new PickupDef());
        Game.Push(game.Player, (ItemIndex)99);
        Plugin.Enabled.Value = false;
        Game.PickUp(game.Player, game.Items[2]);
        Game.Wait(1f);

        Assert.Empty(Game.Entries);
        Assert.Equal((5, 1), (Game.Queue(game.Player).notifications.Count, Game.Queue(game.Ally).notifications.Count));
    }

    [Fact]
    public void EntryIconShowsTheDirectSpriteTheAddressableOneInsteadOrNone()
    {
        Plugin.BaseDuration.Value = 15f;
        ItemDef direct = game.Items[0], both = game.Items[1], badReference = game.Items[2], neither = game.Items[4];
        Sprite addressable = both.pickupIconSprite;
        // A new sprite makes the addressable one distinguishable from the item's direct sprite.
        // Where both are set, the addressable one is expected.
        both.pickupIconSpriteReference = new AssetReferenceT<Sprite>("Items/Ring.png", addressable = Sprite.Create(addressable.texture, addressable.rect, Vector2.zero, 100f));
        badReference.pickupIconSpriteReference = new AssetReferenceT<Sprite>("", addressable);
        // With no reference and no sprite, the icon image is expected to be disabled.
        neither.pickupIconSpriteReference = null;
        foreach (ItemDef item in new[] { direct, both, badReference, neither })
            Game.PickUp(game.Player, item);
        Game.Wait(2f);

        UnityEngine.UI.Image[] icons = Game.Entries.Select(Game.Icon).ToArray();
        // The empty key makes the reference invalid, so the direct sprite is shown instead.
        Assert.Equal(new[] { direct.pickupIconSprite, addressable, badReference.pickupIconSprite, null }, icons.Select(i => i.sprite));
        Assert.Equal(new[] { true, true, true, false }, icons.Select(i => i.enabled));
    }
}

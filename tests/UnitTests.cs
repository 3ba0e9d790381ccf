/*
 * These tests check that Unit and Player keep HP and mana within their bounds. They also check
 * that DataManager keeps a single instance across a scene load, and that stats raised by
 * SaveProgress reach the next Player created from the same prefab.
 */
using UnityEngine;
using Xunit;

public class UnitTests : Play
{
    [Fact]
    public void TakeDamageHealAndManaKeepTheirBounds()
    {
        var unit = new GameObject("Slime").AddComponent<Unit>();
        unit.maxHP = unit.currentHP = 10;
        // 9 damage on 10 HP leaves 1 and reports the unit as still alive.
        Assert.False(unit.TakeDamage(9));
        unit.Heal(5);
        Assert.Equal(6, unit.currentHP);
        // Healing 5 from 6 stops at the maximum of 10.
        unit.Heal(5);
        Assert.Equal(10, unit.currentHP);
        Assert.True(unit.TakeDamage(10));
        // A further hit on a unit already at zero still reports it as dead.
        Assert.True(unit.TakeDamage(1));

        var player = new GameObject("Hero").AddComponent<Player>();
        player.maxMana = player.currentMana = 5;
        player.DepleatMana(3);
        Assert.Equal(2, player.currentMana);
        // Spending 3 from 2 stops at 0 instead of going negative.
        player.DepleatMana(3);
        Assert.Equal(0, player.currentMana);
        player.RestoreMana(4);
        Assert.Equal(4, player.currentMana);
        player.RestoreMana(4);
        Assert.Equal(5, player.currentMana);
    }

    [Fact]
    public void DataManagerKeepsTheFirstInstanceThroughSceneLoads()
    {
        var first = DataManager.Instance;
        Type("credits");
        Assert.Equal("Credits", Scene);
        Assert.Same(first, DataManager.Instance);
        // Only one object holds a DataManager, so no copy was left behind by the load.
        Assert.Same(first.gameObject, Assert.Single(Engine.Objects, o => o.GetComponent<DataManager>() != null));
    }

    [Fact]
    public void PlayerEnabledAfterSaveProgressCarriesTheRaisedStatsAndStartsFull()
    {
        Type("play");
        var prefab = new GameObject("Hero");
        prefab.AddComponent<Player>();
        var first = Object.Instantiate(prefab, null).GetComponent<Player>();
        first.TakeDamage(4);
        first.DepleatMana(3);
        // Starting from the stats that "play" sets, the new Player has level 1→2, HP 15→18 and
        // damage 5→7. The damage and mana spent here do not carry over, because the new Player
        // starts with full HP and mana.
        first.SaveProgress(1, 3, 2, 1);

        var next = Object.Instantiate(prefab, null).GetComponent<Player>();
        Assert.Equal((2, 18, 18, 7, 16, 16),
            (next.unitLevel, next.maxHP, next.currentHP, next.damage, next.maxMana, next.currentMana));
    }
}

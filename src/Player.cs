/*
 * A battle unit that adds mana and a list of allowed actions, with stats copied from DataManager
 * each time it is enabled. Mana changes are clamped between 0 and maxMana. SaveProgress writes
 * gains back to DataManager rather than to this unit, so they only show when a Player is next
 * enabled.
 */
using System.Collections.Generic;
using UnityEngine;

public class Player : Unit
{
    public int maxMana;
    public int currentMana;
    public List<string> possibleActions;

    private void OnEnable()
    {
        unitName = DataManager.Instance.PlayerName;
        unitIndex = DataManager.Instance.PlayerIndex;
        unitLevel = DataManager.Instance.PlayerLevel;
        maxHP = DataManager.Instance.PlayerMaxHP;
        currentHP = maxHP;
        maxMana = DataManager.Instance.PlayerMaxMana;
        currentMana = maxMana;
        damage = DataManager.Instance.PlayerDamage;
        // Shares DataManager's list object, so a change through either reference shows in both.
        possibleActions = DataManager.Instance.PossibleActions;
    }

    public void DepleatMana(int amount)
    {
        currentMana -= amount;
        if(currentMana <= 0)
        {
            currentMana = 0;
        }
    }

    public void RestoreMana(int amount)
    {
        currentMana += amount;
        if (currentMana >= maxMana)
        {
            currentMana = maxMana;
        }

    }

    public void SaveProgress(int level, int hp, int dmg, int mana)
    {
        DataManager.Instance.PlayerLevel += level;
        DataManager.Instance.PlayerMaxHP += hp;
        DataManager.Instance.PlayerDamage += dmg;
        DataManager.Instance.PlayerMaxMana += mana;
    }
}

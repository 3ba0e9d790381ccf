/*
 * Holds the player's stats across scene loads in one persistent object. Player copies these values
 * when it is enabled, and battles add their gains here. Awake keeps the first instance and
 * destroys any later copy before it can replace Instance.
 */
using System.Collections.Generic;
using UnityEngine;

public class DataManager : MonoBehaviour
{
    public static DataManager Instance;

    public string PlayerName;
    public string PlayerIndex;
    public int PlayerLevel;
    public int PlayerDamage;
    public int PlayerMaxHP;
    public int PlayerMaxMana;
    public string[] GrimoireTexts;
    public List<string> PossibleActions;
    int totalHaskellTexts = 14;
    private void Awake()
    {
        if(Instance != null)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public void ResetData()
    {
        PlayerName = "playerNew";
        PlayerIndex = "p0";
        PlayerLevel = 1;
        PlayerDamage = 5;
        PlayerMaxHP = 15;
        PlayerMaxMana = 15;
        PossibleActions = new List<string>(){"SwordSlash", "Heal", "RestoreMana"};
        // Fourteen slots, each null until something fills it.
        GrimoireTexts = new string[totalHaskellTexts];
    }
}

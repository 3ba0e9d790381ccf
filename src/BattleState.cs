/// <summary>
/// The phases of a battle, shared by BattleSystem and Lvl2.
/// </summary>
public enum BattleState { START, PLAYERTURN, ENEMYTURN, WON, LOST }

/*
 * Plays whole battles through Host with one OnlineCompiler server that every test shares. Before
 * each test, the code editor is loaded with actions.hs from the test output folder, and the menu
 * is left with "play" and a name. Each test types console lines and checks the printed screen
 * lines, the open scene and the saved stats.
 */
using System;
using System.IO;
using Xunit;

/// <summary>Battles through the host's scenes, compiled by the replacement running runghc.</summary>
public class BattleTests : Play
{
    /// <summary>
    /// Static, so a single server serves every test; Host.CompilerUrl is static as well and is set
    /// again in each constructor.
    /// </summary>
    static readonly OnlineCompiler compiler = new OnlineCompiler();
    static readonly string actions = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "actions.hs"));

    public BattleTests() : base(actions)
    {
        Host.CompilerUrl = compiler.Url;
        Type("play", "ana");
    }

    [Fact]
    public void Level1TurnReplaysTheListThenTheEnemyStrikesBack()
    {
        Type("Level1", "strikeAndHeal playerana slime");
        // The slime's HP goes from 12 to 7, so a strike does 5 damage; its reply costs the hero 3
        // HP, from 15 to 12.
        Assert.Contains("EnemyHP: 7/12\nDialogueBox: Attack was successful!\nDialogueBox: Player have been healed!\n"
            + "DialogueBox: slime attacks!\nSlime(Clone): Attack\nHero(Clone): Hurt\nPlayerHP: 12/15\n"
            + "DialogueBox: Your turn:\n", Screen);
    }

    [Fact]
    public void Level2TurnBothEnemiesStrikeAndADeadOneIsLeftOut()
    {
        Type("Level2", "rest playerana");
        Assert.Contains("DialogueBox: bat attacks!", Screen);
        Assert.Contains("DialogueBox: wolf attacks!", Screen);
        // With a rest, both enemies strike: 15 − 3 (bat) − 4 (wolf) = 8.
        Assert.EndsWith("PlayerHP: 8/15\nDialogueBox: Your turn:\n", Screen);

        Type("strikeAll playerana [bat, bat]");
        // The bat's name, level and HP widgets are hidden once it is killed.
        Assert.Contains("Enemy1HP: hidden\nEnemy1Name: hidden\nEnemy1Level: hidden\n", Screen);
        // Only the wolf strikes now: 8 − 4 = 4.
        Assert.EndsWith("DialogueBox: wolf attacks!\nWolf(Clone): Attack\nHero(Clone): Hurt\nPlayerHP: 4/15\n"
            + "DialogueBox: Your turn:\n", Screen);

        Type("strike playerana bat");
        Assert.Contains("Your action failed to compile!", Screen);
        Assert.Contains("Variable not in scope: bat", Screen);
    }

    [Fact]
    public void WinsSaveTheRewardsOnceAndOpenTheNextScene()
    {
        Type("Level1", "strikeAll playerana [slime, slime, slime]");
        Assert.Equal("Level2", Scene);
        // After the first win, HP rises from 15 to 18 and the new maximum is shown full.
        Assert.Contains("lvl -> 2\n dmg +2\n hp +3\n mana +0\n", Screen);
        Assert.Contains("PlayerLevel: Lvl: 2\nPlayerHP: 18/18\n", Screen);

        Type("strikeAll playerana [bat, bat, wolf, wolf]");
        Assert.Equal("Ending", Scene);
        // A second win takes the saved stats to level 3 and 21 max HP (18 + 3).
        Assert.Equal((3, 21, 9), (DataManager.Instance.PlayerLevel, DataManager.Instance.PlayerMaxHP,
            DataManager.Instance.PlayerDamage));
    }

    [Fact]
    public void OwnSwordSlashesLoseTheBattleWithNoEnemyTurn()
    {
        Type("Level1", "strikeAll playerana [playerana, playerana, playerana]");
        Assert.Equal("MapScene", Scene);
        Type("Level2", "strikeAll playerana [playerana, playerana, playerana]");
        Assert.Equal("MapScene", Scene);
        // Split yields one more piece than there are matches, so the expression counts the defeat
        // messages, one per level.
        Assert.Equal(2, Screen.Split("You were defeated.").Length - 1);
        Assert.DoesNotContain("attacks!", Screen);
    }

    [Fact]
    public void EmptyEditorEmptyConsoleAndCompileErrorsKeepTheTurn()
    {
        // Set before typing Level1, since the editor text is copied when the scene is built.
        Host.Code = "";
        Type("Level1", "strike playerana slime");
        Assert.Contains("You need to write your action code first!", Screen);
        Type("run");
        Assert.Equal("MapScene", Scene);

        Host.Code = actions;
        Type("Level1", "");
        Assert.Contains("You need to specify which function you want to execute", Screen);
        Type("strike playerana");
        Assert.Contains("DialogueBox: Your action failed to compile!", Screen);
        Assert.Contains("main.hs:", Screen);
        Type("strike playerana slime");
        Assert.Contains("EnemyHP: 7/12", Screen);
    }

    [Fact]
    public void RefusedActionsGetTheirMessagesAndTheEnemyStillActs()
    {
        // Raw tuples with the action name in quotes, covering a wrong player index, a missing
        // enemy and an action the player lacks.
        Type("Level1", "[(('p',1),\"SwordSlash\",('e',0)),(('p',0),\"SwordSlash\",('e',7)),(('p',0),\"Fireball\",('e',0))]");
        Assert.Contains("DialogueBox: p1 character doesn't exists or is not playable\nDialogueBox: e7 doesn't exists\n"
            + "DialogueBox: p0 character can't perform action \"Fireball\"\nDialogueBox: slime attacks!", Screen);

        // Six heal-and-strike pairs drain the 15 mana to 0, yet the turn still comes back to the
        // player.
        Type("concat (replicate 6 [(('p',0),SwordSlash,('e',0)),(('p',0),Heal,('e',0))])");
        Assert.Contains("PlayerMana: 0/15", Screen);
        Assert.Contains("DialogueBox: You have run out of mana!", Screen);
        Assert.EndsWith("DialogueBox: Your turn:\n", Screen);
    }
}

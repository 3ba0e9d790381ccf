/*
 * These tests drive the console host with typed lines, starting from the Menu scene. After each
 * step they check the active scene name, the DataManager stats, the captured screen text or
 * Engine.QuitRequested. Each test starts from a fresh game because the Play base constructor
 * clears DataManager.Instance and restarts the host.
 */
using UnityEngine;
using Xunit;

public class MenuTests : Play
{
    [Fact]
    public void NewGameResetsTheStatsAndOpensNameInput()
    {
        Assert.Equal("Menu", Scene);
        // The level is raised first so that its reset to 1 by "play" can be seen.
        DataManager.Instance.PlayerLevel = 9;
        Type("play");
        Assert.Equal("NameInput", Scene);
        Assert.Equal((1, 15, 5, "playerNew"), (DataManager.Instance.PlayerLevel, DataManager.Instance.PlayerMaxHP,
            DataManager.Instance.PlayerDamage, DataManager.Instance.PlayerName));
    }

    [Fact]
    public void NameTypedWithReturnIsStoredAndTheStoryOpens()
    {
        Type("play", "ana");
        // The typed name is stored with a "player" prefix: "ana" becomes "playerana".
        Assert.Equal("playerana", DataManager.Instance.PlayerName);
        Assert.Equal("NewGameStory", Scene);
    }

    [Fact]
    public void ContinueAndCreditsGoBackToTheMenu()
    {
        Type("continue");
        Assert.Equal("SavedProgress", Scene);
        Type("back");
        Assert.Equal("Menu", Scene);
        Type("credits");
        Assert.Equal("Credits", Scene);
        Type("back");
        Assert.Equal("Menu", Scene);
    }

    [Fact]
    public void QuitButtonAndEscapeEndTheGame()
    {
        Type("quit");
        Assert.True(Engine.QuitRequested);
        // Restarting the host clears the quit flag, so the escape check below starts from false.
        Host.Start();
        Assert.False(Engine.QuitRequested);
        // Escape also quits from the Credits scene, not only from the menu.
        Type("credits", "esc");
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void EndingOpensTheLinkTheMapAndTheMenu()
    {
        Type("play", "ana", "Ending", "url https://example.org/thanks");
        Assert.Contains("Open link: https://example.org/thanks", Screen);
        Type("map");
        Assert.Equal("MapScene", Scene);
        Type("Ending", "menu");
        Assert.Equal("Menu", Scene);
    }
}

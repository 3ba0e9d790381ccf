// The engine's part for the console: the build list of scenes, and for each scene the objects it
// holds with the values the Inspector would give them, and what a typed line does there.
using System;
using InGameTextEditor;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Builds each scene when the engine loads it, and keeps in onLine the handler for the open scene's
/// typed lines; Build replaces that handler on every load.
/// </summary>
public static class Host
{
    /// <summary>A won battle loads the scene after its own, so Level1, Level2 and Ending follow.</summary>
    public static readonly string[] BuildList =
        { "Menu", "NameInput", "NewGameStory", "MapScene", "SavedProgress", "Credits", "Level1", "Level2", "Ending" };

    /// <summary>The Haskell that each battle's code editor holds.</summary>
    public static string Code = "";

    /// <summary>Where the battles send the player's code: set to the online compiler's replacement.</summary>
    public static string CompilerUrl;

    /// <summary>
    /// Build first resets this to SceneManager.LoadScene by name, so in scenes without a case below
    /// (NewGameStory, MapScene) a typed scene name loads that scene; a name not in BuildList is
    /// only logged by the stub's LoadScene.
    /// </summary>
    static Action<string> onLine;

    public static void Start()
    {
        // Engine.Start loads build index 0, Menu, at once through Build; the frames that follow
        // run Start messages and any routines until nothing is pending.
        Engine.Start(BuildList, Build);
        Engine.RunUntilIdle();
    }

    /// <summary>One line of the player's input, then frames until the game is idle again.</summary>
    public static void Type(string line)
    {
        // "esc" is always taken as the Escape key and never reaches onLine, so no scene can
        // receive that literal line.
        if (line == "esc")
            Key(KeyCode.Escape);
        else
            onLine(line);
        // The handler may have queued a scene load or started a coroutine; these run to completion
        // here, before the next line is read.
        Engine.RunUntilIdle();
    }

    /// <summary>
    /// Two frames, because Input clears its down and up sets at the end of each frame: Update sees
    /// GetKeyDown in the first frame and GetKeyUp in the second.
    /// </summary>
    static void Key(KeyCode key)
    {
        Input.Press(key);
        Engine.Frame();
        Input.Release(key);
        Engine.Frame();
    }

    static void Build(string scene)
    {
        // Made in every scene, and first, so their Awake and OnEnable run before those of the
        // scene's own objects.
        Make<DataManager>("DataManager");
        Make<QuitGameOnKeypress>("QuitOnEscape");
        // The default prompt pairs with the default onLine below; each case that sets its own
        // handler also replaces this text.
        string lines = "a scene name: " + string.Join(", ", BuildList);
        onLine = SceneManager.LoadScene;
        switch (scene)
        {
            case "Menu":
                var menu = Make<MainMenu>("MainMenu");
                lines = "play, continue, credits, quit";
                onLine = line =>
                {
                    // Any other line is ignored.
                    if (line == "play") menu.PlayGame();
                    else if (line == "continue") menu.ContinueGame();
                    else if (line == "credits") menu.ViewCredits();
                    else if (line == "quit") menu.QuitGame();
                };
                break;
            case "NameInput":
                var field = Make<TMP_InputField>("NameField");
                // input is set before Engine.Add, so NameInputScript already sees the field in its
                // Awake and OnEnable.
                Make<NameInputScript>("NameInput", n => n.input = field);
                lines = "your name, then Return";
                onLine = line =>
                {
                    field.text = line;
                    // The text goes into the field before Return is pressed, so anything that
                    // reacts to Return during those two frames reads the typed name.
                    Key(KeyCode.Return);
                };
                break;
            case "SavedProgress":
                lines = "back";
                onLine = Back(Make<ContinueGame>("ContinueGame").GoBack);
                break;
            case "Credits":
                lines = "back";
                onLine = Back(Make<Credits>("Credits").GoBack);
                break;
            case "Ending":
                var end = Make<EndScript>("EndScript");
                lines = "menu, map, url LINK";
                onLine = line =>
                {
                    if (line == "menu") end.GoMainMenu();
                    else if (line == "map") end.GoMap();
                    else if (line.StartsWith("url ")) end.OpenURL(line.Substring(4));
                };
                break;
            case "Level1":
                // Level1 and Level2 set onLine themselves, through Controls.
                lines = Level1();
                break;
            case "Level2":
                lines = Level2();
                break;
        }
        // Printed after the scene is built, so lines rendered during its objects' Awake and
        // OnEnable appear above this header.
        Console.WriteLine("== " + scene + " == type " + lines + ", or esc");
    }

    static Action<string> Back(Action goBack) => line =>
    {
        if (line == "back") goBack();
    };

    static string Level1()
    {
        // Every reference is filled in before Engine.Add at the end, because components added to
        // an object that is not yet in the scene get no Awake, and the battle's Awake and OnEnable
        // must see them all.
        var battle = new GameObject("BattleSystem").AddComponent<BattleSystem>();
        battle.compilerUrl = CompilerUrl;
        // Hero and Foe objects are never added to the scene; they act as prefabs, and Instantiate
        // copies their tag and public field values, which is why the tests see "Slime(Clone)".
        battle.playerPrefab = Hero();
        // Slime: index "e0", level 1, damage 3, 12 HP.
        battle.enemyPrefab = Foe("Slime", "slime", "e0", 1, 3, 12);
        battle.playerPosition = Spot("PlayerPosition");
        battle.enemyPosition = Spot("EnemyPosition");
        battle.playerName = Make<TMP_Text>("PlayerName");
        battle.playerLevel = Make<TMP_Text>("PlayerLevel");
        battle.playerHPSlider = Make<Slider>("PlayerHP");
        battle.playerManaSlider = Make<Slider>("PlayerMana");
        battle.enemyName = Make<TMP_Text>("EnemyName");
        battle.enemyLevel = Make<TMP_Text>("EnemyLevel");
        battle.enemyHPSlider = Make<Slider>("EnemyHP");
        (battle.dialogueBox, battle.textEditor, battle.console, battle.compileButton) =
            Controls(battle.OnAttackButton, battle.onRunAwayButton);
        Engine.Add(battle.gameObject);
        return "an expression for the console (Compile), or run";
    }

    static string Level2()
    {
        var battle = new GameObject("Lvl2").AddComponent<Lvl2>();
        battle.compilerUrl = CompilerUrl;
        battle.playerPrefab = Hero();
        battle.enemyPrefab1 = Foe("Bat", "bat", "e0", 1, 3, 10);
        // The two enemies get different indices, "e0" and "e1", and different stats.
        battle.enemyPrefab2 = Foe("Wolf", "wolf", "e1", 2, 4, 14);
        battle.playerPosition = Spot("PlayerPosition");
        battle.enemyPosition1 = Spot("EnemyPosition1");
        battle.enemyPosition2 = Spot("EnemyPosition2");
        battle.playerName = Make<TMP_Text>("PlayerName");
        battle.playerLevel = Make<TMP_Text>("PlayerLevel");
        battle.playerHPSlider = Make<Slider>("PlayerHP");
        battle.playerManaSlider = Make<Slider>("PlayerMana");
        battle.enemy1Name = Make<TMP_Text>("Enemy1Name");
        battle.enemy1Level = Make<TMP_Text>("Enemy1Level");
        battle.enemy1HPSlider = Make<Slider>("Enemy1HP");
        battle.enemy2Name = Make<TMP_Text>("Enemy2Name");
        battle.enemy2Level = Make<TMP_Text>("Enemy2Level");
        battle.enemy2HPSlider = Make<Slider>("Enemy2HP");
        (battle.dialogueBox, battle.textEditor, battle.console, battle.compileButton) =
            Controls(battle.OnAttackButton, battle.onRunAwayButton);
        Engine.Add(battle.gameObject);
        return "an expression for the console (Compile), or run";
    }

    /// <summary>
    /// The dialogue box, the code editor holding Code, the console, the compile and run-away
    /// buttons; a typed line goes into the console, then Compile is clicked.
    /// </summary>
    static (TMP_Text, TextEditor, TMP_InputField, Button) Controls(Action compile, Action runAway)
    {
        // The editor's Text is copied from Code when the battle scene is built, so a change to
        // Code applies only to scenes built after it.
        var console = Make<TMP_InputField>("Console");
        var compileButton = Make<Button>("CompileButton", b => b.onClick = compile);
        var runButton = Make<Button>("RunButton", b => b.onClick = runAway);
        onLine = line =>
        {
            // "run" presses the run-away button; any other line, the empty one included, replaces
            // the console text and presses Compile. Press does nothing while a button is inactive
            // or not interactable.
            if (line == "run")
            {
                runButton.Press();
                return;
            }
            console.text = line;
            compileButton.Press();
        };
        // The order matches the tuple that the battles assign: dialogueBox, textEditor, console,
        // compileButton.
        return (Make<TMP_Text>("DialogueBox"), Make<TextEditor>("CodeEditor", e => e.Text = Code), console, compileButton);
    }

    static GameObject Hero()
    {
        var hero = new GameObject("Hero") { tag = "Player" };
        hero.AddComponent<Animator>();
        hero.AddComponent<Player>();
        return hero;
    }

    static GameObject Foe(string name, string unitName, string unitIndex, int level, int damage, int hp)
    {
        var foe = new GameObject(name) { tag = "Enemy" };
        foe.AddComponent<Animator>();
        var unit = foe.AddComponent<Unit>();
        unit.unitName = unitName;
        unit.unitIndex = unitIndex;
        unit.unitLevel = level;
        unit.damage = damage;
        // Both are set from the same value, so an enemy starts at full HP; with 12, the slider
        // reads 12/12.
        unit.maxHP = unit.currentHP = hp;
        return foe;
    }

    /// <summary>
    /// Unlike Hero and Foe, a spot is put straight into the scene.
    /// </summary>
    static Transform Spot(string name) => Engine.Add(new GameObject(name)).transform;

    /// <summary>A scene object with one component, given its Inspector values before Awake.</summary>
    static T Make<T>(string name, Action<T> inspector = null) where T : Component
    {
        var gameObject = new GameObject(name);
        var component = gameObject.AddComponent<T>();
        // The inspector runs before Engine.Add, so its values are in place by Awake and OnEnable.
        inspector?.Invoke(component);
        Engine.Add(gameObject);
        return component;
    }
}

/*
 * Runs a turn-based battle in which the player's actions come from Haskell code run on an online
 * compiler. SetupBattle spawns one player and two enemies, registers them by unitIndex in two
 * sorted lists and fills the UI. OnAttackButton wraps the player's code in a main that binds the
 * units and prints the console expression, and PostData sends it. ProcessResponse extracts the
 * printed action list, InterpretAttack applies each tuple and then lets each alive enemy strike
 * the player. The state field gates every phase, and the alive lists decide what can be targeted
 * and when the battle is WON or LOST.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public class Lvl2 : MonoBehaviour
{
    /// <summary>
    /// Set by the coroutines; OnAttackButton acts only in PLAYERTURN, and InterpretAttack stops
    /// applying actions once the state leaves it.
    /// </summary>
    public BattleState state;

    [Header("Prefabs")]
    public GameObject playerPrefab;
    public GameObject enemyPrefab1;
    public GameObject enemyPrefab2;

    [Header("Positions")]
    public Transform playerPosition;
    public Transform enemyPosition1;
    public Transform enemyPosition2;

    /// <summary>
    /// Set by SetupBattle; EnemyTurn always attacks this unit, and PlayerHeal and RestoreMana
    /// refresh the player sliders from it.
    /// </summary>
    private Player playerUnit;
    /// <summary>
    /// Kept after death, because ScriptMaker and the slider refreshes read enemyUnit1 and
    /// enemyUnit2 directly; the alive lists decide which of them are still in play.
    /// </summary>
    private Unit enemyUnit1;
    private Unit enemyUnit2;

    /// <summary>
    /// Keyed by unitIndex, e.g. "p0"; the acting unit of an action must be a key here, and the
    /// battle is LOST when this list empties.
    /// </summary>
    private SortedList<string, Player> alivePlayableCharacters = new SortedList<string, Player>();
    /// <summary>
    /// ScriptMaker and PlayerAttackEnemy assume the enemy keys are "e0" and "e1" for enemyUnit1 and
    /// enemyUnit2.
    /// </summary>
    private SortedList<string, Unit> aliveEnemies = new SortedList<string, Unit>();

    [Header("Player UI")]
    public TMP_Text playerName;
    public TMP_Text playerLevel;
    public Slider playerHPSlider;
    public Slider playerManaSlider;

    [Header("Unit 1 UI")]
    public TMP_Text enemy1Name;
    public TMP_Text enemy1Level;
    public Slider enemy1HPSlider;

    [Header("Unit 2 UI")]
    public TMP_Text enemy2Name;
    public TMP_Text enemy2Level;
    public Slider enemy2HPSlider;

    [Header("General UI")]
    public TMP_Text dialogueBox;
    /// <summary>
    /// Its Text holds the player's Haskell definitions; console holds the expression whose printed
    /// value becomes the action list.
    /// </summary>
    public InGameTextEditor.TextEditor textEditor;
    public TMP_InputField console;
    /// <summary>
    /// Disabled while a submission is being compiled or interpreted.
    /// </summary>
    public Button compileButton;

    // The online compiler that PostData sends the player's code to.
    public string compilerUrl = "https://stage.jdoodle.com/execute";

    /// <summary>
    /// Sent in every request body together with language and versionIndex.
    /// </summary>
    public const string userClientId = "YOUR_CLIENT_ID";
    public const string userClientSecret = "YOUR_CLIENT_SECRET";
    public const string language = "haskell";
    public const string versionIndex = "3";

    void Start()
    {
        // START keeps OnAttackButton inert until SetupBattle finishes its two-second wait.
        state = BattleState.START;
        StartCoroutine(SetupBattle());
    }

    /// <summary>
    /// Instantiation must come before SetUpPlayer/SetUpEnemies, because those read the spawned
    /// components. Add throws if two units share a unitIndex.
    /// </summary>
    IEnumerator SetupBattle()
    {   
        // Spawned as a child of the position transform, so the unit appears at that spot.
        GameObject playerGO = Instantiate(playerPrefab, playerPosition);
        playerUnit = playerGO.GetComponent<Player>();
        // Registering under unitIndex lets an action tuple name the unit, e.g. the pair p and 0
        // becomes the key "p0".
        alivePlayableCharacters.Add(playerUnit.unitIndex, playerUnit);

        GameObject enemyGO1 = Instantiate(enemyPrefab1, enemyPosition1);
        enemyUnit1 = enemyGO1.GetComponent<Unit>();
        GameObject enemyGO2 = Instantiate(enemyPrefab2, enemyPosition2);
        enemyUnit2 = enemyGO2.GetComponent<Unit>();
        // The order of adds does not matter, because SortedList orders by key, so enemies take
        // their turns in key order.
        aliveEnemies.Add(enemyUnit1.unitIndex, enemyUnit1);
        aliveEnemies.Add(enemyUnit2.unitIndex, enemyUnit2);

        SetUpPlayer();
        Debug.Log("Player set");

        SetUpEnemies();
        Debug.Log("Unit set");

        // The wait also gives the spawned units time to run Start and fetch their Animator before
        // any animation is triggered.
        yield return new WaitForSeconds(2f);

        state = BattleState.PLAYERTURN;

        Debug.Log("Start player turn");
        PlayerTurn();
    }

    void SetUpPlayer()
    {
        // Shows the key beside the name, e.g. "p0: playerNew", which is the form action tuples
        // must use.
        playerName.text = playerUnit.unitIndex + ": " + playerUnit.unitName;
        playerLevel.text = "Lvl: " + playerUnit.unitLevel.ToString();
        // maxValue is set before value because a Slider clamps value to its current range.
        playerHPSlider.maxValue = playerUnit.maxHP;
        playerHPSlider.value = playerUnit.currentHP;
        playerManaSlider.maxValue = playerUnit.maxMana;
        playerManaSlider.value = playerUnit.currentMana;
    }

    void SetUpEnemies()
    {
        enemy1Name.text = enemyUnit1.unitIndex + ": " + enemyUnit1.unitName;
        enemy1Level.text = "Lvl: " + enemyUnit1.unitLevel.ToString();
        enemy1HPSlider.maxValue = enemyUnit1.maxHP;
        enemy1HPSlider.value = enemyUnit1.currentHP;

        enemy2Name.text = enemyUnit2.unitIndex + ": " + enemyUnit2.unitName;
        enemy2Level.text = "Lvl: " + enemyUnit2.unitLevel.ToString();
        enemy2HPSlider.maxValue = enemyUnit2.maxHP;
        enemy2HPSlider.value = enemyUnit2.currentHP;
    }

    void PlayerTurn()
    {
        // Re-enabling here lets the next submission through after a full round of player and enemy
        // actions.
        compileButton.interactable = true;
        dialogueBox.text = "Your turn:";
        Debug.Log("Done player turn");
    }

    public void OnAttackButton()
    {
        Debug.Log("Clicked button");
        // Clicks during setup, during the enemy turn or after the battle ends are ignored.
        if (state != BattleState.PLAYERTURN)
        {
            return;
        }

        // Both inputs are needed: the editor supplies the definitions and the console the
        // expression to print.
        string functionCodeInput = textEditor.Text;
        string stdInput = console.text;

        Debug.Log(stdInput + functionCodeInput);
        if (string.IsNullOrEmpty(functionCodeInput))
        {
            dialogueBox.text = "You need to write your action code first!";
            return;
        }
        if (string.IsNullOrEmpty(stdInput))
        {
            dialogueBox.text = "You need to specify which function you want to execute in the console under the text editor";
            return;
        }
        // The console is cleared and the button disabled before the request, so only one
        // submission runs at a time. HandleErrors, ProcessResponse or PlayerTurn re-enable it.
        AttackUsed();
        compileButton.interactable = false;
        dialogueBox.text = "Compiling...";

        // The script is built from the units' current stats, then wrapped as JSON, then sent; each
        // step needs the output of the one before.
        string haskellMain = ScriptMaker(functionCodeInput, stdInput);
        string bodyJsonString = ConstructJsonRequestBody(haskellMain);
        StartCoroutine(PostData(bodyJsonString));
    }

    public void AttackUsed()
    {
        // Also called by PlayerHeal and RestoreMana after they take effect.
        console.text = "";
    }

  
    public string ConstructJsonRequestBody(string haskellCode)
    {
        // JsonUtility writes these public fields as JSON keys of the same names, e.g. "script"
        // holds the generated Haskell.
        Request request = new Request()
        {
            clientId = userClientId,
            clientSecret = userClientSecret,
            script = haskellCode,
            language = language,
            versionIndex = versionIndex,
        };
        var json = JsonUtility.ToJson(request);
        Debug.Log("Make request: " + request.script);
        return json;
    }

    public string ScriptMaker(string haskellCode, string stdInput)
    {
        // Binds the player as a Haskell value, e.g. let playerNew = Player "playerNew" ('p', 0) 5
        // 15 15 for damage 5, HP 15 and mana 15. The player's code must define a Player
        // constructor that accepts these arguments, and unitName must be a valid Haskell variable
        // name.
        string playerCharacterDeclaration = "\nlet " + playerUnit.unitName + " = Player \"" + playerUnit.unitName 
            + "\" ('p', 0) " + playerUnit.damage.ToString() + " " + playerUnit.currentHP.ToString() + " " + playerUnit.currentMana.ToString();
        string scriptWithCharactersAndMain = "";
        // Only enemies still in aliveEnemies are bound, so code that names a dead enemy's variable
        // fails to compile; the branches differ only in which enemy declarations they include.
        if(aliveEnemies.ContainsKey("e0") & aliveEnemies.ContainsKey("e1"))
        {
            // Enemies get the same shape without mana, with index pairs ('e', 0) and ('e', 1)
            // matching the keys e0 and e1.
            string enemyCharacterDeclaration1 = "\nlet " + enemyUnit1.unitName + " = Enemy \"" + enemyUnit1.unitName
            + "\" ('e', 0) " + enemyUnit1.damage.ToString() + " " + enemyUnit1.currentHP.ToString();
            string enemyCharacterDeclaration2 = "\nlet " + enemyUnit2.unitName + " = Enemy \"" + enemyUnit2.unitName
            + "\" ('e', 1) " + enemyUnit2.damage.ToString() + " " + enemyUnit2.currentHP.ToString();
            // The appended main prints "SUCCESS" and then the console expression, e.g. stdInput "f
            // x" ends the script with print(f x); ProcessResponse relies on both prints.
            scriptWithCharactersAndMain = haskellCode 
            + "\nmain =  do" + playerCharacterDeclaration + enemyCharacterDeclaration1 + enemyCharacterDeclaration2
            + "\nprint(\"SUCCESS\")\nprint(" + stdInput + ")";
        }
        else if(aliveEnemies.ContainsKey("e0"))
        {
            string enemyCharacterDeclaration1 = "\nlet " + enemyUnit1.unitName + " = Enemy \"" + enemyUnit1.unitName
            + "\" ('e', 0) " + enemyUnit1.damage.ToString() + " " + enemyUnit1.currentHP.ToString();
            scriptWithCharactersAndMain = haskellCode 
            + "\nmain =  do" + playerCharacterDeclaration + enemyCharacterDeclaration1
            + "\nprint(\"SUCCESS\")\nprint(" + stdInput + ")";
        }
        else if(aliveEnemies.ContainsKey("e1"))
        {

            string enemyCharacterDeclaration2 = "\nlet " + enemyUnit2.unitName + " = Enemy \"" + enemyUnit2.unitName
            + "\" ('e', 1) " + enemyUnit2.damage.ToString() + " " + enemyUnit2.currentHP.ToString();
            scriptWithCharactersAndMain = haskellCode 
            + "\nmain =  do" + playerCharacterDeclaration + enemyCharacterDeclaration2
            + "\nprint(\"SUCCESS\")\nprint(" + stdInput + ")";
        }
        else
        {
            // In this case the method returns an empty script.
            Debug.Log("There are no alive enemies");
        }
        Debug.Log("Made script: " + scriptWithCharactersAndMain);
        return scriptWithCharactersAndMain;
    }

    IEnumerator PostData(string input)
    {
        Debug.Log("started post");
        // The JSON is sent as a UTF-8 byte body.
        byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(input);

        // UnityWebRequest.Put sends the body with the PUT method; the using block disposes the
        // request after either outcome.
        using (UnityWebRequest www = UnityWebRequest.Put(compilerUrl, bodyRaw))
        {
            www.SetRequestHeader("Content-Type", "application/json");
            // Suspends the coroutine until the reply arrives or the request fails.
            yield return www.SendWebRequest();

            // Each of the three failure results re-enables the button through HandleErrors; only
            // Success reaches ProcessResponse.
            switch (www.result)
            {
                case UnityWebRequest.Result.ConnectionError:
                case UnityWebRequest.Result.DataProcessingError:
                case UnityWebRequest.Result.ProtocolError:
                    HandleErrors("Something went wrong: " + www.error);
                    break;
                case UnityWebRequest.Result.Success:
                    ProcessResponse(www.downloadHandler.text);
                    break;
            }
        }
    }

    public void ProcessResponse(string jsonBack)
    {
        Debug.Log("Processing response");
        // JsonUtility fills the Response fields whose names match keys in the reply.
        Response result = JsonUtility.FromJson<Response>(jsonBack);
        string output = result.output;
        Debug.Log("Compilation response:" + output);
        // The "SUCCESS" marker comes from the first print in the generated main, so its presence
        // means the script compiled and ran that far; otherwise output carries the compiler's
        // message, which is shown to the player.
        if(output.Contains("SUCCESS"))
        {
            dialogueBox.text = "Your action compiled succesully!";
            // The action list runs from the last '[' to the end, e.g. output
            // "\"SUCCESS\"\n[(('p',0),Heal,('p',0))]\n" gives "[(('p',0),Heal,('p',0))]\n"; with
            // no '[' the empty string makes InterpretAttack show the format hint.
            int listStart = output.LastIndexOf("[");
            string toInterpret = listStart >= 0 ? output.Substring(listStart) : "";
            Debug.Log("Attack string: " + toInterpret);
            StartCoroutine(InterpretAttack(toInterpret));
        }
        else
        {
            Debug.Log("Failed to compile");
            dialogueBox.text = "Your action failed to compile!\n " + output;
            compileButton.interactable = true;
        }
    }

    /// <summary>
    /// Shows the network or HTTP error and re-enables the button so the player can resubmit.
    /// </summary>
    public void HandleErrors(string error)
    {
        Debug.Log("Handlign error");
        dialogueBox.text = "Something went wrong!\n " + error;
        compileButton.interactable = true;
        
    }

    IEnumerator InterpretAttack(string attackString)
    {
        Debug.Log("Interpreting attack");
        if(!string.IsNullOrEmpty(attackString))
        {
            Debug.Log("Attack: " + attackString);
            // Splits between tuples, e.g. "[(('p',0),SwordSlash,('e',1)),(('p',0),Heal,('p',0))]"
            // becomes "[(('p',0),SwordSlash,('e',1)" and "('p',0),Heal,('p',0))]"; the leftover
            // brackets and parentheses are stripped later.
            string[] attackStringArray = attackString.Split("),(");

            foreach(string attack in attackStringArray)
            {
                // Each action waits for the previous one to finish; once an action sets WON or
                // LOST, the remaining actions are skipped.
                if(state == BattleState.PLAYERTURN)
                {
                    Debug.Log(attack);
                    yield return StartCoroutine(InterpretIndividualAttack(attack));
                }
                
            }
            if(state == BattleState.PLAYERTURN)
            {
                // Enemies attack only if the player's actions did not end the battle; the state
                // check inside stops further attacks once the player is defeated.
                state = BattleState.ENEMYTURN;
                foreach(Unit enemy in aliveEnemies.Values)
                {
                    if(state == BattleState.ENEMYTURN)
                    {
                        yield return StartCoroutine(EnemyTurn(enemy));
                    }
                }
            }

            // EndBattle is started once, whether the player's list or the enemies ended the battle.
            if(state == BattleState.WON | state == BattleState.LOST)
            {
                StartCoroutine(EndBattle());
            }
            else
            {
                // Hands control back to the player, which re-enables the compile button.
                state = BattleState.PLAYERTURN;
                PlayerTurn();
            }
        }
        else
        {
            // No list was found in the output, so the turn is not used and the button is
            // re-enabled.
            dialogueBox.text = "Your function output should be in the format [((Char, Int), Action, (Char, Int))]";
            compileButton.interactable = true;
        }
    }
    IEnumerator InterpretIndividualAttack(string attackString)
    {
        // Strips quotes, parentheses, brackets and newlines so only comma-separated fields remain,
        // e.g. "[(('p',0),SwordSlash,('e',1)" becomes "p,0,SwordSlash,e,1".
        string attackStringUnpacked = attackString.Replace("'", "").Replace("(", "").Replace(")", "").Replace("[", "").Replace("]", "").Replace("\n", "");
        string[] attackTupelArray = attackStringUnpacked.Split(',');
        Debug.Log("Length: " + attackTupelArray.Length.ToString());
        // A valid action has exactly five fields: the actor's letter and number, the action name,
        // and the target's letter and number. A bad entry only shows a message and lets the next
        // entry run.
        if (attackTupelArray.Length != 5)
        {
            Debug.Log("Wrong length");
            dialogueBox.text = "Your function output seems to have missing/exsessive elements";
            yield return new WaitForSeconds(2f);
        }
        else
        {
            // Both units must be given as a letter followed by an integer, as in p,0 and e,1.
            if (
                Char.IsLetter(attackTupelArray[0].ToCharArray()[0])
                && Int32.TryParse(attackTupelArray[1], out _) 
                && Char.IsLetter(attackTupelArray[3].ToCharArray()[0])
                && Int32.TryParse(attackTupelArray[4], out _)
            )
            {
                Debug.Log("Correct attack format - processing");
                // Joining the pair rebuilds a unitIndex key, e.g. p and 0 give "p0".
                string who = attackTupelArray[0] + attackTupelArray[1];
                Debug.Log("Who: " + who);
                string action = attackTupelArray[2];
                string onWhom = attackTupelArray[3] + attackTupelArray[4];
                Debug.Log("On whom: " + onWhom);

                // The checks run in order: the actor must be an alive playable character, the
                // target any alive unit, and the action one of the actor's possibleActions.
                if(!alivePlayableCharacters.ContainsKey(who))
                {
                    Debug.Log("Who wrong");
                    dialogueBox.text = who + " character doesn't exists or is not playable";
                    yield return new WaitForSeconds(2f);
                }
                else if(!aliveEnemies.ContainsKey(onWhom) & !alivePlayableCharacters.ContainsKey(onWhom))
                {
                    Debug.Log("Whom wrong");
                    dialogueBox.text = onWhom + " doesn't exists";
                    yield return new WaitForSeconds(2f);

                }
                else if(!alivePlayableCharacters[who].possibleActions.Contains(action))
                {
                    Debug.Log("Action wrong");
                    dialogueBox.text = who + " character can't perform action " + action;
                    yield return new WaitForSeconds(2f);

                }
                else
                {
                    AttackVector attackVector = new AttackVector(who, action, onWhom);
                    Debug.Log("Created attack Vector");
                    Debug.Log("Action fork");
                    // Dispatches by action name; an allowed action with no case here does nothing.
                    switch (attackVector.action)
                    {
                    case "SwordSlash":
                        yield return StartCoroutine(PlayerAttack(attackVector));
                        break;
                    case "Heal":
                        yield return StartCoroutine(PlayerHeal(attackVector));
                        break;
                    case "RestoreMana":
                        yield return StartCoroutine(RestoreMana(attackVector));
                        break;
                    }
                }
                
            }
            else
            {
                Debug.Log("Wrong format");
                dialogueBox.text = "Your function output should be in the format [((Char, Int), Action, (Char, Int))]";
                yield return new WaitForSeconds(2f);
            }
        }
    }

    /// <summary>
    /// A target in aliveEnemies takes an enemy attack; any other valid target is a playable ally
    /// and takes a friendly-fire attack after a warning.
    /// </summary>
    IEnumerator PlayerAttack(AttackVector attackVector)
    {
        Debug.Log("Player attack");
        Player attackingCharacter = alivePlayableCharacters[attackVector.who];
        if(aliveEnemies.ContainsKey(attackVector.onWhom))
        {
            Unit attackedUnit = aliveEnemies[attackVector.onWhom];
            yield return StartCoroutine(PlayerAttackEnemy(attackingCharacter, attackedUnit));
        }
        else
        {
            Player attackedCharacter = alivePlayableCharacters[attackVector.onWhom];
            dialogueBox.text = "Oh no! You are attacking an ally";
            yield return new WaitForSeconds(2f);
            yield return StartCoroutine(PlayerAttackPlayer(attackingCharacter, attackedCharacter));
        }
    }

    IEnumerator PlayerAttackEnemy(Player character, Unit enemy)
    {
        // An attack costs 3 mana and is refused only at 0. Starting at 15, the sixth slash is
        // refused; at 1 mana one more slash runs and mana drops to 0.
        if(character.currentMana <= 0)
        {
            dialogueBox.text = "You have run out of mana!";
        }
        else
        {
            Debug.Log("Depleating mana");
            character.DepleatMana(3);
            playerManaSlider.value = character.currentMana;
            character.PlayAttackAnimation();
            yield return new WaitForSeconds(1f);
            Debug.Log("Playing attack animation");
            // Both enemy sliders are refreshed because either unit may be the one hit.
            bool isEnemyDead = enemy.TakeDamage(character.damage);
            enemy1HPSlider.value = enemyUnit1.currentHP;
            enemy2HPSlider.value = enemyUnit2.currentHP;
            Debug.Log("Updated ui");
            dialogueBox.text = "Attack was successful!";
            yield return new WaitForSeconds(2f);
            if(isEnemyDead)
            {
                enemy.PlayDeadAnimation();
                // Hides the defeated enemy's UI row, chosen by key: e0 is row one and any other
                // key is row two.
                if(enemy.unitIndex == "e0")
                {
                    enemy1HPSlider.gameObject.SetActive(false);
                    enemy1Name.gameObject.SetActive(false);
                    enemy1Level.gameObject.SetActive(false);
                } 
                else
                {
                    enemy2HPSlider.gameObject.SetActive(false);
                    enemy2Name.gameObject.SetActive(false);
                    enemy2Level.gameObject.SetActive(false);
                }
                Debug.Log("PLayed dead");
                // Removing the enemy stops it from being targeted or taking a turn; WON is set
                // when none remain, and InterpretAttack checks for it.
                aliveEnemies.RemoveAt(aliveEnemies.IndexOfValue(enemy));
                if(aliveEnemies.Count == 0)
                {
                    state = BattleState.WON;
                    
                }
            }
        }
    }

    IEnumerator PlayerAttackPlayer(Player attacker, Player victim)
    {
        // The same mana rule as PlayerAttackEnemy applies: 3 per attack, refused only at 0.
        if(attacker.currentMana <= 0)
        {
            dialogueBox.text = "You have run out of mana!";
        }
        else
        {
            Debug.Log("Depleating mana");
            attacker.DepleatMana(3);
            playerManaSlider.value = attacker.currentMana;
            attacker.PlayAttackAnimation();
            yield return new WaitForSeconds(1f);
            Debug.Log("Playing attack animation");
            victim.PlayInjuredAnimation();
            yield return new WaitForSeconds(1f);
            Debug.Log("Playing injured animation");
            bool isVictimDead = victim.TakeDamage(attacker.damage);
            // There is one player HP slider, so it shows the victim's HP.
            playerHPSlider.value = victim.currentHP;
            Debug.Log("Updated ui");
            dialogueBox.text = "Attack was successful!";
            yield return new WaitForSeconds(2f);
            if(isVictimDead)
            {
                victim.PlayDeadAnimation();
                Debug.Log("Played dead");
                // Removing the last playable character sets LOST, which ends the player's
                // remaining actions and skips the enemy turn.
                alivePlayableCharacters.RemoveAt(alivePlayableCharacters.IndexOfValue(victim));
                if(alivePlayableCharacters.Count == 0)
                {
                    state = BattleState.LOST; 
                }
            }
        }
    }

    IEnumerator PlayerHeal(AttackVector attackVector)
    {
        Debug.Log("PLayerHeal");
        Unit characterToHeal;
        // Heal works on any target, enemy or ally: +5 HP capped at maxHP, e.g. 12 of 15 becomes
        // 15.
        if(aliveEnemies.ContainsKey(attackVector.onWhom))
        {
            characterToHeal = aliveEnemies[attackVector.onWhom];
        } 
        else
        {
            characterToHeal = alivePlayableCharacters[attackVector.onWhom];
        }
        characterToHeal.Heal(5);
        Debug.Log("Healed");
        // All three HP sliders are refreshed because the target could be any unit.
        enemy1HPSlider.value = enemyUnit1.currentHP;
        enemy2HPSlider.value = enemyUnit2.currentHP;
        playerHPSlider.value = playerUnit.currentHP;
        // The message uses the GameObject's tag, not the unit's name.
        dialogueBox.text = characterToHeal.tag + " have been healed!";
        AttackUsed();
        Debug.Log("Updated heal ui");
        yield return new WaitForSeconds(2f);

    }

    IEnumerator RestoreMana(AttackVector attackVector)
    {
        Debug.Log("Restore Mana");
        // Only playable characters have mana, so an enemy target wastes the action and shows a
        // message.
        if(aliveEnemies.ContainsKey(attackVector.onWhom))
        {
            dialogueBox.text = "You can't restore mana of the dark corruptions!";
        } 
        else
        {
            Player characterWithRestoredMana = alivePlayableCharacters[attackVector.onWhom];
            // Adds 5, capped at maxMana, e.g. 12 of 15 becomes 15.
            characterWithRestoredMana.RestoreMana(5);
            Debug.Log("Restored mana");
            playerManaSlider.value = playerUnit.currentMana;
            dialogueBox.text = characterWithRestoredMana.tag + " mana has been restored!";
            AttackUsed();
        }
        yield return new WaitForSeconds(2f);
    }

    IEnumerator EnemyTurn(Unit enemyUnit)
    {
        Debug.Log("Unit turn");
        dialogueBox.text = enemyUnit.unitName + " attacks!";
        // Each enemy deals its damage to playerUnit, with one-second pauses for the attack and
        // hurt animations.
        enemyUnit.PlayAttackAnimation();

        yield return new WaitForSeconds(1f);

        playerUnit.PlayInjuredAnimation();
        bool isPlayerDead = playerUnit.TakeDamage(enemyUnit.damage);
        Debug.Log("took damage");
        playerHPSlider.value = playerUnit.currentHP;

        yield return new WaitForSeconds(1f);

        // On death the player leaves alivePlayableCharacters; an empty list sets LOST, which stops
        // the remaining enemies in InterpretAttack.
        if(isPlayerDead)
        {
            playerUnit.PlayDeadAnimation();
            Debug.Log("Played dead");
            alivePlayableCharacters.RemoveAt(alivePlayableCharacters.IndexOfValue(playerUnit));
            Debug.Log(alivePlayableCharacters.Count);
            if(alivePlayableCharacters.Count == 0)
            {
                Debug.Log("Lost");
                state = BattleState.LOST;   
            }
        }
    }

    IEnumerator EndBattle()
    {
        // Started by InterpretAttack in WON or LOST; any other state does nothing.
        if(state == BattleState.WON)
        {
            dialogueBox.text = "Victory!";
            int level = 1;
            int hp = 3;
            int dmg = 2;
            int mana = 0;
            // Gains go to DataManager, so they apply when the next scene spawns a Player.
            // playerUnit itself is unchanged, hence unitLevel + level in the text, e.g. level 1
            // shows lvl -> 2.
            playerUnit.SaveProgress(level, hp, dmg, mana);
            dialogueBox.text = "Victory! \n lvl -> " + (playerUnit.unitLevel + level).ToString() + "\n dmg +" + dmg.ToString() + "\n hp +" + hp.ToString()+ "\n mana +" + mana.ToString();
            yield return new WaitForSeconds(4f);
            // Advances to the next scene in build order.
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 1);
        }

        else if(state == BattleState.LOST)
        {
            dialogueBox.text = "You were defeated. The darkness spreads though the world, but maybe there is another chance?";
            yield return new WaitForSeconds(4f);
            // A loss returns to the map without saving any gains.
            SceneManager.LoadScene("MapScene");
        }
    }

    public void onRunAwayButton()
    {
        // Leaves the battle for the map without changing DataManager.
        SceneManager.LoadScene("MapScene");
    }
}

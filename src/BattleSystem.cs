/*
 * Runs a turn-based battle in which the player writes Haskell code in an in-game editor and types
 * a function call in the console. The code and the call are wrapped into one script, posted as
 * JSON to an online compiler, and the printed list of (who, action, onWhom) tuples is parsed and
 * played out as actions. The state field gates everything: the compile button only works in
 * PLAYERTURN, and list entries run one by one while the state stays PLAYERTURN. After that the
 * enemy strikes once and hands the turn back, or EndBattle loads a scene on WON or LOST. Two
 * sorted lists keyed by unit index track which units are still alive, and the UI sliders are
 * refreshed by hand after each change.
 */
using TMPro;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using System.Collections.Generic;


public class BattleSystem : MonoBehaviour
{

    /// <summary>
    /// Drives control flow: OnAttackButton and the per-entry loop in InterpretAttack act only while
    /// it is PLAYERTURN, so setting WON or LOST partway through a list stops the remaining entries.
    /// </summary>
    public BattleState state;

    public GameObject playerPrefab;
    public GameObject enemyPrefab;

    public Transform playerPosition;
    public Transform enemyPosition;

    /// <summary>
    /// Kept alongside the sorted lists because the UI sliders, the script builder and EnemyTurn
    /// always refer to this one player and this one enemy.
    /// </summary>
    Player playerUnit;
    Unit enemyUnit;

    public TMP_Text playerName;
    public TMP_Text playerLevel;
    public Slider playerHPSlider;
    public Slider playerManaSlider;

    public TMP_Text enemyName;
    public TMP_Text enemyLevel;
    public Slider enemyHPSlider;

    public TMP_Text dialogueBox;
    public InGameTextEditor.TextEditor textEditor;
    public TMP_InputField console;
    public Button compileButton;

    // The online compiler that PostData sends the player's code to.
    public string compilerUrl = "https://stage.jdoodle.com/execute";

    /// <summary>
    /// Sent with every request by ConstructJsonRequestBody; language and versionIndex pick which
    /// compiler the service runs.
    /// </summary>
    const string userClientId = "YOUR_CLIENT_ID";
    const string userClientSecret = "YOUR_CLIENT_SECRET";
    const string language = "haskell";
    const string versionIndex = "3";

    /// <summary>
    /// Alive units keyed by unitIndex, which is what parsed keys such as "p0" are looked up
    /// against; a unit is removed when it dies, and Add throws if two units share an index.
    /// </summary>
    SortedList<string, Player> alivePlayableCharacters = new SortedList<string, Player>();
    SortedList<string, Unit> aliveEnemies = new SortedList<string, Unit>();

    // Start is called before the first frame update
    void Start()
    {
        state = BattleState.START;
        StartCoroutine(SetupBattle());
    }

    IEnumerator SetupBattle()
    {
        // Both prefabs are spawned as children of their position transforms and registered as
        // alive before the UI reads their stats.
        GameObject playerGO = Instantiate(playerPrefab, playerPosition);
        playerUnit = playerGO.GetComponent<Player>();
        alivePlayableCharacters.Add(playerUnit.unitIndex, playerUnit);

        GameObject enemyGO = Instantiate(enemyPrefab, enemyPosition);
        enemyUnit = enemyGO.GetComponent<Unit>();
        aliveEnemies.Add(enemyUnit.unitIndex, enemyUnit);

        SetUpPlayer();
        Debug.Log("Player set");
        SetUpEnemy();
        Debug.Log("Enemy set");

        // Gives the player a moment to see the setup before the first turn opens.
        yield return new WaitForSeconds(2f);

        state = BattleState.PLAYERTURN;

        Debug.Log("Start player turn");
        PlayerTurn();
     
    }

    private void SetUpPlayer() 
    {
        playerName.text = playerUnit.unitIndex + ": "+ playerUnit.unitName;
        playerLevel.text = "Lvl: " + playerUnit.unitLevel.ToString();
        playerHPSlider.maxValue = playerUnit.maxHP;
        playerHPSlider.value = playerUnit.currentHP;
        playerManaSlider.maxValue = playerUnit.maxMana;
        playerManaSlider.value = playerUnit.currentMana;
    }

    private void SetUpEnemy()
    {
        enemyName.text = enemyUnit.unitIndex + ": "  + enemyUnit.unitName;
        enemyLevel.text = "Lvl: " + enemyUnit.unitLevel.ToString();
        enemyHPSlider.maxValue = enemyUnit.maxHP;
        enemyHPSlider.value = enemyUnit.currentHP;

    }

    void PlayerTurn()
    {
        // Re-enabling the button is what lets the next request start; OnAttackButton turns it off
        // again.
        compileButton.interactable = true;
        dialogueBox.text = "Your turn:";
        Debug.Log("Done player turn");
    }

    public void OnAttackButton()
    {
        // Ignores clicks outside the player's turn, for example while an earlier list or the
        // enemy's attack is still playing.
        if (state != BattleState.PLAYERTURN)
            return;

        string hscode = textEditor.Text;
        string funName = console.text;
        Debug.Log(funName + hscode);

        // Both checks return before the button is disabled, so the player can correct the input
        // and click again.
        if (string.IsNullOrEmpty(hscode))
        {
            dialogueBox.text = "You need to write your action code first!";
            return;
        }

        if (string.IsNullOrEmpty(funName))
        {
            dialogueBox.text = "You need to specify which function you want to execute in the console under the text editor";
            return;
        }

        // Clears the console, so the function call has to be typed again for the next turn.
        AttackUsed();

        // Stays disabled until the reply is handled, so a second request can't start meanwhile.
        // Every rejected request turns it back on; a replayed turn leaves that to PlayerTurn.
        compileButton.interactable = false;

        dialogueBox.text = "Compiling...";
        
        string script = ScriptMaker(hscode, funName);
        string jsonMsg = ConstructJsonRequestBody(script);

        StartCoroutine(PostData(jsonMsg));
    }

    public void AttackUsed()
    {
        console.text = "";
    }

    // Returns the Json string for the request
    public string ConstructJsonRequestBody(string haskellCode) {
        // JsonUtility turns the request object into the body that PostData sends; the credentials
        // and the compiler choice come from the constants above.
        string jsonBody = JsonUtility.ToJson(new Request { clientId = userClientId,
                                                               clientSecret = userClientSecret,
                                                               script = haskellCode,
                                                               language = language,
                                                               versionIndex = versionIndex });
        Debug.Log("Make request: " + haskellCode);
        return jsonBody;
    }

    public string ScriptMaker(string haskellCode, string stdInput)
    {
        // Declares the player and the enemy as Haskell values built from their current stats, so
        // the player's function can receive them by name. For a player named knight with damage 5,
        // 20 HP and 10 mana this yields: let knight = Player "knight" ('p', 0) 5 20 10. The tags
        // are always ('p', 0) and ('e', 0), whatever unitIndex holds.
        string playerInit = "\nlet " + playerUnit.unitName + " = Player " +"\"" + playerUnit.unitName + "\" ('p', 0) " + playerUnit.damage.ToString() + " " + playerUnit.currentHP.ToString() + " " + playerUnit.currentMana.ToString();
        string enemyInit = "\nlet " + enemyUnit.unitName + " = Enemy "+ "\"" + enemyUnit.unitName + "\" ('e', 0) " + enemyUnit.damage.ToString() + " " + enemyUnit.currentHP.ToString();
        // The player's code comes first, then main. Printing SUCCESS before the function result
        // gives ProcessResponse its marker, and the result is the last print, so its list starts
        // at the final [ in the output.
        string script = haskellCode +
                        "\nmain =  do" +
                        playerInit +
                        enemyInit +
                        "\nprint(\"SUCCESS\")" +
                        "\nprint(" + stdInput + ")";
        Debug.Log("Made script: " + script);

        return script;
    }

    // Sends the JSON data to the server with a put request
    IEnumerator PostData(string input)
    {
        Debug.Log("started post");
        // The JSON text goes out as UTF-8 bytes in the body of a PUT request.
        var bytes = new UTF8Encoding().GetBytes(input);

        using (UnityWebRequest www = UnityWebRequest.Put(compilerUrl, bytes))
        {
            www.SetRequestHeader("Content-Type", "application/json");

            // Request and wait for the desired page.
            yield return www.SendWebRequest();

            // Only a successful HTTP exchange reaches ProcessResponse; connection, protocol and
            // data errors go to HandleErrors, which re-enables the button.
            switch (www.result)
            {
                case UnityWebRequest.Result.Success:
                    ProcessResponse(www.downloadHandler.text);
                    break;
                case UnityWebRequest.Result.ConnectionError:
                case UnityWebRequest.Result.DataProcessingError:
                case UnityWebRequest.Result.ProtocolError:
                    HandleErrors(string.Format("Something went wrong: {0}", www.error));
                    break;
            }
        }
    }

    public void ProcessResponse(string jsonBack)
    {
        Debug.Log("Processing response");
        // The reply's output field carries the program's printed output or the compiler's
        // messages.
        string compilationResponse = JsonUtility.FromJson<Response>(jsonBack).output;
        // if compiled write success into the output
        Debug.Log("Compilation response:" + compilationResponse);
        // handle attack warnings -> can throw warnings with error
        if (compilationResponse.Contains("SUCCESS") & compilationResponse.Contains("[(") & 
            compilationResponse.Contains(")]") & !compilationResponse.Contains("warning"))
        {
            // Reached only when the output holds the SUCCESS marker, a list opening with [( and
            // closing with )], and no occurrence of "warning". Any compiler warning therefore
            // counts as a failure, even if the program ran.
            dialogueBox.text = "Your action compiled succesully!";
            // Keeps everything from the last [ to the end, so output ending in SUCCESS and then
            // [(('p',0),SwordSlash,('e',0))] yields just that list, plus any trailing newline.
            string attackString = compilationResponse.Substring(compilationResponse.LastIndexOf("["));
            Debug.Log("Attack string: " + attackString);
            StartCoroutine(InterpretAttack(attackString));
        }
        else 
        {
            Debug.Log("Failed to compile");
            dialogueBox.text = "Your action failed to compile!\n " + compilationResponse;
            // A failed compile leaves the state at PLAYERTURN and gives the button back, so the
            // player can edit the code and retry.
            compileButton.interactable = true;
        }
    }

    public void HandleErrors(string error) {
        Debug.Log("Handlign error");
        dialogueBox.text = "Something went wrong!\n " + error;
        compileButton.interactable = true;
    }

    IEnumerator InterpretAttack(string attackString) {
        Debug.Log("Interpreting attack");
        if (!string.IsNullOrEmpty(attackString))
        {
            Debug.Log("Attack: " + attackString);
            // Splitting on the separator between two tuples leaves stray brackets on each piece.
            // For example, [(('p',0),SwordSlash,('e',0)),(('p',0),Heal,('p',0))] gives
            // [(('p',0),SwordSlash,('e',0) and ('p',0),Heal,('p',0))], which
            // InterpretIndividualAttack strips.
            string[] individualAttacks = attackString.Split("),(");
            foreach (string individualAttack in individualAttacks)
            {
                if (state == BattleState.PLAYERTURN)
                {
                    Debug.Log(individualAttack);
                    // Each entry finishes its animations and pauses before the next one starts; a
                    // rejected entry only shows a message, so later entries still run.
                    yield return StartCoroutine(InterpretIndividualAttack(individualAttack));
                }
            }

            if (state == BattleState.PLAYERTURN)
            {
                // The enemy acts after any list that didn't end the battle, even if every entry
                // was rejected.
                state = BattleState.ENEMYTURN;
                yield return StartCoroutine(EnemyTurn());
            }

            // The player's list may have set WON or LOST; EnemyTurn sets LOST itself when the last
            // playable character dies.
            if (state == BattleState.WON | state == BattleState.LOST) { StartCoroutine(EndBattle()); }
        }
        else {
            dialogueBox.text = "Your function output should be in the format [((Char, Int), Action, (Char, Int))]";
            compileButton.interactable = true;
        }

    }

    //[('p', 0), SwordSlash, ('e', 1)]( \n)?
    IEnumerator InterpretIndividualAttack(string attackString) {
        // Removes quotes, parentheses, brackets and newlines, then splits on commas, so
        // ('p',0),SwordSlash,('e',0) becomes p, 0, SwordSlash, e, 0.
        string[] attackElements = attackString.Replace("'", "").Replace("(", "").Replace(")", "").Replace("[", "").Replace("]", "").Replace("\n","")
                                 .Split(',');
        Debug.Log("Length: " + attackElements.Length);

        // Exactly five parts are required; an extra field changes the count, and the entry is
        // rejected with a message but no pause.
        if (attackElements.Length != 5)
        {
            Debug.Log("Wrong length");
            dialogueBox.text = "Your function output seems to have missing/exsessive elements";
        }
        else if (
            !Char.IsLetter(attackElements[0].ToCharArray()[0]) ||
            !int.TryParse(attackElements[1], out _) ||
            !Char.IsLetter(attackElements[3].ToCharArray()[0]) ||
            !int.TryParse(attackElements[4], out _))
        {
            // Each tag must start with a letter and each index must parse as an int; a space
            // before a tag letter makes the first character a non-letter and fails here.
            Debug.Log("Wrong format");
            dialogueBox.text = "Your function output should be in the format [((Char, Int), Action, (Char, Int))]";
        }
        else {
            Debug.Log("Correct attack format - processing");
            // Tag and index are joined back into a key, so ('p',0) becomes "p0" to match the
            // unitIndex keys.
            string who = attackElements[0] + attackElements[1];
            Debug.Log("Who: " + who);
            string action = attackElements[2];
            string onWhom = attackElements[3] + attackElements[4];
            Debug.Log("On whom: " + onWhom);

            // The actor must be a living playable character, the target any living unit, and the
            // action one listed in the actor's possibleActions. Each failure shows a message and
            // waits 2 seconds.
            if (!alivePlayableCharacters.ContainsKey(who))
            {
                Debug.Log("Who wrong");
                dialogueBox.text = who + " character doesn't exists or is not playable";
                yield return new WaitForSeconds(2f);
            }
            else if (!aliveEnemies.ContainsKey(onWhom) & !alivePlayableCharacters.ContainsKey(onWhom))
            {
                Debug.Log("Whom wrong");
                dialogueBox.text = onWhom + " doesn't exists";
                yield return new WaitForSeconds(2f);
            }
            else if (!alivePlayableCharacters[who].possibleActions.Contains(action))
            {
                Debug.Log("Action wrong");
                dialogueBox.text = who + " character can't perform action " + action;
                yield return new WaitForSeconds(2f);
            }
            else
            {
                AttackVector thisAttackVector = new AttackVector(who,action,onWhom);
                Debug.Log("Created attack Vector");

                Debug.Log("Action fork");
                // Names that pass the possibleActions check but match no case here do nothing and
                // take no time.
                switch (thisAttackVector.action)
                {
                    case "SwordSlash":
                        yield return StartCoroutine(PlayerAttack(thisAttackVector));
                        break;
                    case "Heal":
                        yield return StartCoroutine(PlayerHeal(thisAttackVector));
                        break;
                    case "RestoreMana":
                        yield return StartCoroutine(RestoreMana(thisAttackVector));
                        break;
                }
            }
        }
    }

    IEnumerator PlayerAttack(AttackVector attackVector) {
        Debug.Log("Player attack");
        Player attackingCharacter = alivePlayableCharacters[attackVector.who];

        // Any target that isn't an enemy passed the earlier check, so it must be a living playable
        // character, possibly the attacker itself.
        if (aliveEnemies.ContainsKey(attackVector.onWhom))
        {
            Unit enemy = aliveEnemies[attackVector.onWhom];
            yield return StartCoroutine(PlayerAttackEnemy(attackingCharacter,enemy));
        }
        else
        {
            Player attackedCharacter = alivePlayableCharacters[attackVector.onWhom];
            dialogueBox.text = "Oh no! You are attacking an ally";
            yield return new WaitForSeconds(2f);
            yield return StartCoroutine(PlayerAttackPlayer(attackingCharacter, attackedCharacter));

        }
        
    }

    IEnumerator PlayerAttackEnemy(Player character, Unit enemy) {
        // An attack needs positive mana and costs 3; with no mana left, the entry just shows a
        // message.
        if (character.currentMana <= 0)
        {
            dialogueBox.text = "You have run out of mana!";
        }
        else {
            Debug.Log("Depleating mana");
            character.DepleatMana(3);
            playerManaSlider.value = character.currentMana;

            character.PlayAttackAnimation();
            yield return new WaitForSeconds(1f);
            Debug.Log("Playing attack animation");
            
            // TakeDamage reports whether the hit killed the enemy; removal waits until after the
            // 2-second pause, so the result is read first.
            bool isEnemyDead = enemy.TakeDamage(character.damage);
            enemyHPSlider.value = enemy.currentHP;
            Debug.Log("Updated ui");
            dialogueBox.text = "Attack was successful!";


            yield return new WaitForSeconds(2f);

            if (isEnemyDead)
            {
                enemy.PlayDeadAnimation();
                enemyHPSlider.gameObject.SetActive(false);
                enemyName.gameObject.SetActive(false);
                enemyLevel.gameObject.SetActive(false);
                Debug.Log("Enemy PLayed dead");
                // An empty list sets WON, which stops the rest of the player's list and skips the
                // enemy turn.
                aliveEnemies.RemoveAt(aliveEnemies.IndexOfValue(enemy));
                if (aliveEnemies.Count == 0)//Won
                {
                    state = BattleState.WON;
                }
            }
        }
    }

    IEnumerator PlayerAttackPlayer(Player attacker, Player victim)
    {
        if (attacker.currentMana <= 0)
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
            // The player slider is refreshed from the victim, since it is the only character that
            // slider shows.
            playerHPSlider.value = victim.currentHP;
            Debug.Log("Updated ui");
            dialogueBox.text = "Attack was successful!";


            yield return new WaitForSeconds(2f);

            if (isVictimDead)
            {
                victim.PlayDeadAnimation();
                Debug.Log("char play dead");
                alivePlayableCharacters.RemoveAt(alivePlayableCharacters.IndexOfValue(victim));
                Debug.Log(alivePlayableCharacters.Count);
                // Losing the last playable character ends the battle as LOST.
                if (alivePlayableCharacters.Count == 0)
                {
                    Debug.Log("Lost");
                    state = BattleState.LOST;

                }
            }
        }
    }

    IEnumerator PlayerHeal(AttackVector attackVector) {

        Debug.Log("PLayerHeal");
        Unit target;
        if (aliveEnemies.ContainsKey(attackVector.onWhom)){
            target = aliveEnemies[attackVector.onWhom];
        } 
        else
        {
            target = alivePlayableCharacters[attackVector.onWhom];
        }

        // Heal adds 5 to whichever unit was named, enemies included; both HP sliders are then
        // refreshed from the single player and the single enemy.
        target.Heal(5);
        Debug.Log("Healed");
        enemyHPSlider.value = enemyUnit.currentHP;
        playerHPSlider.value = playerUnit.currentHP;

        dialogueBox.text = target.tag + " have been healed!";

        // Clears the console again, as OnAttackButton already did.
        AttackUsed();
        Debug.Log("Updated heal ui");

        yield return new WaitForSeconds(2f);
    }

    IEnumerator RestoreMana(AttackVector attackVector) {
        Debug.Log("Restore Mana");
        // Enemies are refused here, and the 2-second pause below still runs.
        if (aliveEnemies.ContainsKey(attackVector.onWhom))
        {
            dialogueBox.text = "You can't restore mana of the dark corruptions!";
        }
        else
        {
            Player target = alivePlayableCharacters[attackVector.onWhom];

            // Adds 5 mana, then redraws the one mana slider from playerUnit.
            target.RestoreMana(5);
            Debug.Log("Restored mana");
            playerManaSlider.value = playerUnit.currentMana;

            dialogueBox.text = target.tag + " mana has been restored!";

            AttackUsed();

        }
        yield return new WaitForSeconds(2f);
    }

    IEnumerator EnemyTurn()
    {
        Debug.Log("Enemy turn");
        // The enemy always hits the single playerUnit, whatever the player targeted.
        dialogueBox.text = enemyUnit.unitName + " attacks!";


        enemyUnit.PlayAttackAnimation();
        yield return new WaitForSeconds(1f);

        playerUnit.PlayInjuredAnimation();
        bool isPlayerDead = playerUnit.TakeDamage(enemyUnit.damage);
        Debug.Log("took damage");
        playerHPSlider.value = playerUnit.currentHP;

        yield return new WaitForSeconds(1f);

        // Surviving returns the turn to the player and re-enables the button. A death leaves the
        // state at ENEMYTURN unless no playable character remains; in that case LOST lets
        // InterpretAttack call EndBattle.
        if (isPlayerDead)
        {
            playerUnit.PlayDeadAnimation();
            Debug.Log("player Played dead");
            alivePlayableCharacters.RemoveAt(alivePlayableCharacters.IndexOfValue(playerUnit));
            Debug.Log(alivePlayableCharacters.Count);
            if (alivePlayableCharacters.Count == 0)
            {
                Debug.Log("Lost here");
                state = BattleState.LOST;

            }
        }
        else
        {
            state = BattleState.PLAYERTURN;
            PlayerTurn();
        }
    }


    IEnumerator EndBattle()
    {
        if (state == BattleState.WON)
        {
            int lvlBonus = 1;
            int hpBonus = 3;
            int dmgBonus = 2;
            int manaBonus = 0;
            // Bonuses reach SaveProgress in the order level, HP, damage, mana: 1, 3, 2, 0.
            playerUnit.SaveProgress(lvlBonus, hpBonus, dmgBonus, manaBonus);
            // The shown level is unitLevel, read after SaveProgress, plus the level bonus.
            dialogueBox.text = "Victory! You can now use RestoreMana action! \n lvl -> " + (playerUnit.unitLevel+lvlBonus) +
                                "\n dmg +" + dmgBonus +"\n hp +"+ hpBonus + "\n mana +" + manaBonus;
            
            yield return new WaitForSeconds(4f);
            // Victory moves to the next scene in build order, and defeat returns to MapScene, both
            // after a 4-second pause.
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 1);
        }

        else if (state == BattleState.LOST)
        {
            dialogueBox.text = "You were defeated. The darkness spreads though the world, but maybe there is another chance?";
            yield return new WaitForSeconds(4f);
            SceneManager.LoadScene("MapScene");
        }
    }

    /// <summary>
    /// Leaves for MapScene at any time and in any state, without calling SaveProgress.
    /// </summary>
    public void onRunAwayButton()
    {
        SceneManager.LoadScene("MapScene");
    }

}

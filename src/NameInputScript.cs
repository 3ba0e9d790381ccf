/*
 * When Return is released, stores the typed name in DataManager and loads the story scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

public class NameInputScript : MonoBehaviour
{
    
    public TMP_InputField input;

    void Update()
    {
       
        if (Input.GetKeyUp(KeyCode.Return))
        {
            // name is this GameObject's own name, so the object is renamed as well.
            name = input.text;
            DataManager.Instance.PlayerName = "player" + name;
            Debug.Log(name);
            SceneManager.LoadScene("NewGameStory");
        }
        
    }
}

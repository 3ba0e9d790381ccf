/*
 * Loads the Menu scene when GoBack is invoked, such as from a button.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ContinueGame : MonoBehaviour
{
    public void GoBack()
    {
        SceneManager.LoadScene("Menu");
    }
}

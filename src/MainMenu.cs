/*
 * Main menu buttons that load scenes by name; PlayGame first resets DataManager's stats so a new
 * game starts from the defaults.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MainMenu : MonoBehaviour
{
    public void ContinueGame()
    {
        SceneManager.LoadScene("SavedProgress");
    }

    public void PlayGame()
    {
        DataManager.Instance.ResetData();
        SceneManager.LoadScene("NameInput");
    }

    public void ViewCredits()
    {
        SceneManager.LoadScene("Credits");
    }

    public void QuitGame()
    {
        Application.Quit();
    }
}

/*
 * End screen buttons: open a given link through Application.OpenURL, or load the Menu or MapScene
 * scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class EndScript : MonoBehaviour
{
    public void OpenURL(string link)
    {
        Application.OpenURL(link);
    }

    public void GoMainMenu()
    {
        SceneManager.LoadScene("Menu");
    }

    public void GoMap()
    {
        SceneManager.LoadScene("MapScene");
    }
}

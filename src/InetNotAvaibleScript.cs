/*
 * Retry reloads the Lobby scene, and quit closes the application.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class InetNotAvaibleScript : MonoBehaviour
{
    public void ButtonTryAgainPressed()
    {
        SceneManager.LoadScene("Lobby");
    }

    public void ButtonQuitPressed()
    {
        Application.Quit();
    }
}

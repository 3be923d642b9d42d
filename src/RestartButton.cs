/*
 * Reloads the scene named Game, restarting play from its initial state.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class RestartButton : MonoBehaviour
{
    public void RestartGame() {
        SceneManager.LoadScene("Game");
    }
}

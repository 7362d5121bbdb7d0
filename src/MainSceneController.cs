/*
 * Opens the menu by asking the shared controller for page 0.
 */
using UnityEngine;


public class MainSceneController : MonoBehaviour
{
    void Start()
    {
        MainController.instance.GamePrepare(0);
    }

    void Update()
    {
    }
}

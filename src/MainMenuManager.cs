using UnityEngine;
using TMPro;

public class MainMenuManager : MonoBehaviour
{
    public Camera cam;

    // Start is called before the first frame update
    void Start(){
        // Hands this scene's camera to the shared interaction system so input on the main menu is
        // resolved against it.
        RainierManager.instance.interaction.targetCamera = cam;
    }
}

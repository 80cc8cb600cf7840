/*
 * Waits until RainierAudio.instance exists, lets one more frame pass, then spawns the music prefab
 * as a persistent object and destroys its own GameObject.
 */
using UnityEngine;
using LANNOLIX;

public class GlobalMusicBootstrap : MonoBehaviour
{
    [SerializeField]
    private GameObject globalMusicPrefab;
    bool wait = true;

    void Update()
    {
        if (RainierAudio.instance)
        {
            if (wait)
            {
                wait = false;
                return;
            }
            DontDestroyOnLoad(Instantiate(globalMusicPrefab));
            Destroy(this.gameObject);
        }
    }
}

using UnityEngine;

public class AvatarViewParts : MonoBehaviour {
    public AvatarProfileCameraController avatarCameraController;


    //this is the cached one and will not be the active one, to know the current activeParent ring, use  ManagerSingleton<AvatarManager>.instance.GetPlayerRootRotationalTransform(); 
    public Transform playerAvatarTransformHolder;
    public Transform opponentAvatarTransformHolder;
    [SerializeField] private Transform _backgroundHolder;

    public void Awake() {
        // Registers this scene's parts with the avatar manager for the lifetime of this object.
        ManagerSingleton<AvatarManager>.instance.SetAvatarViewParts(this);
    }

    public void OnDestroy() {
        // The manager can already be gone during teardown, so it is checked before the
        // registration is cleared.
        if (ManagerSingleton<AvatarManager>.instance) {
            ManagerSingleton<AvatarManager>.instance.SetAvatarViewParts(null);
        }
    }

    public void SetDisplayItems(bool turnOn) {
        if(_backgroundHolder) {
            _backgroundHolder.gameObject.SetActive(turnOn);
        }
    }
}

using UnityEngine;
using UnityEngine.UI;

public class ResourceImageLoader : MonoBehaviour {
    [SerializeField] protected Image image;

    protected virtual string filePath {
        get {
            return "";
        }
    }

    /// <summary>
    /// Get image at filepath using filename and assigns to image component.
    /// </summary>
    /// <param name="filename"></param>
    /// <returns>Returns true if image was successfully retrieved</returns>
    public bool Load(string filename) {
        // The filePath prefix comes from subclasses; by default it is empty and the name is used
        // as the Resources path.
        Sprite spriteResource = Resources.Load<Sprite>(filePath + filename);
        // With no Image assigned the method returns false, whether or not the sprite loaded.
        if (image == null) {
            string pathName = "";
            Transform parent = this.transform.parent;
            while (parent != null) {
                pathName = parent.name + "/" + pathName;
                parent = parent.parent;
            }
            return false;
        }

        // Only a sprite backed by a texture counts as loaded; otherwise the current sprite is left
        // as it is.
        if (spriteResource != null && spriteResource.texture != null) {
            image.sprite = spriteResource;        
            return true;
        }
        return false;
    }
}

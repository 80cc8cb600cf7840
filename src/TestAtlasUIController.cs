/*
 * Test harness for atlas sprites. On start, it gives the RawImage on this object a blank RGBA
 * texture the size of one cell in the "Energy" atlas. Each left click then asks ResourceManager to
 * put the "Lightning" cell into that image.
 */
using LANNOLIXAssetBundleSystem;
using UnityEngine;
using UnityEngine.UI;

public class TestAtlasUIController : MonoBehaviour
{
    public RawImage _rawImage;

    private void Start()
    {
        _rawImage = GetComponent<RawImage>();
        Vector2 atlasCellSize = ManagerSingleton<ResourceManager>.instance._AtlasManager.storedAtlases["Energy"].atlasCellSize;
        _rawImage.texture = new Texture2D((int)atlasCellSize.x, (int)atlasCellSize.y, TextureFormat.RGBA32, false);
    }

    private void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            ManagerSingleton<ResourceManager>.instance.AssignTextureFromAtlasToUI("Energy", "Lightning", _rawImage);
        }
    }
}

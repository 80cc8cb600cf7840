/*
 * Drives a deck mesh's shader by card count: Init must run first to fetch the renderer's material
 * and set the side texture, then SetDeckCount updates tiling, height and visibility.
 */
using UnityEngine;

public class DeckHeight : MonoBehaviour
{
    public int cardValue = 30;
    public float worldHeight => cardValue * Card3D.cardDepth;

    [SerializeField] private Texture _sideTex;

    private MeshRenderer _meshRenderer;
    private Material _deckMaterial;
    
    public void Init()
    {
        _meshRenderer = GetComponent<MeshRenderer>();
        _deckMaterial = _meshRenderer.material;
        
        _deckMaterial.SetTexture("_SideTexture", _sideTex);
        _deckMaterial.SetTextureScale("_SideTexture", new Vector2(1, 0));
        
        _deckMaterial.EnableKeyword("_HeightScalar");
        _deckMaterial.SetFloat("_HeightScalar", 0f);
    }
    
    public void SetDeckCount(float cardAmount)
    {
        // Sixty cards is full height, so 30 cards gives 0.5; the side texture and normal map
        // repeat once per card, and the deck is hidden at zero or fewer.
        float deckHeightScalar = cardAmount / 60f;
        
        _deckMaterial.SetTextureScale("_SideTexture", new Vector2(1, cardAmount));
        _deckMaterial.SetTextureScale("_SideNormalMap", new Vector2(1, cardAmount));
        _deckMaterial.SetFloat("_HeightScalar", deckHeightScalar);

        gameObject.SetActive(cardAmount > 0);
    }
}

using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ExpansionGalleryCard : MonoBehaviour
{
    [SerializeField] private CardUIGraphicLoader graphicLoader;


    public void Init(string cardId)
    {
        // The cardId argument is passed to the loader as the graphic name.
        graphicLoader.StartLoad(cardId, OnLoadSuccess);
    }

    IEnumerator OnLoadSuccess(string bundle)
    {
        yield break;
    }
}

using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ExpansionGalleryCard : MonoBehaviour
{
    [SerializeField] private CardUIGraphicLoader graphicLoader;


    public void Init(string cardId)
    {
        // The cardId argument is not used; an empty name is passed to the loader.
        graphicLoader.StartLoad("", OnLoadSuccess);
    }

    IEnumerator OnLoadSuccess(string obj)
    {
        yield break;
    }
}

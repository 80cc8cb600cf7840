/*
 * Base for a UI panel in the main-menu hub: it lazily resolves its RectTransform, shows or hides
 * its own GameObject, and exposes virtual hooks for group identity and for allowing entry or exit,
 * which subclasses override and which default to NONE and true.
 */
using UnityEngine;

public class HUBGroupController : MonoBehaviour
{
    protected bool _isInitialized;

    [SerializeField]
    RectTransform _rectTransform;

    public virtual HUBMainGroups _mainHubGroup { get { return HUBMainGroups.NONE; } }
    public virtual RectTransform rectTransform 
    {
        get 
        {
            // Unity's overloaded bool check also treats a destroyed component as missing, so the
            // lookup is retried in that case too.
            if (!_rectTransform)
            {
                _rectTransform = gameObject.GetComponent<RectTransform>();
            }

            return _rectTransform; 
        }

        protected set 
        {
            _rectTransform = value;
        }
    }

    protected virtual void Awake()
    {

    }

    protected virtual void Start()
    {

    }

    public virtual void Initialize()
    {
        if (_isInitialized)
        {
            return;
        }

        _isInitialized = true;
        rectTransform = GetComponent<RectTransform>();
    }

    public virtual void Activate()
    {
        gameObject.SetActive(true);
    }

    public virtual void Deactivate()
    {
        gameObject.SetActive(false);
    }

    public virtual bool CanEnter()
    {
        return true;
    }

    public virtual bool CanExit(MainMenuNavigation navigation, System.Action navigationFunction)
    {
        return true;
    }
}

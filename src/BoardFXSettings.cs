using UnityEngine;
using UnityEngine.Serialization;
using System;

/// <summary>
/// Handles Prefab side FX settings that are manipulated at runtime for
/// Different FX requirements such as Board FXs that are rotated for the Dueling player/opponentand what layer they are on.
/// </summary>
public class BoardFXSettings : MonoBehaviour
{
    private const string FXMainBoard = "FXMainBoard";
    private const string FXMaskBoard = "FXMaskBoard";
    private const string FXMainBoardTop = "FXMainBoard_Top";
    private const string FXMaskBoardTop = "FXMaskBoard_Top";
    
    private const string Rotatable = "Rotatable";

    // Reduced persistent FX fall between one shot and dissolve offsets, so all
    // Board FX are layered correctly. Offsets still need to be applied for 
    // reduced persistent board FX
    private const int PersistentSortingOrderOffset = 50;
    private const int OneshotSortingOrderOffset = 100;
    private const int DissolveSortingOrderOffset = 150;

    /// <summary>
    /// Render queue offsets follow the same order: 1500, 1550, 1600; a material at 3000 on top goes
    /// to 4500 as persistent.
    /// </summary>
    private const int PersistentRenderOrderOffset = 1500;
    private const int OneshotRenderOrderOffset = 1550;
    private const int DissolveRenderOrderOffset = 1600;
    
    /// <summary>
    /// The opponent's effects are turned 180 degrees about Z so they face the other side of the
    /// board.
    /// </summary>
    private static Vector3 _playerBoardEuler = new Vector3(0, 0, 0);
    private static Vector3 _opponentBoardEuler = new Vector3(0, 0, 180);
    
    /// <summary>
    /// Represents what to use to configure custom board FX that
    /// have not spawned yet.
    /// </summary>
    [Serializable]
    public enum BoardFXLayer
    {
        MainEffect,
        Mask,
    }

    /// <summary>
    /// Enum representing what type of FX this board FX will be.
    /// </summary>
    [Serializable]
    public enum BoardFXMode
    {
        Persistent,
        OneShot,
        Dissolve,           // Plays with the dissolving idle
        Pulse,              // Pulses the background Idle Material
        ReducedPersistent,
    }
    
    [SerializeField] private BoardFXMode fxMode = BoardFXMode.Persistent;
    [FormerlySerializedAs("fxType")]
    [SerializeField] private BoardFXLayer fxLayer = BoardFXLayer.MainEffect;

    [SerializeField] private float timeUntilDespawn = 1f;

    [Header("Reduced Persistent FX Settings")]
    [SerializeField]
    [Tooltip("Time until dissolve plays in seconds. Used by reduced fx dissolve overlap.")]
    private float timeUntilDissolve = 1f;

    /// <summary>
    /// -1 marks a layer not yet looked up; each name is resolved once and cached.
    /// </summary>
    private int _mainBoardLayer = -1;
    private int _maskBoardLayer = -1;

    private int _mainBoardTopLayer = -1;
    private int _maskBoardTopLayer = -1;

    private int MainBoardLayer
    {
        get
        {
            if (_mainBoardLayer != -1) { return _mainBoardLayer; }
            return _mainBoardLayer = LayerMask.NameToLayer(FXMainBoard);
        }
    }

    private int MaskBoardLayer
    {
        get
        {
            if (_maskBoardLayer != -1) { return _maskBoardLayer; }
            return _maskBoardLayer = LayerMask.NameToLayer(FXMaskBoard);
        }
    }

    private int MainBoardTopLayer
    {
        get
        {
            if (_mainBoardTopLayer != -1) { return _mainBoardTopLayer; }
            return _mainBoardTopLayer = LayerMask.NameToLayer(FXMainBoardTop);
        }
    }

    private int MaskBoardTopLayer
    {
        get
        {
            if (_maskBoardTopLayer != -1) { return _maskBoardTopLayer; }
            return _maskBoardTopLayer = LayerMask.NameToLayer(FXMaskBoardTop);
        }
    }

    public float TimeUntilDespawn => timeUntilDespawn;

    // Time in seconds, used by reduced persistent FX to time the playing of dissolve
    public float TimeUntilDissolve => timeUntilDissolve;

    // Getter for the set FX mode that this board FX needs to be played at
    public BoardFXMode FxMode => fxMode;

    // Getter for the Board FX Layer, determines what layer particles are layed out on
    public BoardFXLayer FXLayer => fxLayer;

    // Getter for the adjusting the sorting order based on the FX mode - reduced persistents setup overlap dissolve off of one shot rendering order/cam depth
    private int SortingOrderOffset
    {
        get
        {
            switch (fxMode)
            {
                case BoardFXMode.Persistent:
                case BoardFXMode.ReducedPersistent:
                    return PersistentSortingOrderOffset;
                case BoardFXMode.OneShot:
                    return OneshotSortingOrderOffset;
                case BoardFXMode.Dissolve:
                    return DissolveSortingOrderOffset;
                // Pulse and any other mode use the one-shot offsets.
                default:
                    return OneshotSortingOrderOffset;
            }
        }
    }

    // Getter for the adjusting the render order based on the FX mode - reduced persistents setup overlap dissolve off of one shot rendering order/cam depth
    private int RenderOrderOffset
    {
        get
        {
            switch (fxMode)
            {
                case BoardFXMode.Persistent:
                case BoardFXMode.ReducedPersistent:
                    return PersistentRenderOrderOffset;
                case BoardFXMode.OneShot:
                    return OneshotRenderOrderOffset;
                case BoardFXMode.Dissolve:
                    return DissolveRenderOrderOffset;
                default:
                    return OneshotRenderOrderOffset;
            }
        }
    }

    private ParticleSystemRenderer[] _particles;

    private Light[] _lights;

    private Transform _rotatable;

    private Renderer[] _renderers;

    private bool _isOnTop = false;

    private void Awake()
    {
        _particles = GetComponentsInChildren<ParticleSystemRenderer>();
        _lights = GetComponentsInChildren<Light>();
        _rotatable = _CoreUtils.FindTransformChildByName(gameObject, Rotatable);
        _renderers = gameObject.GetComponentsInChildren<Renderer>();
    }
    
    /// <summary>
    /// Simple utility function for updating renderer order
    /// Primarily used to bring FX "to the front"
    /// Can / should also be used to send particle FX "to the back"
    /// </summary>
    public void UpdateRendererOrder(bool onTop)
    {
        if(_isOnTop == onTop) { return; }

        SetSortingOrder(onTop);
        SetRenderQueueOrder(onTop);
        SetLayers(onTop);

        _isOnTop = onTop;
    }

    /// <summary>
    /// Particle Sortings Orders are technically an offset
    /// So we need to add / remove the correct amount to move the orders forward or back
    /// depending on the flag being input.
    /// </summary>
    /// <param name="onTop">True to move Fx Above Cards</param>
    private void SetRenderQueueOrder(bool onTop)
    {
        string debug = string.Empty;
        foreach (Renderer particle in _renderers)
        {
            Material[] particleMaterials = particle.materials;
            for (int curMaterial = 0; curMaterial < particleMaterials.Length; curMaterial++)
            {
                // Each material is replaced by a fresh copy and the previous one destroyed, so
                // repeated toggles do not pile up instances.
                Material newMaterialInstance = new Material(particleMaterials[curMaterial]);
                Destroy(particleMaterials[curMaterial]);

                int curRenderQueue = newMaterialInstance.renderQueue;
                newMaterialInstance.renderQueue += onTop ? RenderOrderOffset : -RenderOrderOffset;

                debug += $"{particle.name}: {curRenderQueue} --> {newMaterialInstance.renderQueue.ToString()}\n";
                particleMaterials[curMaterial] = newMaterialInstance;
            }

            particle.materials = particleMaterials;
        }
    }

    public void SetParentAndRotation(Transform parent, bool localPlayer)
    {
        // Parenting clears the local transform before the rotatable child is rotated for the side.
        _CoreUtils.ParentAndClear(parent, transform);

        if(_rotatable)
        {
            _rotatable.eulerAngles = (localPlayer ? _playerBoardEuler : _opponentBoardEuler);
        }
    }

    /// <summary>
    /// Messy - made a function for resetting Sorting Values
    /// 
    /// Particles that are off by default in a lot of the prefabs are shared particles
    /// Shouldn't be toggling on and off particles automatically to keep correct values for rotations etc
    /// Particle panels should have only specific and known number of particles with proper clean up
    /// </summary>
    /// <param name="onTop"></param>
    private void SetSortingOrder(bool onTop)
    {
        foreach (ParticleSystemRenderer particle in _particles)
        {
            particle.sortingOrder += (onTop ? SortingOrderOffset : -SortingOrderOffset);
        }
    }

    /// <summary>
    /// Sets Layer of the Particle FX depending on if the FX is above cards and top UI or not.
    /// </summary>
    /// <param name="onTop">True places FX Above UI and Cards of Duel Table</param>
    private void SetLayers(bool onTop)
    {
        int whichLayerFX;
        switch (fxLayer)
        {
            case BoardFXLayer.MainEffect:
                whichLayerFX = onTop ? MainBoardTopLayer : MainBoardLayer;
                break;
            case BoardFXLayer.Mask:
                whichLayerFX = onTop ? MaskBoardTopLayer : MaskBoardLayer;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        gameObject.SetLayerOnAll(whichLayerFX);

        foreach (Light light in _lights)
        {
            // Lights only affect the layer the FX now sits on.
            light.cullingMask = 1 << whichLayerFX;
        }
    }

    /// <summary>
    /// Returns the FX to its base order on disable so a pooled instance respawns untouched.
    /// </summary>
    private void OnDisable()
    {
        UpdateRendererOrder(false);
    }

    private void OnDestroy()
    {
        DestroyInstancedMaterials();
    }

    // It's important to cleanup instance materials when we're done with them
    // to avoid leaking and excessive shactive memory consumption
    // NOTE: MaterialPropertyBlocks don't leak memory and don't need to be cleaned up this way
    private void DestroyInstancedMaterials()
    {
        foreach (Renderer renderer in _renderers)
        {
            // Reading renderer.materials creates instances if none exist; all of them are
            // destroyed here.
            foreach (Material material in renderer.materials)
            {
                Destroy(material);
            }
        }
    }

    /// <summary>
    /// Changes take effect on the next order update; a change while on top makes the later removal
    /// subtract the new offsets.
    /// </summary>
    public void UpdateSettings(BoardFXLayer newLayer, BoardFXMode newMode, float newDelay)
    {
        fxLayer = newLayer;
        fxMode = newMode;
        timeUntilDespawn = newDelay;
    }
}

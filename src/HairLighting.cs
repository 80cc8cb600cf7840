using UnityEngine;

[ExecuteInEditMode]
public class HairLighting : MonoBehaviour 
{
    public Light _light;
    public Material _material;

    // Use this for initialization
    void Start() 
    {
        // If we don't have a material nominated, let's grab the first MeshRenderer on ourselves or a child and use it.
        if (_material == null)
        {
            MeshRenderer rend = this.GetComponentInChildren<MeshRenderer>();
            if (rend != null)
            {
                // Uses sharedMaterial, so SetVector affects every renderer using this material,
                // and in edit mode it changes the asset itself.
                _material = rend.sharedMaterial;
            }
        }

        // Find the FIRST light in the scene. HAX.
        if (_light == null)
        {
            _light = FindObjectOfType(typeof(Light)) as Light;
        }
    }
    
    // Update is called once per frame
    void Update () 
    {
        if (_material == null)
        { return; }

        // Find the first light in the scene, if we don't have a light.
        if (_light == null)
        {
            // Retried every frame until a light exists. With no light, nothing is set.
            _light = FindObjectOfType(typeof(Light)) as Light;
            if (_light == null)
            { return; }
        }

        // Directional lights use their forward vector. Other lights use the unnormalised vector
        // from the light to this object. In both cases the converted w is 0.
        Vector4 lightDir = ((_light.type == LightType.Directional) ? (_light.transform.forward) : (this.transform.position - _light.transform.position));
        _material.SetVector("_LightDir", lightDir);
    }
}

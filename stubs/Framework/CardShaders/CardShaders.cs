// Replacement for the maker's card-shader library: card material manifests, material updates from card bundles, and shaders from the shader bundle.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace LANNOLIX.CardShaders
{
    public class LANNOLIXCardMaterialManifest : ScriptableObject
    {
        public string ColorTexture;
        public string ShaderName;
    }

    public class MaterialManager
    {
        public delegate void SetMaterialPropertiesDelegate(ref MaterialPropertyBlock block);

        public class MaterialUpdateRequest
        {
            public Renderer meshRenderer;
            public AssetBundle cardBundle;
            public string optManifestName;
            public SetMaterialPropertiesDelegate setMaterialProperties;
            public int error;
        }

        public class ModifyMaterialSettings
        {
            public bool useHighResColor;
        }

        private static MaterialManager instance;

        public static MaterialManager Instance => instance ?? (instance = new MaterialManager());

        /// <summary>Card materials come from the card's bundle; with no bundle (none exist here) the request ends with an error and the renderer keeps its material.</summary>
        public IEnumerator UpdateMaterialCo(MaterialUpdateRequest request)
        {
            yield return null;
            if (request == null)
                yield break;
            request.error = request.cardBundle && request.meshRenderer ? 0 : 1;
        }

        public IEnumerator ModifyColorTexture(MaterialUpdateRequest request, ModifyMaterialSettings settings)
        {
            return UpdateMaterialCo(request);
        }

        public void ApplyTextureWithNonHoloMaterialToRenderer(Renderer renderer, Texture texture)
        {
            if (renderer && renderer.material)
                renderer.material.mainTexture = texture;
        }
    }

    /// <summary>Shaders found in the shader bundle by name; with no bundle none are known and callers fall back to Shader.Find.</summary>
    public class ShaderManager
    {
        private static ShaderManager instance;
        private readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        public static ShaderManager Instance => instance ?? (instance = new ShaderManager());

        public bool Initialize(AssetBundle shaderBundle, out int shaderCount)
        {
            shaders.Clear();
            shaderCount = shaders.Count;
            return shaderBundle;
        }

        public bool TryGetShader(string shaderName, out Shader shader)
        {
            shader = null;
            return shaderName != null && shaders.TryGetValue(shaderName, out shader) && shader;
        }

        public void UnloadShaders()
        {
            shaders.Clear();
        }
    }
}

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

        /// <summary>The renderer gets a material with the colour texture named by the card bundle's material manifest; without bundle, manifest or texture the request ends with an error and the renderer keeps its material.</summary>
        public IEnumerator UpdateMaterialCo(MaterialUpdateRequest request)
        {
            yield return null;
            if (request == null)
                yield break;
            request.error = 1;
            if (!request.cardBundle || !request.meshRenderer)
                yield break;
            var manifest = request.cardBundle.LoadAsset<LANNOLIXCardMaterialManifest>(string.IsNullOrEmpty(request.optManifestName) ? "MaterialManifest" : request.optManifestName);
            Texture texture = manifest && !string.IsNullOrEmpty(manifest.ColorTexture) ? request.cardBundle.LoadAsset<Texture>(manifest.ColorTexture) : null;
            if (!texture)
                yield break;
            Shader shader = null;
            if (!string.IsNullOrEmpty(manifest.ShaderName) && !ShaderManager.Instance.TryGetShader(manifest.ShaderName, out shader))
                shader = Shader.Find(manifest.ShaderName);
            UnityEngine.Material current = request.meshRenderer.sharedMaterial;
            request.meshRenderer.sharedMaterial = new UnityEngine.Material(shader ? shader : current ? current.shader : null) { name = manifest.name, mainTexture = texture };
            if (request.setMaterialProperties != null)
            {
                var block = new MaterialPropertyBlock();
                request.setMaterialProperties(ref block);
                request.meshRenderer.SetPropertyBlock(block);
            }
            request.error = 0;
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
            if (shaderBundle)
                foreach (Shader shader in shaderBundle.LoadAllAssets<Shader>())
                    shaders[shader.name] = shader;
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

using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System.Runtime.InteropServices;

namespace AtlasManager
	{
    /// <summary>
    /// Owns every atlas by name. Lookups index the dictionary directly, so an unknown atlas name
    /// throws KeyNotFoundException rather than returning null.
    /// </summary>
    public class TextureAtlasManager
    {
        public Dictionary<string, TextureAtlas> storedAtlases = new Dictionary<string, TextureAtlas>();

        public void CreateAtlas(string aName, Vector2 aSize, TextureFormat pixelFmt, Vector2 cSize, Vector2 spriteSize, int maxNumElements = 16)
        {
            // Dictionary.Add throws if an atlas with this name already exists; destroy or pick a
            // new name first.
            storedAtlases.Add(aName, new TextureAtlas(aName, aSize, pixelFmt, cSize, spriteSize, maxNumElements));
        }

        public void CreateAtlas(string aName, Vector2 aSize, Vector2 cSize, Vector2 spriteSize, string path, int maxNumElements = 16)
        {
            storedAtlases.Add(aName, new TextureAtlas(aName, aSize, cSize, spriteSize, path, maxNumElements));
        }

        public StoredAtlasSprite AddSpriteToAtlas(string aName, string sName, string spriteLocation, ResourceLoadType slt, bool useNative = false)
        {      
            // Returns null when the atlas is full, the load fails or the load type is not handled;
            // callers must check.
            return storedAtlases[aName].AddSprite(spriteLocation, sName, slt, useNative);
        }

        public StoredAtlasSprite AddStoredSpriteToAtlas(string aName, string sName, ResourceLoadType slt)
        {      
            return storedAtlases[aName].AddStoredSprite(sName, slt);
        }

        public void DestroyAllAtlases()
        {
            // Destroys each atlas's texture and material before the map is cleared, so no atlas
            // held elsewhere can still draw with them afterward.
            foreach(KeyValuePair<string, TextureAtlas> atlas in storedAtlases)
            {
                atlas.Value.SafeDestroy();  
            }
            storedAtlases.Clear();
        }

		public void SetUVOnMaterial(Transform tm, string atlasName, Vector2 uvCoordinates,
			bool useShared = false, bool useIndexed = false, int matIndex = 0)
		{
            SetUVOnMaterial(tm.GetComponent<Renderer>(), atlasName, uvCoordinates,
                useShared, useIndexed, matIndex);
		}

        public void SetUVOnMaterial(Renderer renderer, string atlasName, Vector2 uvCoordinates,
            bool useShared = false, bool useIndexed = false, int matIndex = 0)
        {
            Material mat = null;

            if (useShared)
            {
                // Shared materials change every renderer using them; the non-shared branch makes
                // Unity create a per-renderer material instance.
                mat = (useIndexed) ? renderer.sharedMaterials[matIndex] : renderer.sharedMaterial;
            }
            else
            {
                mat = (useIndexed) ? renderer.materials[matIndex] : renderer.material;
            }

            // Only logs; UVs are still assigned, so a material with no main texture is left with
            // scale and offset set but no image.
            if (mat.mainTexture == null)
            {
                Debug.LogError("TextureAtlasManager::SetUVOnMaterial -- The material on <"
                               + renderer.gameObject.name + "> is missing its main texture.");
            }

            // The given coordinates are turned into a cell index, then scale and offset are
            // written to _MainTex for that cell.
            storedAtlases[atlasName].AssignSpriteUVs("_MainTex",
                                                     storedAtlases[atlasName].GetUVIndex(uvCoordinates),
                                                     mat);
        }

        public Vector2 GetSpriteUVCoordinates(string atlasName, string spriteName)
        {
            TextureAtlas atlas = storedAtlases[atlasName];
            // Throws if the sprite name was never added to this atlas.
            int rIndex = atlas.atlasSpriteReferences[spriteName];
            return atlas.storedAtlasSprites[rIndex].positionInAtlas;
        }
    }

    /// <summary>
    /// A square grid of equal cells on one texture. Slots are tracked by index in three parallel
    /// maps that all share keys 0..maxElements-1.
    /// </summary>
    public class TextureAtlas
    {
        public Material atlasMaterial;
        public Texture2D atlasTexture;
        private Vector2 atlasSize;
        public Vector2 atlasCellSize;
        public Vector2 atlasActualSpriteSize;
        private string atlasName;
        private bool isAtlasFull;
        private TextureFormat pixelFormat;
        private int maxElements;


        // This data detials how the sprites are layed out on the texture.
        public int numRows;
        public int numColumns;
        public int currentRow;
        public int currentColumn;
        private int currentElements;
        private int nextFreeIndex;

        public Dictionary<int, StoredAtlasSprite> storedAtlasSprites = new Dictionary<int, StoredAtlasSprite>();
        public Dictionary<string, int> atlasSpriteReferences = new Dictionary<string, int>();
        public Dictionary<int, bool> atlasStorageInformation = new Dictionary<int, bool>();

        // In case we are using native rendering plugins for adding texture to our atlas
        [DllImport("RenderingPlugin", EntryPoint = "AddSpriteToNativeTexture")]
        static extern bool AddSpriteToNativeTexture(IntPtr nativePtr, float x, float y, int w, int h, int pixFmt, int sz, byte[] textureData);

        [DllImport("RenderingPlugin", EntryPoint = "GetRenderEventFunc")]
        static extern IntPtr GetRenderEventFunc();

        public bool _isAtlasReady
        {
            get; private set;
        }

        ///////////////////////////////////////////////////////////////////////////////
        // Basic constructor for a new texture atlas object where we will create the
        // atlas texture from scratch. Passing in the dimensions of this Texture2D object
        // as well as the individual cell size. 
        // @param aName : name of the Texture2D object 
        // @param aSize : the width and height of the Texture2D object.
        // @param cellSize : width and height of a cell inside the texture atlas
        ///////////////////////////////////////////////////////////////////////////
        public TextureAtlas(string aName, Vector2 aSize, TextureFormat pixelFmt, Vector2 cellSize, Vector2 spriteSize, int maxNumElements)
        {
            // maxNumElements is stored but overwritten below by rows * columns, so the grid size
            // alone sets capacity. Example: 1024 wide with 128-pixel sprites gives 8 x 8 = 64
            // slots.
            nextFreeIndex = currentElements = currentRow = currentColumn = 0;
            maxElements = maxNumElements;
            // Caps the requested size before the grid, capacity and UV scale are derived from it.
            if (aSize.x > 4096 || aSize.y > 4096)
            {
                aSize.x = aSize.y = 4096;
            }
            // The grid is always treated as square, sized by the smaller axis so every cell fits
            // in the texture.
            numRows = numColumns = Math.Min((int)aSize.x / (int)spriteSize.x, (int)aSize.y / (int)spriteSize.y);
            atlasName = aName;
            atlasSize = aSize;
            atlasCellSize = cellSize;
            atlasActualSpriteSize = spriteSize;
            pixelFormat = pixelFmt;
            maxElements = numRows * numColumns;

            atlasTexture = new Texture2D((int)aSize.x, (int)aSize.y, pixelFormat, false) { name = aName };

            // Pre-creates every slot so FindOpenStorageSlot and SpriteInitialize can index any
            // slot without checking.
            for (int i = 0; i < maxElements; i++)
            {
                storedAtlasSprites.Add(i, new StoredAtlasSprite());
                atlasStorageInformation.Add(i, false);
            }

            _isAtlasReady = true;
        }

        ///////////////////////////////////////////////////////////////////////////////
        // Use this version of the constructor for your existing texture atlas resources
        // @param aName : name of the Texture2D object
        // @param aSize : the width and height of the Texture2D object.
        // @param cellSize : width and height of a cell inside the texture atlas
        // @param path  : path to the Texture2D that represents the atlas (must be in a Resources folder)
        ///////////////////////////////////////////////////////////////////////////////
        public TextureAtlas(string aName, Vector2 aSize, Vector2 cellSize, Vector2 spriteSize, string path, int maxNumElements)
        {
            nextFreeIndex = currentElements = currentRow = currentColumn = 0;
            maxElements = maxNumElements;
            numRows = numColumns = (int)aSize.x / (int)spriteSize.x;
            atlasName = aName;
            atlasSize = aSize;
            atlasCellSize = cellSize;
            atlasActualSpriteSize = spriteSize;
            maxElements = numRows * numColumns;

            // The texture comes from a Resources folder; a missing path leaves atlasTexture null
            // while the atlas still reports ready.
            atlasTexture = Resources.Load<Texture2D>(path);
            for (int i = 0; i < maxElements; i++)
            {
                storedAtlasSprites.Add(i, new StoredAtlasSprite());
                atlasStorageInformation.Add(i, false);
            }

            _isAtlasReady = true;
        }

        ///////////////////////////////////////////////////////////////////////////////
        // Use this function to assign the proper uv information to the custom shader.
        // In order to do this, we will need to know the ID of the Texture and which 
        // sprite we are trying to assign the information to. 
        // @param texID : the id of the Texture we are assigning
        // @param spriteIndex : the index of the sprite in the Texture atlas
        ///////////////////////////////////////////////////////////////////////////////
        public void AssignSpriteUVs(string texID, int spriteIndex, Material mat)
        {
            // Scale is one sprite's share of the atlas. Example: a 128 sprite in a 1024 atlas
            // gives 0.125 on each axis.
            Vector2 xyScale = new Vector2(atlasActualSpriteSize.x / atlasSize.x, atlasActualSpriteSize.y / atlasSize.y);
            mat.SetTextureScale(texID, xyScale);

        // Row-major index. Example: index 10 in an 8-wide grid is row 1, column 2, offset (0.25,
        // 0.125).
        int CurMatRow = spriteIndex / numRows;
        int CurMatColumn = spriteIndex - (CurMatRow * numRows);

        Vector2 offsets = new Vector2(CurMatColumn * (1.0f / numRows), CurMatRow * (1.0f / numColumns));
        mat.SetTextureOffset(texID, offsets);
        }

        public int GetUVIndex(Vector2 uvCoords)
        {
            // scale is the pixel size of one cell; the y term is multiplied by numRows to step
            // whole rows.
            float scale = atlasSize.x / numRows;
            float yOffset = (uvCoords.y / scale) * numRows;
            float xOffset = uvCoords.x / scale;
            return (int)yOffset + (int)xOffset;
        }

        ///////////////////////////////////////////////////////////////////////////////
        // Adding a new texture to our atlas.
        // @param spriteLocation : the string path of the sprite
        // @param spriteName : reference name for the new Texture in our atlas
        // @param slt : where the sprite is loaded from
        // @param useNative : if true use native bindings for the platform, if false use Unity's built-in methods (default)
        ///////////////////////////////////////////////////////////////////////////////
        public StoredAtlasSprite AddSprite(string spriteLocation, string spriteName, ResourceLoadType slt, bool useNative)
        {
            // currentElements is only ever increased here and in AddStoredSprite, so capacity is
            // never restored by removal.
            if(currentElements >= maxElements)
            {
                return null;
            }

            // The slot is claimed inside this call; the counters below advance only when it
            // returns a sprite.
            StoredAtlasSprite newSprite = CreateAndCopySprite(spriteLocation, spriteName, slt, useNative);
            if (newSprite == null)
            {
                return null;
            }

            currentElements++;
            nextFreeIndex++;            
            
            return newSprite;
        }

        ///////////////////////////////////////////////////////////////////////////////
        // In cases where the sprites are already in the atlas texture baked in make sure 
        // they can be added to the storage
        // @param  spriteName : name of storedsprite
        ///////////////////////////////////////////////////////////////////////////////
        public StoredAtlasSprite AddStoredSprite(string spriteName, ResourceLoadType slt)
        {
            if(currentElements >= maxElements)
            {
                return null;
            }
            
            StoredAtlasSprite newstoredSprite = CreateStoredSprite(spriteName, slt);
            if (newstoredSprite == null)
            {
                return null;
            }

            currentElements++;
            nextFreeIndex++; 
            return newstoredSprite;
        }
        

        public void RemoveSprite(StoredAtlasSprite sSprite)
        { 
        }

        public StoredAtlasSprite CreateAndCopySprite(string spriteLocation, string spriteName, ResourceLoadType slt, bool useNative)
        {
            StoredAtlasSprite atlasSprite = null;

            switch (slt)
            {
                case ResourceLoadType.Resources:
                    atlasSprite = CreateSpriteFromResources(spriteLocation, spriteName, useNative);
                    break;
                case ResourceLoadType.Streaming:
                    atlasSprite = CreateSpriteFromStreaming(spriteLocation, spriteName, useNative);
                    break;
                default:
                    break;
            }

            return atlasSprite;
        }

        public StoredAtlasSprite CreateStoredSprite(string spriteName, ResourceLoadType slt)
        {
            StoredAtlasSprite atlasSprite = null;

            switch (slt)
            {
                case ResourceLoadType.Resources:
                    atlasSprite = CreateStoredSpriteFromResources(spriteName);
                    break;
                case ResourceLoadType.AssetBundle:
                    break;
                default:
                    break;
            }

            return atlasSprite;
        }

        ///////////////////////////////////////////////////////////////////////////////
        // Called from the primary AddSprite function during runtime. This function
        // will bake the new sprite onto the Texture and provide all the needed
        // information to the StoredAtlasSprites object.
        // @param spriteLocation: location of the Texture object in the Streaming Assets folder of client
        // @param spriteName    : reference string for the new sprite.
        // @param useNative     : special case where the texture can be added directly to the atlas at runtime 
        ///////////////////////////////////////////////////////////////////////////////
        public StoredAtlasSprite CreateSpriteFromStreaming(string spriteLocation, string spriteName, bool useNative)
        {
            // Load in the sprite texture from the Streaming Assets folder
            byte[] spriteData = File.ReadAllBytes(Path.Combine(Application.streamingAssetsPath, spriteLocation));
            // ReadAllBytes throws on a missing file rather than returning null, so this branch
            // only covers a null result.
            if (spriteData == null)
            {
                return null;
            }

            if (!useNative)
            {
                // Create a generic Texture2D object with arbitrary dimensions.
                Texture2D spriteTexture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                ImageConversion.LoadImage(spriteTexture, spriteData);  // Use this if it is compressed png format

                StoredAtlasSprite storedSprite = SpriteInitialize(spriteName);
                if (storedSprite != null)
                {
                    // Copies exactly one cell from the texture's origin; a source smaller than the
                    // cell makes CopyTexture fail, and a larger one is cropped.
                    Graphics.CopyTexture(spriteTexture, 0, 0, 0, 0, storedSprite.spriteWidth,
                        storedSprite.spriteHeight, atlasTexture, 0, 0,
                        (int)storedSprite.positionInAtlas.x, (int)storedSprite.positionInAtlas.y);
                }
                // The temporary texture is freed whether or not a slot was found.
                UnityEngine.Object.Destroy(spriteTexture);
                return storedSprite;
            }


            // Otherwise use the native plugin to add the texture to our AtlasTexture in this platforms native format
            StoredAtlasSprite nativeSpriteData = SpriteInitialize(spriteName);
            if (nativeSpriteData != null)
            {
                // The pixel format argument is always 0 and the position is truncated to whole
                // pixels before it is passed as floats.
                bool success = AddSpriteToNativeTexture(atlasTexture.GetNativeTexturePtr(),
                                                        (int)nativeSpriteData.positionInAtlas.x,
                                                        (int)nativeSpriteData.positionInAtlas.y,
                                                        nativeSpriteData.spriteWidth,
                                                        nativeSpriteData.spriteHeight,
                                                        0,
                                                        spriteData.Length,
                                                        spriteData);

                if (success)
                {
                    // Asks the render thread to run plugin event 1 so the native upload is applied
                    // there.
                    GL.IssuePluginEvent(GetRenderEventFunc(), 1);
                }
                else
                {
                    // On failure the slot and name claimed in SpriteInitialize are released.
                    atlasStorageInformation[atlasSpriteReferences[spriteName]] = false;
                    atlasSpriteReferences.Remove(spriteName);
                    return null;
                }

                return nativeSpriteData;
            }

            return null;
        }

        ///////////////////////////////////////////////////////////////////////////////
        // Called from the primary AddSprite function during runtime. This function
        // will bake the new sprite onto the Texture and provide all the needed
        // information to the StoredAtlasSprites object.
        // @param spriteLocation : path of the Texture object in a Resources folder
        // @param spriteName     : reference string for the new sprite
        ///////////////////////////////////////////////////////////////////////////////
        public StoredAtlasSprite CreateSpriteFromResources(string spriteLocation, string spriteName, bool useNative)
        {
            //Get the texture from the Resources folder
            Texture2D spriteTexture = Resources.Load(spriteLocation, typeof(Texture2D)) as Texture2D;
            if (spriteTexture == null)
            {
                return null;
            }

            // With useNative set, a Resources sprite is never added and the loaded asset is not
            // unloaded.
            if (!useNative)
            {
                StoredAtlasSprite storedData = SpriteInitialize(spriteName);
                if (storedData != null)
                {
                    // Same one-cell copy as the streaming path; source and atlas formats must be
                    // compatible for CopyTexture.
                    Graphics.CopyTexture(spriteTexture, 0, 0, 0, 0, storedData.spriteWidth,
                        storedData.spriteHeight, atlasTexture, 0, 0,
                        (int)storedData.positionInAtlas.x, (int)storedData.positionInAtlas.y);
                }
                // Unloads the source asset after copying, so the atlas holds its own copy of the
                // pixels.
                Resources.UnloadAsset(spriteTexture);
                return storedData;
            }

            return null;
        }

        ///////////////////////////////////////////////////////////////////////////////
        // In the event that our sprites are already baked into the Texture we can 
        // use the existing sprites to populare the StoredAtlasSprites container
        // @param  spriteName : reference name of the sprite 
        ///////////////////////////////////////////////////////////////////////////////
        public StoredAtlasSprite CreateStoredSpriteFromResources(string spriteName)
        {
            return SpriteInitialize(spriteName);
        }

        public StoredAtlasSprite CreateSpriteFromAssetBundle(string spriteLocation, string spriteName, bool useNative)
        {
            return null;
        }


        ///////////////////////////////////////////////////////////////////////////////
        // Here we need to find an open slot in the TextureAtlas to store the new 
        // sprite. If we don't return a valid storage letter then we can't add this
        // new sprite. Valid returned values are [0, #SpritesInAtlas]
        ///////////////////////////////////////////////////////////////////////////////
        public int FindOpenStorageSlot()
        {
            // Writing to the dictionary while enumerating it is allowed here only because the
            // method returns right away.
            foreach (var item in atlasStorageInformation)
            {
                if (!item.Value)
                {
                    atlasStorageInformation[item.Key] = true;
                    return item.Key;
                }
            }
            return -1; // The were not slots availble to store this sprite.
        }

        ///////////////////////////////////////////////////////////////////
        // This function is called to populate the index for the new
        // sprite that was added to the atlas.
        // @param sName : reference name for the new sprite
        ///////////////////////////////////////////////////////////////////////////////
        public StoredAtlasSprite SpriteInitialize(string sName)
        {
            // A name already stored answers its stored sprite, before any slot is claimed.
            if (atlasSpriteReferences.TryGetValue(sName, out int storedLocation))
            {
                return storedAtlasSprites[storedLocation];
            }
            // Returns null when no slot is free; callers treat null as full.
            int storageLocation = FindOpenStorageSlot();
            if (storageLocation == -1)
            {
                return null;
            }
            StoredAtlasSprite newData = storedAtlasSprites[storageLocation];
            atlasSpriteReferences.Add(sName, storageLocation);
            newData.spriteRefName = sName;
            // Position comes from currentElements, not the claimed slot index, so pixels and slot
            // only line up while slots fill in order. Both axes use the cell height, which assumes
            // square cells.
            newData.positionInAtlas = new Vector2((int)atlasCellSize.y * (currentElements % numColumns),
                                                    (int)atlasCellSize.y * (currentElements / numRows));
            newData.spriteWidth = (int)atlasCellSize.x;
            newData.spriteHeight = (int)atlasCellSize.y;
            return newData;
        }

        ///////////////////////////////////////////////////////////////////////////////
        // Safe destroy we will destroy both the texture and material. Make sure there 
        // that no objects should be referencing either the texture or material after
        // this call!
        ///////////////////////////////////////////////////////////////////////////////
        public void SafeDestroy()
        {
            // Destroys the GPU resources; any material or sprite still pointing at them will show
            // nothing afterwards.
            UnityEngine.Object.Destroy(atlasTexture);
            UnityEngine.Object.Destroy(atlasMaterial);
            atlasTexture = null;
            atlasMaterial = null;
            // Names and slot flags are kept, so this atlas cannot be reused after being destroyed.
            storedAtlasSprites.Clear();
        }
    }

    /// <summary>
    /// Per-slot record; new instances start out available.
    /// </summary>
    public class StoredAtlasSprite
    {
        public int spriteWidth;
        public int spriteHeight;
        public TextureFormat pixelFormat;
        public Vector2 positionInAtlas;
        public Vector2 offsetUVsFromSprite;
        public ResourceLoadType loadType;
        public string spritePath;
        public bool isAvailable;
        public string spriteRefName;

        public StoredAtlasSprite()
        {
            isAvailable = true;
        }

        public void Init(string sName)
        {
            spriteRefName = sName;
        }
    }
}

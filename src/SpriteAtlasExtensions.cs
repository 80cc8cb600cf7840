using System;
using UnityEngine;
using UnityEngine.U2D;

public static class SpriteAtlasExtensions
{
  // Returns the lower left hand corner of the texture for the sprite in the atlas, and its width and height as a percentage of the overall atlas size.
  public static void GetUVsForAtlasedMeshTexture(this Sprite sprite, out Vector2 outTexOffset, out Vector2 outTexScale) {
    outTexScale = GetAtlasedTextureScale(sprite);
    outTexOffset = GetAtlasedTextureOffset(sprite, outTexScale);
  }

  /// <summary>
  /// Sprite rect size over texture size. For example, a 128x64 sprite in a 1024 atlas gives (0.125,
  /// 0.0625).
  /// </summary>
  private static Vector2 GetAtlasedTextureScale(Sprite sprite)
  {
    // Both helpers check this, so an unpacked sprite logs the warning twice per call.
    if (!sprite.packed)
    {
      LogUnpackedSpriteWarning(sprite);
    }

    return new Vector2(
      sprite.textureRect.width / sprite.texture.width,
      sprite.textureRect.height / sprite.texture.height
    );
  }

  /// <summary>
  /// Lower-left corner as a fraction of the texture. For example, a rect at (256, 512) in a 1024
  /// atlas gives (0.25, 0.5).
  /// </summary>
  private static Vector2 GetAtlasedTextureOffset(Sprite sprite, Vector2 precomputedScale)
  {
    if (!sprite.packed)
    {
      LogUnpackedSpriteWarning(sprite);
    }

    return new Vector2(
      sprite.textureRect.x / sprite.texture.width,
      sprite.textureRect.y / sprite.texture.height
    );
  }

  private static void LogUnpackedSpriteWarning(Sprite sprite)
  {
    Debug.LogWarning("Provided sprite named " + sprite.name + " doesn't think it's included in an atlas, but you're requesting atlas-specific info. It'll just return Vec2.one, but are you sure this is what you meant to do?");
  }

  // Applies the sprite matching spriteName found in the atlas to the provided renderer. It uses the .material property by default, which instantiates a new material.
  // Be careful of memory and GC if you're instantiating and destroying renderers in the editor. Set useShared to true to apply the texture to the shared material.
  public static void ApplyMainTextureFromAtlas(this Renderer renderer, SpriteAtlas atlas, string spriteName, bool useShared = false)
  {
    Sprite sprite = atlas.GetSprite(spriteName);

    GetUVsForAtlasedMeshTexture(sprite, out Vector2 offset, out Vector2 scale);

    // Changing the shared material affects every renderer that uses it.
    Material material = useShared ? renderer.sharedMaterial : renderer.material;

    material.mainTexture = sprite.texture;
    material.mainTextureOffset = offset;
    material.mainTextureScale = scale;
  }
}

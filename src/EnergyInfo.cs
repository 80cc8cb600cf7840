/*
 * A serializable pair of textures, for an energy's background and its icon.
 */
using System;
using LANNOLIX.AssetBundleSystem;
using UnityEngine;
using LANNOLIX.Localization;

[Serializable]
public class EnergyInfo
{
    public Texture EnergyBackground;
    public Texture EnergyIcon;
}

/*
 * Turns an action's properties, usability, energy types and description flag into an
 * ActionEntryInfo of colors and sprites for attack, ability and retreat rows, using assets set in
 * the inspector. The per-energy arrays are indexed by the int value of EnergyType. The type used
 * is the first element of the given set, or Colorless when the set is null or empty. Each call
 * returns a new ActionEntryInfo, and the registry keeps no state beyond its serialized assets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MatchLogic;

public class AttackEntryAssetRegistry : MonoBehaviour
{
    /// <summary>
    /// The field initializers only matter when Unity deserializes an instance, because the
    /// constructor sets all five fields.
    /// </summary>
    [Serializable]
    public class ActionEntryInfo
    {
        public Color attackBarColor = Color.white;
        public Sprite attackBarImage;
        public Color attackTextColor = Color.black;
        public Sprite damageBG;
        public Sprite abilityTagSprite;

        public ActionEntryInfo(Color attackBarColor, Sprite attackBarImage, Color attackTextColor, Sprite damageBG, Sprite abilityTag)
        {
            this.attackBarColor = attackBarColor;
            this.attackBarImage = attackBarImage;
            this.attackTextColor = attackTextColor;
            this.damageBG = damageBG;
            this.abilityTagSprite = abilityTag;
        }
    }

    public Sprite defaultDamageBG;
    public Sprite shortDamageBG;
    public Sprite emptyDamageBG;
    public Sprite shortEmptyDamageBG;
    public Sprite abilityHeader;
    public Sprite transparentImg;

    public Sprite abilityTagOn;
    public Sprite abilityTagOff;

    [Header("GX Items")]
    public Sprite gxAttackEntryHeader;
    public Sprite gxAttackEntryHeaderDisabled;

    [Header("VStar Items")]
    public Sprite vStarEntryHeader;
    public Sprite vStarEntryHeaderShort;
    public Sprite vStarDmgBG;
    public Sprite vStarShortDmgBG;
    public Sprite vStarDmgBGEmpty;
    public Sprite vStarShortDmgBGEmpty;

    /// <summary>
    /// Looked up with (int)EnergyType, so every energy type value used must be smaller than the
    /// array length.
    /// </summary>
    public Sprite[] titlebarHeaders = new Sprite[12];
    public Sprite[] titlebarHeadersShort = new Sprite[12];

    public Color[] attackEntryColors = new Color[12];
    public Color[] attackTextColors = new Color[12];

    public Sprite[] retreatEntrySprites = new Sprite[12];

    /// <summary>
    /// These colors are applied to attack, ability and retreat rows that cannot be used.
    /// </summary>
    [SerializeField] protected Color cantUseColor = Color.black;
    [SerializeField] protected Color cantUseTextColor = Color.grey;

    public Color gxTextColor = Color.black;
    public Color cantUseGXTextColor = Color.white;

    public Color vStarTextColor = Color.white;
    public Color cantUseVStarTextColor = Color.black;

    /// <summary>
    /// GX is checked before VSTAR, so an action with both properties gets the GX look. Attack rows
    /// always get transparentImg as their ability tag.
    /// </summary>
    public ActionEntryInfo GetAssetForAttackEntry(MatchAction matchAction, bool canUse, HashSet<EnergyType> eTypes, bool hasDescripText)
    {
        bool isGxAttack = matchAction != null && matchAction.actionProperties.Contains(ActionProperties.GX_ATTACK);
        bool isVstarAttack = matchAction != null && matchAction.actionProperties.Contains(ActionProperties.VSTAR_ATTACK);

        EnergyType highestType = EnergyType.Colorless;
        if (eTypes != null)
        {
            if (eTypes.Count > 0)
            {
                // With more than one type in the set, the one used depends on the HashSet's
                // enumeration order.
                highestType = eTypes.First();
            }
        }

        if (isGxAttack)
        {
            Sprite gxBg = null;
            if (canUse)
            {
                gxBg = hasDescripText ? shortDamageBG : defaultDamageBG;
            }
            else
            {
                gxBg = hasDescripText ? shortEmptyDamageBG : emptyDamageBG;
            }

            return new ActionEntryInfo(Color.white, canUse ? gxAttackEntryHeader : gxAttackEntryHeaderDisabled,
                canUse ? gxTextColor : cantUseGXTextColor, gxBg, transparentImg);
        }
        else if (isVstarAttack)
        {
            Sprite vStarBg = null;
            Sprite vStarTitleBar = null;
            if (canUse)
            {
                vStarBg = hasDescripText ? vStarShortDmgBG : vStarDmgBG;
                vStarTitleBar = hasDescripText ? vStarEntryHeaderShort : vStarEntryHeader;
            }
            else
            {
                vStarBg = hasDescripText ? vStarShortDmgBGEmpty : vStarDmgBGEmpty;
                vStarTitleBar = transparentImg;
            }

            return new ActionEntryInfo(Color.white, vStarTitleBar,
                canUse ? vStarTextColor : cantUseVStarTextColor, vStarBg, transparentImg);
        }
        else
        {
            Sprite damageBg = null;
            Sprite titleBarSprite = null;
            if (canUse)
            {
                titleBarSprite = hasDescripText ? titlebarHeadersShort[(int)highestType] : titlebarHeaders[(int)highestType];
                damageBg = hasDescripText ? shortDamageBG : defaultDamageBG;
            }
            else
            {
                // Unusable ordinary attacks always use emptyDamageBG, whatever hasDescripText is.
                // The GX and VSTAR branches pick a short empty background instead.
                titleBarSprite = transparentImg;
                damageBg = emptyDamageBG;
            }

            return new ActionEntryInfo(canUse ? attackEntryColors[(int)highestType] : cantUseColor, titleBarSprite,
                canUse ? attackTextColors[(int)highestType] : cantUseTextColor, damageBg, transparentImg);
        }
    }

    /// <summary>
    /// VSTAR powers are handled first. Otherwise, a usable ability gets the type's short header
    /// with the tag on. A passive gets abilityHeader tinted with the type color, also with the tag
    /// on. Anything else gets a transparent header, the grey can't-use text color and the tag off.
    /// Outside the VSTAR branch, the background is always shortDamageBG, and isPassive is only
    /// checked when the ability is not usable.
    /// </summary>
    public ActionEntryInfo GetAssetForAbilityEntry(MatchAction matchAction, bool canUse, bool isPassive, HashSet<EnergyType> eTypes, bool hasDescripText)
    {
        EnergyType highestType = EnergyType.Colorless;
        if (eTypes != null)
        {
            if (eTypes.Count > 0)
            {
                highestType = eTypes.First();
            }
        }

        Sprite abilitySprite = null;
        Sprite abilityTagSprite = abilityTagOff;
        Color abilityColor = Color.white;
        // The text color starts as the type's color; only the unusable non-passive case replaces
        // it.
        Color textColor = attackTextColors[(int)highestType];

        if (matchAction != null && matchAction.actionProperties.Contains(ActionProperties.VSTAR_POWER))
        {
            Sprite vStarBg = null;
            Sprite vStarTitleBar = null;
            if (canUse)
            {
                vStarBg = hasDescripText ? vStarShortDmgBG : vStarDmgBG;
                vStarTitleBar = hasDescripText ? vStarEntryHeaderShort : vStarEntryHeader;
                abilityTagSprite = abilityTagOn;
            }
            else
            {
                vStarBg = hasDescripText ? vStarShortDmgBGEmpty : vStarDmgBGEmpty;
                vStarTitleBar = transparentImg;
            }

            return new ActionEntryInfo(Color.white, vStarTitleBar,
                canUse ? vStarTextColor : cantUseVStarTextColor, vStarBg, abilityTagSprite);
        }
        else if (canUse)
        {
            abilitySprite = titlebarHeadersShort[(int)highestType];
            abilityTagSprite = abilityTagOn;
        }
        else if (isPassive)
        {
            abilitySprite = abilityHeader;
            abilityTagSprite = abilityTagOn;
            abilityColor = attackEntryColors[(int)highestType];
        }
        else
        {
            abilitySprite = transparentImg;
            textColor = cantUseTextColor;
        }

        return new ActionEntryInfo(abilityColor, abilitySprite, textColor, shortDamageBG, abilityTagSprite);
    }

    /// <summary>
    /// Unusable retreat rows use the Colorless sprite and the can't-use colors, whatever the energy
    /// types are.
    /// </summary>
    public ActionEntryInfo GetAssetForRetreatEntry(bool canUse, HashSet<EnergyType> eTypes)
    {
        EnergyType highestType = EnergyType.Colorless;
        if (eTypes != null)
        {
            if (eTypes.Count > 0)
            {
                highestType = eTypes.First();
            }
        }

        return new ActionEntryInfo(canUse ? attackEntryColors[(int)highestType] : cantUseColor, canUse ? retreatEntrySprites[(int)highestType] : retreatEntrySprites[(int)EnergyType.Colorless],
            canUse ? attackTextColors[(int)highestType] : cantUseTextColor, shortDamageBG, transparentImg);
    }
}

/*
 * A Unity debug screen that loads one card's art and condensed frame from a set code, card number
 * and version read from UI controls. GetCards copies the inputs into fields, unloads the previous
 * card, then starts the thumbnail and full-art bundle loads and builds the small frame from the
 * card database row. When the full-art bundle finishes, a coroutine pulls its card texture and
 * puts it on the condensed mesh, the tool mesh and the small card's art renderer. TryGetNextCard
 * only advances the number field, so a separate GetCards call is needed to show that card.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections.Generic;
using LANNOLIX.Localization;
using LANNOLIX.Extensions;
using TMPro;
using static CondensedCardConfig.BackgroundDefinition;
using static CondensedCardConfig.Utils;

public class CardViewerDebugScene : MonoBehaviour
{
        [SerializeField]
        private Inner3dController _smallCard;

        [SerializeField]
        private MeshRenderer _toolMesh;

        [SerializeField]
        CardBasicGraphicLoader _bigCard;

        [SerializeField]
        ThumbnailAssetBundleLoader _thumbCard;

        [SerializeField]
        MeshRenderer _condensedRawImage;

        [SerializeField]
        InputField _cardSetInput;

        [SerializeField]
        InputField _cardNumberInput;

        [SerializeField]
        Dropdown _cardVerDropdown;

        [SerializeField]
        TextMeshProUGUI _materialText;

        [SerializeField]
        TextMeshProUGUI _mainBundlelText;

        /// <summary>
        /// Passed straight through to SetupCondensedFrameElements when a small frame is built.
        /// </summary>
        [SerializeField]
        bool _showAbilityTag;

        /// <summary>
        /// Starting values written into the inputs at Start and used until the fields are edited.
        /// </summary>
        string _cardSet = "swsh9";
        int _cardNumber = 1;
        string _loc = "en";
        /// <summary>
        /// An empty version, like "std", adds no suffix to the bundle name or the database key in
        /// loadCards.
        /// </summary>
        string _cardVer = "";

        // Start is called before the first frame update
        void Start()
        {
            if (_cardSetInput)
            {
                _cardSetInput.text = _cardSet;
            }

            if (_cardNumberInput)
            {
                _cardNumberInput.text = _cardNumber.ToString();
            }

            // Without a localization manager, _loc keeps "en"; lowercasing matches the lowercased
            // bundle names.
            if (LocalizationManager.Instance)
            {
                _loc = LocalizationManager.Instance.GetSubstitutionLanguage("cards").ToLower();
            }

        }

        /// <summary>
        /// Runs before every load or increment so the fields reflect what is on screen, not the
        /// values from the last call.
        /// </summary>
        void updateInputValues()
        {
            if (_cardSetInput)
            {
                _cardSet = _cardSetInput.text;
            }

            if (_cardNumberInput)
            {
                try
                {
                    // Empty text, letters or a number out of int range all throw, and the catch
                    // resets the value to 1 and writes "1" back so the field shows what will load.
                    _cardNumber = Int32.Parse(_cardNumberInput.text);
                }
                catch (System.Exception)
                {
                    _cardNumber = 1;
                    _cardNumberInput.text = _cardNumber.ToString();
                }
            }

            if (_cardVerDropdown)
            {
                // Uses the label text of the selected entry, so the labels themselves must be
                // version codes such as "ph" or "std".
                _cardVer = _cardVerDropdown.options[_cardVerDropdown.value].text;
            }
        }

        public void TryGetNextCard()
        {
            // Reading the field first means an edited number is the one incremented: a field
            // holding "7" becomes 8.
            updateInputValues();
            _cardNumber++;
            if (_cardNumberInput)
            {
                _cardNumberInput.text = _cardNumber.ToString();
            }
        }

        public void GetCards()
        {
            updateInputValues();
            loadCards(_cardSet, _cardNumber, _loc, _cardVer);
        }

        /// <summary>
        /// Builds the bundle name as set_loc_number with the number padded to three digits, all
        /// lowercase. Example: "swsh9", "en", 5 gives "swsh9_en_005" and the database key
        /// "swsh9_5"; version "a" gives "swsh9_en_005_a" and "swsh9_5_a".
        /// </summary>
        void loadCards(string cardSet, int cardID, string loc, string cardVer)
        {
            // The unload runs even when set or locale is empty, so an empty set just clears the
            // display.
            unloadCards();
            if (!string.IsNullOrEmpty(cardSet) && !string.IsNullOrEmpty(loc))
            {
                //Note to test, change _loc to "pt"

                string bundleToLoad = String.Format("{0}_{1}_{2:000}", cardSet, loc, cardID).ToLower();
                string dataRowKey = (cardSet + "_" + cardID.ToString()).ToLower();
                bool isFastPass = false;
                if (!String.IsNullOrEmpty(cardVer))
                {
                    // "ph" marks a fast-pass load and adds no suffix; any version other than "ph"
                    // or "std" is appended to both names.
                    isFastPass = (cardVer == "ph");
                    if (!isFastPass && cardVer != "std")
                    {
                        bundleToLoad = bundleToLoad + "_" + cardVer;
                        dataRowKey = dataRowKey + "_" + cardVer;
                    }
                }

                // The thumbnail bundle is the main bundle name plus "_t", e.g. "swsh9_en_005_t".
                string thumbToLoad = bundleToLoad + "_t";

                if (_thumbCard)
                {
                    _thumbCard.StartLoad(thumbToLoad);
                }
                if (_bigCard)
                {
                    // On success the loader calls onBigCardLoadComplete with the bundle name; on
                    // failure onLoadFail shows the error in the bundle label.
                    _bigCard.StartLoad(bundleToLoad, isFastPass,
                                        new AssetBundleGraphicLoader.OnLoadCompleteDel(onBigCardLoadComplete),
                                        new Action<string>(onLoadFail));
                }

                // The frame comes from the database row and does not wait for the bundle loads.
                loadSmallCardFrame(dataRowKey);
            }
        }

        private void onLoadFail(string error)
        {
            updateText("Error loading " + error);
        }

        /// <summary>
        /// The card texture is the asset named after the bundle plus "_c", e.g. "swsh9_en_005_c".
        /// After the async load it is assigned to each of the three renderers that is present.
        /// </summary>
        System.Collections.IEnumerator onBigCardLoadComplete(string bundleLoaded)
        {
            updateText(bundleLoaded);
            string cardTextureName = String.Format("{0}_c", bundleLoaded);
            LANNOLIX.AssetBundleSystem.AssetBundleManager.AssetRequest<Texture> cardTexture = new LANNOLIX.AssetBundleSystem.AssetBundleManager.AssetRequest<Texture>
            {
                bundleName = bundleLoaded,
                assetName = cardTextureName
            };
            yield return LANNOLIX.AssetBundleSystem.AssetBundleManager.instance.LoadAssetFromAssetBundleAsync(cardTexture);
            if (_condensedRawImage)
            {
                _condensedRawImage.material.mainTexture = cardTexture.asset;
            }
            if (_toolMesh)
            {
                _toolMesh.material.mainTexture = cardTexture.asset;
            }
            if (_smallCard)
            {
                MeshRenderer smallArt = _smallCard.GetActiveCondensedArtRenderer();
                if(smallArt)
                {
                    smallArt.material.mainTexture = cardTexture.asset;
                }
            }

            yield return null;
        }

        void updateText(string bundleLoaded)
        {
            if (_mainBundlelText)
            {
                if (!string.IsNullOrEmpty(bundleLoaded))
                {
                    _mainBundlelText.text = bundleLoaded;
                }
                else
                {
                    _mainBundlelText.text = "None";
                }
            }
            // The material name is only refreshed when the big card loader already has a front
            // material.
            if (_materialText && _bigCard && _bigCard.CardFrontMaterial)
            {
                _materialText.text = _bigCard.CardFrontMaterial.name;
            }
        }


        void loadSmallCardFrame(string key)
        {
            // Needs both the small card and the tool mesh, since either may be shown or hidden; a
            // key not found in the database leaves visibility as it was.
            if (_smallCard && _toolMesh && !string.IsNullOrEmpty(key))
            {
                CardDatabase.DataAccess.CardDataRow lookup = ManagerSingleton<CardDatabaseManager>.instance.TryGetCardFromDatabase(key);
                if (lookup != null)
                {
                    // Later checks overwrite earlier ones, so the last matching flag wins:
                    // TAG_TERA beats VMAX, VSTAR, TAG_LEGEND, V_MAX, V, TAG_RESTRICTED, V_UNION,
                    // BASIC, STAGE2 and STAGE1 in that order. Example: STAGE1 and V together give
                    // V; TAG_RESTRICTED resets to NONE unless a later flag matches.
                    CardStage rawStage = CardStage.NONE;
                    // The stage column is read as format flags so the same flag names can test it.
                    CardDatabase.DataAccess.FormatFlags stageFormatFlags = (CardDatabase.DataAccess.FormatFlags)lookup.CardStage;
                    if (stageFormatFlags.HasFlag(CardDatabase.DataAccess.FormatFlags.STAGE1))
                    {
                        rawStage = CardStage.STAGE1;
                    }
                    if (stageFormatFlags.HasFlag(CardDatabase.DataAccess.FormatFlags.STAGE2))
                    {
                        rawStage = CardStage.STAGE2;
                    }
                    if (stageFormatFlags.HasFlag(CardDatabase.DataAccess.FormatFlags.BASIC))
                    {
                        rawStage = CardStage.BASIC;
                    }
                    if (stageFormatFlags.HasFlag(CardDatabase.DataAccess.FormatFlags.V_UNION))
                    {
                        rawStage = CardStage.VUNION;
                    }

                    if (stageFormatFlags.HasFlag(CardDatabase.DataAccess.FormatFlags.TAG_RESTRICTED))
                    {
                        rawStage = CardStage.NONE;
                    }

                    if (stageFormatFlags.HasFlag(CardDatabase.DataAccess.FormatFlags.V))
                    {
                        rawStage = CardStage.V;
                    }

                    if (stageFormatFlags.HasFlag(CardDatabase.DataAccess.FormatFlags.V_MAX))
                    {
                        rawStage = CardStage.VMAX;
                    }

                    if (stageFormatFlags.HasFlag(CardDatabase.DataAccess.FormatFlags.TAG_LEGEND))
                    {
                        rawStage = CardStage.LEGEND;
                    }

                    if (stageFormatFlags.HasFlag(CardDatabase.DataAccess.FormatFlags.VSTAR))
                    {
                        rawStage = CardStage.VSTAR;
                    }

                    if (stageFormatFlags.HasFlag(CardDatabase.DataAccess.FormatFlags.VMAX))
                    {
                        rawStage = CardStage.VMAX; //Specifically TAG. VMAX condensed frame has VMAX at bottom
                    }

                    if (stageFormatFlags.HasFlag(CardDatabase.DataAccess.FormatFlags.TAG_TERA))
                    {
                        rawStage = CardStage.TERA;
                    }

                    string rawType = lookup.CardTyping;
                    CardDatabase.DataAccess.FormatFlags rawFormatFlags = lookup.CardFormat;

                    // Energy defaults to COLORLESS when the typing text is empty. The format stays
                    // NONE unless the card is Daldedor, or a Trainer flagged STADIUM or ITEM, with
                    // STADIUM checked first.
                    CardCategory cardCategory = lookup.GetCardCategory();

                    EnergyType energyType = EnergyType.COLORLESS;
                    CardFormat cardFormat = CardFormat.NONE;
                    List<CardProperty> properties = new List<CardProperty>();

                    if (!string.IsNullOrEmpty(rawType))
                    {
                        energyType = rawType.ToEnergyType();
                    }

                    if (cardCategory == CardCategory.Daldedor)
                    {
                        cardFormat = CardFormat.DALDEDOR;
                    }
                    else if (cardCategory == CardCategory.Trainer)
                    {
                        if (rawFormatFlags.HasFlag(CardDatabase.DataAccess.FormatFlags.STADIUM))
                        {
                            cardFormat = CardFormat.STADIUM;
                        }
                        else if (rawFormatFlags.HasFlag(CardDatabase.DataAccess.FormatFlags.ITEM))
                        {
                            cardFormat = CardFormat.ITEM;
                        }
                    }

                    // Each matching format flag appends one property, in check order; this list
                    // drives the full-art choice and the atlas sprite name.
                    if (rawFormatFlags.HasFlag(CardDatabase.DataAccess.FormatFlags.EX))
                    {
                        properties.Add(CardProperty.EX);
                    }

                    if (rawFormatFlags.HasFlag(CardDatabase.DataAccess.FormatFlags.V_UNION))
                    {
                        properties.Add(CardProperty.VUNION);
                    }

                    if (rawFormatFlags.HasFlag(CardDatabase.DataAccess.FormatFlags.TAG_RESTRICTED))
                    {
                        properties.Add(CardProperty.TAG_RESTRICTED);
                    }

                    if (rawFormatFlags.HasFlag(CardDatabase.DataAccess.FormatFlags.V))
                    {
                        properties.Add(CardProperty.V);
                    }

                    if (rawFormatFlags.HasFlag(CardDatabase.DataAccess.FormatFlags.V_MAX))
                    {
                        properties.Add(CardProperty.VMAX);
                    }

                    if (rawFormatFlags.HasFlag(CardDatabase.DataAccess.FormatFlags.VSTAR))
                    {
                        properties.Add(CardProperty.VSTAR);
                    }

                    if (rawFormatFlags.HasFlag(CardDatabase.DataAccess.FormatFlags.V_UNION))
                    {
                        properties.Add(CardProperty.VUNION);
                    }

                    if (rawFormatFlags.HasFlag(CardDatabase.DataAccess.FormatFlags.TAG_LEGEND))
                    {
                        properties.Add(CardProperty.TAG_LEGEND);
                    }

                    if (rawFormatFlags.HasFlag(CardDatabase.DataAccess.FormatFlags.V_BATTLE))
                    {
                        properties.Add(CardProperty.V_BATTLE);
                    }

                    if (rawFormatFlags.HasFlag(CardDatabase.DataAccess.FormatFlags.ACE_SPEC))
                    {
                        properties.Add(CardProperty.TAG_ACE_SPEC);
                    }
                    if (rawFormatFlags.HasFlag(CardDatabase.DataAccess.FormatFlags.TAG_TERA))
                    {
                        properties.Add(CardProperty.TAG_TERA);
                        //Treat Tera cards without a stage as Tera stage to get correct wraparounds assets.
                        if (rawStage == CardStage.NONE)
                        {
                            rawStage = CardStage.TERA;
                        }
                    }

                    if (rawFormatFlags.HasFlag(CardDatabase.DataAccess.FormatFlags.PRISM_STAR))
                    {
                        properties.Add(CardProperty.PRISM_STAR);
                    }

                    if (rawFormatFlags.HasFlag(CardDatabase.DataAccess.FormatFlags.BREAK))
                    {
                        properties.Add(CardProperty.BREAK);
                    }

                    if (rawFormatFlags.HasFlag(CardDatabase.DataAccess.FormatFlags.V_STAR))
                    {
                        properties.Add(CardProperty.VSTAR);
                    }


                    // A card counts as full art when any of its properties is in the config's
                    // full-art set, which selects both the atlas and the sprite name.
                    bool fullArt = properties.Any(prop => CondensedCardConfig.FullArtProperties.Contains(prop));
                    string atlasName = CondensedCardConfig.BackgroundDefinition.GetBackgroundAtlasName(fullArt);
                    string atlasSpriteName = CondensedCardConfig.BackgroundDefinition.GetAtlasedSpriteName(fullArt, properties, energyType, cardFormat);

                    // A frame is spawned only when the config yields both an atlas and a sprite
                    // name; the tool mesh is hidden so only one display shows.
                    if (atlasName.IsNotNullOrEmpty() && atlasSpriteName.IsNotNullOrEmpty())
                    {
                        //SPAWN SMALL CARD
                        _toolMesh.gameObject.SetActive(false);
                        // The series name comes from the _cardSet field, not from the key passed
                        // in; cardFormat is passed for two parameters.
                        _smallCard.SetupCondensedFrameElements(cardFormat, properties, energyType, rawStage, _showAbilityTag, ExtractSeriesNameFromCardIDOrSet(_cardSet), cardFormat);
                        _smallCard.gameObject.SetActive(true);
                    }
                    else
                    {
                        //SHOW TOOL IF IT'S AN ITEM...
                        if (cardFormat == CardFormat.ITEM)
                        {
                            // Items without a frame sprite fall back to the tool mesh, which gets
                            // the full-art texture when the big card loads.
                            _smallCard.gameObject.SetActive(false);
                            _toolMesh.gameObject.SetActive(true);
                        }
                        else //AND REMOVE ALL CARD DISPLAYS OTHERWISE
                        {
                            _smallCard.gameObject.SetActive(false);
                            _toolMesh.gameObject.SetActive(false);
                        }
                    }
                }
            }            
        }

        /// <summary>
        /// Releases both bundles, clears the condensed image and small card art textures, and
        /// despawns the frame elements before the next card is set up.
        /// </summary>
        void unloadCards()
        {
            if (_thumbCard)
            {
                _thumbCard.UnloadBundle();
            }
            if (_bigCard)
            {
                _bigCard.UnloadBundle();
            }
            if (_condensedRawImage)
            {
                _condensedRawImage.material.mainTexture = null;
            }
            if (_smallCard)
            {
                _smallCard.DespawnCondensedFrameElements();
                if (_smallCard.GetActiveCondensedArtRenderer())
                {
                    _smallCard.GetActiveCondensedArtRenderer().material.mainTexture = null;
                }
            }
        }

        public void ExitToMainMenu()
        {
            // Unloads the scene this object belongs to asynchronously; nothing else is loaded
            // here.
            SceneManager.UnloadSceneAsync(this.gameObject.scene);
        }
}

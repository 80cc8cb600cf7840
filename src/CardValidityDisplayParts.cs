/*
 * Shows whether a card is legal in the Standard and Expanded formats by switching a valid and an
 * invalid object for each format; unassigned objects are skipped.
 */
using CardDatabase.DataAccess;
using Rainier.Deck.DeckValidation;
using SharedSDKUtils;
using UnityEngine;

public class CardValidityDisplayParts : MonoBehaviour
{
    [SerializeField] private GameObject standardValid = null;
    [SerializeField] private GameObject standardInvalid = null;
    [SerializeField] private GameObject expandedValid = null;
    [SerializeField] private GameObject expandedInvalid = null;

    public void Setup(CardDataRow archetypeCard)
    {
        // The format names are passed as lowercased enum names. Each pair is set oppositely, so
        // only one object of an assigned pair is active.
        var expandedValidBool = DeckValidationUtils.IsCardValidForFormat(DeckFormat.Expanded.ToString().ToLower(), archetypeCard);
        var standardValidBool = DeckValidationUtils.IsCardValidForFormat(DeckFormat.Standard.ToString().ToLower(), archetypeCard);

        if (standardInvalid)
        {
            standardInvalid.SetActive(!standardValidBool);
        }

        if (standardValid)
        {
            standardValid.SetActive(standardValidBool);
        }

        if (expandedInvalid)
        {
            expandedInvalid.SetActive(!expandedValidBool);
        }

        if (expandedValid)
        {
            expandedValid.SetActive(expandedValidBool);
        }
    }

}

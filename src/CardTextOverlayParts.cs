/*
 * Fills a card overlay with text from a card data row, shown either as a one-line name or as a
 * detailed rich-text block built from the card's stats and actions. Setup stores the row and
 * renders the mode chosen by showDetailedText. SetDetailedText switches which of the two text
 * objects is active and renders for that mode. The detailed block is built once per row and then
 * kept, tracked by a flag that Setup and Clear reset.
 */
using System.Text;

using UnityEngine;

using CardDatabase.DataAccess;

using TMPro;

using System.Linq;

using MatchLogic;

using LANNOLIX.Localization;

public class CardTextOverlayParts : MonoBehaviour
{
#pragma warning disable 0649
	[SerializeField] TextMeshPro cardNameText;
	[SerializeField] TextMeshPro cardInfoText;
#pragma warning restore 0649
	[SerializeField] bool showDetailedText = false;

	CardDataRow dataRow = null;
	/// <summary>
	/// Set once the detailed block is built, so later switches back to detailed mode skip
	/// rebuilding it; reset whenever the row changes or is cleared.
	/// </summary>
	bool detailedTextCreated = false;

	public void Setup( CardDataRow dbCard )
	{
		if ( dbCard != null )
		{
			detailedTextCreated = false;

			dataRow = dbCard;

			SetDetailedText( showDetailedText );
		}
		else
		{
			Clear();
		}
	}

	public void SetDetailedText( bool detailed )
	{
		cardInfoText.gameObject.SetActive( detailed );
		cardNameText.gameObject.SetActive( !detailed );

		GenerateCardText( detailed );
	}

	void GenerateCardText( bool createDetailedText )
	{
		if ( dataRow != null )
		{
			string cardNameString = dataRow.LocalizedRichTextCardName;

			if ( createDetailedText )
			{
				if ( detailedTextCreated )
				{
					return;
				}

				StringBuilder sb = new StringBuilder();

				string text = cardNameString;

				sb.Append( text ?? "" );

				CardCategory cc = dataRow.GetCardCategory();
				if ( cc == CardCategory.Daldedor )
				{
					sb.Append( string.Format( " {0}HP [{1}]", dataRow.HP, dataRow.CardTyping.GetEnergyIconRichText() ) );

					// Walks action indices upward from 0 until GetActionID throws, so the
					// exception marks the end of the action list; e.g. a card with two actions
					// appends entries for indices 0 and 1 and stops at 2.
					for ( int aID = 0; ; ++aID )
					{
						int actionID;
						try
						{
							actionID = dataRow.GetActionID( aID );
						} catch
						{
							break;
						}

						CardActionDataRow action = ManagerSingleton<CardDatabaseManager>.instance.TryGetActionFromDatabase( actionID );
						sb.Append( "\n\n[" + action.Cost.GetEnergyIconRichTextMultiple() + "] " + action.Name + " " + action.Damage + "\n" + action.Text );
					}

					// The weakness, resistance and retreat line is added only when a localization
					// manager exists, because its labels are localized strings.
					if ( LocalizationManager.Instance )
					{
						string weakString = "[]";
						// A zero or negative amount leaves an empty bracket pair; e.g. weakness
						// amount 2 gives the type icon in brackets followed by "x2".
						if ( dataRow.WeaknessAmount > 0 )
						{
							weakString = string.Format( "[{0}]x{1}", dataRow.WeaknessType.GetEnergyIconRichText(), dataRow.WeaknessAmount );
						}
						sb.Append( "\n\n" + LocalizationManager.Instance.GetString( "ui_filters_daldedor_weakness" ) + ": " + weakString );

						string resistString = "[]";
						if ( dataRow.ResistanceAmount > 0 )
						{
							resistString = string.Format( "[{0}]-{1}", dataRow.ResistanceType.GetEnergyIconRichText(), dataRow.ResistanceAmount );
						}
						sb.Append( ", " + LocalizationManager.Instance.GetString( "ui_filters_daldedor_resistance" ) + ": " + resistString );

						string retreatString = "";
						if ( dataRow.RetreatCost > 0 )
						{
							// One 'C' per retreat point is turned into icons; e.g. retreat cost 3
							// becomes "CCC" before conversion.
							retreatString = new string( 'C', dataRow.RetreatCost );
							retreatString = retreatString.GetEnergyIconRichTextMultiple();
						}
						sb.Append( ", " + LocalizationManager.Instance.GetString( "global_retreat" ) + ": [" + retreatString + "]" );
					}
				}
				else
				{
					if ( cc == CardCategory.Trainer && LocalizationManager.Instance )
					{
						string trainerString = dataRow.GetTrainerTypeLocID();
						if ( !string.IsNullOrEmpty( trainerString ) )
						{
							sb.Append( " [" + LocalizationManager.Instance.GetString( trainerString ) + "]" );
						}
					}

					// A non-Daldedor card without an action throws in GetActionID, and then only
					// the name and trainer type are shown.
					try
					{
						int actionID = dataRow.GetActionID( 0 );
						CardActionDataRow action = ManagerSingleton<CardDatabaseManager>.instance.TryGetActionFromDatabase( actionID );
						sb.Append( "\n\n" + action.Text );
					}
					catch
					{ }
				}

				cardInfoText.SetText( sb );

				detailedTextCreated = true;
			}
			else
			{
				// Name mode sets the text on every call and does not use the detailed-text flag.
				cardNameText.SetText( cardNameString ?? "", true );
			}
		}
		else
		{
			Clear();
		}
	}

	/// <summary>
	/// cardNameText is used here without a presence check, while cardInfoText may be absent.
	/// </summary>
	public void Clear()
	{
		cardNameText.SetText( "", true );
		cardNameText.gameObject.SetActive( false );

		if ( cardInfoText )
		{
			cardInfoText.SetText( "", true );
			cardInfoText.gameObject.SetActive( false );
		}

		detailedTextCreated = false;

		dataRow = null;
	}
}

/*
 * Card list asset that builds ids from a set, a locale and an inclusive number range, and needs no
 * preparation step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace LANNOLIX.Tests.Perf
{

    [CreateAssetMenu(fileName = "CardListSetAndRange", menuName = "SES/Perf Test/Card Lists/Set and Range", order = 0)]
    public class CardListSetAndRange : CardListBase
    {
        [SerializeField]
        private string _set;

        [SerializeField]
        private string _locale;

        [SerializeField]
        private int _firstCard = 1;
        [SerializeField]
        private int _lastCard = 120;

        public override IEnumerator InitializeList()
        {
            yield break;
        }

        public override List<string> ListOfCards()
        {
            var cardIds = new List<string>();

            for (int i = _firstCard; i <= _lastCard; i++)
            {
                // Numbers are padded to three digits, e.g. set S, locale L and i 7 give "S_L_007";
                // the list is empty when _firstCard exceeds _lastCard.
                cardIds.Add($"{_set}_{_locale}_{i.ToString("D3")}");
            }

            return cardIds;
        }
    }
}

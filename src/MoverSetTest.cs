/*
 * Assigns card movers to cards in rotating patterns, one assignment per frame, using the movers
 * found under this object when none are set.
 */
using System.Collections;
using System.Collections.Generic;
using LANNOLIX.SceneManagement;
using UnityEngine;

public class MoverSetTest : MonoBehaviour
{
    [SerializeField]
    private int _framesBetweenCardMove = 1;

    [SerializeField]
    private CardMover[] _movers;

    private void Start()
    {
        if (_movers == null || _movers.Length == 0)
        {
            _movers = gameObject.GetComponentsInChildren<CardMover>();
        }
    }

    public IEnumerator MoveCards(List<Card3D> cards)
    {
        WaitForSeconds wait = new WaitForSeconds(3.33f);

        for (int i = 0; i < _movers.Length; ++i)
        {
            int moverIndex = i;
            foreach (var card in cards)
            {
                // Each pass shifts the starting mover. With 3 movers and 2 cards, the passes
                // assign 1,2 then 2,0 then 0,1. With no movers, the outer loop does not run.
                moverIndex++;
                moverIndex %= _movers.Length;
                card.positioner.SetMover(_movers[moverIndex]);
                yield return null;
            }
        }

        yield return wait;
    }
}

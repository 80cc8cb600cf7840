/*
 * Lays out a batch of cards on a grid centred at the local origin and picks one uniform scale for
 * the batch. A card's index is split into column and row, filling rows left to right from the top.
 * Each row is centred on its own width, so a short last row sits in the middle, and the rows are
 * centred vertically. Cell pitch is the card size times the grid scale plus the shared spacing
 * from the match paths.
 */
using UnityEngine;

public static class CardGridHelper
{
    public static float Spacing
    {
        get { return MatchManager.instance.paths.revealGridSpacing; }
    }

    public static Vector3 GetOffsetForCard(int numCards, int cardIndex, bool isLandscape)
    {
        // Example: 7 cards in landscape give 4 columns and 2 rows, so card 5 sits at column 1 of
        // row 1.
        var maxNumColumns = GetMaxNumColumnsForTotalCount(numCards, isLandscape);
        var maxNumRows = GetMaxNumRowsForTotalCount(numCards, isLandscape);

        var cardIndexX = cardIndex % maxNumColumns;
        var cardIndexY = cardIndex / maxNumColumns;

        // Only the last row can be short; in the 7-card case it holds 7 % 4 = 3 cards, which gives
        // card 5 x = -d + d = 0 and y = 0.5d - d = -0.5d for cell pitch d.
        var numColumnsInRow = GetNumColumnsInRow(cardIndexY, numCards, maxNumColumns, maxNumRows);

        var x = GetXPos(numCards, numColumnsInRow, cardIndexX, isLandscape);
        var y = GetYPos(numCards, maxNumRows, cardIndexY, isLandscape);
        // z position currently handled by card positioner when z sorting values are given
        return new Vector3(x, y, 0);
    }

    /// <summary>
    /// numCards must be at least 1, because the result is used as a divisor. Portrait uses 2
    /// columns up to 4 cards and 3 beyond, which matches the 2x2 and 3x3 scale choices.
    /// </summary>
    private static int GetMaxNumColumnsForTotalCount(int numCards, bool isLandscape)
    {
        if (isLandscape)
        {
            if (numCards < 5)
            {
                return numCards;
            }
            else if (numCards == 5 || numCards == 6)
            {
                return 3;
            }
            else
            {
                return 4;
            }
        }
        else
        {
            return numCards > 4 ? 3 : 2;
        }
    }

    private static int GetMaxNumRowsForTotalCount(int numCards, bool isLandscape)
    {
        var maxNumColumns = GetMaxNumColumnsForTotalCount(numCards, isLandscape);
        // Ceiling division: 5 cards over 3 columns gives (4 / 3) + 1 = 2 rows.
        return ((numCards - 1) / maxNumColumns) + 1;
    }

    private static float GetXPos(int numCards, int numColumnsInRow, int cardIndexX, bool isHeightConstrained)
    {
        float deltaX = GetUniformGridScale(numCards, isHeightConstrained) * CardGridHelper.cardWidth + Spacing;
        return -deltaX * ((numColumnsInRow - 1) / 2.0f) + deltaX * cardIndexX;
    }

    private static float GetYPos(int numCards, int numRows, int cardIndexY, bool isHeightConstrained)
    {
        float deltaY = GetUniformGridScale(numCards, isHeightConstrained) * CardGridHelper.cardHeight + Spacing;
        return deltaY * ((numRows - 1) / 2.0f) - deltaY * cardIndexY;
    }

    private static int GetNumColumnsInRow(int rowIndex, int numCards, int maxNumColumns, int maxNumRows)
    {
        if (numCards % maxNumColumns == 0)
        {
            return maxNumColumns;
        }
        else if (rowIndex == maxNumRows - 1)
        {
            return numCards % maxNumColumns;
        }
        else
        {
            return maxNumColumns;
        }
    }

    public static float GetUniformGridScale(int numCards, bool isLandscape)
    {
        // One card, or more cards than the reveal grid limit, keeps the natural card size.
        if (numCards == 1 || numCards > CardRevealMover.CardGridUpperLimit)
        {
            return 1f;
        }
        var cardFitScale = 0f;
        var numColumns = GetMaxNumColumnsForTotalCount(numCards, isLandscape);
        var numRows = GetMaxNumRowsForTotalCount(numCards, isLandscape);

        if (isLandscape)
        {
            if (numRows == 1)
            {
                cardFitScale = MatchManager.instance.paths.singleRowGridScale_LS;
            }
            else
            {
                cardFitScale = MatchManager.instance.paths.doubleRowGridScale_LS;
            }
        }
        else
        {
            if (numColumns == 2)
            {
                cardFitScale = MatchManager.instance.paths.twoByTwoGridScale;
            }
            else
            {
                cardFitScale = MatchManager.instance.paths.threeByThreeGridScale;
            }
        }
        
        return cardFitScale;
    }

    public static float cardWidth = 6.3f;
    public static float cardHeight = 8.8f;
}

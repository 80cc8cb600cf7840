// The game's own UI: sizes a grid's cells so that a given number of columns fills its width.
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sets the sibling GridLayoutGroup's cell size so the chosen column count, plus spacing, fills
/// this rect's width, recalculating when the count is set or the rect resizes.
/// </summary>
[RequireComponent(typeof(GridLayoutGroup))]
public class DynamicFixedColumnGridLayout : MonoBehaviour
{
    [SerializeField] private bool keepCellAspect = true;

    private int columnCount = 1;

    public void SetColumnCount(int count)
    {
        columnCount = Mathf.Max(1, count);
        Refresh();
    }

    private void OnRectTransformDimensionsChange()
    {
        Refresh();
    }

    private void Refresh()
    {
        GridLayoutGroup grid = GetComponent<GridLayoutGroup>();
        float width = ((RectTransform)transform).rect.width;
        // A zero width before layout would give zero-sized cells, so nothing changes then.
        if (!grid || width <= 0) return;

        Vector2 cell = grid.cellSize;
        // For example, width 500, spacing 10 and 3 columns give (500 - 20) / 3 = 160.
        float cellWidth = (width - grid.spacing.x * (columnCount - 1)) / columnCount;
        // Keeps the old aspect ratio, so a 100x150 cell becomes 160x240.
        float cellHeight = keepCellAspect && cell.x > 0 ? cell.y * cellWidth / cell.x : cell.y;
        grid.cellSize = new Vector2(cellWidth, cellHeight);
    }
}

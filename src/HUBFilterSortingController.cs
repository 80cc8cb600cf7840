using CardDatabase.DataAccess;
using Rainier;
using Rainier.Progression;
using Rainier.UI.Filter;
using UnityEngine;

/// <summary>
/// Group controller for filtering and sorting; adds no behaviour of its own.
/// </summary>
public class HUBFilterSortingController : HUBGroupController
{
}

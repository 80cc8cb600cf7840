/*
 * Hub group controller that adds no members to its base class.
 */
using CardDatabase.DataAccess;
using Rainier;
using UnityEngine;

public class HUBFilterSortingController : HUBGroupController
{
}

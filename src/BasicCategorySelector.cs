/*
 * Binds the generic enum filter group and tab to CardCategory values.
 */
using LANNOLIX.Localization;
using UnityEngine;
using Category = CardCategory;

public class BasicCategorySelector : GenericEnumFilterGroup<Category> { }
public class CardCategoryOption : GenericEnumFilterTab<Category> { }

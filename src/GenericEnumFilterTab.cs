/*
 * Abstract filter tab restricted to enum values, adding nothing to its generic parent.
 */
using System;

using LANNOLIX.Localization;

using UnityEngine.UI;

using int_LocTextBundle = LANNOLIX.Localization.LocTextBundle<int>;

public abstract class GenericEnumFilterTab<TEnum> : GenericFilterTab<TEnum> where TEnum : Enum {

}

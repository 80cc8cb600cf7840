/*
 * A serializable, reorderable map from entry type to option prefab. A duplicate key becomes the
 * next enum value, so 3 becomes 4.
 */
using System;
using LANNOLIX.Collections.Reorderable;

[Serializable]
public class ModalDrawerOptionMap : ReorderableDictionary<ModalDrawerEntryType, ModalDrawerOption, ModalDrawerOptionMap.Kvp>
{
	[Serializable]
	public class Kvp : BKvp
	{
	}

	public override ModalDrawerEntryType GetUniqueKey(ModalDrawerEntryType duplicateKey)
	{
		return (ModalDrawerEntryType)((int)duplicateKey + 1);
	}
}

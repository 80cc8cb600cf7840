/*
 * Exposes a stored query fragment, which subclasses may replace by overriding GetPartialQuery.
 */
using UnityEngine;

public class PartialCardQuery : MonoBehaviour
{
	public string partialQuery;

	public virtual string GetPartialQuery()
	{
		return partialQuery;
	}
}

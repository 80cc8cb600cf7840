/*
 * Non-generic tab base, so fields can hold any tab and query its T.
 */
using System;
using UnityEngine;

public abstract class GenericFilterTabBase : MonoBehaviour
{
    public abstract Type GetReportedType();
}

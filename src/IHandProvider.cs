/*
 * Exposes a single read-only HandController property, so consumers can reach the hand but cannot
 * replace it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;
using RainierClientSDK;

public interface IHandProvider
{
    public HandController Hand { get; }   
}

/*
 * Opened with a PlayerSelection and two callbacks that receive the selection, one for finishing
 * and one for continuing without closing, plus a notification for when time expires.
 */
using System;
using LANNOLIX.Commands;
using MatchLogic;
using RainierClientSDK;
using UnityEngine;
using UnityEngine.UI;

public interface ISelectionRequestHandler
{
    void OpenWithSelectionRequest(PlayerSelection selectionRequest, Action<PlayerSelection> onFinished, Action<PlayerSelection> onContinueWithoutClosing);
    void OnTimeExpired();
}

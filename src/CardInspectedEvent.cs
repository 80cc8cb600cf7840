/*
 * Telemetry event for an inspected card that records its name, id and where it was opened from,
 * then adds a holo flag once the card's mesh shows its front material.
 */
using System;
using LANNOLIX.Telemetry;
using UnityEngine;

public class CardInspectedEvent : TelemetryEvent, IQueuedTelemetryEvent
{
    public enum FromLocation
    {
        BigCardMenu,
        StackCardOverlay,
        AddCardOverlay,
    }
    private MeshRenderer _meshRenderer;
    public CardInspectedEvent(string cardName, string cardId, FromLocation fromLocation, MeshRenderer mesh)
    {
        _meshRenderer = mesh;
        Data["CardName"] = cardName;
        Data["CardId"] = cardId;
        Data["FromLocation"] = Enum.GetName(typeof(FromLocation), fromLocation);
        EventPriorityLevel = Verbosity.Enhanced;
    }

    public override string Name { get { return "CardInspectedEvent"; } }

    public bool ShouldIFireNow()
    {
        // The Unity boolean test also fails for a destroyed renderer; with no renderer or fewer
        // than two materials, false is returned.
        if ((_meshRenderer) && _meshRenderer.materials != null && _meshRenderer.materials.Length > 1)
        {
            if (_meshRenderer.materials[1] == null)
            {
                Data["IsHolo"] = "MissingMaterial";
            }
            else if (_meshRenderer.materials[1].name != "CardFront (Instance)" && _meshRenderer.materials[1].shader && (_meshRenderer.materials[1].shader.name != null))
            {
                // IsHolo is true when the second material's shader name contains "holo" in any
                // case; a material still named "CardFront (Instance)" returns false instead.
                Data["IsHolo"] = !(_meshRenderer.materials[1].shader.name.ToLower().IndexOf("holo") == -1);
            }
            else
            {
                return false;
            }

            return true;
        }

        return false;
    }

    public bool ShouldIStayInQueueAfterFiring()
    {
        return false;
    }
}

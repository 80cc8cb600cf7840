using LANNOLIX.Telemetry;

/// <summary>Sent when a match ends: whether the local player won.</summary>
public class MatchEndEvent : TelemetryEvent
{
    public override string Name { get { return "match-end"; } }

    public MatchEndEvent(bool won)
    {
        Data["result"] = won ? "win" : "loss";
    }
}

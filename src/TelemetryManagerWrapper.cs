using System.Collections;
using System.Collections.Generic;
using LANNOLIX.Telemetry;

/// <summary>
/// The start-up manager that owns telemetry: it waits until its TelemetryComponent has made the
/// TelemetryManager, and keeps values (such as the deck name) that later events attach.
/// </summary>
public class TelemetryManagerWrapper : ManagerSingleton<TelemetryManagerWrapper>
{
    private TelemetryComponent _component;

    public readonly Dictionary<string, object> DataCache = new Dictionary<string, object>();

    public TelemetryManager manager => _component ? _component.manager : null;

    protected override IEnumerator Initialize()
    {
        _component = GetComponent<TelemetryComponent>();
        if (!_component)
        {
            _component = gameObject.AddComponent<TelemetryComponent>();
        }
        while (_component.manager == null)
        {
            yield return null;
        }
    }
}

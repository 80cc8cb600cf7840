/*
 * FX controller for attack effects that returns finished events to the shared "FX" pool.
 */
using PathologicalGames;

public class AttackFXController : FXController
{
	public override void Awake()
	{
		base.Awake();
	}

	/// <summary>
	/// Despawns the event back under the FXManager pool root, then drops it from the tracked list.
	/// </summary>
	public override void RemoveFXEvent(FXEvent evt)
	{
		PoolManager.Pools["FX"].Despawn(evt.transform, ManagerSingleton<FXManager>.instance._FXPool.transform);
		_standardFXEventList.Remove(evt);
	}
}

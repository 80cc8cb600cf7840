/*
 * Runs REST workers with at most maxActiveWorkers in flight. QueueWorker adds a worker to a
 * priority-sorted queue and waits until the worker is at the head and a slot is free. SendWorker
 * then sends the worker, handles its result and clears it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LANNOLIX.Coroutines;
using LANNOLIX.NetworkSystem;

public class RestHandler
{
    public int maxActiveWorkers;
    public List<RestWorkerBase> workersQueue = new List<RestWorkerBase>();
    public List<RestWorkerBase> workersActive = new List<RestWorkerBase>();
    
    public RestHandler(int maxWorkers = 1) {
        this.maxActiveWorkers = maxWorkers;
    }

    public IEnumerator QueueWorker (RestWorkerBase worker) 
	{
		workersQueue.Add(worker);
        worker.SendProgressUpdates();
        workersQueue = workersQueue.OrderByDescending(x => x.priority).ToList();

		// With one slot, a higher-priority worker queued during a send goes next.
		// OrderByDescending is stable, so workers with equal priority keep their arrival order.
		while (this.workersActive.Count >= this.maxActiveWorkers || workersQueue[0] != worker) 
        {
            yield return null;
        }
        workersQueue.RemoveAt(0);

		yield return LANNOLIX.Coroutines.AnywhereCoroutine.Instance.StartCoroutine(SendWorker(worker));
	}

    private IEnumerator SendWorker(RestWorkerBase worker) 
	{
		this.workersActive.Add(worker);
		yield return worker.Send();
		worker.Handle();
		this.workersActive.Remove(worker);
        worker.Clear();
	}

    public void StopAllWorkers () {
        foreach(RestWorkerBase worker in this.workersQueue) {
            worker.Cancel();
        }
        foreach(RestWorkerBase worker in this.workersActive) {
            worker.Cancel();
        }
    }
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs calls queued from any thread on the main loop, in the order they were queued.
/// Init (from the main thread) makes sure the object exists before other threads queue to it.
/// </summary>
public class MainThreadEvents : MonoBehaviour
{
	private static MainThreadEvents _instance;

	private readonly Queue<QueuedEvent> queue = new Queue<QueuedEvent>();

	public static MainThreadEvents Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new GameObject("MainThreadEvents").AddComponent<MainThreadEvents>();
				DontDestroyOnLoad(_instance.gameObject);
			}
			return _instance;
		}
	}

	public static void Init()
	{
		MainThreadEvents instance = Instance;
	}

	public void QueueOnMainThread(QueuedEvent queuedEvent)
	{
		lock (queue)
		{
			queue.Enqueue(queuedEvent);
		}
	}

	void Update()
	{
		// One at a time, so a call that throws leaves the later ones for the next frame.
		while (true)
		{
			QueuedEvent next;
			lock (queue)
			{
				if (queue.Count == 0)
				{
					return;
				}
				next = queue.Dequeue();
			}
			next.Invoke();
		}
	}
}

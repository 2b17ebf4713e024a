using System;

/// <summary>
/// A call waiting in MainThreadEvents' queue.
/// </summary>
public abstract class QueuedEvent
{
	private Action call;

	protected QueuedEvent(Action call)
	{
		this.call = call;
	}

	public void Invoke()
	{
		call();
	}
}

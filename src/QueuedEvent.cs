/// <summary>
/// A call waiting in MainThreadEvents' queue.
/// </summary>
public abstract class QueuedEvent
{
	public abstract void Invoke();
}

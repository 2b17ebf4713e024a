using System;
using System.Collections.Generic;

/// <summary>
/// A queued call that hands a text table (id to text) to its callback, e.g. TextManager.Init.
/// </summary>
public class QueuedDictionaryEvent : QueuedEvent
{
	private Action<Dictionary<int, string>> callback;
	private Dictionary<int, string> data;

	public QueuedDictionaryEvent(Action<Dictionary<int, string>> callback, Dictionary<int, string> data)
	{
		this.callback = callback;
		this.data = data;
	}

	public override void Invoke()
	{
		if (callback != null)
		{
			callback(data);
		}
	}
}

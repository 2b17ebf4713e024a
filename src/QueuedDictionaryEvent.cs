using System;
using System.Collections.Generic;

/// <summary>
/// A queued call that hands a text table (id to text) to its callback, e.g. TextManager.Init.
/// </summary>
public class QueuedDictionaryEvent : QueuedEvent
{
	public QueuedDictionaryEvent(Action<Dictionary<int, string>> callback, Dictionary<int, string> data)
		: base(() => { if (callback != null) callback(data); })
	{
	}
}

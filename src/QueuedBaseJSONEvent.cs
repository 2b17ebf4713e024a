using System;
using System.Collections.Generic;

/// <summary>
/// A queued call that hands a parsed CMS listing to its callback.
/// </summary>
public class QueuedBaseJSONEvent : QueuedEvent
{
	public QueuedBaseJSONEvent(Action<List<BaseJSONObject>> callback, List<BaseJSONObject> data)
		: base(() => { if (callback != null) callback(data); })
	{
	}
}

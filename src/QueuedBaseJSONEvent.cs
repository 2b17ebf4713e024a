using System;
using System.Collections.Generic;

/// <summary>
/// A queued call that hands a parsed CMS listing to its callback.
/// </summary>
public class QueuedBaseJSONEvent : QueuedEvent
{
	private Action<List<BaseJSONObject>> callback;
	private List<BaseJSONObject> data;

	public QueuedBaseJSONEvent(Action<List<BaseJSONObject>> callback, List<BaseJSONObject> data)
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

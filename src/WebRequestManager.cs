/*
 * Runs HTTP GET requests through BestHTTP one at a time, in the order they were asked for. Request
 * queues a URL with its callback and starts processing when idle. ProcessRequests dequeues one
 * entry into m_nextRequest and sends it. OnRequestFinished hands that entry's callback the
 * response text, then starts the next queued entry. All queue state is static, and Request never
 * touches Instance.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Collections;
using BestHTTP;

public class WebRequestManager : MonoBehaviour
{
    /// <summary>
    /// Pairs a URL with the callback that receives its response text.
    /// </summary>
    private class RequestObject
    {
        public string url;
        public Action<string> onCompleteCallback;
    }

    static WebRequestManager _instance;
    /// <summary>
    /// Shared by all callers; only one entry is taken out at a time and held in m_nextRequest until
    /// its response comes back.
    /// </summary>
    static Queue<RequestObject> m_requestQueue = new Queue<RequestObject>();
    static bool m_processingRequest = false;
    static HTTPRequest m_request;
    static RequestObject m_nextRequest;
    /// <summary>
    /// Lazily creates a GameObject holding the component; Awake also assigns _instance, so a copy
    /// placed in a scene becomes the instance.
    /// </summary>
    public static WebRequestManager Instance
    {
        get
        {
            if(_instance == null)
            {
                var obj = new GameObject("WebRequestManager(Singleton)");
                _instance = obj.AddComponent<WebRequestManager>();
            }
            return _instance;
        }
    }

    static void Test()
    {
        string liveresponse = null;
        string stagingresponse = null;
        Request("https://goo.gl/bxjBI7", (result) =>
        {
            Debug.Log("Result: " + result);
        });
        Request("https://staging.cms.example/api/test.json", (result) =>
        {
            stagingresponse = result;
        });
        Request("https://staging.cms.example/api/test.json", (result) =>
        {
            Debug.Log("Request Result: " + result);
        });
        if (liveresponse != stagingresponse)
        {
            Debug.LogError("Live does not match staging: " + stagingresponse);
        }
    }
    void Awake()
    {
        _instance = this;
    }


    //Add a request to the queue
    public static void Request(string url, Action<string> onCompletedCallback)
    {
        // Callbacks run in queue order, because the next request is sent only after the previous
        // one finishes.
        var newRequest = new RequestObject();
        newRequest.url = url;
        newRequest.onCompleteCallback = onCompletedCallback;
        m_requestQueue.Enqueue(newRequest);

        //Start processing
        if(!m_processingRequest)
        {
            ProcessRequests();
        }
    }

    //Process the queue
    public static void ProcessRequests()
    {
        // Marks the manager busy before sending, so a Request arriving during the send only
        // queues.
        m_processingRequest = true;

        if(m_requestQueue.Count > 0)
        {
            // OnRequestFinished answers this stored entry rather than looking the request up,
            // which holds only while a single request is in flight.
            m_nextRequest = m_requestQueue.Dequeue();
			m_request = CreateWebRequest(m_nextRequest.url);
        }
    }

	//callback for web requests made
	private static void OnRequestFinished(HTTPRequest request, HTTPResponse response)
	{
        // Cleared before the callback runs, so a Request made inside the callback starts the next
        // entry itself.
        m_processingRequest = false;
		m_request = null;

        // A mismatch is only logged; the stored entry's callback is still invoked.
        if(m_nextRequest.url != request.Uri.ToString())
        {
            Debug.LogError("OnRequestFinished: Response URL does not match the nextRequest");
        }

		// A failed connection gives no response; the callback then gets null.
		m_nextRequest.onCompleteCallback.Invoke(response != null ? response.DataAsText : null);

        // Chains to the next queued request, unless a Request made by the callback already started
        // it, so exactly one stays in flight.
        if (!m_processingRequest && m_requestQueue.Count > 0)
        {
            ProcessRequests();
        }
        
	}

	static HTTPRequest CreateWebRequest(string url)
	{	
        // BestHTTP calls OnRequestFinished when the request completes, which drives the queue
        // forward.
        var request = new HTTPRequest(new Uri(url), OnRequestFinished);

        if(CMSRequests.HasCredentials)
        {
            request.Credentials = new BestHTTP.Authentication.Credentials(string.Empty, string.Empty);   
        }

        // Sent immediately; the returned request is kept in m_request until it finishes.
        request.Send();
        return request;
	}
}

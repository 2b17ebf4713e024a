/*
 * Fetches content and text entries from a CMS over HTTP and turns each JSON reply into
 * BaseJSONObject lists and id-to-string text tables. The public Get methods hand a URL to
 * WebRequestManager.Request and pass the reply string to a parser. The category parser queues the
 * text table for TextManager.Init and then the list for the caller through MainThreadEvents, while
 * the text parsers call back directly. The OpenReadCompleted handlers parse the same shape from a
 * stream and adjust a shared request count whose setter drives awaitingResponse. CanConnectToCMS
 * offers a blocking reachability probe.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using UnityEngine;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Linq;
using System.Net.Security;
using UnityEngine.Networking;

/// <summary>
/// One content entry as read from the CMS. The file fields come from file2 for Unity bundles and
/// from file otherwise, category is the numeric type cast to AssetCategory, and brushesNeeded is
/// the ref value.
/// </summary>
public class BaseJSONObject
{
    public int id;
    public string title;
    public string image;
    public int fileID;
    public AssetCategory category;
    public string fileSrc;
    public string fileExtension;
    public int brushesNeeded;
    public string fileType;
}

public static class CMSRequests
{
	// BRUSHTIME_CMS_URL points the CMS, content and probe addresses at one server (e.g. the local stand-in).
	public static string baseURL = Environment.GetEnvironmentVariable("BRUSHTIME_CMS_URL") ?? "https://brushtimecms.example";
	/// <summary>
	/// When the environment value is set, all three addresses take it, so the probe then targets
	/// the CMS server itself.
	/// </summary>
	public static string contentURL = Environment.GetEnvironmentVariable("BRUSHTIME_CMS_URL") ?? "https://content-cms.example";
	public static string probeURL = Environment.GetEnvironmentVariable("BRUSHTIME_CMS_URL") ?? "http://www.google.com";
	public const string username = "";
	public const string password = "";
    /// <summary>
    /// Count of outstanding requests; the shown code only assigns it through the Requests property.
    /// </summary>
    private static int _requests = 0;
    private static int Requests
        { get => _requests;
            // Any nonzero value sets awaitingResponse and zero clears it. For example, with one
            // request out, Requests-- takes 1 to 0 and clears the flag; a negative count also
            // counts as waiting.
            set
            {
                if(value == 0)
                {
                    awaitingResponse = false;
                }
                else
                {
                    awaitingResponse = true;
                }
                _requests = value;
            }
        }

    public static bool HasCredentials
        { get => !string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password); }

    /// <summary>
    /// Built once during static initialisation from baseURL and the language code at that moment.
    /// Initialisers run in declaration order, so baseURL above is already set, but later changes to
    /// either value are not picked up.
    /// </summary>
    public static string allURL = baseURL + string.Format("/api/index.php/page?filter_field[]=lang&filter_value[]={0}&page=-1", TextManager.LANG_CODE);
    public static string textURL = baseURL +  string.Format("/api/index.php/page?filter_field[]=lang&filter_value[]={0}&filter_field[]=type&filter_value[]=5&page=-1", TextManager.LANG_CODE);

    /// <summary>
    /// Set by the Requests setter, and set directly by HandleOpenReadCompleted on a failed
    /// download.
    /// </summary>
    public static bool awaitingResponse = false;

    /// <summary>
    /// Asks for AssetCategory.All, so one reply gives the caller every non-text item and gives
    /// TextManager every text item.
    /// </summary>
    public static void GetAllObjects(Action<List<BaseJSONObject>> OnComplete)
    {
        Debug.Log("trying to get objects from " + allURL);
        GetObjectFromJSON(allURL, AssetCategory.All, OnComplete);
    }

    /// <summary>
    /// Binds the category into the request callback so the parser knows which items to keep.
    /// </summary>
    private static void GetObjectFromJSON(string url, AssetCategory category, Action<List<BaseJSONObject>> OnComplete)
    {
         WebRequestManager.Request(url, delegate (string result)
         {
             ParseJSONStringForCategory(result, category, OnComplete);
         });
    }

    /// <summary>
    /// Text items always go into the text table whatever the category, but never into the returned
    /// list. A non-success status is logged and, like an empty reply, calls OnComplete with null.
    /// </summary>
    private static void ParseJSONStringForCategory(string inputString, AssetCategory category, Action<List<BaseJSONObject>> OnComplete)
    { 
         Debug.Log("ParseJSONStringForCategory ");
         if(string.IsNullOrEmpty(inputString))
         {
             Debug.LogError("ParseJSONStringForCategory can't parse an empty string");
             OnComplete(null);
             return;
         } 
         JArray dataArray = null;
         // The reply must be a JSON object with a status field and its entries under data.data;
         // other shapes throw from the casts and indexers.
         JObject jObject = JObject.Parse(inputString);
         string status = (string)jObject["status"];
         if(status != "success")
         {
             string message = (string)jObject["message"];
             Debug.LogErrorFormat("Received {0} message when requesting objects of type {1}", message, "type");
             OnComplete(null);
             return;
         }
         dataArray = (JArray)jObject["data"]["data"];
 
         List<BaseJSONObject> array = new List<BaseJSONObject>(dataArray.Count);
         Dictionary<int, string> textData = new Dictionary<int, string>();
        foreach (JToken item in dataArray)
         {
             // The numeric type field picks each item's category. An item is checked for text
             // first and then, separately, for the requested category.
             AssetCategory assetCategory = (AssetCategory)(int)item["type"];
             if(assetCategory == AssetCategory.Text) //handle text first as we will always need it
             {
                // Text entries store their first title value under their id. Dictionary.Add throws
                // on a repeated id, which aborts the whole parse.
                textData.Add((int)item["id"], TextManager.ReplaceASCIICodesWithUTF((string)item["title"][0]["value"]));
             }
             if (category == AssetCategory.All || assetCategory == category)
             {
                 // Text items are dropped here even when the requested category is Text, so asking
                 // for that category yields an empty list.
                 if((int)item["type"] == (int)AssetCategory.Text)
                    continue;
                 
                 BaseJSONObject jsonObject = new BaseJSONObject();
                 jsonObject.id = (int)item["id"];
                 jsonObject.fileType = (string)item["file"]["type"];
                 jsonObject.title = TextManager.ReplaceASCIICodesWithUTF((string)item["title"][0]["value"]);
                 jsonObject.image = (string)item["image"]["src"];
                 // Unity bundle entries take their id and src from file2, while fileType itself is
                 // still read from file.
                 if(jsonObject.fileType == "unityBundle")
                 {
                     jsonObject.fileID = (int)item["file2"]["id"];
                     jsonObject.fileSrc = (string)item["file2"]["src"];
                 }
                 else
                 {
                     jsonObject.fileID = (int)item["file"]["id"];
                     jsonObject.fileSrc = (string)item["file"]["src"];
                 }
                 jsonObject.category = (AssetCategory)(int)item["type"];
                 jsonObject.brushesNeeded = (int)item["ref"];
                 // The extension comes from the chosen src; for example, a src ending in /cape.png
                 // gives ".png".
                 jsonObject.fileExtension = System.IO.Path.GetExtension(jsonObject.fileSrc);
                 array.Add(jsonObject);
            }
         }
         // The text table is queued ahead of the list, so the two callbacks are posted to the main
         // thread in that order.
         MainThreadEvents.Instance.QueueOnMainThread(new QueuedDictionaryEvent(TextManager.Init, textData));
         MainThreadEvents.Instance.QueueOnMainThread(new QueuedBaseJSONEvent(OnComplete, array));
     }

    /// <summary>
    /// Stream-based variant of the category parser for a WebClient download. On error it clears
    /// awaitingResponse and queues null to both the caller and TextManager.Init, without changing
    /// the request count.
    /// </summary>
    private static void HandleOpenReadCompleted(object sender, OpenReadCompletedEventArgs e, Action<List<BaseJSONObject>> OnComplete, AssetCategory category)
    { 
     
        if(e.Error != null)
        {
            awaitingResponse = false;
            MainThreadEvents.Instance.QueueOnMainThread(new QueuedBaseJSONEvent(OnComplete, null));
            MainThreadEvents.Instance.QueueOnMainThread(new QueuedDictionaryEvent(TextManager.Init, null));
            Debug.LogErrorFormat("Received Error: {0} When receiving response from CMS", e.Error);
            return;
        }
          

        JArray dataArray = null;
        using (var SR = new StreamReader(e.Result))
        {
            JObject jObject = JObject.Parse(SR.ReadToEnd());
            string status = (string)jObject["status"];
            // A non-success status is only logged here; parsing still continues with whatever
            // data.data holds.
            if(status != "success")
            {
                string message = (string)jObject["message"];
                Debug.LogErrorFormat("Received {0} message when requesting objects of type {1}", message, "type");
            }
            dataArray = (JArray)jObject["data"]["data"];
        }

        List<BaseJSONObject> array = new List<BaseJSONObject>(dataArray.Count);
        Dictionary<int, string> textData = new Dictionary<int, string>();
        foreach (JToken item in dataArray)
        {
            AssetCategory assetCategory = (AssetCategory)(int)item["type"];
            if(assetCategory == AssetCategory.Text) //handle text first as we will always need it
            {
                textData.Add((int)item["id"], TextManager.ReplaceASCIICodesWithUTF((string)item["title"][0]["value"]));
            }
            if (category == AssetCategory.All || assetCategory == category)
            {
                if((int)item["type"] == (int)AssetCategory.Text)
                    continue;
                
                BaseJSONObject jsonObject = new BaseJSONObject();
                jsonObject.id = (int)item["id"];
                jsonObject.fileType = (string)item["file"]["type"];
                jsonObject.title = TextManager.ReplaceASCIICodesWithUTF((string)item["title"][0]["value"]);
                jsonObject.image = (string)item["image"]["src"];
                if(jsonObject.fileType == "unityBundle")
                {
                    jsonObject.fileID = (int)item["file2"]["id"];
                    jsonObject.fileSrc = (string)item["file2"]["src"];
                }
                else
                {
                    jsonObject.fileID = (int)item["file"]["id"];
                    jsonObject.fileSrc = (string)item["file"]["src"];
                }
                jsonObject.category = (AssetCategory)(int)item["type"];
                jsonObject.brushesNeeded = (int)item["ref"];
                jsonObject.fileExtension = System.IO.Path.GetExtension(jsonObject.fileSrc);
                array.Add(jsonObject);
            }
        }
        
        // Decremented after the entries are built and before the callbacks are queued; an
        // exception during parsing skips it.
        Requests--;
        MainThreadEvents.Instance.QueueOnMainThread(new QueuedDictionaryEvent(TextManager.Init, textData));
        MainThreadEvents.Instance.QueueOnMainThread(new QueuedBaseJSONEvent(OnComplete, array));
    }

    /// <summary>
    /// Blocking GET with a 2.5 second timeout. It returns at most the first 20 characters of a 2xx
    /// body (the check accepts 200 to 298), and an empty string for other statuses and for any
    /// exception, timeouts included.
    /// </summary>
    public static string GetHtmlFromUri(string resource)
    {
    string html = string.Empty;
    HttpWebRequest req = (HttpWebRequest)WebRequest.Create(resource);
    req.Timeout = 2500;

    try
    {
        using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
        {
            bool isSuccess = (int)resp.StatusCode < 299 && (int)resp.StatusCode >= 200;
            if (isSuccess)
            {
                using (var reader = new StreamReader(resp.GetResponseStream()))
                {
                    // Read fills as many of the 20 slots as it gets, but the loop appends all 20,
                    // unfilled ones as '\0'. A 2xx reply therefore always gives a 20-character
                    // string, even with an empty body.
                    char[] cs = new char[20];
                    reader.Read(cs, 0, cs.Length);
                    foreach(char ch in cs)
                    {
                        html +=ch;
                    }
                }
            }
        }

    }
    catch
    {
        return string.Empty;
    }
    return html;
}

    /// <summary>
    /// Checks the device's reachability first and shows the no-internet alert when it reports none.
    /// Otherwise it probes probeURL on the calling thread, which can block up to the 2.5 second
    /// timeout; a probe string longer than 10 characters counts as connected.
    /// </summary>
    public static bool CanConnectToCMS()
    {
        if(Application.internetReachability == NetworkReachability.NotReachable)
        {
            MenuController.Instance.ShowAlertDialogue(TextManager.GetTextForID(TextID.global_alert_oops), TextManager.GetTextForID(TextID.global_alert_no_internet));
            return false;
        }

        try
            {
                string testString = GetHtmlFromUri(probeURL);
                // With the 20-character buffer above, any 2xx reply passes this test, while a
                // failed probe returns an empty string and fails it.
                if (testString.Length > 10)
                {
                return true;
                }
                else
                    return false;
            }
            catch (IOException)
            {
                return false;
            }
    }

    /// <summary>
    /// Builds an id-to-ref table from the text entries, unlike GetTextValues, which maps ids to
    /// titles; both use textURL.
    /// </summary>
    public static void GetTextObjects(Action<Dictionary<int, string>> OnComplete)
    {
         WebRequestManager.Request(textURL, delegate (string result)
         {
             ParseJSONStringForText(result, OnComplete);
         });
    }

    /// <summary>
    /// Decrements the request count before anything else, then on error logs and returns without
    /// calling OnComplete.
    /// </summary>
    private static void HandleTextOpenReadCompleted(object sender, OpenReadCompletedEventArgs e, Action<Dictionary<int, string>> OnComplete)
    { 
        Requests--;

        if(e.Error != null)
        {
            Debug.LogErrorFormat("Received Error: {0} When receiving response from CMS", e.Error);
            return;
        }
          

        JArray dataArray = null;
        using (var SR = new StreamReader(e.Result))
        {
            JObject jObject = JObject.Parse(SR.ReadToEnd());
            string status = (string)jObject["status"];
            if(status != "success")
            {
                string message = (string)jObject["message"];
                Debug.LogErrorFormat("Received {0} message when requesting objects of type {1}", message, "type");
            }
            dataArray = (JArray)jObject["data"]["data"];
        }

        Dictionary<int, string> textObjects = new Dictionary<int, string>();
        foreach (JToken item in dataArray)
        {
            AssetCategory assetCategory = (AssetCategory)(int)item["type"];
            if(assetCategory == AssetCategory.Text) //skip if item is not a Text type
            {
                // Stores the ref field as the value, not the title.
                textObjects.Add((int)item["id"], (string)item["ref"]);
            }
        }
        OnComplete(textObjects);
    }

    public static void GetTextValues(Action<Dictionary<int, string>> OnComplete)
    {
         WebRequestManager.Request(textURL, delegate (string result)
         {
             ParseJSONStringForTextValues(result, OnComplete);
         });
    }

    /// <summary>
    /// On error it logs and returns without calling OnComplete or changing the request count; on
    /// success the count drops just before the callback.
    /// </summary>
    private static void HandleTextValuesOpenReadCompleted(object sender, OpenReadCompletedEventArgs e, Action<Dictionary<int, string>> OnComplete)
    { 
        if(e.Error != null)
        {
            Debug.LogErrorFormat("Received Error: {0} When receiving response from CMS", e.Error);
            return;
        }
          

        JArray dataArray = null;
        using (var SR = new StreamReader(e.Result))
        {
            JObject jObject = JObject.Parse(SR.ReadToEnd());
            string status = (string)jObject["status"];
            if(status != "success")
            {
                string message = (string)jObject["message"];
                Debug.LogErrorFormat("Received {0} message when requesting objects of type {1}", message, "type");
            }
            dataArray = (JArray)jObject["data"]["data"];
        }

        Dictionary<int, string> textObjects = new Dictionary<int, string>();
        foreach (JToken item in dataArray)
        {
            AssetCategory assetCategory = (AssetCategory)(int)item["type"];
            if(assetCategory == AssetCategory.Text) //skip if item is not a Text type
            {
                textObjects.Add((int)item["id"], (string)item["title"][0]["value"]);
            }
        }
        
        Requests--;
        OnComplete(textObjects);
    }

     /// <summary>
     /// Unlike the category parser there is no empty-input check. A non-success status calls
     /// OnComplete with null, and the callback runs on whichever thread called this parser.
     /// </summary>
     private static void ParseJSONStringForTextValues(string inputString, Action<Dictionary<int, string>> OnComplete)
    { 

         JArray dataArray = null;
         JObject jObject = JObject.Parse(inputString);
         string status = (string)jObject["status"];
         if(status != "success")
         {
             string message = (string)jObject["message"];
             Debug.LogErrorFormat("Received {0} message when requesting objects of type {1}", message, "type");
             OnComplete(null);
             return;
         }
         dataArray = (JArray)jObject["data"]["data"];
 
         Dictionary<int, string> textObjects = new Dictionary<int, string>();
         foreach (JToken item in dataArray)
         {
             AssetCategory assetCategory = (AssetCategory)(int)item["type"];
             if(assetCategory == AssetCategory.Text) //skip if item is not a Text type
             {
                 textObjects.Add((int)item["id"], (string)item["title"][0]["value"]);             
            }
         }
         OnComplete(textObjects);
     }

    /// <summary>
    /// Same flow as ParseJSONStringForTextValues, but each text id maps to its ref value.
    /// </summary>
    private static void ParseJSONStringForText(string inputString, Action<Dictionary<int, string>> OnComplete)
    { 

         JArray dataArray = null;
         JObject jObject = JObject.Parse(inputString);
         string status = (string)jObject["status"];
         if(status != "success")
         {
             string message = (string)jObject["message"];
             Debug.LogErrorFormat("Received {0} message when requesting objects of type {1}", message, "type");
             OnComplete(null);
             return;
         }
         dataArray = (JArray)jObject["data"]["data"];
 
         Dictionary<int, string> textObjects = new Dictionary<int, string>();
         foreach (JToken item in dataArray)
         {
             AssetCategory assetCategory = (AssetCategory)(int)item["type"];
             if(assetCategory == AssetCategory.Text)
             {
                   textObjects.Add((int)item["id"], (string)item["ref"]);
             }
         }
         OnComplete(textObjects);
     }
     
     /// <summary>
     /// Rejects outright when the host name does not match or no certificate was sent. For chain
     /// errors, each chain status other than unknown revocation triggers a rebuild with online
     /// revocation checks over the whole chain and a one-minute fetch timeout, and any failed
     /// rebuild makes the result false. With no policy errors it returns true.
     /// </summary>
     public static bool MyRemoteCertificateValidationCallback(System.Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
     {
         bool isOk = true;
         if ((sslPolicyErrors & (SslPolicyErrors.RemoteCertificateNameMismatch | SslPolicyErrors.RemoteCertificateNotAvailable)) != SslPolicyErrors.None) {
             return false;
         }
         // If there are errors in the certificate chain, look at each error to determine the cause.
         if (sslPolicyErrors != SslPolicyErrors.None) {
             for (int i=0; i<chain.ChainStatus.Length; i++) {
                 if (chain.ChainStatus[i].Status != X509ChainStatusFlags.RevocationStatusUnknown) {
                     chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
                     chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                     chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan (0, 1, 0);
                     chain.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;
                     bool chainIsValid = chain.Build ((X509Certificate2)certificate);
                     if (!chainIsValid) {
                         isOk = false;
                     }
                 }
             }
         }
         return isOk;
     }
}

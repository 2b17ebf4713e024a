/*
 * Serves backgrounds, characters, tracks and dances to listeners through four completion events,
 * routing each request by ID range: tracks at or below -5000 are user-added entries kept one JSON
 * object per line in a file under the persistent data path, other negative IDs are built-in items
 * described by JSON text assets and loaded from Resources, and non-negative IDs are downloaded
 * assets managed by ContentDownloadController. Awake loads the built-in catalogues, builds the
 * ordered ID lists, ensures the user-track file exists and hooks the download and track-picker
 * events, so it must run before any Request call. Locked or missing downloads are answered with a
 * placeholder object rather than an exception. A brush counter kept in PlayerPrefs is compared
 * against download requirements.
 */
using UnityEngine;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System;
using System.Net;
using Fensarel.BrushTime.Texting;
using Fensarel.BrushTime.Facebook;
using UnityEngine.UI;
using Fensarel.BrushTime.Platforms;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
public class ContentController : MonoBehaviour {

	/// <summary>
	/// Display order of IDs per category: built-in IDs by their order field, then downloaded IDs as
	/// the catalogue completes, and for tracks also user-added IDs.
	/// </summary>
	public List<int> sortedBackgroundIDs;
	public List<int> sortedCharIDs;
	public List<int> sortedTrackIDs;
	public List<int> sortedDanceIDs;

	/// <summary>
	/// Deserialized from the Resources JSON in CacheBuiltInJSON; the Get coroutines fill asset
	/// fields on these same objects and hand them out, so repeated requests return the same
	/// instance.
	/// </summary>
	private List<BrushTimeBackground> builtInBackgrounds;
	private List<BrushTimeCharacter> builtInCharacters;
	private List<BrushTimeDance> builtInDance;
	private List<BrushTimeTrack> builtInTracks;


	private Dictionary<int,string> builtInAssetNamesByID;

	/// <summary>
	/// Loaded downloaded characters keyed by ID, filled only by GetCharacter, so a second request
	/// skips reloading the asset bundle.
	/// </summary>
	public Dictionary<int,BrushTimeCharacter> cachedCharacters;

	/// <summary>
	/// Raised without a null check, so a listener must be attached before any request completes;
	/// every request raises exactly one of these, with either a loaded object or an unloaded
	/// placeholder.
	/// </summary>
	public event Action<BrushTimeBackground> OnBackgroundFinished;
	public event Action<BrushTimeCharacter> OnCharacterFinished;
	public event Action<BrushTimeTrack> OnTrackFinished;
	public event Action<BrushTimeDance> OnDanceFinished;

	/// <summary>
	/// Text file holding one serialized BrushTimeTrack per line; appended by the pick handlers and
	/// scanned line by line by the readers.
	/// </summary>
	private string userAddedTracksJSONPath;

	JsonSerializerSettings serializerSettings;

	private static ContentController _instance;

	/// <summary>
	/// Lazily creates a GameObject carrying this component the first time it is read while no
	/// instance is assigned.
	/// </summary>
	public static ContentController Instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject newObj = new GameObject("ContentController(Singleton)");
				_instance = newObj.AddComponent<ContentController>();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Read-modify-write on the "BrushCount" key, saved at once so the count survives a crash.
	/// </summary>
	public void IncrementBrushCounter()
	{
		int count = GetBrushCounter();
		count++;
		PlayerPrefs.SetInt("BrushCount", count);
		PlayerPrefs.Save();
	}

	public void DecrementBrushCounter()
	{
		int count = GetBrushCounter();
		count--;
		PlayerPrefs.SetInt("BrushCount", count);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// GetInt returns 0 when the key has never been set, so a fresh install starts at zero brushes.
	/// </summary>
	public int GetBrushCounter()
	{
		return PlayerPrefs.GetInt("BrushCount");
	}
	
	/// <summary>
	/// The order matters: serializer settings and the file path must exist before CacheBuiltInJSON
	/// and the file check use them, and the built-in lists must be loaded before the sorted ID
	/// lists are built from them.
	/// </summary>
	void Awake()
	{
		// Installs the process-wide certificate check used by System.Net requests made through
		// ServicePointManager.
		System.Net.ServicePointManager.ServerCertificateValidationCallback = MyRemoteCertificateValidationCallback;
		cachedCharacters = new Dictionary<int, BrushTimeCharacter>();
		
		serializerSettings = new JsonSerializerSettings();
		// Ignoring nulls and unknown members lets catalogue JSON carry fields these classes lack,
		// or omit ones they have, without a deserialization error.
		serializerSettings.NullValueHandling = NullValueHandling.Ignore;
		serializerSettings.MissingMemberHandling = MissingMemberHandling.Ignore;
		userAddedTracksJSONPath = Application.persistentDataPath + "/UserAddedTracks";

		CacheBuiltInJSON();

		sortedBackgroundIDs = builtInBackgrounds.OrderBy(e => e.order).Select(e => e.id).ToList();
		sortedCharIDs = builtInCharacters.OrderBy(e => e.order).Select(e => e.id).ToList();
		sortedTrackIDs = builtInTracks.OrderBy(e => e.order).Select(e => e.id).ToList();
		sortedDanceIDs = builtInDance.OrderBy(e => e.order).Select(e => e.id).ToList();

		// Created empty up front so every StreamReader on this path can open it; an empty file
		// simply yields no tracks.
		if(!File.Exists(userAddedTracksJSONPath))
		{
			var file = File.Create(userAddedTracksJSONPath);
			file.Dispose();
		}

		// Picked songs and the end of loading are routed here; UpdateCache on the download
		// controller eventually raises OnJSONCacheComplete below.
		MediaAccessor.OnPickedSongFromDevice += HandleOnPickedSongFromDevice;
		MenuController.OnSpotifyPickedSong += HandleOnTrackPickedFromSpotify;
		MenuController.OnLoadingFinished += ContentDownloadController.Instance.UpdateCache;

		ContentDownloadController.Instance.OnJSONCacheComplete += ()=>
		{
			Debug.Log("ContentController OnJSONCacheComplete");

			// This runs on every completion, online or not: only IDs not yet listed are appended, so
			// each ID stands once, and user-added track IDs come after the downloaded ones.
			sortedBackgroundIDs.AddRange(ContentDownloadController.Instance.GetIDsSortedByBrushCount(AssetCategory.Background).Except(sortedBackgroundIDs));
			sortedCharIDs.AddRange(ContentDownloadController.Instance.GetIDsSortedByBrushCount(AssetCategory.Character).Except(sortedCharIDs));
			sortedTrackIDs.AddRange(ContentDownloadController.Instance.GetIDsSortedByBrushCount(AssetCategory.Track).Except(sortedTrackIDs));
			sortedDanceIDs.AddRange(ContentDownloadController.Instance.GetIDsSortedByBrushCount(AssetCategory.Dance).Except(sortedDanceIDs));
			sortedTrackIDs.AddRange(GetAllUserAddedTracks().Except(sortedTrackIDs));

			// With a fresh catalogue, every unlocked item that is missing is fetched.
			if(!ContentDownloadController.Instance.ConnectionError)
			{
				ContentDownloadController.Instance.DownloadMissingAssets();
			}
		};
	}

	/// <summary>
	/// Returns true when there are no policy errors. Otherwise it rejects a missing chain or
	/// certificate and any name mismatch or absent certificate, then rebuilds the chain with online
	/// revocation checking for each chain status other than RevocationStatusUnknown, failing if any
	/// rebuild fails. With only RevocationStatusUnknown entries, or none, isOk stays true.
	/// </summary>
	public bool MyRemoteCertificateValidationCallback(System.Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
	{
		bool isOk = true;
		// If there are errors in the certificate chain,
		// look at each error to determine the cause.
		if (sslPolicyErrors != SslPolicyErrors.None) {
			if (chain == null || certificate == null) {
				return false;
			}
			if ((sslPolicyErrors & (SslPolicyErrors.RemoteCertificateNameMismatch | SslPolicyErrors.RemoteCertificateNotAvailable)) != 0) {
				return false;
			}
			for (int i=0; i<chain.ChainStatus.Length; i++) {
				if (chain.ChainStatus[i].Status != X509ChainStatusFlags.RevocationStatusUnknown) {
					chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
					chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
					chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan (0, 1, 0);
					chain.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;
					// Each rebuild uses the whole chain, a one-minute URL retrieval timeout and no
					// relaxed verification flags.
					bool chainIsValid = chain.Build (new X509Certificate2(certificate));
					if (!chainIsValid) {
						isOk = false;
					}
				}
			}
		}
		return isOk;
	}

	/// <summary>
	/// Each of the four Resources text assets must exist, since json.text is read without a null
	/// check.
	/// </summary>
	private void CacheBuiltInJSON()
	{
		TextAsset json = Resources.Load<TextAsset>("BuiltInBackgrounds");
		builtInBackgrounds = JsonConvert.DeserializeObject<List<BrushTimeBackground>>(json.text, serializerSettings);

		json = Resources.Load<TextAsset>("BuiltInCharacters");
		builtInCharacters = JsonConvert.DeserializeObject<List<BrushTimeCharacter>>(json.text, serializerSettings);

		json = Resources.Load<TextAsset>("BuiltInDances");
		builtInDance = JsonConvert.DeserializeObject<List<BrushTimeDance>>(json.text, serializerSettings);

		json = Resources.Load<TextAsset>("BuiltInTracks");
		builtInTracks = JsonConvert.DeserializeObject<List<BrushTimeTrack>>(json.text, serializerSettings);
	}

	/// <summary>
	/// Searches backgrounds, characters and dances first, then the user-track file for IDs at or
	/// below -5000, then built-in tracks; the first match wins and an unknown ID gives an empty
	/// string.
	/// </summary>
	public string GetNameForBuiltInAsset(int id)
	{
		BaseBrushTimeObject builtInObject = builtInBackgrounds.FirstOrDefault(e => e.id == id);
		if(builtInObject != null)
		{
			return builtInObject.name;
		}
		
		builtInObject = builtInCharacters.FirstOrDefault(e => e.id == id);
		if(builtInObject != null)
		{
			return builtInObject.name;
		}
		
		builtInObject = builtInDance.FirstOrDefault(e=>e.id == id);
		if(builtInObject != null)
		{
			return builtInObject.name;
		}
		
		if(id <= -5000)
		{
			Debug.Log("Getting name for track: " + id);
			string line = string.Empty;
			using (StreamReader sr = new StreamReader(userAddedTracksJSONPath)) 
			{
				// Stops at the first line whose ID matches; each line must be a complete JSON
				// track object.
				while ((line = sr.ReadLine()) != null)
				{
					BrushTimeTrack track = JsonConvert.DeserializeObject<BrushTimeTrack>(line, serializerSettings);
					if(track.id == id)
					{
						builtInObject = track;
						break;
					}
				}

                if (builtInObject != null)
                {
                    return builtInObject.name;
                }

			}
		}

        builtInObject = builtInTracks.FirstOrDefault(e => e.id == id);
        if (builtInObject != null)
        {
            return builtInObject.name;
        }

        return string.Empty;
	}

    /// <summary>
    /// Collects every ID in the user-track file in file order; an empty file gives an empty list.
    /// </summary>
    private List<int> GetAllUserAddedTracks()
	{
		List<int> userAdded = new List<int>();
		string line = string.Empty;
		using (StreamReader sr = new StreamReader(userAddedTracksJSONPath)) 
		{
			while ((line = sr.ReadLine()) != null)
			{

				BrushTimeTrack track = JsonConvert.DeserializeObject<BrushTimeTrack>(line, serializerSettings);

				userAdded.Add(track.id);
			}
		}

		return userAdded;

	}

	/// <summary>
	/// Builds a new user-added track one below the lowest known track ID, appends it to the file
	/// and announces it. Example: a lowest ID of -3 gives -4, which is raised to -5000; a lowest ID
	/// of -5002 gives -5003. Min requires sortedTrackIDs to hold at least one ID.
	/// </summary>
	private void HandleOnPickedSongFromDevice(SongOnDevice obj)
	{
		int newTrackID = sortedTrackIDs.Min() - 1;
		if(newTrackID > -5000)
		{
			newTrackID = -5000;
		}

		if (sortedTrackIDs.Contains(newTrackID))
		{
			return;
		}

		BrushTimeTrack trackObj = new BrushTimeTrack();
		trackObj.id = newTrackID;
		// The literal string "null" from the device song data becomes "Unknown".
		trackObj.artistName = obj.artist != "null" ? obj.artist : "Unknown";
		trackObj.name = obj.songName != "null" ? obj.songName : "Unknown";
		trackObj.uri = obj.path;
		trackObj.isUserAdded = true;

		string serializedTrackData = JsonConvert.SerializeObject(trackObj);
		
		// AppendText adds one line per track, matching the line-per-object format the readers
		// expect.
		using(StreamWriter sw = File.AppendText(userAddedTracksJSONPath))
		{
			sw.WriteLine(serializedTrackData);
		}

		// Adding the ID keeps the next Min() call lower, so each pick gets a fresh ID.
		sortedTrackIDs.Add(newTrackID);
		OnTrackFinished(trackObj);
	}

	/// <summary>
	/// Same ID scheme and file format as HandleOnPickedSongFromDevice, but the uri holds the picked
	/// item's ID and the track is marked isFromSpotify instead of isUserAdded.
	/// </summary>
	private void HandleOnTrackPickedFromSpotify(SpotifyItem spotifyTrack)
	{
		int newTrackID = sortedTrackIDs.Min() - 1;
		if(newTrackID > -5000)
		{
			newTrackID = -5000;
		}

		if (sortedTrackIDs.Contains(newTrackID))
		{
			return;
		}

		BrushTimeTrack trackObj = new BrushTimeTrack();
		trackObj.id = newTrackID;
		trackObj.artistName = spotifyTrack.artist;
		trackObj.name = spotifyTrack.title;
		trackObj.uri = spotifyTrack.ID;
		trackObj.isFromSpotify = true;

		string serializedTrackData = JsonConvert.SerializeObject(trackObj);

		using(StreamWriter sw = File.AppendText(userAddedTracksJSONPath))
		{
			sw.WriteLine(serializedTrackData);
		}

		sortedTrackIDs.Add(newTrackID);
		OnTrackFinished(trackObj);
	
	}

	/// <summary>
	/// Brushes still required to unlock an item. Example: 10 needed with a counter of 4 gives 6;
	/// once the counter passes the requirement the result goes negative.
	/// </summary>
	public int BrushesNeeded(int id)
	{
		return ContentDownloadController.Instance.GetBrushesNeeded(id) - GetBrushCounter();
	}

	/// <summary>
	/// Each DownloadMissing method asks the download controller to fetch the asset and then
	/// re-requests it, so listeners receive the loaded object through the usual event.
	/// </summary>
	public void DownloadMissingBackground(int id)
	{
		ContentDownloadController.Instance.DownloadMissingAsset(id,()=>RequestBackground(id));
	}

	public void DownloadMissingCharacter(int id)
	{
		ContentDownloadController.Instance.DownloadMissingAsset(id,()=>RequestCharacter(id));
	}

	public void DownloadMissingTrack(int id)
	{
		ContentDownloadController.Instance.DownloadMissingAsset(id,()=>RequestTrack(id,false));
	}

	public void DownloadMissingDance(int id)
	{
		ContentDownloadController.Instance.DownloadMissingAsset(id,()=>RequestDance(id));
	}

	/// <summary>
	/// Keys are the share dialog field names; each value comes from localized text.
	/// </summary>
	public Dictionary<string,string> GetFacebookShareDialogData()
	{
		string picture = TextManager.GetTextForID(TextID.FacebookShareImageURL);
		string link = TextManager.GetTextForID(TextID.FacebookShareBitlyURL);
		string caption = TextManager.GetTextForID(TextID.FacebookShareCaption);
		string description = TextManager.GetTextForID(TextID.FacebookShareMessage);

		return new Dictionary<string,string>(){{"link",link},{"caption", caption},{"picture",picture}, {"description",description}};
	}

	/// <summary>
	/// Negative IDs are built-in; otherwise locked items yield a placeholder with isLocked set and
	/// missing files yield one without it, both carrying only ID and name.
	/// </summary>
	public void RequestBackground(int id)
	{
		if(id <= -1)
		{
			StartCoroutine(GetBuiltInBackground(id));
			return;
		}

		if(ContentDownloadController.Instance.IsLocked(id))
		{
			BrushTimeBackground invalidRequest = new BrushTimeBackground();
			invalidRequest.id = id;
			invalidRequest.isLocked = true;
			invalidRequest.name = ContentDownloadController.Instance.GetNameForID(id);
			OnBackgroundFinished(invalidRequest);
			return;
		}

		if(ContentDownloadController.Instance.IsMissingAsset(id))
		{
			BrushTimeBackground invalidRequest = new BrushTimeBackground();
			invalidRequest.id = id;
			invalidRequest.name = ContentDownloadController.Instance.GetNameForID(id);
			OnBackgroundFinished(invalidRequest);
			return;
		}

		StartCoroutine(GetBackground(id));
	}

	public void RequestCharacter(int id)
	{
		// The cache check comes before the ID range check, so a cached downloaded character is
		// served without consulting lock or download state again.
		if(cachedCharacters.ContainsKey(id))
		{
			StartCoroutine(ReturnCachedCharacter(id));
			return;
		}

		if(id <= -1)
		{
			StartCoroutine(GetBuiltInCharacter(id));
			return;
		}

		if(ContentDownloadController.Instance.IsLocked(id))
		{
			BrushTimeCharacter invalidRequest = new BrushTimeCharacter();
			invalidRequest.id = id;
			invalidRequest.isLocked = true;
			invalidRequest.name = ContentDownloadController.Instance.GetNameForID(id);
			OnCharacterFinished(invalidRequest);
			return;
		}
		
		if(ContentDownloadController.Instance.IsMissingAsset(id))
		{
			BrushTimeCharacter invalidRequest = new BrushTimeCharacter();
			invalidRequest.id = id;
			invalidRequest.name = ContentDownloadController.Instance.GetNameForID(id);
			OnCharacterFinished(invalidRequest);
			return;
		}

		StartCoroutine(GetCharacter(id));
	}

	/// <summary>
	/// Defers the event by three frames so, as on the loading paths, listeners are notified after
	/// RequestCharacter has returned.
	/// </summary>
	private IEnumerator ReturnCachedCharacter(int id)
	{
		yield return null;
		yield return null;
		yield return null;
		OnCharacterFinished(cachedCharacters[id]);
	}

	/// <summary>
	/// prepareAudioClip only affects downloaded tracks; built-in tracks always load their clip and
	/// user-added tracks never do here.
	/// </summary>
	public void RequestTrack(int id, bool prepareAudioClip)
	{
		Debug.Log("Requesting track with id: " + id);

		// Checked before the -1 test because every user-added ID is also negative.
		if(id <= -5000)
		{
			StartCoroutine(GetUserAddedTrack(id));
			return;
		}

		if(id <= -1)
		{
			StartCoroutine(GetBuiltInTrack(id));
			return;
		}

		if(ContentDownloadController.Instance.IsLocked(id))
		{
			BrushTimeTrack invalidRequest = new BrushTimeTrack();
			invalidRequest.id = id;
			invalidRequest.isLocked = true;
			invalidRequest.name = ContentDownloadController.Instance.GetNameForID(id);
			invalidRequest.artistName = TextManager.GetTextForID(TextID.drabefen_brand_name);
			OnTrackFinished(invalidRequest);
			return;
		}

		if(ContentDownloadController.Instance.IsMissingAsset(id))
		{
			BrushTimeTrack invalidRequest = new BrushTimeTrack();
			invalidRequest.id = id;
			invalidRequest.name = ContentDownloadController.Instance.GetNameForID(id);
			invalidRequest.artistName = TextManager.GetTextForID(TextID.drabefen_brand_name);
			OnTrackFinished(invalidRequest);
			return;
		}
		
		StartCoroutine(GetTrack(id,prepareAudioClip));
	}
	
	public void RequestDance(int id)
	{
		if(id <= -1)
		{
			StartCoroutine(GetBuiltInDance(id));
			return;
		}

		if(ContentDownloadController.Instance.IsLocked(id))
		{
			BrushTimeDance invalidRequest = new BrushTimeDance();
			invalidRequest.id = id;
			invalidRequest.isLocked = true;
			invalidRequest.name = ContentDownloadController.Instance.GetNameForID(id);
			OnDanceFinished(invalidRequest);
			return;
		}

		if(ContentDownloadController.Instance.IsMissingAsset(id))
		{
			BrushTimeDance invalidRequest = new BrushTimeDance();
			invalidRequest.id = id;
			invalidRequest.name = ContentDownloadController.Instance.GetNameForID(id);
			OnDanceFinished(invalidRequest);
			return;
		}

		StartCoroutine(GetDance(id));
	}

	#region coroutines

	/// <summary>
	/// Starts all three layer loads at once and waits for all of them; a missing layer leaves its
	/// sprite null.
	/// </summary>
	private IEnumerator GetBuiltInBackground(int id)
	{
		string basePath = "Backgrounds/";
		ResourceRequest requestBackground = Resources.LoadAsync<Sprite>(basePath + id + "/Background");
		ResourceRequest requestMidground = Resources.LoadAsync<Sprite>(basePath + id + "/Midground");
		ResourceRequest requestForeground = Resources.LoadAsync<Sprite>(basePath + id + "/Foreground");
		while(!requestBackground.isDone||!requestMidground.isDone||!requestForeground.isDone)
		{
			yield return null;
		}

		// First throws if the ID is not in the built-in list, so only catalogued built-in IDs may
		// be requested.
		BrushTimeBackground returnObj = builtInBackgrounds.First(e => e.id == id);
		returnObj.background = (Sprite)requestBackground.asset;
		returnObj.midGround = (Sprite)requestMidground.asset;
		returnObj.foreground = (Sprite)requestForeground.asset;

		OnBackgroundFinished(returnObj);
	}

	private IEnumerator GetBuiltInCharacter(int id)
	{
		string basePath = "Characters/";
		ResourceRequest request = Resources.LoadAsync<GameObject>(basePath + id);
		while(!request.isDone)
		{
			yield return null;
		}
		
		BrushTimeCharacter returnObj = builtInCharacters.First(e => e.id == id);
		returnObj.prefab = (GameObject)request.asset;
		OnCharacterFinished(returnObj);
	}

	private IEnumerator GetBuiltInDance(int id)
	{
		string basePath = "Dances/";
		ResourceRequest request = Resources.LoadAsync<AnimationClip>(basePath + id);
		while(!request.isDone)
		{
			yield return null;
		}

		BrushTimeDance returnObj = builtInDance.First(e => e.id == id);
		returnObj.clip= (AnimationClip)request.asset;

		OnDanceFinished(returnObj);
	}

	/// <summary>
	/// Scans the whole file, yielding a frame per line; the last matching line wins. With no match,
	/// an empty track carrying the default ID is raised.
	/// </summary>
	private IEnumerator GetUserAddedTrack(int id)
	{
		BrushTimeTrack trackObj = new BrushTimeTrack();
		
		string line = string.Empty;	

		using(StreamReader sr = new StreamReader(userAddedTracksJSONPath)) 
		{
			while ((line = sr.ReadLine()) != null)
			{
				
				BrushTimeTrack jsonObject = JsonConvert.DeserializeObject<BrushTimeTrack>(line, serializerSettings);
				if(jsonObject.id == id)
				{
					trackObj = jsonObject;
				}
				yield return null;
			}
		}

		// User-added tracks are never locked, whatever the stored JSON says.
		trackObj.isLocked = false;
		OnTrackFinished(trackObj);
	}

	/// <summary>
	/// The uri is set to the Resources path, for example "Tracks/-3" for ID -3.
	/// </summary>
	private IEnumerator GetBuiltInTrack(int id)
	{
		string basePath = "Tracks/";
		ResourceRequest request = Resources.LoadAsync<AudioClip>(basePath + id);
		while(!request.isDone)
		{
			yield return null;
		}

		ResourceRequest textLoadAsync = Resources.LoadAsync<TextAsset>("BuiltInTracks");
		while(!textLoadAsync.isDone)
		{
			yield return null;
		}

		Debug.Log("Trying to get track " + id);

		BrushTimeTrack trackObj = builtInTracks.First(e => e.id == id);
		trackObj.uri = basePath + id;
		trackObj.clip = (AudioClip)request.asset;
		OnTrackFinished(trackObj);
	}

	/// <summary>
	/// Loads every file in the asset's directory as a texture and sorts each into a layer by its
	/// path. A missing or empty directory, or any failed read, clears the asset from the downloaded
	/// list and raises an unloaded placeholder.
	/// </summary>
	private IEnumerator GetBackground(int id)
	{
		var asset = ContentDownloadController.Instance.GetAsset(id);


		BrushTimeBackground newBackground = new BrushTimeBackground();
		newBackground.id = id;
		newBackground.name = ContentDownloadController.Instance.GetNameForID(asset.id);

		//Check that the directory exists, if not try to re-download it and return nothing
		if(!Directory.Exists(Application.persistentDataPath + asset.path))
		{
			// Clearing the entry marks the asset as not downloaded, so it can be fetched again on
			// a later pass.
			ContentDownloadController.Instance.ClearAssetFromDownloadedList(id);
			OnBackgroundFinished(newBackground);
			yield break;
		}

		string[] backgroundFiles = Directory.GetFiles(Application.persistentDataPath + asset.path);

		if(backgroundFiles == null || backgroundFiles.Length == 0)
		{
			ContentDownloadController.Instance.ClearAssetFromDownloadedList(id);
			OnBackgroundFinished(newBackground);
			yield break;
		}
		
		for(int i = 0; i < backgroundFiles.Length; i++)
		{
			string textureFilepath = backgroundFiles[i];
			WWW www = new WWW("file://" + textureFilepath);
			while (!www.isDone)
			{
				yield return null;
			}
			yield return www;

			if(!string.IsNullOrEmpty(www.error))
			{
				www.Dispose();
				ContentDownloadController.Instance.ClearAssetFromDownloadedList(id);
				OnBackgroundFinished(newBackground);
				yield break;
			}

			// The pivot is the sprite centre and the rectangle covers the full texture.
			Sprite s = Sprite.Create(www.texture, new Rect(0,0,www.texture.width,www.texture.height), new Vector2(0.5f,0.5f));

			// Matching is a substring test on the full file path, checked in the order Background,
			// Midground, Foreground, so the first word found decides the layer.
			if(textureFilepath.Contains("Background"))
			{
				newBackground.background = s;
			}else if(textureFilepath.Contains("Midground"))
			{
				newBackground.midGround = s;
			}else if(textureFilepath.Contains("Foreground"))
			{
				newBackground.foreground = s;
			}else{
				Debug.LogError("Couldn't find correct place to put image for background: " + textureFilepath);
			}

			www.Dispose();
		}

		// Releases assets no longer referenced once the loads have finished.
		Resources.UnloadUnusedAssets();
		OnBackgroundFinished(newBackground);
	}

	/// <summary>
	/// Opens the downloaded asset bundle from disk and loads its first .prefab entry as the
	/// character; a read error, no bundle or no loaded prefab clears the download entry and raises
	/// an empty placeholder.
	/// </summary>
	private IEnumerator GetCharacter(int id)
	{
		var asset = ContentDownloadController.Instance.GetAsset(id);
		BrushTimeCharacter newChar = new BrushTimeCharacter();

		WWW www = new WWW("file://" + Application.persistentDataPath + asset.path);

		newChar.name = ContentDownloadController.Instance.GetNameForID(asset.id);
		newChar.id = id;

		while (!www.isDone)
		{
			yield return null;
		}

		yield return www;

		if(!string.IsNullOrEmpty(www.error))
		{
			ContentDownloadController.Instance.ClearAssetFromDownloadedList(id);
			OnCharacterFinished(newChar);
			yield break;
		}

		AssetBundle assetBundle = www.assetBundle;
		if(www.assetBundle == null)
		{
			ContentDownloadController.Instance.ClearAssetFromDownloadedList(id);
			OnCharacterFinished(newChar);
			yield break;
		}
		string[] allAssetsInBundle = assetBundle.GetAllAssetNames();
		// FirstOrDefault gives null when the bundle holds no prefab; the async.asset null check
		// below then takes the failure path.
		string prefab = allAssetsInBundle.FirstOrDefault(e => Path.GetExtension(e) == ".prefab");
		
		AssetBundleRequest async = www.assetBundle.LoadAssetAsync<GameObject>(prefab);
		while(!async.isDone)
		{
			yield return new WaitForEndOfFrame();
		}
		yield return async;

		if(async.asset == null)
		{
			assetBundle.Unload(false);
			www.Dispose();
			ContentDownloadController.Instance.ClearAssetFromDownloadedList(id);
			OnCharacterFinished(newChar);
			yield break;
		}

		newChar.prefab = (GameObject)async.asset;
		// Unload(false) frees the bundle while keeping the loaded prefab usable, which is what
		// lets it be cached.
		assetBundle.Unload(false);
		www.Dispose();
		Resources.UnloadUnusedAssets();
		// Reached only on success, so the cache never holds placeholders; a RequestCharacter call
		// for a cached ID takes the cache path instead.
		cachedCharacters.Add(id,newChar);
		OnCharacterFinished(newChar);
	}
	
	/// <summary>
	/// Confirms the downloaded file exists and, only when prepareAudioClip is true, decodes it into
	/// an MPEG AudioClip; otherwise the track is flagged downloadedButNotPrepared with no clip. A
	/// missing file or read error clears the download entry and raises the placeholder.
	/// </summary>
	private IEnumerator GetTrack(int id, bool prepareAudioClip)
	{
		var asset = ContentDownloadController.Instance.GetAsset(id);
		
		BrushTimeTrack newTrack = new BrushTimeTrack();
		newTrack.isFromSpotify = false;

		

		newTrack.name = ContentDownloadController.Instance.GetNameForID(asset.id);
		newTrack.artistName = TextManager.GetTextForID(TextID.drabefen_brand_name);
		newTrack.id = id;

		if(!File.Exists(Application.persistentDataPath + asset.path))
		{
			ContentDownloadController.Instance.ClearAssetFromDownloadedList(id);
			OnTrackFinished(newTrack);
			yield break;
		}

		if(prepareAudioClip)
		{
			string trackFilepath = Application.persistentDataPath + asset.path;
			WWW www = new WWW("file://" + trackFilepath);
			while (!www.isDone)
			{
				yield return null;
			}
			yield return www;

			if(!string.IsNullOrEmpty(www.error))
			{
				ContentDownloadController.Instance.ClearAssetFromDownloadedList(id);
				OnTrackFinished(newTrack);
				yield break;
			}

			Debug.Log(www.audioClip.name);
			// Non-3D and non-streamed: the whole file is decoded into memory before the event is
			// raised.
			newTrack.clip = www.GetAudioClip(false,false,AudioType.MPEG);
			www.Dispose();
		}


		if(!prepareAudioClip)
		{
			newTrack.downloadedButNotPrepared = true;
		}

		newTrack.isFromSpotify = false;
		OnTrackFinished(newTrack);

		
	}

	

	/// <summary>
	/// Same bundle-loading pattern as GetCharacter but for the first .anim entry, without caching
	/// and without a null check on the loaded clip.
	/// </summary>
	private IEnumerator GetDance(int id)
	{
		var asset = ContentDownloadController.Instance.GetAsset(id);
		
		BrushTimeDance newDance = new BrushTimeDance();
		newDance.name = ContentDownloadController.Instance.GetNameForID(asset.id);
		newDance.id = id;
		WWW www = new WWW("file://" + Application.persistentDataPath + asset.path);
		while (!www.isDone)
		{
			yield return new WaitForEndOfFrame();
		}
		yield return www;

		if(!string.IsNullOrEmpty(www.error))
		{
			ContentDownloadController.Instance.ClearAssetFromDownloadedList(id);
			OnDanceFinished(newDance);
			yield break;
		}
		AssetBundle assetBundle = www.assetBundle;
		
		if(www.assetBundle == null)
		{
			ContentDownloadController.Instance.ClearAssetFromDownloadedList(id);
			OnDanceFinished(newDance);
			yield break;
		}
		
		string[] allAssetsInBundle = assetBundle.GetAllAssetNames();
		string anim = allAssetsInBundle.FirstOrDefault(e => Path.GetExtension(e) == ".anim");

		
		AssetBundleRequest async = www.assetBundle.LoadAssetAsync<AnimationClip>(anim);
		while(!async.isDone)
		{
			yield return null;
		}
		yield return async;
		newDance.clip = (AnimationClip)async.asset;
		// The bundle is unloaded with false so the loaded clip stays valid after the bundle and
		// WWW are released.
		assetBundle.Unload(false);
		www.Dispose();
		OnDanceFinished(newDance);
	}

	#endregion
}

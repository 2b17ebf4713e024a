using System;
using System.IO;
using System.Linq;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.Zip;

using BestHTTP;
using BestHTTP.Authentication;
using Newtonsoft.Json;

/// <summary>
/// Singleton controller.
/// 
/// Controls Downloading/Unzipping extra Asset bundles for the app.
/// </summary>
public class ContentDownloadController : MonoBehaviour
{
	public event Action OnJSONCacheComplete;
	public event Action OnAllDownloadsComplete;
	public event Action<float> OnOverallProgressChanged;
	public event Action<float> OnCurrentDownloadProgressChanged;
	
	public class DownloadabeAsset {
		public int id;
		public string path; // the path to downloaded material/shader

		public DownloadabeAsset(int id, string path) {
			this.id = id;
			this.path = path;
		}
	}
	
	/// <summary>
	/// The Instance getter creates a new GameObject when none exists yet, and Awake only claims
	/// _instance when it is still empty, so a second controller placed in a scene never replaces
	/// the first.
	/// </summary>
	private static ContentDownloadController _instance;
	public static ContentDownloadController Instance {
		get  {
			if (_instance == null) {
				GameObject singleton = new GameObject("ContentUnlockController(Singleton)");
				_instance = singleton.AddComponent<ContentDownloadController>();
			}
			
			return _instance;
		}
	}
	
	//where the jsonBackup will be stored on the device
	private string JSON_CACHE_FILEPATH;
	
	private List<BaseJSONObject> _cachedJSONObjects = null;
	private bool _jsonCacheComplete = false;
	private bool _connectionError = false;
	
	private string downloadedAssetIDsFileLocation = null;
	
	//whether json objects are currently cached
	public bool HasCache {
		get {
			return _cachedJSONObjects != null && 
				_cachedJSONObjects.Count > 0 && 
				_jsonCacheComplete == true;
		}
	}
	
	public bool ConnectionError {
		get {return _connectionError;}
		private set {_connectionError = value;}
	}
	
	private void Awake() {
		if (_instance == null) {
			_instance = this;
		}
		
		serializerSettings = new JsonSerializerSettings();
		serializerSettings.NullValueHandling = NullValueHandling.Ignore;
		serializerSettings.MissingMemberHandling = MissingMemberHandling.Ignore;

		// Both paths live under persistentDataPath, which is why DeleteAllAsset wipes them along
		// with every downloaded file.
		JSON_CACHE_FILEPATH = Application.persistentDataPath + "/JSONCache";
		downloadedAssetIDsFileLocation = Application.persistentDataPath + "/DownloadedIDs.txt";
		
		Debug.Log("downloadedAssetIDsFileLocation: " + downloadedAssetIDsFileLocation);
	}

	//updates cache and loads from CMS and initiates downloads
	public void UpdateCache() {
		Debug.Log("UpdateCache");
		CacheAllObjects();
	}
	
	public int GetBrushesNeeded(int id) {
		if (id <= -1) {
			return 0;
		}
		
		// First throws when no cached object has this id, and it throws when the cache is still
		// null, so call this only after OnJSONCacheComplete.
		return _cachedJSONObjects.First(e => e.id == id).brushesNeeded;
	}
	
	public bool IsLocked(int id) {
		// Ids 1 and below always count as unlocked and never look at the cache.
		if (id <= 1) {
			return false;
		}
		
		if (_cachedJSONObjects == null) {
			Debug.Log("Ooops");
		}
		
		// First throws if the id is absent from the cache; the Debug.Log above does not stop the
		// null case.
		int brushesNeeded = _cachedJSONObjects.First(e => e.id == id).brushesNeeded;
		int brushesBrushed = ContentController.Instance.GetBrushCounter();
		
		if (brushesNeeded > brushesBrushed) {
			return true;
		}
		
		return false;
	}

	public string GetNameForID(int id) {
		if (_cachedJSONObjects.Any(e => e.id == id)) {
			return _cachedJSONObjects.First(e => e.id == id).title;
		}
		
		return ContentController.Instance.GetNameForBuiltInAsset(id);
	}

	public List<int> GetIDsSortedByBrushCount() {
		return _cachedJSONObjects.OrderBy(e => e.brushesNeeded).Select(e => e.id).ToList();
	}
	
	public bool IsNextUnlock(int id,AssetCategory category) {
		if (!IsLocked(id)) {
			return false;
		}
	
		// This calls IsLocked for every entry, which throws for ids missing from the cache; id is
		// locked here, so the set holds at least id when its category matches.
		var lockedAssets = _cachedJSONObjects.Where(e => e.category == category && IsLocked(e.id));
		// With All, or a category other than id's, the set can be empty: then id is not next.
		if (!lockedAssets.Any()) {
			return false;
		}
		// On ties the later entry wins because the comparison is strict.
		var nextOneToUnlock = lockedAssets.Aggregate((i1, i2) => i1.brushesNeeded < i2.brushesNeeded ? i1 : i2);
		
		if (id == nextOneToUnlock.id) {
			return true;
		}
		
		return false;
	}
	
	public List<int> GetIDsSortedByBrushCount(AssetCategory category) {
		if (category == AssetCategory.All) {
			return GetIDsSortedByBrushCount();
		}

		return _cachedJSONObjects.Where(e => e.category == category).OrderBy(e => e.brushesNeeded).Select(e => e.id).ToList();
	}
	
	public List<DownloadabeAsset> GetPathsToAssetsOfType(AssetCategory assetCategory) {
		//first only limit me on the ones we think we have available
		IEnumerable<BaseJSONObject> jsonObjects = null;
		if (assetCategory == AssetCategory.All) {
			jsonObjects = _cachedJSONObjects;
		} else {
			jsonObjects = _cachedJSONObjects.Where(e => e.category == assetCategory);
		}
		
		List<DownloadabeAsset> allDownloadedAssets = GetDownloadedAssets();
		// The order follows the downloaded-IDs file, not the catalogue, and an id recorded twice
		// in that file comes back twice.
		var limitedByAvailability = allDownloadedAssets.Where(e => jsonObjects.Select(i => i.id).Contains(e.id));

		return limitedByAvailability.ToList();
	}
	
	//returns the downloaded filepath for a certain material or shader
	public DownloadabeAsset GetAsset(int id) {
		List<DownloadabeAsset> existingAssets = GetDownloadedAssets();
		
		// First throws when the id was never recorded as downloaded, so check IsMissingAsset
		// before calling.
		return existingAssets.First(e => e.id == id);
	}
	
	public bool IsMissingAsset(int id) {
		List<DownloadabeAsset> existingAssets = GetDownloadedAssets();
		return !existingAssets.Any(e => e.id == id);
	}
	
	public void ClearAssetFromDownloadedList(int id) {
		List<DownloadabeAsset> existingAssets = GetDownloadedAssets();
		var idsToRemove = existingAssets.Where(e => e.id == id);
		
		List<int> indexOfStuffToRemove = new List<int>(idsToRemove.Count());
		Debug.Log("Removing id: " + id + " removing " + idsToRemove.Count() + " Occurences");
		
		if (idsToRemove != null && idsToRemove.Any()) {
			foreach (var item in idsToRemove) {
				indexOfStuffToRemove.Add(existingAssets.IndexOf(item));
			}
			
		}

		// Indices are removed from highest to lowest so that earlier removals do not shift later
		// ones. The entries are distinct objects, so IndexOf finds each copy's own index and every
		// copy of the id is removed, however often it is listed.
		for (int i = indexOfStuffToRemove.Count - 1; i >= 0; i--) {
			existingAssets.RemoveAt(indexOfStuffToRemove[i]);
		}
		
		UpdateDownloadedAssets(existingAssets);
	}

	//checks if there are still objects which can be unlocked
	public bool HasUnlockedAll() {
		//there's nothing to unlock anymore = we've got everything
		return _cachedJSONObjects.All(e => e.brushesNeeded <= ContentController.Instance.GetBrushCounter()); 
	}
	
	//gets info about the next object which has the lowest brushesNeeded count
	public BaseJSONObject GetInfoForNextAssetToUnlock() {
		//this returns all the objects that are not yet unlocked
		var unlockables = _cachedJSONObjects.Where(e => e.brushesNeeded > ContentController.Instance.GetBrushCounter());
		//of those we choose the object which requires the lowest brush count
		var nextObjectToUnlock = unlockables.Aggregate((i1, i2) => i1.brushesNeeded < i2.brushesNeeded ? i1 : i2);
		
		return nextObjectToUnlock;
	}

	public BaseJSONObject GetInfoForAssetUnlocked(int lastBrushCount,int newBrushCount) {
		// Only the first object whose threshold lies in (lastBrushCount, newBrushCount] comes
		// back, in catalogue order. With 4 to 7, thresholds 5 and 7 both qualify, and only the
		// first listed is returned.
		return _cachedJSONObjects.FirstOrDefault(e => e.brushesNeeded <= newBrushCount && e.brushesNeeded > lastBrushCount);
	}
	
	//whether we have any missing shaders or materials that are available for us to download
	public bool IsMissingAssets() {
		List<DownloadabeAsset> existingAssets = GetDownloadedAssets();

		var objects = _cachedJSONObjects.Where(e => e.brushesNeeded <= ContentController.Instance.GetBrushCounter());

		if (objects.Count() > 0 && objects.Any(e => !existingAssets.Select(i => i.id).Contains(e.id) )) {
			return true;
		}
		
		return false;
	}

	public int CountMissingAssets() {
		List<DownloadabeAsset> downloadedIDs = GetDownloadedAssets();
		
		var brushesNeededExisting = _cachedJSONObjects.Where(e => e.brushesNeeded <= ContentController.Instance.GetBrushCounter());
		// Counts unlocked catalogue entries that have no line in the downloaded-IDs file.
		var countMissingAssets = brushesNeededExisting.Count(e => !downloadedIDs.Select(i => i.id).Contains(e.id) );

		return countMissingAssets;
	}

	public void DownloadMissingAssets() {
		if (!IsMissingAssets()) {
			// Progress and completion events still fire when nothing needs downloading, so
			// listeners waiting for them are released.
			FireDownloadProgress(1);
			FireOverallProgress(1);
			FireDownloadsComplete();
		} else {
			StartCoroutine(DownloadMissingAssetsRoutine());
		}
	}
	
	public void DownloadMissingAsset(int id , Action onComplete = null) {
		if (!IsMissingAsset(id)) {
			FireDownloadProgress(1);
			FireOverallProgress(1);
			FireDownloadsComplete();
		} else {
			StartCoroutine(DownloadMissingAssetRoutine(id, onComplete));
		}
	}
	
	/// <summary>
	/// Every file and folder under persistentDataPath is deleted, including the JSON cache and the
	/// downloaded-IDs file, so the check at the end finds nothing in practice.
	/// </summary>
	public void DeleteAllAsset() {
		DirectoryInfo directoryInfo = new DirectoryInfo(Application.persistentDataPath);
		
		foreach (FileInfo file in directoryInfo.GetFiles()) {
			file.Delete();
		}
		foreach (DirectoryInfo subDirectory in directoryInfo.GetDirectories()) {
			subDirectory.Delete(true);
		}

		if (HasJSONFileSaved()) {
			File.Delete(JSON_CACHE_FILEPATH);
		}
	}
	
	//routine for downloading all new assets
	private IEnumerator DownloadMissingAssetsRoutine() {
		List<DownloadabeAsset> existingAssets = GetDownloadedAssets();
		List<BaseJSONObject> allMissingAssets = _cachedJSONObjects.Where(e => e.brushesNeeded <= ContentController.Instance.GetBrushCounter() && //is a brush we can make
		                                                                 	!existingAssets.Select(a => a.id).Contains(e.id) ).ToList(); //has not yet been downloaded

		print("Downloading " + allMissingAssets.Count + " Assets");

		for (int i = 0; i < allMissingAssets.Count; i++) {
			// The local name is fileID plus extension at the root of persistentDataPath, e.g.
			// "/42.zip".
			string filePath = "/" + allMissingAssets[i].fileID + allMissingAssets[i].fileExtension;
			
			bool downloaded = false;
			yield return StartCoroutine(DownloadAsset(allMissingAssets[i].fileSrc, Application.persistentDataPath + filePath, allMissingAssets[i].fileID.ToString(), () => downloaded = true));
			
			FireOverallProgress((i+1f) / allMissingAssets.Count);
			// Zip entries are recorded as their extraction folder "/fileID/", while other files
			// are recorded by their file path. A failed download or unzip is not recorded, so the
			// asset stays missing and is fetched again.
			if (downloaded && allMissingAssets[i].fileExtension == ".zip") {
				UpdateDownloadedAsset(new DownloadabeAsset(allMissingAssets[i].id, "/" + allMissingAssets[i].fileID + "/"));
			} else if (downloaded) {
				UpdateDownloadedAsset(new DownloadabeAsset(allMissingAssets[i].id, filePath));
			}
		}

		FireDownloadsComplete();
		Resources.UnloadUnusedAssets();
	}
	
	//routine for downloading a single new asset
	private IEnumerator DownloadMissingAssetRoutine(int id , Action onComplete = null) {
		BaseJSONObject asset = _cachedJSONObjects.First(e => e.id == id);
		string filePath = "/" + asset.fileID + asset.fileExtension;
		
		bool downloaded = false;
		yield return StartCoroutine(DownloadAsset(asset.fileSrc, Application.persistentDataPath + filePath, asset.fileID.ToString(), () => downloaded = true));

		FireOverallProgress(1);
		if (downloaded && asset.fileExtension == ".zip") {
			UpdateDownloadedAsset(new DownloadabeAsset(asset.id, "/" + asset.fileID + "/"));
		} else if (downloaded) {
			UpdateDownloadedAsset(new DownloadabeAsset(asset.id, filePath));
		}
		
		
		FireDownloadsComplete();
		
		if (onComplete != null) {
			onComplete.Invoke();
		}
		
		Resources.UnloadUnusedAssets();
	}
	
	//download a single file; onDownloaded runs only when it arrived whole and, for a zip, was unpacked
	private IEnumerator DownloadAsset(string url, string filePath, string fileID, Action onDownloaded) {
		Debug.Log("DownloadAsset: " + CMSRequests.contentURL + url + " filePath: " + filePath + " fileID: " + fileID );

		// The target is rejected when it resolves outside persistentDataPath, and the download is
		// then skipped entirely.
		if (!IsInsideFolder(filePath, Application.persistentDataPath)) {
			Debug.LogError("DownloadAsset: filePath outside of data folder: " + filePath);
			FireDownloadProgress(1);
			yield break;
		}

		float progress = 0;
		bool downloadFinished = false;
		bool error = false;
		bool firstFragment = true;
		
		HTTPRequest request = new HTTPRequest(new Uri(CMSRequests.contentURL + url), (req, res) => {
			if (res == null || !res.IsSuccess) {
				error = true;
				downloadFinished = true;
				return;
			}
			
			List<byte[]> fragments = res.GetStreamedFragments();
			
			if (fragments != null) {
				// The first batch of fragments truncates any earlier file; every later batch
				// appends to it.
				using (FileStream fs = new FileStream(filePath, firstFragment ? FileMode.Create : FileMode.Append)) {
					foreach(byte[] data in fragments) {
						fs.Write(data, 0, data.Length);
					}
				}
				firstFragment = false;
			}
			
			// The callback runs once per batch of streamed fragments, and the loop below waits
			// until the final batch arrives.
			downloadFinished = res.IsStreamingFinished;
		});

		request.OnProgress += delegate(HTTPRequest rew, long downloaded, long length) {
			// Progress is capped at 0.99 so that only the explicit FireDownloadProgress(1) reports
			// completion. An unknown length of 0 reports no progress.
			if (length > 0) {
				progress = Mathf.Clamp((float)downloaded / length, 0.0f, 0.99f);
				FireDownloadProgress(progress);
			}
		};

		if (CMSRequests.HasCredentials) {
			request.Credentials = new Credentials(String.Empty, String.Empty);
	    }
		
		request.UseStreaming = true;
		// Each fragment is 256 KB.
		request.StreamFragmentSize = 1 * 1024 * 256;
		request.DisableCache = true;
		request.Send();

		while(!downloadFinished) {
			yield return null;
		}
		yield return new WaitForSeconds(0.25f);

		//if the file is a .zip file we unzip it into a folder where it is
		bool isZip = Path.GetExtension(filePath) == ".zip";
		if (!error && isZip) {
			yield return StartCoroutine(UnZipFile(filePath, fileID, onDownloaded));
		} else if (!error) {
			onDownloaded();
		}

		FireDownloadProgress(1);
		request.Dispose();
	}
	
	//unzip a .zip file into a folder of the ID; onUnzipped runs only when the archive was extracted
	private IEnumerator UnZipFile(string pathToZip, string fileID, Action onUnzipped) {
		string extractPath = Application.persistentDataPath + "/" + fileID;
		if (!IsInsideFolder(extractPath, Application.persistentDataPath)) {
			Debug.LogError("UnZipFile: folder outside of data folder: " + extractPath);
			File.Delete(pathToZip);
			yield break;
		}

		DirectoryInfo directoryInfo = Directory.CreateDirectory(extractPath);

		// Every entry is checked before extraction, so an archive naming a path like "../x" is
		// deleted and nothing from it is written.
		if (!HasOnlyEntriesInside(pathToZip, directoryInfo.FullName)) {
			Debug.LogError("UnZipFile: archive has entries outside of its folder: " + pathToZip);
			File.Delete(pathToZip);
			yield break;
		}
		
		FastZipEvents events = new FastZipEvents();
		FastZip fastZip = new FastZip(events);
		fastZip.ExtractZip(pathToZip, directoryInfo.FullName, String.Empty);
		File.Delete(pathToZip);
		yield return null;

		// Only top-level files are scanned, so "__MACOSX" subfolders stay; paths are matched by
		// substring.
		string[] pathsToTextures = Directory.GetFiles(directoryInfo.FullName);
		
		foreach (var item in pathsToTextures) {
			//we need to remove the files created by MacOS, and the .DS_Store file
			if (item.Contains("__MACOSX") || item.Contains(".DS_Store")) {
				File.Delete(item);
			}
		}
		onUnzipped();
	}
	
	//whether every entry of the zip file would be extracted inside the given folder
	private static bool HasOnlyEntriesInside(string pathToZip, string folder) {
		using (ZipFile zipFile = new ZipFile(pathToZip)) {
			foreach (ZipEntry entry in zipFile) {
				if (!IsInsideFolder(Path.Combine(folder, entry.Name), folder)) {
					return false;
				}
			}
		}
		return true;
	}

	//whether the path resolves to a location inside the given folder
	private static bool IsInsideFolder(string path, string folder) {
		char[] separators = new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
		// Both sides end with exactly one separator, so "/data/abc" does not count as inside
		// "/data/ab". A path equal to the folder counts as inside.
		string root = Path.GetFullPath(folder).TrimEnd(separators) + Path.DirectorySeparatorChar;
		string fullPath = Path.GetFullPath(path).TrimEnd(separators) + Path.DirectorySeparatorChar;
		return fullPath.StartsWith(root, StringComparison.Ordinal);
	}

	//adds the asset to the list of approved downloads
	private void UpdateDownloadedAsset(DownloadabeAsset downloadedAsset) {
		if (!File.Exists(downloadedAssetIDsFileLocation)) {
			File.CreateText(downloadedAssetIDsFileLocation).Dispose();
		}
		
		using(TextWriter tw = File.AppendText(downloadedAssetIDsFileLocation)) {
			string line = string.Format("{0}||{1}", downloadedAsset.id, downloadedAsset.path);
			tw.WriteLine(line);
		}
	}

	private void UpdateDownloadedAssets(List<DownloadabeAsset> downloadedAssets) {
		if (!File.Exists(downloadedAssetIDsFileLocation)) {
			File.CreateText(downloadedAssetIDsFileLocation).Dispose();
		}
		
		// The file is truncated and then rewritten with the given list.
		File.WriteAllText(downloadedAssetIDsFileLocation,String.Empty);
		
		using (TextWriter tw = File.AppendText(downloadedAssetIDsFileLocation)) {
			for (int i = 0; i < downloadedAssets.Count; i++) {
				string line = string.Format("{0}||{1}", downloadedAssets[i].id, downloadedAssets[i].path);
				tw.WriteLine(line);
			}
		}
	}

	private List<DownloadabeAsset> GetDownloadedAssets() {
		if (!File.Exists(downloadedAssetIDsFileLocation)) {
			File.CreateText(downloadedAssetIDsFileLocation).Dispose();
			return new List<DownloadabeAsset>();
		}

		List<DownloadabeAsset> result = new List<DownloadabeAsset>();
		string strLine = null;
		using (TextReader tr = File.OpenText(downloadedAssetIDsFileLocation)) {
			while((strLine = tr.ReadLine()) != null) {
				if (!String.IsNullOrEmpty(strLine)) {
					// Lines are stored as "id||path", e.g. "42||/42/". A line without a path
					// throws on split[1], and a non-numeric id throws in ToInt32.
					string[] split = strLine.Split(new string[]{"||"}, StringSplitOptions.RemoveEmptyEntries);
					result.Add(new DownloadabeAsset(System.Convert.ToInt32(split[0]), split[1]));
				}
			}
		}
		return result;
	}
	
	private JsonSerializerSettings serializerSettings;
	
	//request for JSON constants from CMS
	private void CacheAllObjects() {
		_jsonCacheComplete = false;
		
		//if we know that we can't load then we can skip straight to loading it from file
		if (!CMSRequests.CanConnectToCMS()) {
			// While offline, the catalogue comes from the saved copy or is empty, and
			// ConnectionError is set either way.
			TextManager.Init(null);
			
			if (HasJSONFileSaved()) {
				_cachedJSONObjects = LoadJSONFromFile();
			} else {
				_cachedJSONObjects = new List<BaseJSONObject>();
			}
			ConnectionError = true;
			Debug.Log("CacheAllObjects, CanConnectToCMS" );
			FireJSONComplete();
			return;
		}
		
		CMSRequests.GetAllObjects((list) => {
			_cachedJSONObjects = list;
			
			// A null list means the request failed; the last saved copy is used and the cache file
			// is left unchanged.
			if (_cachedJSONObjects == null) {
				//if we fail to load from the internet we can try to grab it from file
				if (HasJSONFileSaved()) {
					_cachedJSONObjects = LoadJSONFromFile();
				} else {
					_cachedJSONObjects = new List<BaseJSONObject>();
				}
				MenuController.Instance.ShowAlertDialogue(TextManager.GetTextForID(TextID.global_alert_oops), "Can't connect to: " + TextManager.GetTextForID(TextID.drabefen_brand_name));
				ConnectionError = true;
			} else {
				SaveJSONToFile(_cachedJSONObjects);
				ConnectionError = false;
			}
			
			Debug.Log("CacheAllObjects, GetAllObjects" );
			FireJSONComplete();
		});
	}

	//store the JSON to file
	private void SaveJSONToFile(List<BaseJSONObject> JSONObjects) {
		string toJSON = JsonConvert.SerializeObject(JSONObjects, Formatting.None);
		using (StreamWriter sw = File.CreateText(JSON_CACHE_FILEPATH)) {
			sw.Write(toJSON);
		}
	}

	//load the JSON from file
	private List<BaseJSONObject> LoadJSONFromFile() {
		string fromJSON = String.Empty;
		using (StreamReader sr = File.OpenText(JSON_CACHE_FILEPATH)) {
			fromJSON = sr.ReadToEnd();
		}

		return JsonConvert.DeserializeObject<List<BaseJSONObject>>(fromJSON, serializerSettings);
	}

	//whether a JSON backup has been saved
	private bool HasJSONFileSaved() {
		return File.Exists(JSON_CACHE_FILEPATH);
	}

	private void FireDownloadsComplete() {
		if (OnAllDownloadsComplete != null) {
			OnAllDownloadsComplete();
		}
	}

	private void FireOverallProgress(float progress) {
		if (OnOverallProgressChanged != null) {
			OnOverallProgressChanged(progress);
		}
	}

	private void FireDownloadProgress(float progress) {
		if (OnCurrentDownloadProgressChanged != null) {
			OnCurrentDownloadProgressChanged(progress);
		}
	}

	private void FireJSONComplete() {
		// HasCache stays false until this runs, even when the list is already filled.
		_jsonCacheComplete = true;
		if (OnJSONCacheComplete != null) {
			OnJSONCacheComplete();
		}
	}
}

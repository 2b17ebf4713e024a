using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The game's side of the device: native dialogs aside, everything the Java activity does for
/// music (the device's media picker and player, the streaming account and its player). Answers
/// come back later as messages to SpotifyCallbacks.
/// </summary>
public class MediaAccessor
{
	// Seconds the device player takes to fade out at the end of a brush.
	private const float FADE_TIME = 2f;

	public static event Action<SongOnDevice> OnPickedSongFromDevice;

	private AndroidJavaObject activity;

	public void Init()
	{
		activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
	}

	// Raised by SpotifyCallbacks when the device's media picker answers.
	internal static void PickedSongFromDevice(SongOnDevice song)
	{
		if (OnPickedSongFromDevice != null)
		{
			OnPickedSongFromDevice(song);
		}
	}

	public void ShowMediaPicker()
	{
		Call("ShowMediaPicker");
	}

	// The device's own player, for songs picked from the device.
	public void PlayBuiltIn(string path)
	{
		Call("PlayBuiltIn", path);
	}

	public void PauseBuiltIn()
	{
		Call("PauseBuiltIn");
	}

	public void ResumeBuiltIn()
	{
		Call("ResumeBuiltIn");
	}

	public void StopBuiltIn()
	{
		Call("StopBuiltIn");
	}

	/// <summary>
	/// Fades the device player from full volume to silence over FADE_TIME seconds, stops it and
	/// sets the volume back for the next song.
	/// </summary>
	public IEnumerator FadeOutBuiltIn()
	{
		float volume = 1f;
		while (volume > 0f)
		{
			volume = Mathf.Max(0f, volume - Time.deltaTime / FADE_TIME);
			Call("SetBuiltInVolume", volume);
			yield return null;
		}
		StopBuiltIn();
		Call("SetBuiltInVolume", 1f);
	}

	// The streaming account.
	public void AuthenticateSpotify()
	{
		Call("AuthenticateSpotify");
	}

	public void LogoutSpotify()
	{
		Call("LogoutSpotify");
	}

	public string GetLoggedInAccount()
	{
		return activity != null ? activity.Call<string>("GetLoggedInAccount") ?? string.Empty : string.Empty;
	}

	public bool IsPremium()
	{
		return activity != null && activity.Call<bool>("IsPremium");
	}

	// Pages of the account's lists: the first call gives page one, each "More" the next page.
	public void GetPlayLists()
	{
		Call("GetPlayLists");
	}

	public void GetMorePlayLists()
	{
		Call("GetMorePlayLists");
	}

	public void GetTracksForPlaylist(string id)
	{
		Call("GetTracksForPlaylist", id);
	}

	public void GetMoreTracksForPlaylist()
	{
		Call("GetMoreTracksForPlaylist");
	}

	public void GetSavedTracks()
	{
		Call("GetSavedTracks");
	}

	public void GetMoreSavedTracks()
	{
		Call("GetMoreSavedTracks");
	}

	public void GetResultsForSearch(string query)
	{
		Call("GetResultsForSearch", query);
	}

	public void GetMoreResultsForSearch()
	{
		Call("GetMoreResultsForSearch");
	}

	// The streaming player.
	public void PlaySpotifyTrack(string uri)
	{
		Call("PlaySpotifyTrack", uri);
	}

	public void PauseSpotify()
	{
		Call("PauseSpotify");
	}

	public void ResumeSpotify()
	{
		Call("ResumeSpotify");
	}

	public void StopSpotify()
	{
		Call("StopSpotify");
	}

	public void FadeOutSpotify()
	{
		Call("FadeOutSpotify");
	}

	private void Call(string method, params object[] args)
	{
		if (activity == null)
		{
			Debug.LogWarning("MediaAccessor." + method + " called before Init");
			return;
		}
		activity.Call(method, args);
	}
}

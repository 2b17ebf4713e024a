using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Sits on the "SpotifyCallbacks" object and turns the device's messages (login, logout, pages of
/// playlists and tracks, the end of a list, a song picked from the device) into events.
/// </summary>
public class SpotifyCallbacks : MonoBehaviour
{
	public AndroidJavaObject javaActivity;

	public event Action OnLoginSuccessfull;
	public event Action<string> OnLoginSuccessfullWithUsername;
	public event Action OnLoginFailed;
	public event Action OnLoginCancelled;
	public event Action<string> OnLogout;
	public event Action<List<SpotifyItem>> PlaylistsRecieved;
	public event Action<List<SpotifyItem>> TracksRecieved;
	public event Action OnReachedEndOfPlaylists;
	public event Action OnReachedEndOfPlaylistTracks;
	public event Action OnReachedEndOfSearchTracks;
	public event Action OnReachedEndOfSavedTracks;

	void Awake()
	{
		javaActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
	}

	// The device's messages (Android's UnitySendMessage, always with one string).
	void LoginSucceeded(string accountName)
	{
		// The name first, so the account is stored before the menus react to the login.
		if (OnLoginSuccessfullWithUsername != null)
		{
			OnLoginSuccessfullWithUsername(accountName);
		}
		if (OnLoginSuccessfull != null)
		{
			OnLoginSuccessfull();
		}
	}

	void LoginFailed(string message)
	{
		if (OnLoginFailed != null)
		{
			OnLoginFailed();
		}
	}

	void LoginCancelled(string message)
	{
		if (OnLoginCancelled != null)
		{
			OnLoginCancelled();
		}
	}

	void LoggedOut(string message)
	{
		if (OnLogout != null)
		{
			OnLogout(message);
		}
	}

	void ReceivedPlaylists(string json)
	{
		if (PlaylistsRecieved != null)
		{
			PlaylistsRecieved(ParseItems(json));
		}
	}

	void ReceivedTracks(string json)
	{
		if (TracksRecieved != null)
		{
			TracksRecieved(ParseItems(json));
		}
	}

	void ReachedEndOfPlaylists(string message)
	{
		if (OnReachedEndOfPlaylists != null)
		{
			OnReachedEndOfPlaylists();
		}
	}

	void ReachedEndOfPlaylistTracks(string message)
	{
		if (OnReachedEndOfPlaylistTracks != null)
		{
			OnReachedEndOfPlaylistTracks();
		}
	}

	void ReachedEndOfSearchTracks(string message)
	{
		if (OnReachedEndOfSearchTracks != null)
		{
			OnReachedEndOfSearchTracks();
		}
	}

	void ReachedEndOfSavedTracks(string message)
	{
		if (OnReachedEndOfSavedTracks != null)
		{
			OnReachedEndOfSavedTracks();
		}
	}

	void PickedSongFromDevice(string json)
	{
		MediaAccessor.PickedSongFromDevice(JsonConvert.DeserializeObject<SongOnDevice>(json));
	}

	// A page is a JSON array of {"title","artist","ID"}.
	private static List<SpotifyItem> ParseItems(string json)
	{
		return JsonConvert.DeserializeObject<List<SpotifyItem>>(json);
	}
}

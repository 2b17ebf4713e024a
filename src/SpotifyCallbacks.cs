using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Sits on the "SpotifyCallbacks" object and turns the device's answers (login, logout, pages of
/// playlists and tracks, the end of a list, a song picked from the device) into events.
/// </summary>
public class SpotifyCallbacks : SpotifyMessageReceiver
{
	public AndroidJavaObject javaActivity;

	public new event Action OnLoginSuccessfull;
	public event Action<string> OnLoginSuccessfullWithUsername;
	public new event Action OnLoginFailed;
	public new event Action OnLoginCancelled;
	public new event Action<string> OnLogout;
	public new event Action<List<SpotifyItem>> PlaylistsRecieved;
	public new event Action<List<SpotifyItem>> TracksRecieved;
	public new event Action OnReachedEndOfPlaylists;
	public new event Action OnReachedEndOfPlaylistTracks;
	public new event Action OnReachedEndOfSearchTracks;
	public new event Action OnReachedEndOfSavedTracks;

	void Awake()
	{
		javaActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
	}

	protected override void Receive(string message, string argument)
	{
		switch (message)
		{
			case nameof(OnLoginSuccessfull):
				// The name first, so the account is stored before the menus react to the login.
				Raise(OnLoginSuccessfullWithUsername, argument);
				Raise(OnLoginSuccessfull);
				break;
			case nameof(OnLoginFailed):
				Raise(OnLoginFailed);
				break;
			case nameof(OnLoginCancelled):
				Raise(OnLoginCancelled);
				break;
			case nameof(OnLogout):
				Raise(OnLogout, argument);
				break;
			case nameof(PlaylistsRecieved):
				Raise(PlaylistsRecieved, ParseItems(argument));
				break;
			case nameof(TracksRecieved):
				Raise(TracksRecieved, ParseItems(argument));
				break;
			case nameof(OnReachedEndOfPlaylists):
				Raise(OnReachedEndOfPlaylists);
				break;
			case nameof(OnReachedEndOfPlaylistTracks):
				Raise(OnReachedEndOfPlaylistTracks);
				break;
			case nameof(OnReachedEndOfSearchTracks):
				Raise(OnReachedEndOfSearchTracks);
				break;
			case nameof(OnReachedEndOfSavedTracks):
				Raise(OnReachedEndOfSavedTracks);
				break;
			case "OnPickedSongFromDevice":
				SongOnDevice song = JsonConvert.DeserializeObject<SongOnDevice>(argument);
				if (song != null)
				{
					MediaAccessor.PickedSongFromDevice(song);
				}
				break;
		}
	}

	// A page is a JSON array of {"title","artist","ID"}; nothing readable is an empty page.
	private static List<SpotifyItem> ParseItems(string json)
	{
		if (string.IsNullOrEmpty(json))
		{
			return new List<SpotifyItem>();
		}
		return JsonConvert.DeserializeObject<List<SpotifyItem>>(json) ?? new List<SpotifyItem>();
	}

	private static void Raise(Action handler)
	{
		if (handler != null)
		{
			handler();
		}
	}

	private static void Raise<T>(Action<T> handler, T value)
	{
		if (handler != null)
		{
			handler(value);
		}
	}
}

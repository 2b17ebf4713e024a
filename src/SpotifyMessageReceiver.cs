using UnityEngine;

/// <summary>
/// The messages the device sends to the "SpotifyCallbacks" object (Android's UnitySendMessage,
/// always with one string). SpotifyCallbacks' events carry the same names, and C# can't hold an
/// event and a method of one name in one class, so the messages arrive here and are passed on.
/// </summary>
public abstract class SpotifyMessageReceiver : MonoBehaviour
{
	public void OnLoginSuccessfull(string accountName) { Receive(nameof(OnLoginSuccessfull), accountName); }
	public void OnLoginFailed(string message) { Receive(nameof(OnLoginFailed), message); }
	public void OnLoginCancelled(string message) { Receive(nameof(OnLoginCancelled), message); }
	public void OnLogout(string message) { Receive(nameof(OnLogout), message); }
	public void PlaylistsRecieved(string json) { Receive(nameof(PlaylistsRecieved), json); }
	public void TracksRecieved(string json) { Receive(nameof(TracksRecieved), json); }
	public void OnReachedEndOfPlaylists(string message) { Receive(nameof(OnReachedEndOfPlaylists), message); }
	public void OnReachedEndOfPlaylistTracks(string message) { Receive(nameof(OnReachedEndOfPlaylistTracks), message); }
	public void OnReachedEndOfSearchTracks(string message) { Receive(nameof(OnReachedEndOfSearchTracks), message); }
	public void OnReachedEndOfSavedTracks(string message) { Receive(nameof(OnReachedEndOfSavedTracks), message); }
	public void OnPickedSongFromDevice(string json) { Receive(nameof(OnPickedSongFromDevice), json); }

	protected abstract void Receive(string message, string argument);
}

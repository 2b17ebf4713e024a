/// <summary>
/// A playlist or track from the streaming account, as the device sends it. ID is the playlist id
/// or the track's uri.
/// </summary>
public class SpotifyItem
{
	public string title;
	public string artist;
	public string ID;
}

/// <summary>
/// One row of a ListView: what it shows and what a tap on it hands back.
/// The payload follows the type: a CategoryType, a playlist id, or a SpotifyItem track.
/// </summary>
public class ListViewItemData
{
	public enum ItemType
	{
		Category,
		Playlist,
		Track
	}

	public enum CategoryType
	{
		None,
		Playlists,
		LibrarySongs,
		Search,
		PlaylistSongs
	}

	public ItemType type;
	public string[] strings;
	public object onClickPayload;

	public ListViewItemData(ItemType type, string[] strings, object onClickPayload)
	{
		this.type = type;
		this.strings = strings;
		this.onClickPayload = onClickPayload;
	}
}

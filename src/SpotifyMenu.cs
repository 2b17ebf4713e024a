/*
 * Browses the user's Spotify playlists, saved tracks and search results in a paged list view and
 * hands a chosen track to MenuController. Clicking a category or a playlist sends a request
 * through the shared media accessor and sets currentCategory. Answers arrive later through
 * PlaylistsRecieved or TracksRecieved, which replace or extend the list depending on
 * recievingMore. waitingForResponse blocks further requests until a page or reached-end callback
 * clears it. Scrolling to the bottom asks for the next page of the current category while that
 * category's has-more flag is true. Back steps from playlist tracks to playlists, from any other
 * category to the three base buttons, and from the base buttons to the customise menu.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpotifyMenu : BaseMenu 
{
    [SerializeField]
    private ListView spotifyListView;

    [SerializeField]
    private GameObject searchField;

    /// <summary>
    /// Cached from MenuController.Instance in OnStart, so it is null before the panel has started.
    /// </summary>
    private MenuController              menuController;
    /// <summary>
    /// Decides what Back and scrolling do; None means the three base buttons are shown.
    /// </summary>
    private ListViewItemData.CategoryType  currentCategory;
    
    /// <summary>
    /// False makes the next received page replace the list, true appends it. Entering a category or
    /// a new search clears it and every received page sets it, so pages fetched by scrolling are
    /// appended.
    /// </summary>
    private bool        recievingMore   = false;
    /// <summary>
    /// Set true when a request is sent and cleared by every page or reached-end callback and by
    /// OnShow and OnHide, so a reopened panel can send requests even if an answer never arrived.
    /// </summary>
    private bool             _waitingForResponse  = false;

    private List<SpotifyItem>           playlists;

    /// <summary>
    /// Each flag is set false by its reached-end callback and reset to true when its category is
    /// entered (search: on each new query). Scrolling asks for more only while the flag is true.
    /// </summary>
    private bool _hasMorePlaylists = true;
    private bool _hasMorePlaylistTracks = true;
    private bool _hasMoreSearchTracks = true;
    private bool _hasMoreSavedTracks = true;

    private bool waitingForResponse
    {
        get { return _waitingForResponse; }
        set { _waitingForResponse = value; }
    }
	
    /// <summary>
    /// Every show starts at the base buttons with the search field hidden; the has-more flags are
    /// left alone because entering a category resets them.
    /// </summary>
    protected override void OnShow ()
    {
        GenerateBaseButtons();
        currentCategory         = ListViewItemData.CategoryType.None;
        searchField.SetActive(false);
		waitingForResponse      = false;
    }

    protected override void OnHide ()
    {
		waitingForResponse      = false;
    }

	/// <summary>
	/// Subscriptions made here are removed one for one in OnBeingDestroyed; the shared callbacks
	/// outlive this panel, so both lists must stay in step.
	/// </summary>
	protected override void OnStart ()
    {     
        _hasMorePlaylists = true;
        _hasMorePlaylistTracks = true;
        _hasMoreSavedTracks = true;
        _hasMoreSearchTracks = true; 

        menuController      = MenuController.Instance;

		spotifyListView.ScrollingReachedEnd += HandleScrollingReachedEnd;
		spotifyListView.OnListItemClicked   += ListViewItemPressed;
		spotifyListView.OnBack              += SpotifyListViewBack;

		MenuController.spotiCallbacks.PlaylistsRecieved     += HandlePlaylistsRecieved;
		MenuController.spotiCallbacks.TracksRecieved        += HandleTracksRecieved;

		MenuController.spotiCallbacks.OnReachedEndOfPlaylists += HandleOnReachedEndOfPlaylists;
		MenuController.spotiCallbacks.OnReachedEndOfPlaylistTracks += HandleOnReachedEndOfPlaylistTracks;
		MenuController.spotiCallbacks.OnReachedEndOfSearchTracks += HandleOnReachedEndOfSearchTracks;
		MenuController.spotiCallbacks.OnReachedEndOfSavedTracks += HandleOnReachedEndOfSavedTracks;
    }

	protected override void OnBeingDestroyed ()
    {
		spotifyListView.ScrollingReachedEnd -= HandleScrollingReachedEnd;
		spotifyListView.OnListItemClicked   -= ListViewItemPressed;
		spotifyListView.OnBack              -= SpotifyListViewBack;

		MenuController.spotiCallbacks.PlaylistsRecieved     -= HandlePlaylistsRecieved;
		MenuController.spotiCallbacks.TracksRecieved        -= HandleTracksRecieved;

		MenuController.spotiCallbacks.OnReachedEndOfPlaylists -= HandleOnReachedEndOfPlaylists;
		MenuController.spotiCallbacks.OnReachedEndOfPlaylistTracks -= HandleOnReachedEndOfPlaylistTracks;
		MenuController.spotiCallbacks.OnReachedEndOfSearchTracks -= HandleOnReachedEndOfSearchTracks;
		MenuController.spotiCallbacks.OnReachedEndOfSavedTracks -= HandleOnReachedEndOfSavedTracks;
    }

    /// <summary>
    /// Example: inside a playlist (PlaylistSongs), Back re-requests the playlist list from its
    /// first page; from Playlists, Library or Search it rebuilds the base buttons; from None it
    /// leaves for the customise menu.
    /// </summary>
    public void SpotifyListViewBack()
    {
        if (currentCategory == ListViewItemData.CategoryType.None)
        {
            menuController.ShowCustomiseMenu();
        }
        else if (currentCategory == ListViewItemData.CategoryType.Playlists ||
				currentCategory == ListViewItemData.CategoryType.LibrarySongs || currentCategory == ListViewItemData.CategoryType.Search)
        {
            searchField.SetActive(false);
            GenerateBaseButtons();
        }
        else if (currentCategory == ListViewItemData.CategoryType.PlaylistSongs)
        {
            PlayListCategoryPressed();
        }
    }

    /// <summary>
    /// Each category item carries its CategoryType as payload, which ListViewItemPressed casts back
    /// to choose the request.
    /// </summary>
    private void GenerateBaseButtons()
    {
		ListViewItemData playlistsCategory = new ListViewItemData(ListViewItemData.ItemType.Category, 
			new string[1] { "Playlists" }, ListViewItemData.CategoryType.Playlists);
		ListViewItemData librarySongsCategory = new ListViewItemData(ListViewItemData.ItemType.Category,
			new string[1] { "Library" }, ListViewItemData.CategoryType.LibrarySongs);
		ListViewItemData exploreCategory = new ListViewItemData(ListViewItemData.ItemType.Category,
			new string[1] { "Search" }, ListViewItemData.CategoryType.Search);

        List<ListViewItemData> baseItemList = new List<ListViewItemData>();
        baseItemList.Add(playlistsCategory);
		baseItemList.Add(librarySongsCategory);
		baseItemList.Add(exploreCategory);

        currentCategory = ListViewItemData.CategoryType.None;
        spotifyListView.NewPage(baseItemList);
    }

    /// <summary>
    /// Payload types depend on item type: Category holds a CategoryType, Playlist a string ID,
    /// Track a SpotifyItem. The casts here must match what GenerateBaseButtons and the receive
    /// handlers put in.
    /// </summary>
    private void ListViewItemPressed(ListViewItemData itemData)
    {
        switch (itemData.type)
        {
            case ListViewItemData.ItemType.Category:
				// The three checks are independent, but at most one can match a given payload.
				if((ListViewItemData.CategoryType) itemData.onClickPayload == ListViewItemData.CategoryType.Playlists)
                {
                    PlayListCategoryPressed();
                }
				if((ListViewItemData.CategoryType) itemData.onClickPayload == ListViewItemData.CategoryType.LibrarySongs)
                {
                    SavedTracksCategoryPressed();
                }
				if((ListViewItemData.CategoryType)itemData.onClickPayload == ListViewItemData.CategoryType.Search)
                {
                    SearchPressed();
                }
                break;
            case ListViewItemData.ItemType.Playlist:
                PlayListPressed((string)itemData.onClickPayload);
                break;
            case ListViewItemData.ItemType.Track:
                menuController.SpotifyPickedSong((SpotifyItem) itemData.onClickPayload);
                break;
            default:
                Debug.LogError("Unhandled list view type pressed: " + itemData.type);
                break;
        }
    }

    /// <summary>
    /// Ignored while another request is pending; recievingMore false makes the first page replace
    /// the list.
    /// </summary>
    private void PlayListCategoryPressed ()
    {
		if (!waitingForResponse)
        {
			waitingForResponse    = true;
			recievingMore       = false;
			_hasMorePlaylists = true;
			currentCategory = ListViewItemData.CategoryType.Playlists;

            MenuController.mediaAccessor.GetPlayLists();
        }
    }

    /// <summary>
    /// Sends nothing and is not blocked by a pending request; it only empties the list and shows
    /// the field, and the query goes out from HandleOnSearchInput.
    /// </summary>
    private void SearchPressed()
    {
        recievingMore = false;
        _hasMoreSearchTracks = true;
		currentCategory = ListViewItemData.CategoryType.Search;
        searchField.SetActive(true);
        spotifyListView.NewPage(null);
    }

    private void SavedTracksCategoryPressed ()
    {
		if (!waitingForResponse)
        {
			waitingForResponse    = true;
            recievingMore       = false;
            _hasMoreSavedTracks = true;
			currentCategory     = ListViewItemData.CategoryType.LibrarySongs;
			
			MenuController.mediaAccessor.GetSavedTracks();
        }
    }

    private void PlayListPressed(string id)
    {
		if (!waitingForResponse)
        {
			waitingForResponse    = true;
			recievingMore       = false;
            _hasMorePlaylistTracks = true;
            currentCategory     = ListViewItemData.CategoryType.PlaylistSongs;
			
			MenuController.mediaAccessor.GetTracksForPlaylist(id);
        }
    }

    /// <summary>
    /// Leaves currentCategory as SearchPressed set it. A new query replaces the list, and input
    /// arriving while any request is pending is dropped.
    /// </summary>
    public void HandleOnSearchInput(string input)
    {
        if(!waitingForResponse)
        {
            waitingForResponse = true;
            recievingMore = false;
            _hasMoreSearchTracks = true;
            MenuController.mediaAccessor.GetResultsForSearch(input);
        }
    }

    /// <summary>
    /// Example: in Playlists after the first page (recievingMore true, not waiting), scrolling to
    /// the end calls GetMorePlayLists and the answer is appended. Once the reached-end callback
    /// sets _hasMorePlaylists false, scrolling does nothing until Playlists is entered again.
    /// </summary>
    private void HandleScrollingReachedEnd ()
    {
		if(!waitingForResponse)
        {
            if (currentCategory == ListViewItemData.CategoryType.Playlists && _hasMorePlaylists)
            {
                Debug.Log("Scrolling reached end, request more for type: " + currentCategory);
                waitingForResponse = true;

                MenuController.mediaAccessor.GetMorePlayLists();
            }
            else if (currentCategory == ListViewItemData.CategoryType.LibrarySongs && _hasMoreSavedTracks)
            {
                Debug.Log("Scrolling reached end, request more for type: " + currentCategory);
                waitingForResponse = true;

                MenuController.mediaAccessor.GetMoreSavedTracks();
            }
            else if (currentCategory == ListViewItemData.CategoryType.Search && _hasMoreSearchTracks)
            {
                Debug.Log("Scrolling reached end, request more for type: " + currentCategory);
                waitingForResponse = true;

                MenuController.mediaAccessor.GetMoreResultsForSearch();
            }
            else if (currentCategory == ListViewItemData.CategoryType.PlaylistSongs && _hasMorePlaylistTracks)
            {
                Debug.Log("Scrolling reached end, request more for type: " + currentCategory);
                waitingForResponse = true;

                MenuController.mediaAccessor.GetMoreTracksForPlaylist();
            }
        }
    }

	/// <summary>
	/// Playlist items show the title and carry the playlist ID, which PlayListPressed later sends;
	/// setting recievingMore afterwards makes the next page for this category append.
	/// </summary>
	void HandlePlaylistsRecieved (List<SpotifyItem> newPlaylists)
    {
		waitingForResponse = false;

        List<ListViewItemData> itemList = new List<ListViewItemData>(newPlaylists.Count);

        foreach (SpotifyItem playlist in newPlaylists)
        {
			itemList.Add(new ListViewItemData(ListViewItemData.ItemType.Playlist, new string[1] { playlist.title }, playlist.ID));
        }

        if (recievingMore)
        {
            spotifyListView.AddToCurrentPage(itemList);
        }
        else
        {
            spotifyListView.NewPage(itemList);
        }
        recievingMore = true;
    }

	/// <summary>
	/// One handler serves saved, playlist and search tracks, so the list it fills is whichever
	/// category was last requested. Items show title and artist and carry the whole SpotifyItem for
	/// SpotifyPickedSong.
	/// </summary>
	void HandleTracksRecieved (List<SpotifyItem> newTracks)
    {
		waitingForResponse = false;
        List<ListViewItemData> itemList = new List<ListViewItemData>(newTracks.Count);

        foreach (SpotifyItem track in newTracks)
        {
            itemList.Add(new ListViewItemData(ListViewItemData.ItemType.Track, 
				new string[2] { track.title, track.artist }, track));
        }

        if (recievingMore)
        {
            spotifyListView.AddToCurrentPage(itemList);
        }
        else
        {
            spotifyListView.NewPage(itemList);
        }
        recievingMore = true;
    }

	private bool CurrentMenuHasMore()
	{
		switch (currentCategory)
		{
		case ListViewItemData.CategoryType.LibrarySongs:
			return _hasMoreSavedTracks;
		case ListViewItemData.CategoryType.Playlists:
			return _hasMorePlaylists;
		case ListViewItemData.CategoryType.PlaylistSongs:
			return _hasMorePlaylistTracks;
		case ListViewItemData.CategoryType.Search:
			return _hasMoreSearchTracks;
		default:
			return false;
		}
	}

	/// <summary>
	/// Each reached-end handler clears the pending flag as a page would, so this answer on its own
	/// unblocks later requests; it then stops further scroll requests for its category.
	/// </summary>
	private void HandleOnReachedEndOfSearchTracks ()
	{
		waitingForResponse = false;
		_hasMoreSearchTracks = false;
	}

	private void HandleOnReachedEndOfPlaylistTracks ()
	{
		waitingForResponse = false;
		_hasMorePlaylistTracks = false;
	}

    private void HandleOnReachedEndOfPlaylists()
    {
        waitingForResponse = false;
        _hasMorePlaylists = false;
    }

	private void HandleOnReachedEndOfSavedTracks ()
	{
		waitingForResponse = false;
		_hasMoreSavedTracks = false;
	}
}

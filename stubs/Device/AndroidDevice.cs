// Stand-in for the Java side of the app on Android: native dialogs, media picker and player, and the streaming service's SDK, answering from a data file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using UnityEngine;

namespace Stubs
{
    /// <summary>
    /// What AndroidJavaObject calls reach. Answers go back the way Android's UnitySendMessage does: on
    /// the main loop, GameObject.Find(name).SendMessage(method, text). The host (example, tests) plays
    /// the user's part with AnswerDialog, CancelDialog, PressOk, PickSong, Login, FailLogin, CancelLogin.
    /// </summary>
    public static class AndroidDevice
    {
        const string DialogObject = "DialogManager";
        const string SpotifyObject = "SpotifyCallbacks";
        const string ActivityClass = "com.unity3d.player.UnityPlayerActivity";

        // Non-readonly: tests reset statics by reflection.
        static string dataFile;
        static DeviceData data;
        static List<string> dialogs = new List<string>();
        static string pendingDialog;
        static bool pendingIsQuestion;
        static bool pickerOpen;
        static bool loginPending;
        static string loggedInAccount = "";
        static string played;
        static string playerState = "stopped";
        static string streamingState = "stopped";
        static int playlistsPage;
        static string tracksPlaylist;
        static int tracksPage;
        static int savedPage;
        static string searchQuery;
        static int searchPage;

        // ---- host side ----

        /// <summary>The data file; null looks for stubs/Device/device.json from the current folder up.</summary>
        public static string DataFile
        {
            get { return dataFile; }
            set
            {
                dataFile = value;
                data = null;
            }
        }

        /// <summary>Every dialog shown, as text: "title | message [button] [button]".</summary>
        public static List<string> Dialogs { get { return dialogs ?? (dialogs = new List<string>()); } }

        /// <summary>The dialog waiting for an answer, as text, or null.</summary>
        public static string PendingDialog { get { return pendingDialog; } }

        /// <summary>What the device player or the streaming player was last asked to play (path or uri).</summary>
        public static string Played { get { return played; } }

        /// <summary>The device player: "playing", "paused" or "stopped".</summary>
        public static string PlayerState { get { return playerState ?? "stopped"; } }

        /// <summary>Every account answers "not premium"; only a test's own call sets this to make the logged-in account premium.</summary>
        public static bool LoggedInAccountIsPremium;

        /// <summary>The streaming account logged in, "" when none.</summary>
        public static string LoggedInAccount { get { return loggedInAccount ?? ""; } }

        /// <summary>Whether the media picker is showing.</summary>
        public static bool PickerOpen { get { return pickerOpen; } }

        /// <summary>Whether the streaming service's login screen is showing.</summary>
        public static bool LoginPending { get { return loginPending; } }

        /// <summary>Clears all state (dialogs, login, player, paging); the data file is read again on next use.</summary>
        public static void Reset()
        {
            data = null;
            dialogs = new List<string>();
            pendingDialog = null;
            pendingIsQuestion = false;
            pickerOpen = false;
            loginPending = false;
            loggedInAccount = "";
            played = null;
            playerState = "stopped";
            streamingState = "stopped";
            playlistsPage = 0;
            tracksPlaylist = null;
            tracksPage = 0;
            savedPage = 0;
            searchQuery = null;
            searchPage = 0;
        }

        /// <summary>Types text into the question dialog and presses its OK button. False when no question is showing.</summary>
        public static bool AnswerDialog(string text)
        {
            if (pendingDialog == null || !pendingIsQuestion)
            {
                Debug.LogWarning("[device] no question dialog to answer");
                return false;
            }
            CloseDialog("answered \"" + text + "\"");
            Send(DialogObject, "OnSubmit", text ?? "");
            return true;
        }

        /// <summary>Presses the question dialog's cancel button. False when no question is showing.</summary>
        public static bool CancelDialog()
        {
            if (pendingDialog == null || !pendingIsQuestion)
            {
                Debug.LogWarning("[device] no question dialog to cancel");
                return false;
            }
            CloseDialog("cancelled");
            Send(DialogObject, "OnCancel", "");
            return true;
        }

        /// <summary>Presses OK: on a standard dialog it closes it; on a question it submits an empty answer.</summary>
        public static bool PressOk()
        {
            if (pendingDialog == null)
            {
                Debug.LogWarning("[device] no dialog showing");
                return false;
            }
            bool question = pendingIsQuestion;
            CloseDialog("OK");
            if (question)
                Send(DialogObject, "OnSubmit", "");
            else
                Send(DialogObject, "OnStandardOkPressed", "");
            return true;
        }

        /// <summary>Picks the device song with this number (as listed by the picker). False when there is none.</summary>
        public static bool PickSong(int index)
        {
            List<DeviceSong> songs = Data.songs;
            if (index < 0 || index >= songs.Count)
            {
                Debug.LogWarning("[device] no song " + index + " on the device (" + songs.Count + " songs)");
                return false;
            }
            pickerOpen = false;
            DeviceSong song = songs[index];
            Debug.Log("[device] picked song " + index + ": " + song.artist + " - " + song.songName);
            Dictionary<string, string> json = new Dictionary<string, string>();
            json["artist"] = song.artist;
            json["songName"] = song.songName;
            json["path"] = song.path;
            Send(SpotifyObject, "PickedSongFromDevice", ToJson(json));
            return true;
        }

        /// <summary>Logs into the streaming account of that name (any case); an unknown name fails the login.</summary>
        public static bool Login(string accountName)
        {
            loginPending = false;
            DeviceAccount account = FindAccount(accountName);
            if (account == null)
            {
                Debug.Log("[device] streaming login failed: no account \"" + accountName + "\"");
                Send(SpotifyObject, "LoginFailed", "");
                return false;
            }
            loggedInAccount = account.name;
            Debug.Log("[device] streaming login: " + account.name + (LoggedInAccountIsPremium ? " (premium)" : " (not premium)"));
            Send(SpotifyObject, "LoginSucceeded", account.name);
            return true;
        }

        public static void FailLogin()
        {
            loginPending = false;
            Debug.Log("[device] streaming login failed");
            Send(SpotifyObject, "LoginFailed", "");
        }

        public static void CancelLogin()
        {
            loginPending = false;
            Debug.Log("[device] streaming login cancelled");
            Send(SpotifyObject, "LoginCancelled", "");
        }

        // ---- bridge side (AndroidJavaObject) ----

        public static object GetStatic(string className, string fieldName)
        {
            if (className == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity")
                return new AndroidJavaObject(ActivityClass);
            // An unknown static field gives null and a warning in this stub. Unity's
            // AndroidJavaClass.GetStatic on a device throws an AndroidJavaException when Java has
            // no such field.
            Debug.LogWarning("[device] unknown static field " + className + "." + fieldName);
            return null;
        }

        public static object CallStatic(string className, string methodName, object[] args)
        {
            if (className == "java.util.Locale" && methodName == "getDefault")
                return new AndroidJavaObject("java.util.Locale");
            // An unknown class or static method gives null and a warning here. On a device, Unity
            // throws an AndroidJavaException when Java has no such class or method.
            Debug.LogWarning("[device] unknown static call " + className + "." + methodName);
            return null;
        }

        public static object Call(string className, string methodName, object[] args)
        {
            if (className == "java.util.Locale")
            {
                if (methodName == "getLanguage")
                    return Data.language ?? "";
                // Locale objects in this stub answer only getLanguage. Any other method gives null
                // and a warning, where Unity on a device would call the real Java method or throw.
                Debug.LogWarning("[device] unknown call " + className + "." + methodName);
                return null;
            }
            switch (methodName)
            {
                case "ShowQuestionDialogue":
                    ShowDialog(true, Arg(args, 0), Arg(args, 1), Arg(args, 2), Arg(args, 3));
                    return null;
                case "ShowStandardDialogue":
                    ShowDialog(false, Arg(args, 0), Arg(args, 1), null, Arg(args, 2));
                    return null;
                case "ShowMediaPicker":
                    ShowMediaPicker();
                    return null;
                case "PlayBuiltIn":
                    played = Arg(args, 0);
                    playerState = "playing";
                    Debug.Log("[device] player: play " + played);
                    return null;
                case "PauseBuiltIn":
                    if (playerState == "playing")
                        playerState = "paused";
                    Debug.Log("[device] player: pause");
                    return null;
                case "ResumeBuiltIn":
                    if (playerState == "paused")
                        playerState = "playing";
                    Debug.Log("[device] player: resume");
                    return null;
                case "StopBuiltIn":
                    playerState = "stopped";
                    Debug.Log("[device] player: stop");
                    return null;
                case "SetBuiltInVolume":
                    return null;
                case "AuthenticateSpotify":
                    AuthenticateSpotify();
                    return null;
                case "LogoutSpotify":
                    loggedInAccount = "";
                    streamingState = "stopped";
                    Debug.Log("[device] streaming logout");
                    Send(SpotifyObject, "LoggedOut", "");
                    return null;
                case "GetLoggedInAccount":
                    return LoggedInAccount;
                case "IsPremium":
                    return CurrentAccount() != null && LoggedInAccountIsPremium;
                case "GetPlayLists":
                    playlistsPage = 0;
                    SendPlaylistsPage(true);
                    return null;
                case "GetMorePlayLists":
                    SendPlaylistsPage(false);
                    return null;
                case "GetTracksForPlaylist":
                    tracksPlaylist = Arg(args, 0);
                    tracksPage = 0;
                    SendTracksPage(PlaylistTracks(), ref tracksPage, true, "ReachedEndOfPlaylistTracks");
                    return null;
                case "GetMoreTracksForPlaylist":
                    SendTracksPage(PlaylistTracks(), ref tracksPage, false, "ReachedEndOfPlaylistTracks");
                    return null;
                case "GetSavedTracks":
                    savedPage = 0;
                    SendTracksPage(SavedTracks(), ref savedPage, true, "ReachedEndOfSavedTracks");
                    return null;
                case "GetMoreSavedTracks":
                    SendTracksPage(SavedTracks(), ref savedPage, false, "ReachedEndOfSavedTracks");
                    return null;
                case "GetResultsForSearch":
                    searchQuery = Arg(args, 0) ?? "";
                    searchPage = 0;
                    SendTracksPage(SearchResults(), ref searchPage, true, "ReachedEndOfSearchTracks");
                    return null;
                case "GetMoreResultsForSearch":
                    SendTracksPage(SearchResults(), ref searchPage, false, "ReachedEndOfSearchTracks");
                    return null;
                case "PlaySpotifyTrack":
                    played = Arg(args, 0);
                    streamingState = "playing";
                    if (CurrentAccount() == null || !LoggedInAccountIsPremium)
                        Debug.LogWarning("[device] streaming: playing without a premium login");
                    Debug.Log("[device] streaming: play " + played);
                    return null;
                case "PauseSpotify":
                    if (streamingState == "playing")
                        streamingState = "paused";
                    Debug.Log("[device] streaming: pause");
                    return null;
                case "ResumeSpotify":
                    if (streamingState == "paused")
                        streamingState = "playing";
                    Debug.Log("[device] streaming: resume");
                    return null;
                case "StopSpotify":
                    streamingState = "stopped";
                    Debug.Log("[device] streaming: stop");
                    return null;
                case "FadeOutSpotify":
                    streamingState = "stopped";
                    Debug.Log("[device] streaming: fade out and stop");
                    return null;
                default:
                    // An activity method this stub does not know gives null and a warning. On a
                    // device, Unity's AndroidJavaObject.Call throws an AndroidJavaException for a
                    // method Java does not have.
                    Debug.LogWarning("[device] unknown call " + className + "." + methodName);
                    return null;
            }
        }

        // ---- the device's work ----

        static void ShowDialog(bool question, string title, string message, string btnNo, string btnOk)
        {
            string text = title + " | " + message + (question ? " [" + btnNo + "]" : "") + " [" + btnOk + "]";
            pendingDialog = text;
            pendingIsQuestion = question;
            Dialogs.Add(text);
            Debug.Log("[device] dialog: " + text);
        }

        static void CloseDialog(string how)
        {
            Debug.Log("[device] dialog " + how + ": " + pendingDialog);
            pendingDialog = null;
            pendingIsQuestion = false;
        }

        static void ShowMediaPicker()
        {
            pickerOpen = true;
            List<DeviceSong> songs = Data.songs;
            List<string> lines = new List<string>();
            for (int i = 0; i < songs.Count; i++)
                lines.Add("  " + i + ": " + songs[i].artist + " - " + songs[i].songName + " (" + songs[i].path + ")");
            Debug.Log("[device] media picker, " + songs.Count + " songs on the device:" + (lines.Count > 0 ? Environment.NewLine + string.Join(Environment.NewLine, lines) : ""));
        }

        static void AuthenticateSpotify()
        {
            loginPending = true;
            List<string> names = new List<string>();
            foreach (DeviceAccount a in Data.accounts)
                names.Add(a.name);
            Debug.Log("[device] streaming service login screen; accounts: " + string.Join(", ", names));
        }

        static DeviceAccount FindAccount(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            foreach (DeviceAccount a in Data.accounts)
            {
                if (string.Equals(a.name, name, StringComparison.OrdinalIgnoreCase))
                    return a;
            }
            return null;
        }

        static DeviceAccount CurrentAccount()
        {
            return FindAccount(loggedInAccount);
        }

        static void SendPlaylistsPage(bool first)
        {
            DeviceAccount account = CurrentAccount();
            List<DevicePlaylist> all = account != null ? account.playlists : new List<DevicePlaylist>();
            int size = PageSize;
            if (!first && playlistsPage * size >= all.Count)
            {
                Send(SpotifyObject, "ReachedEndOfPlaylists", "");
                return;
            }
            List<Dictionary<string, string>> page = new List<Dictionary<string, string>>();
            for (int i = playlistsPage * size; i < all.Count && i < (playlistsPage + 1) * size; i++)
                page.Add(Item(all[i].title, all[i].owner, all[i].ID));
            playlistsPage++;
            Send(SpotifyObject, "ReceivedPlaylists", ToJson(page));
        }

        // The first call sends page one (maybe empty); each later call the next page, or the end-of-list message.
        static void SendTracksPage(List<DeviceTrack> all, ref int pageIndex, bool first, string endMessage)
        {
            int size = PageSize;
            if (!first && pageIndex * size >= all.Count)
            {
                Send(SpotifyObject, endMessage, "");
                return;
            }
            List<Dictionary<string, string>> page = new List<Dictionary<string, string>>();
            for (int i = pageIndex * size; i < all.Count && i < (pageIndex + 1) * size; i++)
                page.Add(Item(all[i].title, all[i].artist, all[i].ID));
            pageIndex++;
            Send(SpotifyObject, "ReceivedTracks", ToJson(page));
        }

        static List<DeviceTrack> PlaylistTracks()
        {
            DeviceAccount account = CurrentAccount();
            if (account != null)
            {
                foreach (DevicePlaylist p in account.playlists)
                {
                    if (p.ID == tracksPlaylist)
                        return p.tracks;
                }
            }
            return new List<DeviceTrack>();
        }

        static List<DeviceTrack> SavedTracks()
        {
            DeviceAccount account = CurrentAccount();
            return account != null ? account.savedTracks : new List<DeviceTrack>();
        }

        // Every track in the data file whose title or artist contains the query (any case), each once.
        static List<DeviceTrack> SearchResults()
        {
            List<DeviceTrack> found = new List<DeviceTrack>();
            if (CurrentAccount() == null || string.IsNullOrWhiteSpace(searchQuery))
                return found;
            string q = searchQuery.Trim();
            HashSet<string> seen = new HashSet<string>();
            foreach (DeviceTrack t in AllTracks())
            {
                bool match = (t.title != null && t.title.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0)
                    || (t.artist != null && t.artist.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0);
                if (match && seen.Add(t.ID ?? t.title))
                    found.Add(t);
            }
            return found;
        }

        static IEnumerable<DeviceTrack> AllTracks()
        {
            foreach (DeviceAccount a in Data.accounts)
            {
                foreach (DevicePlaylist p in a.playlists)
                {
                    foreach (DeviceTrack t in p.tracks)
                        yield return t;
                }
                foreach (DeviceTrack t in a.savedTracks)
                    yield return t;
            }
            foreach (DeviceTrack t in Data.catalogue)
                yield return t;
        }

        static Dictionary<string, string> Item(string title, string artist, string id)
        {
            Dictionary<string, string> item = new Dictionary<string, string>();
            item["title"] = title;
            item["artist"] = artist;
            item["ID"] = id;
            return item;
        }

        static int PageSize { get { return Data.pageSize > 0 ? Data.pageSize : 3; } }

        static string Arg(object[] args, int i)
        {
            return args != null && i < args.Length && args[i] != null ? Convert.ToString(args[i], CultureInfo.InvariantCulture) : null;
        }

        static string ToJson(object value)
        {
            return JsonSerializer.Serialize(value, new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
        }

        // As Android's UnitySendMessage: delivered on the main loop to the active object of that name.
        static void Send(string objectName, string method, string arg)
        {
            EngineHost.RunOnMainThread(() =>
            {
                GameObject go = GameObject.Find(objectName);
                if (go != null)
                    go.SendMessage(method, arg);
                else
                    Debug.LogWarning("[device] no object \"" + objectName + "\" for " + method);
            });
        }

        // ---- the data file ----

        static DeviceData Data
        {
            get
            {
                if (data == null)
                    data = Load();
                return data;
            }
        }

        static DeviceData Load()
        {
            string path = FindDataFile();
            if (path == null)
            {
                Debug.LogError("[device] data file not found (" + (dataFile ?? "stubs/Device/device.json") + "): the device has no songs and no accounts");
                return Complete(null);
            }
            try
            {
                JsonSerializerOptions options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true, IncludeFields = true, ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
                return Complete(JsonSerializer.Deserialize<DeviceData>(File.ReadAllText(path), options));
            }
            catch (Exception e)
            {
                Debug.LogError("[device] cannot read " + path + ": " + e.Message);
                return Complete(null);
            }
        }

        // Missing lists read as empty ones.
        static DeviceData Complete(DeviceData d)
        {
            d = d ?? new DeviceData();
            d.songs = d.songs ?? new List<DeviceSong>();
            d.accounts = d.accounts ?? new List<DeviceAccount>();
            d.catalogue = d.catalogue ?? new List<DeviceTrack>();
            foreach (DeviceAccount a in d.accounts)
            {
                a.playlists = a.playlists ?? new List<DevicePlaylist>();
                a.savedTracks = a.savedTracks ?? new List<DeviceTrack>();
                foreach (DevicePlaylist p in a.playlists)
                    p.tracks = p.tracks ?? new List<DeviceTrack>();
            }
            return d;
        }

        static string FindDataFile()
        {
            if (dataFile != null)
                return File.Exists(dataFile) ? dataFile : null;
            string relative = Path.Combine("stubs", "Device", "device.json");
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            {
                string dir = start;
                for (int up = 0; up <= 4 && !string.IsNullOrEmpty(dir); up++)
                {
                    string candidate = Path.Combine(dir, relative);
                    if (File.Exists(candidate))
                        return candidate;
                    dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
                }
            }
            return null;
        }

        class DeviceData
        {
            public string language;
            public int pageSize;
            public List<DeviceSong> songs;
            public List<DeviceAccount> accounts;
            public List<DeviceTrack> catalogue;
        }

        class DeviceSong
        {
            public string artist;
            public string songName;
            public string path;
        }

        class DeviceAccount
        {
            public string name;
            public List<DevicePlaylist> playlists;
            public List<DeviceTrack> savedTracks;
        }

        class DevicePlaylist
        {
            public string title;
            public string owner;
            public string ID;
            public List<DeviceTrack> tracks;
        }

        class DeviceTrack
        {
            public string title;
            public string artist;
            public string ID;
        }
    }
}

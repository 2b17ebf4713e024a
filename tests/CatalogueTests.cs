/*
 * Exercises ContentDownloadController's catalogue handling against two local HTTP servers that
 * xUnit builds once per test class. CmsServer runs the CMS project as a child dotnet process, and
 * TinyCms answers every request with one fixed listing. Each test starts from TestWorld.Reset,
 * which returns the data folder the controller reads and writes. A test then either fetches the
 * real listing and steps the engine until an event fires, or plants a catalogue through private
 * fields and checks the lock, unlock and missing-asset rules directly. JSONCache and
 * DownloadedIDs.txt in that folder are read back to confirm what was saved.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

/// <summary>The CMS stand-in (stubs/cms), started once for the catalogue tests on a free port.</summary>
public sealed class CmsServer : IDisposable
{
    /// <summary>
    /// Base address with no trailing slash, set only after the server has printed that it is
    /// listening.
    /// </summary>
    public readonly string Url;
    /// <summary>
    /// The child dotnet process; only Dispose kills it, so the fixture must be disposed for the
    /// process and its port to be released.
    /// </summary>
    readonly Process process;

    public CmsServer()
    {
        // Binding to port 0 lets the OS choose a free port; the listener is stopped at once so the
        // child process can bind the same number.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        string folder = Path.Combine(TestWorld.RepoRoot, "stubs", "cms");
        // Takes the newest Cms.dll anywhere under bin, so whichever build was written last is the
        // one run; First throws if no build exists.
        string dll = Directory.GetFiles(Path.Combine(folder, "bin"), "Cms.dll", SearchOption.AllDirectories)
            .OrderByDescending(File.GetLastWriteTimeUtc).First();
        ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + dll + "\" " + port)
        {
            WorkingDirectory = folder,
            RedirectStandardOutput = true,
            UseShellExecute = false,
        };
        process = Process.Start(start);
        // Set from the output-reading thread once a line containing "listening" arrives; the
        // constructor blocks on it.
        ManualResetEventSlim ready = new ManualResetEventSlim();
        // The handler is attached before BeginOutputReadLine, and redirected output is not
        // delivered until that call, so no early line is missed.
        process.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.Contains("listening")) ready.Set(); };
        process.BeginOutputReadLine();
        // Fails the fixture after 10 seconds rather than letting tests talk to a port nobody
        // serves.
        if (!ready.Wait(TimeSpan.FromSeconds(10)))
            throw new TimeoutException("CMS stand-in did not start within 10 s");
        Url = "http://127.0.0.1:" + port;
    }

    public void Dispose()
    {
        // Kill, then wait up to 5 seconds for the exit before releasing the handle.
        process.Kill();
        process.WaitForExit(5000);
        process.Dispose();
    }
}

/// <summary>
/// Both fixtures are created once and shared by every test in the class, while this constructor and
/// Dispose run around each test.
/// </summary>
public class CatalogueTests : IClassFixture<CmsServer>, IClassFixture<TinyCms>, IDisposable
{
    /// <summary>
    /// The folder returned by TestWorld.Reset, where the controller keeps JSONCache and
    /// DownloadedIDs.txt.
    /// </summary>
    readonly string data;
    readonly TinyCms tiny;

    public CatalogueTests(CmsServer cms, TinyCms tiny)
    {
        this.tiny = tiny;
        // Read by CMSRequests' static initialiser, which TestWorld.Reset runs again.
        Environment.SetEnvironmentVariable("BRUSHTIME_CMS_URL", cms.Url);
        data = TestWorld.Reset();
        // Every test starts online; the offline case of the theory below changes this.
        EngineHost.InternetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        MainThreadEvents.Init();
    }

    public void Dispose()
    {
        // Clears the address so the next test class does not inherit it.
        Environment.SetEnvironmentVariable("BRUSHTIME_CMS_URL", null);
        // Restores reachability in case the offline case set it to NotReachable.
        EngineHost.InternetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
    }

    /// <summary>
    /// Looked up on every use rather than stored, so a test always gets the instance current at the
    /// call.
    /// </summary>
    static ContentDownloadController Downloads { get { return ContentDownloadController.Instance; } }

    static void SetBrushCount(int count)
    {
        // The lock checks read this count at call time, so the tests change it between asserts
        // with no refresh call.
        PlayerPrefs.SetInt("BrushCount", count);
    }

    static BaseJSONObject Item(int id, AssetCategory category, int brushesNeeded)
    {
        // fileID is id + 1000 and fileSrc is /files/{id}.zip, so Item(10, ...) gets file 1010 at
        // /files/10.zip; a downloaded path such as /1010/ follows the fileID.
        return new BaseJSONObject { id = id, category = category, brushesNeeded = brushesNeeded, title = "Item " + id,
            fileID = id + 1000, fileSrc = "/files/" + id + ".zip", fileExtension = ".zip", fileType = "zip" };
    }

    // A small catalogue in place of the CMS listing: backgrounds 10 (0 brushes), 11 (2), 12 (5), character 20 (3).
    static void SeedCatalogue()
    {
        List<BaseJSONObject> items = new List<BaseJSONObject>
        {
            Item(10, AssetCategory.Background, 0), Item(11, AssetCategory.Background, 2),
            Item(12, AssetCategory.Background, 5), Item(20, AssetCategory.Character, 3),
        };
        // Writes the private fields through reflection so the controller treats these four items
        // as a finished cache without any request; if either field is renamed, GetField returns
        // null and SetValue throws.
        Type type = typeof(ContentDownloadController);
        type.GetField("_cachedJSONObjects", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Downloads, items);
        type.GetField("_jsonCacheComplete", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Downloads, true);
    }

    /// <summary>
    /// Holds one line per download in the form id||path.
    /// </summary>
    string DownloadedList { get { return Path.Combine(data, "DownloadedIDs.txt"); } }

    // The listing comes through the request queue; texts replace the built-in ones, items are parsed and saved.
    [Fact]
    public void CatalogueIsFetchedParsedAndSaved()
    {
        // Read before the fetch, so the later NotEqual shows that the CMS text replaced the
        // built-in one rather than matching it already.
        string builtIn = TextManager.GetTextForID(327);
        bool complete = false;
        // Subscribed before UpdateCache so a completion raised during stepping is not missed.
        Downloads.OnJSONCacheComplete += () => complete = true;

        Downloads.UpdateCache();
        // Steps the engine until the flag is set; the name labels the failure if it never is.
        TestWorld.StepUntil(() => complete, "OnJSONCacheComplete");

        Assert.False(Downloads.ConnectionError);
        Assert.True(Downloads.HasCache);
        Assert.Equal("Let's get brushing!", TextManager.GetTextForID(327));
        Assert.NotEqual(builtIn, TextManager.GetTextForID(327));
        Assert.Equal("Olé! Halfway there!", TextManager.GetTextForID(329));
        // Ids come back ordered by brushes needed within a category; the unfiltered call counts
        // all 12 listing items.
        Assert.Equal(new[] { 101, 102, 103 }, Downloads.GetIDsSortedByBrushCount(AssetCategory.Background));
        Assert.Equal(new[] { 401, 402, 403 }, Downloads.GetIDsSortedByBrushCount(AssetCategory.Dance));
        Assert.Equal(12, Downloads.GetIDsSortedByBrushCount().Count);
        Assert.Equal("Astro Cat", Downloads.GetNameForID(303));
        Assert.Equal(10, Downloads.GetBrushesNeeded(303));

        // The cache file holds the parsed items as JSON, so the same 12 come back; robot 301's
        // fields come from the CMS listing, not from the Item helper's +1000 rule.
        List<BaseJSONObject> saved = JsonConvert.DeserializeObject<List<BaseJSONObject>>(File.ReadAllText(Path.Combine(data, "JSONCache")));
        Assert.Equal(12, saved.Count);
        BaseJSONObject robot = saved.Single(e => e.id == 301);
        Assert.Equal(AssetCategory.Character, robot.category);
        Assert.Equal(2301, robot.fileID);
        Assert.Equal(".bundle", robot.fileExtension);
        Assert.Equal("/files/char-robot.bundle", robot.fileSrc);
    }

    // A callback that asks for more while another request waits: still one request at a time, each callback once with its own answer.
    [Fact]
    public void RequestsMadeInACallbackWaitTheirTurn()
    {
        List<string> answers = new List<string>();
        // The text request is queued first, and its callback queues a third request while the
        // listing request is still waiting.
        WebRequestManager.Request(CMSRequests.textURL, text =>
        {
            answers.Add("text " + text.Contains("Astro Cat"));
            WebRequestManager.Request(CMSRequests.baseURL + "/", page => answers.Add("page " + page.Contains("stand-in")));
        });
        WebRequestManager.Request(CMSRequests.allURL, all => answers.Add("all " + all.Contains("Astro Cat")));
        TestWorld.StepUntil(() => answers.Count >= 3, "three answers");

        // The nested page request finishes after the listing, so it joined the back of the queue.
        // The text answer lacks "Astro Cat" and reads False. The exact match also shows that no
        // callback ran twice before the check.
        Assert.Equal(new[] { "text False", "all True", "page True" }, answers);
    }

    // From the start: loading finished -> catalogue -> every unlocked missing item; then one item by its button.
    [Fact]
    public void UnlockedItemsDownloadWhenLoadingFinishes()
    {
        ContentController content = ContentController.Instance;
        bool done = false;
        Downloads.OnAllDownloadsComplete += () => done = true;

        // MenuController keeps the loading-finished event as a private static delegate; a null
        // value means nothing subscribed, so the assert confirms the controller hooked itself up
        // before the test raises the event.
        Delegate loadingFinished = (Delegate)typeof(MenuController).GetField("OnLoadingFinished", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        Assert.NotNull(loadingFinished);
        loadingFinished.DynamicInvoke();
        TestWorld.StepUntil(() => done, "OnAllDownloadsComplete");

        // One line per unlocked item, in order. A zip item records a folder path ending in a
        // slash; any other file records a file path named by its fileID.
        Assert.Equal(new[] { "101||/1101/", "201||/1201.wav", "301||/2301.bundle", "401||/2401.bundle" }, File.ReadAllLines(DownloadedList));
        foreach (string layer in new[] { "Background.png", "Midground.png", "Foreground.png" })
            Assert.True(File.Exists(Path.Combine(data, "1101", layer)), layer);
        // The archive is deleted once it has been unpacked into its folder.
        Assert.False(File.Exists(Path.Combine(data, "1101.zip")));
        string files = Path.Combine(TestWorld.RepoRoot, "stubs", "cms", "content", "files");
        Assert.Equal(File.ReadAllBytes(Path.Combine(files, "track-minty-groove.wav")), File.ReadAllBytes(Path.Combine(data, "1201.wav")));
        Assert.Equal(File.ReadAllBytes(Path.Combine(files, "char-robot.bundle")), File.ReadAllBytes(Path.Combine(data, "2301.bundle")));
        // Item 102 is not unlocked at the starting count, so its folder is never created.
        Assert.False(Directory.Exists(Path.Combine(data, "1102")));
        Assert.Equal(0, Downloads.CountMissingAssets());
        // The content list holds 103 even though it was not downloaded.
        Assert.Contains(103, content.sortedBackgroundIDs);

        // One brush unlocks 202 and 402; the download button fetches one of them.
        SetBrushCount(1);
        Assert.Equal(2, Downloads.CountMissingAssets());
        bool fetched = false;
        // Fetches only the named item; the callback marks the end of that download.
        Downloads.DownloadMissingAsset(202, () => fetched = true);
        TestWorld.StepUntil(() => fetched, "the download of item 202");
        Assert.False(Downloads.IsMissingAsset(202));
        Assert.True(Downloads.IsMissingAsset(402));
        Assert.True(File.Exists(Path.Combine(data, "1202.wav")));
    }

    // Offline (the platform says so), failing (nothing answers at the listing's address) or refused (an error status):
    // the saved copy and an alert.
    [Theory]
    [InlineData("offline")]
    [InlineData("closed")]
    [InlineData("error")]
    public void WithoutTheCmsTheSavedCatalogueIsUsedWithAnAlert(string cmsState)
    {
        // A saved copy of two items, written before start, is what the controller must fall back
        // to.
        File.WriteAllText(Path.Combine(data, "JSONCache"), JsonConvert.SerializeObject(new[] { Item(10, AssetCategory.Background, 0), Item(11, AssetCategory.Background, 2) }));
        bool reachable = cmsState != "offline";
        EngineHost.InternetReachability = reachable ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
        // Taking a free port and then stopping the listener leaves an address where nothing
        // answers, so the connect fails. For "error" the listing instead goes to TinyCms's /error,
        // which answers with an error status in its body.
        TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        CMSRequests.allURL = cmsState == "error" ? tiny.Url + "/error" : "http://127.0.0.1:" + ((IPEndPoint)closed.LocalEndpoint).Port + "/api/index.php/page";
        closed.Stop();

        Scenes.Start();
        // The reachable cases show a connection alert naming the brand; the offline case shows the
        // no-internet text instead.
        string alert = reachable ? "Can't connect to: " + TextManager.GetTextForID(TextID.drabefen_brand_name) : TextManager.GetTextForID(TextID.global_alert_no_internet);
        TestWorld.StepUntil(() => Stubs.AndroidDevice.Dialogs.Any(d => d.Contains(alert)), "the alert: " + alert);

        // The alert comes in the same call that completes the cache.
        Assert.True(Downloads.HasCache);
        Assert.True(Downloads.ConnectionError);
        Assert.Equal(new[] { 10, 11 }, Downloads.GetIDsSortedByBrushCount(AssetCategory.Background));
        // Nothing was downloaded: the list file is either absent or empty.
        Assert.False(File.Exists(DownloadedList) && File.ReadAllLines(DownloadedList).Length > 0);
    }

    [Fact]
    public void LocksAndNextUnlockFollowTheBrushCount()
    {
        // Before any SetBrushCount the asserts expect a count under 2, so of the seeded items only
        // 10 (0 brushes) is open.
        SeedCatalogue();

        // Id 1 is not in the seeded catalogue and is not reported as locked.
        Assert.False(Downloads.IsLocked(1));
        Assert.False(Downloads.IsLocked(10));
        Assert.True(Downloads.IsLocked(11));
        // The next unlock in a category is its locked item needing the fewest brushes: 11 (2)
        // comes before 12 (5), and 20 is alone in Character.
        Assert.True(Downloads.IsNextUnlock(11, AssetCategory.Background));
        Assert.False(Downloads.IsNextUnlock(12, AssetCategory.Background));
        Assert.False(Downloads.IsNextUnlock(10, AssetCategory.Background));
        Assert.True(Downloads.IsNextUnlock(20, AssetCategory.Character));
        Assert.False(Downloads.IsNextUnlock(11, AssetCategory.All));
        // Across categories the next is 11, which needs 2 against 20's 3. Going from 1 to 2
        // brushes unlocks 11; going from 2 to 2 unlocks nothing, so the result is null.
        Assert.Equal(11, Downloads.GetInfoForNextAssetToUnlock().id);
        Assert.Equal(11, Downloads.GetInfoForAssetUnlocked(1, 2).id);
        Assert.Null(Downloads.GetInfoForAssetUnlocked(2, 2));
        Assert.False(Downloads.HasUnlockedAll());

        SetBrushCount(2);
        // At 2 brushes 11 opens; the next overall is 20 (3), and 12 still needs 5 − 2 = 3 more.
        Assert.False(Downloads.IsLocked(11));
        Assert.True(Downloads.IsNextUnlock(12, AssetCategory.Background));
        Assert.Equal(20, Downloads.GetInfoForNextAssetToUnlock().id);
        Assert.Equal(3, ContentController.Instance.BrushesNeeded(12));

        SetBrushCount(5);
        // A count of 5 covers the largest requirement, so everything is unlocked.
        Assert.True(Downloads.HasUnlockedAll());
    }

    [Fact]
    public void MissingAssetsAreTheUnlockedOnesNotDownloaded()
    {
        SeedCatalogue();
        // Marks 10 as downloaded at /1010/, in the id||path format.
        File.WriteAllLines(DownloadedList, new[] { "10||/1010/" });

        Assert.False(Downloads.IsMissingAsset(10));
        // IsMissingAsset reports 11 although it is locked, while CountMissingAssets counts only
        // unlocked items, so the count stays 0.
        Assert.True(Downloads.IsMissingAsset(11));
        Assert.Equal(0, Downloads.CountMissingAssets());
        Assert.False(Downloads.IsMissingAssets());

        SetBrushCount(3);
        // At 3 brushes, 11 (2) and 20 (3) are open and not downloaded, while 12 (5) is still
        // locked, giving 2.
        Assert.Equal(2, Downloads.CountMissingAssets());
        Assert.True(Downloads.IsMissingAssets());
        Assert.Equal("/1010/", Downloads.GetAsset(10).path);
    }

    // The CMS hasn't the file (404): nothing is recorded, so the item stays missing, in the bulk download and from its button.
    [Fact]
    public void FailedDownloadsAreNotRecorded()
    {
        SeedCatalogue();
        bool done = false;
        Downloads.OnAllDownloadsComplete += () => done = true;
        // The seeded items point at /files/{id}.zip on the CMS server; the bulk run still ends by
        // raising OnAllDownloadsComplete.
        Downloads.DownloadMissingAssets();
        TestWorld.StepUntil(() => done, "OnAllDownloadsComplete");
        Assert.True(Downloads.IsMissingAsset(10));

        bool fetched = false;
        // The single-item callback fires even when the download fails, yet nothing is recorded.
        Downloads.DownloadMissingAsset(10, () => fetched = true);
        TestWorld.StepUntil(() => fetched, "the download of item 10");
        Assert.True(Downloads.IsMissingAsset(10));
    }

    [Fact]
    public void ClearingAnIdListedTwiceKeepsTheOthers()
    {
        File.WriteAllLines(DownloadedList, new[] { "5||/a/", "7||/b.wav", "5||/c/", "8||/d/" });

        // Both lines with id 5 are removed, and the others keep their order.
        Downloads.ClearAssetFromDownloadedList(5);

        Assert.Equal(new[] { "7||/b.wav", "8||/d/" }, File.ReadAllLines(DownloadedList));
    }

    [Fact]
    public void ArchiveWithAnEntryOutsideItsFolderIsRefusedAndDeleted()
    {
        // A random name, so that no file left from another run can make the final checks pass or
        // fail.
        string outside = "evil-" + Guid.NewGuid().ToString("N") + ".txt";
        string zip = Path.Combine(data, "900.zip");
        using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
        {
            // Seen from data/900, "../name" resolves to data/name and "../../name" to the folder
            // above data; the last two asserts check both places.
            foreach (string name in new[] { "Background.png", "../" + outside, "../../" + outside })
                using (StreamWriter writer = new StreamWriter(archive.CreateEntry(name).Open()))
                    writer.Write("x");
        }

        // UnZipFile is a private coroutine reached through reflection; its callback fails the test
        // if the archive is accepted. Draining the enumerator with MoveNext runs the coroutine to
        // its end without stepping the engine.
        IEnumerator unzip = (IEnumerator)typeof(ContentDownloadController).GetMethod("UnZipFile", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(Downloads, new object[] { zip, "900", new Action(() => Assert.Fail("a refused archive counts as unpacked")) });
        while (unzip.MoveNext()) { }

        Assert.False(File.Exists(zip));
        // The target folder exists but is empty, so even the in-folder entry Background.png is not
        // kept.
        Assert.Empty(Directory.GetFiles(Path.Combine(data, "900")));
        Assert.False(File.Exists(Path.Combine(data, outside)));
        Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(data), outside)));
    }
}

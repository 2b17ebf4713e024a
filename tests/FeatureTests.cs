/*
 * Drives whole app features through scripted taps, waits and dialog answers, then checks the
 * resulting screens, saved files and device state. Launch, Restart, Do and OnScreen come from
 * ScreenTests through the static import. The device, its music picker and the streaming account
 * are faked through the AndroidDevice stub. TinyCms serves a catalogue of one text and one
 * background to tests that pass its address to Launch. Several tests instead build a bare scene
 * with EngineHost.BuildScene and step frames by hand to check a single component.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Utilities;
using Stubs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Xunit;
using static ScreenTests;

/// <summary>A tiny CMS on 127.0.0.1: every GET gets one listing, a text (id 9999) and one locked background (id 42);
/// /error gets an error status.</summary>
public sealed class TinyCms : IDisposable
{
    /// <summary>
    /// The raw listing body. The text's title keeps its HTML entity, which GetTextValues returns
    /// unchanged and TextManager decodes (see PublicCallsNoScreenUses).
    /// </summary>
    public const string Listing = "{\"status\":\"success\",\"data\":{\"data\":[" +
        "{\"id\":9999,\"type\":5,\"ref\":\"greeting\",\"title\":[{\"value\":\"Ol&#225;\"}]}," +
        "{\"id\":42,\"type\":4,\"ref\":5,\"title\":[{\"value\":\"Moon Base\"}],\"image\":{\"src\":\"/i.png\"}," +
        "\"file\":{\"id\":4200,\"src\":\"/files/moon.zip\",\"type\":\"zip\"}}]}}";
    public readonly string Url;
    readonly HttpListener listener = new HttpListener();

    public TinyCms()
    {
        // Same free-port trick as CmsServer: bind to port 0, read the number, then release it for
        // the HttpListener.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        Url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        // HttpListener prefixes must end in a slash.
        listener.Prefixes.Add(Url + "/");
        listener.Start();
        // Serves one request at a time on a background thread, so the thread never keeps the test
        // process alive.
        new Thread(() =>
        {
            // GetContext throws once Dispose closes the listener; the empty catch then ends the
            // loop and the thread quietly.
            try
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    // Only the path /error changes the body; every other path or method gets the
                    // listing, and the HTTP status is left at its default.
                    byte[] body = Encoding.UTF8.GetBytes(context.Request.Url.AbsolutePath == "/error" ? "{\"status\":\"error\",\"message\":\"No pages\"}" : Listing);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }
            catch (Exception) { }
        }) { IsBackground = true }.Start();
    }

    public void Dispose()
    {
        // Closing makes the blocked GetContext throw, which stops the serving thread.
        listener.Close();
    }
}

/// <summary>Sharing, the streaming menu, device songs, the scene's components and the public calls no screen uses, from the start, and the rules and error paths they rest on.</summary>
public class FeatureTests : IClassFixture<TinyCms>, IDisposable
{
    readonly TinyCms cms;

    public FeatureTests(TinyCms cms)
    {
        this.cms = cms;
    }

    public void Dispose()
    {
        // Clears the CMS address variable so it does not carry into the next test.
        Environment.SetEnvironmentVariable("BRUSHTIME_CMS_URL", null);
    }

    static int[] Question()
    {
        // Pulls every integer from the pending dialog in order, so "what is 3 + 7?" gives [3, 7];
        // the sum tests use the first two.
        return Regex.Matches(AndroidDevice.PendingDialog, @"\d+").Select(m => int.Parse(m.Value)).ToArray();
    }

    static int Rows()
    {
        // Counts the active children of the streaming list; inactive rows are ignored.
        return Scenes.SpotifyRows.Cast<Transform>().Count(t => t.gameObject.activeSelf);
    }

    static string UserAdded()
    {
        // The file of user-added tracks in the persistent data folder.
        return File.ReadAllText(Path.Combine(EngineHost.PersistentDataPath, "UserAddedTracks"));
    }

    [Fact]
    public void ShareAsksTheSumThenSharesTheLink()
    {
        Launch();
        // Brushing and then skipping reaches the screen whose RecommendButton opens the sum
        // question.
        Do("tap BrushButton", "wait 5", "tap SkipButton", "wait 6", "tap RecommendButton", "wait 0.1");
        int[] n = Question();
        // Answering with the correct sum lets the share go through.
        Do("answer " + (n[0] + n[1]), "wait 1");
        // The share sent must carry exactly the fields the controller builds for the dialog.
        Dictionary<string, string> props = ContentController.Instance.GetFacebookShareDialogData();
        Assert.Equal(1, Facebook.Unity.FB.ShareCount);
        Assert.Equal(new Uri(props["link"]), Facebook.Unity.FB.LastShare.ContentURL);
        Assert.Equal(props["caption"], Facebook.Unity.FB.LastShare.Title);
        Assert.Equal(props["description"], Facebook.Unity.FB.LastShare.Description);
        Assert.Equal(new Uri(props["picture"]), Facebook.Unity.FB.LastShare.PhotoURL);
        // The share is also logged as an analytics event.
        Assert.Contains("FacebookShare", FlurryAgent.Events);
    }

    [Fact]
    public void SumCheck_WrongOrNoNumberGetsTheAlertAndCancelDoesNothing()
    {
        Launch();
        Do("tap BrushButton", "wait 5", "tap SkipButton", "wait 6");
        foreach (string mistake in new[] { "wrong", "junk" })
        {
            Do("tap RecommendButton", "wait 0.1");
            // Both operands range from 1 to 10.
            Assert.Matches(@"what is ([1-9]|10) \+ ([1-9]|10)\?", AndroidDevice.PendingDialog);
            int[] n = Question();
            // The first round answers one more than the sum, and the second a word with no digits;
            // both get the wrong-answer alert, which ok dismisses.
            Do("answer " + (mistake == "wrong" ? (n[0] + n[1] + 1).ToString() : "seven"), "wait 0.5");
            Assert.StartsWith("Wrong answer", AndroidDevice.PendingDialog);
            Do("ok", "wait 0.5");
        }
        // Cancel closes the question with no alert and no share.
        Do("tap RecommendButton", "wait 0.1", "cancel", "wait 1");
        Assert.Null(AndroidDevice.PendingDialog);
        Assert.Equal(0, Facebook.Unity.FB.ShareCount);
    }

    [Fact]
    public void StreamingMenuBrowsesPagesAndAddsATrack()
    {
        Launch(cmsUrl: cms.Url);
        // Set before login so the account is accepted as premium.
        AndroidDevice.LoggedInAccountIsPremium = true;
        Do("tap CustomiseButton", "wait 1", "tap SongTab", "wait 1", "tap AddFromStreamingButton", "wait 0.2");
        // Tapping the button only starts a login; the menu opens after the login answer.
        Assert.True(AndroidDevice.LoginPending);
        Do("login sunny_parent", "wait 1");
        Assert.True(Scenes.Spotify.isShown);
        Assert.Contains("Library", OnScreen);

        // Playlists: a page of three, one more on scrolling to the end, then the end of the list.
        Do("tap Playlists", "wait 0.2");
        Assert.Equal(3, Rows());
        Do("scroll", "wait 0.2");
        Assert.Equal(4, Rows());
        Assert.Contains("Party Mix", OnScreen);
        // Two more scrolls add nothing once the list is exhausted.
        Do("scroll", "wait 0.2", "scroll", "wait 0.2");
        Assert.Equal(4, Rows());

        // A playlist's tracks load in the same way, showing five rows after one scroll.
        Do("tap Morning Brush", "wait 0.2", "scroll", "wait 0.2");
        Assert.Equal(5, Rows());
        Assert.Contains("Rinse and Shine - The Bristle Band", OnScreen);
        // Back returns to the playlist list, not to the top menu.
        Do("tap SpotifyBackButton", "wait 0.2");
        Assert.Contains("Bedtime Calm", OnScreen);
        Do("tap SpotifyBackButton", "wait 0.2", "tap Library", "wait 0.2", "scroll", "wait 0.2");
        Assert.Equal(4, Rows());
        Assert.Contains("Happy Gums - Lullaby Lane", OnScreen);
        Do("tap SpotifyBackButton", "wait 0.2", "tap Search", "wait 0.2");
        // Search starts empty, with the field shown and no rows until something is typed.
        Assert.True(Scenes.SearchField.activeSelf);
        Assert.Equal(0, Rows());
        Do("type foam", "wait 0.2", "type teeth", "wait 0.2");
        // After the second query, three results show.
        Assert.Equal(3, Rows());
        Assert.Contains("Wake Up Teeth - The Bristle Band", OnScreen);

        // A picked track becomes a user-added song.
        Do("tap Wake Up Teeth", "wait 1");
        CustomiseMenu customise = Scenes.Customise;
        Assert.True(customise.isShown);
        Assert.Equal("Wake Up Teeth", customise.songTitleText.text);
        // User-added tracks take negative ids starting at -5000.
        Assert.Equal(-5000, customise.currentTrack.id);
        Assert.True(customise.currentTrack.isFromSpotify);
        // The picked track's streaming URI is saved with the user-added tracks.
        Assert.Contains("spotify:track:wakeupteeth", UserAdded());

        // Settings shows the account; Disconnect logs out.
        Do("tap CustomiseBackButton", "wait 1", "tap SettingsButton", "wait 1");
        Assert.Contains("sunny_parent", OnScreen);
        Do("tap DisconnectButton", "wait 0.2");
        // Disconnect empties the logged-in account, and the settings row returns to the login
        // prompt.
        Assert.Equal("", AndroidDevice.LoggedInAccount);
        Assert.Contains("Log in to streaming", OnScreen);
        Assert.DoesNotContain("sunny_parent", OnScreen);
    }

    [Fact]
    public void Streaming_PremiumOnlyFailuresAndNoConnectionAreRefused()
    {
        Launch(cmsUrl: cms.Url);
        Do("tap CustomiseButton", "wait 1", "tap SongTab", "wait 1");
        // The premium flag is not set here, so rainy_parent's login is refused: the menu stays
        // closed, the account is emptied and an alert explains why.
        Do("tap AddFromStreamingButton", "wait 0.2", "login rainy_parent", "wait 1");
        Assert.False(Scenes.Spotify.isShown);
        Assert.Equal("", AndroidDevice.LoggedInAccount);
        Assert.Contains(AndroidDevice.Dialogs, d => d.StartsWith("Spotify Premium only"));
        Do("ok", "wait 0.2");

        // Counted before the failing login, so the assert below sees that at least one dialog was
        // added.
        int dialogs = AndroidDevice.Dialogs.Count;
        Do("tap AddFromStreamingButton", "wait 0.2", "login-fail", "wait 1");
        Assert.False(Scenes.Spotify.isShown);
        Assert.True(AndroidDevice.Dialogs.Count > dialogs);
        // A cancelled login simply returns to Customise.
        Do("ok", "wait 0.2", "tap AddFromStreamingButton", "wait 0.2", "login-cancel", "wait 1");
        Assert.False(Scenes.Spotify.isShown);
        Assert.True(Scenes.Customise.isShown);

        // Settings' own login refuses the same account.
        Do("tap CustomiseBackButton", "wait 1", "tap SettingsButton", "wait 1", "tap LoginButton", "login rainy_parent", "wait 1");
        Assert.Contains("Log in to streaming", OnScreen);
        Assert.Equal("", AndroidDevice.LoggedInAccount);

        // Offline: no login at all, only the alert.
        Launch();
        Do("tap CustomiseButton", "wait 1", "tap SongTab", "wait 1", "tap AddFromStreamingButton", "wait 0.2");
        // The check comes before any login starts, so no login is pending.
        Assert.False(AndroidDevice.LoginPending);
        Assert.StartsWith("Spotify isn't available", AndroidDevice.PendingDialog);
    }

    [Fact]
    public void DeviceSongIsKeptShownAndPlayed()
    {
        Launch();
        Do("tap CustomiseButton", "wait 1", "tap SongTab", "wait 1", "tap AddFromDeviceButton");
        // The device picker opens; pick 0 chooses its first entry.
        Assert.True(AndroidDevice.PickerOpen);
        Do("pick 0", "wait 2");
        Assert.Equal("Sparkly Smile", Scenes.Customise.songTitleText.text);
        Assert.Equal("The Bristle Band", Scenes.Customise.songArtistText.text);

        // The restart shows that the choice was saved, not just held in memory.
        Restart();
        Do("tap CustomiseButton", "wait 1", "tap SongTab", "wait 1");
        Assert.Equal("Sparkly Smile", Scenes.Customise.songTitleText.text);
        Do("tap BrushTab", "wait 6");
        // Brushing plays the picked file by its device path.
        Assert.Equal("/storage/emulated/0/Music/sparkly_smile.mp3", AndroidDevice.Played);
        Assert.Equal("playing", AndroidDevice.PlayerState);
        Do("tap PauseButton", "wait 1");
        Assert.Equal("paused", AndroidDevice.PlayerState);
        Do("tap ResumeButton", "wait 1");
        Assert.Equal("playing", AndroidDevice.PlayerState);
    }

    [Fact]
    public void UserAddedIds_CountDownFromMinus5000()
    {
        Launch();
        Do("tap CustomiseButton", "wait 1", "tap SongTab", "wait 1");
        // Two picks give two user-added tracks; the second has no artist, which is shown as
        // Unknown.
        Do("tap AddFromDeviceButton", "pick 0", "wait 2", "tap AddFromDeviceButton", "pick 2", "wait 2");
        ContentController content = ContentController.Instance;
        Assert.Contains(-5000, content.sortedTrackIDs);
        Assert.Contains(-5001, content.sortedTrackIDs);
        Assert.Equal("Voice Memo 12", content.GetNameForBuiltInAsset(-5001));
        Assert.Equal("Unknown", Scenes.Customise.songArtistText.text);
        // One line per added track, with empty lines ignored.
        Assert.Equal(2, UserAdded().Split('\n', StringSplitOptions.RemoveEmptyEntries).Length);
        // Built-in ids are -1 and so on: the first new id is clamped to -5000, the next counts down from the lowest.
        Assert.Equal(-5001, content.sortedTrackIDs.Min());
    }

    [Fact]
    public void SongCarousel_OfflineWithADeviceSongWrapsToTheFirstBuiltInSong()
    {
        Launch();
        Do("tap CustomiseButton", "wait 1", "tap SongTab", "wait 1", "tap AddFromDeviceButton", "pick 0", "wait 2");
        // After a restart, the saved device song must not be added to the track list a second
        // time.
        Restart();
        List<int> ids = ContentController.Instance.sortedTrackIDs;
        Assert.Equal(ids.Distinct().Count(), ids.Count);
        Do("tap CustomiseButton", "wait 1", "tap SongTab", "wait 1");
        Assert.Equal("Sparkly Smile", Scenes.Customise.songTitleText.text);
        // Next from the device song wraps to the start of the list.
        Do("tap NextButton", "wait 2");
        Assert.Equal(ids[0], Scenes.Customise.currentTrack.id);
    }

    [Fact]
    public void ALockedItemKeepsItsTab()
    {
        Launch(cmsUrl: cms.Url);
        // Prev lands on a locked background, whose tab shows how many brushes remain.
        Do("tap CustomiseButton", "wait 1", "tap BackgroundTab", "wait 1", "tap PrevButton", "wait 1");
        Assert.Contains("5 brushes to go", OnScreen);
        // Tapping the brush tab on a locked item does not start brushing, and the locked message
        // stays.
        Do("tap BrushTab", "wait 1");
        Assert.False(Scenes.BrushNow.isShown);
        Assert.Contains("5 brushes to go", OnScreen);
    }

    [Fact]
    public void ComponentsRunInTheScene()
    {
        Launch(cmsUrl: cms.Url);
        // Sprite sheet, device sprite, grid and separator sizing.
        Image sparkle = Scenes.Front.transform.Find("Sparkle").GetComponent<Image>();
        // Captured before a short wait: the sprite sheet must have swapped the sprite and sized
        // the image to the new frame's width.
        Sprite before = sparkle.sprite;
        Do("wait 0.1");
        Assert.NotSame(before, sparkle.sprite);
        Assert.Equal(sparkle.sprite.rect.width, sparkle.rectTransform.sizeDelta.x);
        Do("tap CustomiseButton", "wait 1");
        Transform tabs = Scenes.Customise.transform.Find("Tabs");
        Assert.Equal(1080f, tabs.GetComponent<GridLayoutGroup>().cellSize.x);
        // 78 is scaled halfway between 1080/889.3333 ≈ 1.2144 and 1, giving 78 × 1.1072 ≈ 86.36,
        // checked to 3 decimals.
        Assert.Equal(78f * Mathf.Lerp(1080f / 889.3333f, 1f, 0.5f), tabs.Find("Separator1").GetComponent<LayoutElement>().preferredHeight, 3);
        Do("tap CustomiseBackButton", "wait 1", "tap SettingsButton", "wait 1");
        Image icon = Scenes.Settings.transform.Find("StreamingIcon").GetComponent<Image>();
        // The platform sprite is set, and the DeviceSpecificSprite component is gone once it has
        // done so.
        Assert.Equal("StreamingIconAndroid", icon.sprite.name);
        Assert.Null(icon.GetComponent<DeviceSpecificSprite>());
        RaycastBlocker blocker = Scenes.Settings.GetComponentInChildren<RaycastBlocker>();
        // The blocker catches raycasts while Settings is open and stops 0.3 s after leaving; a
        // further 0.5 s passes before brushing.
        Assert.True(blocker.IsRaycastLocationValid(Vector2.zero, null));
        Do("tap SettingsBackButton", "wait 0.3");
        Assert.False(blocker.IsRaycastLocationValid(Vector2.zero, null));
        Do("wait 0.5");

        // Brushing: the slider, the congratulation group's blocker, the parallax behind the character.
        Do("tap BrushButton", "wait 6");
        BrushNowSlider slider = Scenes.Slider;
        RectTransform timer = Scenes.BrushNow.timerText.rectTransform;
        // The fill's right anchor follows the slider value; the timer sits at or to the right of
        // the fill and always to the right of 0.2.
        Assert.Equal(slider.val, slider.transform.Find("Fill").GetComponent<RectTransform>().anchorMax.x, 2);
        Assert.True(timer.anchorMin.x >= slider.val - 0.01f && timer.anchorMin.x > 0.2f);
        CanvasGroup congrats = Scenes.BrushNow.congratsGroup;
        // The congratulation group ignores raycasts until it has faded fully in.
        Assert.False(congrats.blocksRaycasts);
        Do("wait 14");
        Assert.Equal(1f, congrats.alpha);
        Assert.True(congrats.blocksRaycasts);
        Transform character = Scenes.BrushNow.characterPosHelper.GetChild(0);
        Transform layer = Scenes.BrushNow.backgroundPosHelper.parent;
        float x = layer.position.x;
        // Moving the character 10 units right moves the background layer 2 units left, a factor of
        // -0.2.
        character.position += new Vector3(10, 0, 0);
        Do("wait 0.1");
        Assert.Equal(x - 2f, layer.position.x, 3);

        // Character parts work when placed on the dancing character.
        character.gameObject.AddComponent<Turntable>();
        var face = new GameObject("Face");
        face.SetActive(false);
        face.transform.SetParent(character, false);
        CaptainFaceController faceController = face.AddComponent<CaptainFaceController>();
        faceController.JawBone = new GameObject("Jaw").transform;
        faceController.LeftEye = new GameObject("LeftEye").transform;
        faceController.RightEye = new GameObject("RightEye").transform;
        face.SetActive(true);
        var body = new GameObject("Body");
        body.transform.SetParent(character, false);
        BlendShapesController shapes = body.AddComponent<BlendShapesController>();
        // A flat curve of 1 over 0–1000; after stepping, the body reads weight 100 on shape 0 from
        // a SkinnedMeshRenderer the test never added.
        shapes.BlendShapesCurves.Add(new AnimationCurve(new Keyframe(0, 1), new Keyframe(1000, 1)));
        Quaternion jaw = faceController.JawBone.localRotation, eye = faceController.LeftEye.localRotation;
        bool jawMoved = false, eyesMoved = false;
        // 240 frames give the face time to move the jaw and the eyes at least once each.
        for (int frame = 0; frame < 240; frame++)
        {
            EngineHost.Step();
            jawMoved |= !faceController.JawBone.localRotation.Equals(jaw);
            eyesMoved |= !faceController.LeftEye.localRotation.Equals(eye);
        }
        Assert.True(jawMoved && eyesMoved);
        Assert.Equal(100f, body.GetComponent<SkinnedMeshRenderer>().GetBlendShapeWeight(0));
        float angle = character.eulerAngles.y;
        Do("wait 1");
        // One second of Turntable turns the character 20 degrees; adding 360 before the modulo
        // keeps a wrap positive, so 350 to 10 gives 20.
        Assert.Equal(20f, (character.eulerAngles.y - angle + 360f) % 360f, 0);
        body.AddComponent<RotateOnTouch>();
        Quaternion unturned = body.transform.rotation;
        // A moved touch of 100 pixels turns the body; SetTouches with no arguments clears the
        // touch afterwards.
        EngineHost.SetTouches(new Touch { phase = TouchPhase.Moved, deltaPosition = new Vector2(100, 0) });
        Do("wait 0.1");
        Assert.NotEqual(unturned, body.transform.rotation);
        EngineHost.SetTouches();

        // The end screen's bubbles fly in (the catalogue still has a locked item) and wobble.
        Do("tap SkipButton", "wait 6");
        RectTransform bubble = (RectTransform)Scenes.EndScreen.transform.Find("BubbleTop");
        // The top bubble starts at -400 and, after 8 s, has flown to -300.
        Assert.Equal(-400f, bubble.anchoredPosition.y);
        Do("wait 8");
        Assert.Contains("The Moon Base background is almost unlocked!", OnScreen);
        Assert.Equal(-300f, bubble.anchoredPosition.y, 1);
        BrushTimeEndScreen end = Scenes.EndScreen;
        // The count message is split across the three bubbles.
        Assert.Equal(new[] { "4", "brushes", "to go" }, new[] { end.bubbleTopText.text, end.bubbleMiddleText.text, end.bubbleBottomText.text });
        // The wobble child's scale changes over time.
        Vector3 scale = bubble.Find("WobbleTop").localScale;
        Do("wait 0.3");
        Assert.NotEqual(scale, bubble.Find("WobbleTop").localScale);
        // The drift stays within movementRadius (1) of the layout position.
        for (int frame = 0; frame < 30; frame++, EngineHost.Step())
            Assert.InRange(((RectTransform)bubble.Find("WobbleTop")).anchoredPosition.x, -1.001f, 1.001f);
    }

    [Fact]
    public void SlopedTitles_ShearTheirGlyphs()
    {
        Launch();
        SlopedText sloped = Scenes.Front.GetComponentInChildren<SlopedText>();
        var vh = new VertexHelper();
        // Four vertices per character (one quad per glyph), all at the origin, so any non-zero y
        // after ModifyMesh comes from the shear.
        for (int i = 0; i < 4 * sloped.GetComponent<Text>().text.Length; i++)
            vh.AddVert(new UIVertex());
        sloped.ModifyMesh(vh);
        var v = new UIVertex();
        // Vertex 5 is the second corner of the second glyph's quad.
        vh.PopulateUIVertex(ref v, 5);
        Assert.NotEqual(0f, v.position.y);
    }

    [Fact]
    public void Slider_TextNeverGoesLeftOfItsLimit()
    {
        TestWorld.Reset();
        BrushNowSlider slider = null;
        RectTransform fill = null, text = null;
        // A bare scene holding only the slider, so nothing else moves the anchors.
        EngineHost.BuildScene(() =>
        {
            var go = new GameObject("Slider", typeof(RectTransform));
            fill = (RectTransform)new GameObject("Fill", typeof(RectTransform)).transform;
            fill.sizeDelta = new Vector2(500, 40);
            // Left edge at world x 540, as on a screen-space canvas.
            fill.position = new Vector3(790, 960, 0);
            text = (RectTransform)new GameObject("Text", typeof(RectTransform)).transform;
            text.sizeDelta = new Vector2(50, 40);
            slider = go.AddComponent<BrushNowSlider>();
            // Scenes.Set writes the slider's private fields.
            Scenes.Set(slider, "fillImage", fill.gameObject.AddComponent<Image>());
            Scenes.Set(slider, "timerText", text);
        });
        // 0.8 and 0.1 place the text at the value, while 0 is raised to the 0.1 limit. Equal min
        // and max anchors pin the text to a single x.
        foreach (float val in new[] { 0.8f, 0.1f, 0f })
        {
            slider.val = val;
            EngineHost.Step();
            Assert.Equal(val, fill.anchorMax.x);
            Assert.Equal(Mathf.Max(0.1f, val), text.anchorMin.x, 4);
            Assert.Equal(text.anchorMin.x, text.anchorMax.x);
        }
        // With a Filled image the slider sets fillAmount and leaves the fill stretched fully
        // across.
        fill.GetComponent<Image>().type = Image.Type.Filled;
        slider.val = 0.3f;
        EngineHost.Step();
        Assert.Equal(0.3f, fill.GetComponent<Image>().fillAmount);
        Assert.Equal(1f, fill.anchorMax.x);
    }

    [Fact]
    public void IgnoreSwipeButton_ClicksOnlyWhenTheDragStaysUnder15PercentOfTheScreen()
    {
        TestWorld.Reset();
        IgnoreSwipeButton button = null;
        EngineHost.BuildScene(() => button = new GameObject("Arrow", typeof(RectTransform)).AddComponent<IgnoreSwipeButton>());
        int clicks = 0;
        button.onClick.AddListener(() => clicks++);
        var left = new PointerEventData(null) { button = PointerEventData.InputButton.Left };
        var right = new PointerEventData(null) { button = PointerEventData.InputButton.Right };
        // A 160 px drag clicks and a 165 px drag does not, so 15% of the screen width lies between
        // them: a width of about 1067 to 1100 px.
        foreach (float drag in new[] { 160f, 165f })
        {
            // Mouse down at x 500, then a step, so the button sees the press position on a frame
            // before OnPointerDown.
            EngineHost.SetMouse(new Vector3(500, 500, 0), true);
            EngineHost.Step();
            button.OnPointerDown(left);
            EngineHost.SetMouse(new Vector3(500 + drag, 500, 0), false);
            EngineHost.Step();
            button.OnPointerUp(left);
            button.OnPointerClick(left);
        }
        Assert.Equal(1, clicks);
        // A right-button click is ignored.
        button.OnPointerClick(right);
        Assert.Equal(1, clicks);
    }

    [Fact]
    public void PublicCallsNoScreenUses()
    {
        Launch(cmsUrl: cms.Url);
        Dictionary<int, string> refs = null, values = null;
        // Text objects map each id to its ref, and text values map each id to its raw value with
        // the entity still encoded; TextManager returns the decoded text.
        CMSRequests.GetTextObjects(d => refs = d);
        TestWorld.StepUntil(() => refs != null);
        CMSRequests.GetTextValues(d => values = d);
        TestWorld.StepUntil(() => values != null);
        Assert.Equal("greeting", refs[9999]);
        Assert.Equal("Ol&#225;", values[9999]);
        Assert.Equal("Olá", TextManager.GetTextForID(9999));

        ContentDownloadController downloads = ContentDownloadController.Instance;
        Assert.True(downloads.HasCache);
        // Downloads are recorded as "id||path"; only those in the catalogue are given, and by category.
        File.WriteAllText(Path.Combine(EngineHost.PersistentDataPath, "DownloadedIDs.txt"), "42||/42/\n77||/77/\n");
        // 77 is not in the catalogue, so only 42 is returned; 42 is not a track, so the Track
        // query is empty.
        Assert.Equal("/42/", Assert.Single(downloads.GetPathsToAssetsOfType(AssetCategory.All)).path);
        Assert.Empty(downloads.GetPathsToAssetsOfType(AssetCategory.Track));
        int count = ContentController.Instance.GetBrushCounter();
        ContentController.Instance.DecrementBrushCounter();
        Assert.Equal(count - 1, ContentController.Instance.GetBrushCounter());

        // Both callbacks accept only when there are no policy errors.
        Assert.True(ContentController.Instance.MyRemoteCertificateValidationCallback(null, null, null, SslPolicyErrors.None));
        Assert.False(ContentController.Instance.MyRemoteCertificateValidationCallback(null, null, null, SslPolicyErrors.RemoteCertificateChainErrors));
        Assert.True(CMSRequests.MyRemoteCertificateValidationCallback(null, null, null, SslPolicyErrors.None));
        Assert.False(CMSRequests.MyRemoteCertificateValidationCallback(null, null, null, SslPolicyErrors.RemoteCertificateNameMismatch));
        // A self-signed certificate: its chain ends in an untrusted root, which the rebuilt chain doesn't accept either.
        using (RSA key = RSA.Create(2048))
        using (X509Certificate2 self = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1)))
        using (X509Chain chain = new X509Chain())
        {
            Assert.False(chain.Build(self));
            Assert.False(CMSRequests.MyRemoteCertificateValidationCallback(null, self, chain, SslPolicyErrors.RemoteCertificateChainErrors));
        }

        int made = 0;
        // The factory runs only for a key not yet stored: two Gets of 1 and one Get of 2 make 2
        // calls.
        var store = new ThreadSafeStore<int, string>(k => { made++; return "v" + k; });
        Assert.Equal("v1", store.Get(1));
        Assert.Equal("v1", store.Get(1));
        Assert.Equal("v2", store.Get(2));
        Assert.Equal(2, made);

        // A folder is added so the delete has something to remove; afterwards the persistent
        // folder is empty.
        Directory.CreateDirectory(Path.Combine(EngineHost.PersistentDataPath, "42"));
        downloads.DeleteAllAsset();
        Assert.Empty(Directory.GetFileSystemEntries(EngineHost.PersistentDataPath));
        // PlayerPrefs are kept apart from the downloads: the brush count outlives them.
        Restart(cms.Url);
        // After the restart nothing is listed as downloaded, while the decremented brush count
        // survives.
        Assert.Empty(ContentDownloadController.Instance.GetPathsToAssetsOfType(AssetCategory.All));
        Assert.Equal(count - 1, ContentController.Instance.GetBrushCounter());
    }
}

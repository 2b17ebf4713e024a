/*
 * End-to-end screen tests. Launch builds a fresh world, points the device stub and the Program
 * hooks at the test, starts the scenes and runs past the loading screen on the virtual clock. Do
 * feeds command lines to Program.Command; it fails on a rejected command, a "Nothing to tap"
 * message or any logged exception, and OnScreen reads the visible texts. Printed and Errors are
 * static, shared by every test and cleared on each launch. Restart relaunches on the same data
 * folder to check what persists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The start, customising, brushing, the end screen, settings and the about screen, run from the start as the example builds it (Scenes) and driven by the
/// example's own commands, on the virtual clock, with no CMS.
/// </summary>
public class ScreenTests
{
    /// <summary>
    /// Everything Program.Print wrote since the last launch; Do shows it in failure messages.
    /// </summary>
    internal static readonly List<string> Printed = new List<string>();
    /// <summary>Exceptions the engine logged (a script that threw) since the launch.</summary>
    internal static readonly List<string> Errors = new List<string>();
    /// <summary>
    /// Set after the first launch, so later launches don't subscribe the exception handler to
    /// EngineHost.Log again.
    /// </summary>
    static bool listening;

    /// <summary>A fresh world (or, given its data folder, the same app started again), launched and past the intro;
    /// offline, or online with the CMS at cmsUrl.</summary>
    internal static void Launch(string dataFolder = null, bool run = true, string cmsUrl = null)
    {
        // The CMS address goes through the environment before the reset; null removes the
        // variable, so an offline launch doesn't inherit a previous test's address.
        Environment.SetEnvironmentVariable("BRUSHTIME_CMS_URL", cmsUrl);
        TestWorld.Reset();
        // With a data folder given, its saved state is used in place of the fresh one Reset made.
        if (dataFolder != null)
            EngineHost.DataFolder = dataFolder;
        // Reachability follows cmsUrl: a local network when a CMS is given, otherwise none.
        EngineHost.InternetReachability = cmsUrl != null ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
        Stubs.AndroidDevice.DataFile = Path.Combine(TestWorld.RepoRoot, "stubs", "Device", "device.json");
        Stubs.AndroidDevice.Reset();
        Printed.Clear();
        Errors.Clear();
        if (!listening)
            EngineHost.Log += line => { if (line.StartsWith("Exception")) Errors.Add(line); };
        listening = true;
        // Program's waits advance the virtual clock instead of sleeping, and its output goes to
        // Printed.
        Program.Wait = EngineHost.RunSeconds;
        Program.Print = Printed.Add;
        Scenes.Start();
        // Three virtual seconds take the app past the loading scene; online, frames are then
        // stepped until the content download cache is ready.
        if (run)
            EngineHost.RunSeconds(3);
        if (run && cmsUrl != null)
            TestWorld.StepUntil(() => ContentDownloadController.Instance.HasCache);
    }

    internal static void Restart(string cmsUrl = null)
    {
        Launch(EngineHost.DataFolder, true, cmsUrl);
    }

    internal static void Do(params string[] lines)
    {
        // Each command must be accepted; a failure message holds the command and everything
        // printed so far.
        foreach (string line in lines)
            Assert.True(Program.Command(line), line + ": " + string.Join(" | ", Printed));
        // A tap that matched nothing, or any exception logged since launch, fails the test even if
        // every command returned true.
        Assert.DoesNotContain(Printed, p => p.StartsWith("Nothing to tap"));
        Assert.Empty(Errors);
    }

    internal static List<string> OnScreen
    {
        get { return EngineHost.TextsOnScreen(); }
    }

    [Fact]
    public void StartShowsSpinnerThenFrontMenuAndStartsServices()
    {
        // Launched without running, so the loading scene can be watched from its first frame.
        Launch(run: false);
        LoadingScene loading = Scenes.Loading;
        EngineHost.Step();
        Sprite first = loading.spinner.sprite;
        Assert.Contains(first, loading.spinnerSprites);
        EngineHost.RunSeconds(0.15f);
        // 0.15 seconds later the spinner shows a different sprite, which shows it animates.
        Assert.NotSame(first, loading.spinner.sprite);

        EngineHost.RunSeconds(3);
        // Unity's overloaded == makes a destroyed component compare equal to null, which is how
        // the unloaded loading scene is detected.
        Assert.True(loading == null, "scene 0 is gone");
        Assert.True(Scenes.Front.isShown);
        Assert.Contains("Brush now", OnScreen);
        Assert.DoesNotContain("Pick a character", OnScreen);
        // After startup the frame rate is capped at 30, and the analytics session, push
        // registration (tagged Enabled = True) and the social SDK are all started.
        Assert.Equal(30, Application.targetFrameRate);
        Assert.True(FlurryAgent.Instance.SessionActive);
        Assert.True(OneSignal.Registered);
        Assert.Equal("True", OneSignal.Tags["Enabled"]);
        Assert.True(Facebook.Unity.FB.IsInitialized);
    }

    [Fact]
    public void CustomiseTabsCarouselsAndSavedChoice()
    {
        Launch();
        CustomiseMenu menu = Scenes.Customise;
        // The waits let the transitions and carousel animation finish before texts are read.
        Do("tap CustomiseButton", "wait 1");
        Assert.Contains("Pick a character", OnScreen);
        string first = menu.itemTitleText.text;
        Assert.Contains(first, OnScreen);

        Do("tap NextButton", "wait 3");
        string second = menu.itemTitleText.text;
        Assert.NotEqual(first, second);
        // Moving the character carousel saves the shown character's id under the PlayerPrefs key
        // "Character" straight away.
        Assert.Equal(menu.currentCharacter.id, PlayerPrefs.GetInt("Character"));
        Do("tap PrevButton", "wait 3");
        Assert.Equal(first, menu.itemTitleText.text);
        // Swiping left moves forward like NextButton, back to the second character.
        Do("swipe left", "wait 3");
        Assert.Equal(second, menu.itemTitleText.text);

        Do("tap BackgroundTab", "wait 1");
        Assert.Contains("Pick a background", OnScreen);
        string background = menu.itemTitleText.text;
        Do("tap NextButton", "wait 1");
        Assert.NotEqual(background, menu.itemTitleText.text);

        Do("tap SongTab", "wait 1");
        Assert.Contains("Pick a song", OnScreen);
        string songName = menu.songTitleText.text;
        Assert.Contains(songName, OnScreen);
        Do("tap NextButton", "wait 2");
        Assert.NotEqual(songName, menu.songTitleText.text);
        // On the song tab a right swipe goes back, like PrevButton.
        Do("swipe right", "wait 2");
        Assert.Equal(songName, menu.songTitleText.text);

        Do("tap DanceTab", "wait 1");
        Assert.Contains("Pick a dance", OnScreen);
        string dance = menu.itemTitleText.text;
        Do("tap NextButton", "wait 1");
        Assert.NotEqual(dance, menu.itemTitleText.text);
        int danceId = menu.currentDance.id;

        // Kept after a restart, since "save last customisation" is on.
        Restart();
        Do("tap CustomiseButton", "wait 1");
        Assert.Equal(second, Scenes.Customise.itemTitleText.text);
        Assert.Equal(danceId, BrushConfig.Load().DanceID);

        // The Brush tab starts brushing with what is shown.
        Do("tap BrushTab", "wait 1");
        Assert.True(Scenes.BrushNow.isShown);
    }

    [Fact]
    public void TwoDCharactersSlideInOnTheCarousel()
    {
        Launch(run: false);
        // The built-in characters as UI (2D) ones, from a copy of the Resources folder.
        string resources = Path.Combine(EngineHost.DataFolder, "Resources");
        foreach (string file in Directory.GetFiles(EngineHost.ResourcesFolder, "*", SearchOption.AllDirectories))
        {
            string copy = Path.Combine(resources, Path.GetRelativePath(EngineHost.ResourcesFolder, file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            if (file.EndsWith(".prefab"))
                File.WriteAllText(copy, "UnityEngine.RectTransform\nUnityEngine.Animator");
            else
                File.Copy(file, copy);
        }
        // The host is pointed at the copy before the first frame runs, which is why Launch was
        // called with run false.
        EngineHost.ResourcesFolder = resources;
        EngineHost.RunSeconds(3);
        Do("tap CustomiseButton", "wait 1", "tap NextButton", "wait 3");
        // After sliding in, the 2D character must sit unrotated at the origin of the carousel
        // slot.
        RectTransform character = (RectTransform)Scenes.Customise.characterPositionHelper.GetChild(0);
        Assert.Equal(Quaternion.identity, character.localRotation);
        Assert.Equal(Vector2.zero, character.anchoredPosition);
    }

    [Fact]
    public void BrushingCountsDownRunsTheClockPausesAndSkips()
    {
        Launch();
        BrushNowMenu brush = Scenes.BrushNow;
        // The first countdown sprite shows 0.2 seconds after the tap, and the timer reads 2:00
        // until the count ends.
        Do("tap BrushButton", "wait 0.2");
        Assert.True(brush.countDownImage.gameObject.activeSelf);
        Assert.Same(brush.countDownSprites[0], brush.countDownImage.sprite);
        Assert.Contains("2:00", OnScreen);
        Do("wait 1.5");
        Assert.Same(brush.countDownSprites[1], brush.countDownImage.sprite);

        // At 5.2 seconds in, the countdown is gone and one second of brushing has run: the timer
        // reads 1:59, the slider is just under full and the chosen track is playing.
        Do("wait 3.5");
        Assert.False(brush.countDownImage.gameObject.activeSelf);
        Assert.Contains("1:59", OnScreen);
        Assert.True(Scenes.Slider.val < 1f && Scenes.Slider.val > 0.95f);
        Assert.Same(brush.currentTrack.clip, brush.audioSourceForSong.clip);
        Assert.Contains("Started Brushing", FlurryAgent.Events);

        // Fifteen more seconds bring the timer to 1:44 and the encouragement texts.
        Do("wait 15");
        Assert.Contains("1:44", OnScreen);
        Assert.Contains("Great", OnScreen);
        Assert.Contains("start!", OnScreen);

        Do("tap PauseButton", "wait 1");
        Assert.True(Scenes.Pause.isShown);
        Assert.Contains("Resume", OnScreen);
        // While paused, the slider must not move over 3 seconds; after resuming it keeps going
        // down.
        float val = Scenes.Slider.val;
        Do("wait 3");
        Assert.Equal(val, Scenes.Slider.val);
        Do("tap ResumeButton", "wait 2");
        Assert.True(brush.isShown);
        Assert.True(Scenes.Slider.val < val);

        // Skip jumps near the end: after the 3-second wait 1 to 3 seconds are left, and 3 more
        // seconds finish the session into the end screen.
        Do("tap SkipButton", "wait 3");
        Assert.Contains(brush.timerText.text, new[] { "0:01", "0:02", "0:03" });
        Do("wait 3");
        Assert.True(Scenes.EndScreen.isShown);
        Assert.False(brush.isShown);
    }

    [Fact]
    public void ASongSlowerThanTheCountdownIsAwaited()
    {
        Launch();
        // 150 songs from the device: the last one is read a line a frame, past the countdown's end.
        Do("tap CustomiseButton", "wait 1", "tap SongTab", "wait 1");
        Do(Enumerable.Repeat("pick 0", 150).ToArray());
        // Eight seconds cover the countdown; the device stub must then report the expected file as
        // played.
        Do("wait 1", "tap BrushTab", "wait 8");
        Assert.Equal("/storage/emulated/0/Music/sparkly_smile.mp3", Stubs.AndroidDevice.Played);
    }

    [Fact]
    public void EndScreenCountsUpAndDoneGoesBack()
    {
        Launch();
        // The counter is read before brushing; one finished session adds exactly 1, and the end
        // screen shows the new total.
        int before = ContentController.Instance.GetBrushCounter();
        Do("tap BrushButton", "wait 5", "tap SkipButton", "wait 6");
        BrushTimeEndScreen end = Scenes.EndScreen;
        Assert.True(end.isShown);
        Assert.Equal(before + 1, ContentController.Instance.GetBrushCounter());
        Assert.Equal((before + 1).ToString(), end.NumberOfBrushesText.text);
        Assert.Contains("Well", OnScreen);
        Assert.Contains("done!", OnScreen);

        // Sparkle, the brush animation, then (no catalogue: everything is unlocked) confetti and clapping.
        Do("wait 7");
        Assert.True(end.ToothBrushAnimation.gameObject.activeSelf);
        Assert.Contains("You've unlocked everything!", OnScreen);
        Assert.True(end.confettiParticles.isPlaying);

        Do("tap DoneButton", "wait 1");
        Assert.True(Scenes.Front.isShown);
        Assert.False(end.isShown);
        Assert.Contains("Brush now", OnScreen);

        // Stop from the pause menu goes back to the front menu without counting a brush.
        Do("tap BrushButton", "wait 6", "tap PauseButton", "wait 1", "tap StopButton", "wait 1");
        Assert.True(Scenes.Front.isShown);
        Assert.False(Scenes.BrushNow.isShown);
        // The stopped session leaves the counter at before + 1 and resets the timer text to 2:00.
        Assert.Equal(before + 1, ContentController.Instance.GetBrushCounter());
        Assert.Equal("2:00", Scenes.BrushNow.timerText.text);
    }

    [Fact]
    public void SettingsTogglesAreSavedAndKept()
    {
        Launch();
        Do("tap SettingsButton", "wait 1");
        Assert.Contains("Save last customisation", OnScreen);
        Assert.Contains("Log in to streaming", OnScreen);
        Assert.True(Scenes.Settings.customisationToggle.isOn);
        Assert.True(Scenes.Settings.allowPushToggle.isOn);

        // Both toggles start on; switching push off retags the push service Enabled = False at
        // once, before any restart.
        Do("tap SaveCustomisationToggle", "tap AllowPushToggle", "tap SettingsBackButton", "wait 1");
        Assert.True(Scenes.Front.isShown);
        Assert.Equal("False", OneSignal.Tags["Enabled"]);

        Restart();
        Assert.False(AppSettings.Load().SaveLastCustomisation);
        Do("tap SettingsButton", "wait 1");
        Assert.False(Scenes.Settings.customisationToggle.isOn);
        Assert.False(Scenes.Settings.allowPushToggle.isOn);
        // The toggle's image must show its off sprite, not just have isOn cleared.
        Assert.Same(Scenes.Settings.customisationToggle.offSprite, Scenes.Settings.customisationToggle.switchImage.sprite);
    }

    [Fact]
    public void AboutDebugCounterAndScreenshots()
    {
        Launch();
        Do("tap AboutButton", "wait 1");
        Assert.True(Scenes.About.isShown);
        Assert.Contains("About", OnScreen);
        int count = ContentController.Instance.GetBrushCounter();
        // Each tap on the debug button adds one to the brush counter.
        Do("tap DebugButton", "tap DebugButton");
        Assert.Equal(count + 2, ContentController.Instance.GetBrushCounter());
        Do("tap AboutBackButton", "wait 1");
        Assert.True(Scenes.Front.isShown);

        // Keys P and L save Screenshot.png and LargeScreenshot.png in the persistent data folder.
        Do("key P", "wait 0.1", "key L", "wait 0.1");
        Assert.True(File.Exists(Path.Combine(EngineHost.PersistentDataPath, "Screenshot.png")));
        Assert.True(File.Exists(Path.Combine(EngineHost.PersistentDataPath, "LargeScreenshot.png")));
    }
}

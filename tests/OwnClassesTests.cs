/*
 * Unit tests for the game's own classes, each starting with TestWorld.Reset. The TextManager tests
 * pin the lookup order: text given to Init wins over built-in English, and unknown ids give an
 * empty string. They also cover the Hungarian and character-code helpers. The menu, locked-item
 * and main-thread queue tests drive components by stepping EngineHost frames and virtual seconds.
 * The content test reads the JSON lists in src/Resources and requests each listed item from
 * ContentController, stepping frames until its finished event delivers the loaded item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The rules the game's own classes carry and the built-in Resources.
/// </summary>
public class OwnClassesTests
{
	// ---- TextManager ----

	[Fact]
	public void CmsTextWinsAndEmptyOrMissingCmsTextFallsBackToBuiltIn()
	{
		// The built-in texts are read before Init so the later asserts can compare against them;
		// ok must be non-empty, or the override check below would prove nothing.
		TestWorld.Reset();
		string ok = TextManager.GetTextForID(TextID.dialog_ok_button);
		string cancel = TextManager.GetTextForID(TextID.dialog_cancel_button);
		string submit = TextManager.GetTextForID(TextID.dialog_submit_button);
		Assert.NotEmpty(ok);

		// One table covers three cases: a non-empty override, an empty override (which must not
		// blank the built-in cancel text), and id 900, which has no built-in text. Submit is left
		// out to show that ids absent from the table keep their built-in text.
		TextManager.Init(new Dictionary<int, string>
		{
			{ (int)TextID.dialog_ok_button, "Okay" },
			{ (int)TextID.dialog_cancel_button, "" },
			{ 900, "From the CMS" },
		});

		Assert.Equal("Okay", TextManager.GetTextForID(TextID.dialog_ok_button));
		Assert.Equal(cancel, TextManager.GetTextForID(TextID.dialog_cancel_button));
		// Uses the int overload, cast from the enum, which must give the same text as the TextID
		// overload.
		Assert.Equal(submit, TextManager.GetTextForID((int)TextID.dialog_submit_button));
		Assert.Equal("From the CMS", TextManager.GetTextForID(900));
		// An id with neither a table text nor a built-in text yields string.Empty, not null.
		Assert.Equal(string.Empty, TextManager.GetTextForID(12345));
	}

	[Fact]
	public void InitWithNullKeepsTextsAndStillRaisesOnInitFinished()
	{
		TestWorld.Reset();
		int raised = 0;
		TextManager.OnInitFinished += () => raised++;
		TextManager.Init(new Dictionary<int, string> { { 328, "Go on!" } });
		// A null table must not throw or clear what the previous Init stored, yet it still raises
		// the event, so raised ends at 2.
		TextManager.Init(null);

		Assert.Equal(2, raised);
		Assert.Equal("Go on!", TextManager.GetTextForID(328));
	}

	[Fact]
	public void EveryScreenTextHasABuiltInEnglishText()
	{
		TestWorld.Reset();
		// EarlyInit runs first; the loop then demands a non-empty text for each id checked.
		TextManager.EarlyInit();
		// These two ids are used only when a language provides them (see the prefix and
		// plural-left test below), so they may be empty.
		var optional = new[] { TextID.end_menu_prefix, TextID.end_menu_brushes_left_plural };
		// Every enum value except the optional pair, plus eight raw ids with no enum member, must
		// resolve to non-empty text; a failing id is named in the message.
		var ids = Enum.GetValues(typeof(TextID)).Cast<TextID>().Except(optional).Select(e => (int)e)
			.Concat(new[] { 327, 328, 329, 330, 331, 332, 343, 346 });
		foreach (int id in ids)
			Assert.False(string.IsNullOrEmpty(TextManager.GetTextForID(id)), "no text for " + id);
		// The question subtitle is a format string and must hold {0} before {1}, so string.Format
		// fills both arguments in that order.
		Assert.Matches(@"\{0\}.*\{1\}", TextManager.GetTextForID(TextID.dialog_question_subtitle));
		// The share links must parse as absolute URIs.
		Assert.True(Uri.IsWellFormedUriString(TextManager.GetTextForID(TextID.FacebookShareBitlyURL), UriKind.Absolute));
		Assert.True(Uri.IsWellFormedUriString(TextManager.GetTextForID(TextID.FacebookShareImageURL), UriKind.Absolute));
	}

	[Fact]
	public void HungarianKeepsTheSingularAfterNumbers()
	{
		TestWorld.Reset();
		string brush = TextManager.GetTextForID(TextID.end_menu_brush);
		string brushes = TextManager.GetTextForID(TextID.end_menu_brushes);
		// The singular and plural texts must differ, or the language check below would pass
		// whichever one came back.
		Assert.NotEqual(brush, brushes);

		// LANG_CODE is set directly: with "en" a count of 3 gives the plural, and with "hu" it
		// gives the singular, because Hungarian uses the singular noun after a number.
		TextManager.LANG_CODE = "en";
		Assert.Equal(brushes, TextManager.CheckForBrushesPluralSpecialRules(3));
		TextManager.LANG_CODE = "hu";
		Assert.Equal(brush, TextManager.CheckForBrushesPluralSpecialRules(3));
	}

	[Fact]
	public void PrefixAndPluralLeftTextsAreUsedOnlyWhenTheLanguageHasThem()
	{
		TestWorld.Reset();
		string left = TextManager.GetTextForID(TextID.end_menu_brushes_left);
		// With no prefix text the prefix helper returns an empty string, and with no plural-left
		// text the plural helper falls back to the plain brushes-left text.
		Assert.Equal(string.Empty, TextManager.GetPrefixIfAvailable());
		Assert.Equal(left, TextManager.GetBrushLeftPluralIfAvailable(3));

		TextManager.Init(new Dictionary<int, string>
		{
			{ (int)TextID.end_menu_prefix, "még" },
			{ (int)TextID.end_menu_brushes_left_plural, "maradt" },
		});
		// An available prefix comes back with a trailing space, ready to stand before the count.
		Assert.Equal("még ", TextManager.GetPrefixIfAvailable());
		Assert.Equal("maradt", TextManager.GetBrushLeftPluralIfAvailable(3));
		// A count of 1 keeps the ordinary brushes-left text even when a plural one exists.
		Assert.Equal(left, TextManager.GetBrushLeftPluralIfAvailable(1));
	}

	/// <summary>
	/// Names starting with a vowel, accented ones included (É, Ű, ő), take the article "az"; names
	/// starting with a consonant take "a".
	/// </summary>
	[Theory]
	[InlineData("Oroszlán", "az Oroszlán")]
	[InlineData("éjszaka", "az éjszaka")]
	[InlineData("Űrhajó", "az Űrhajó")]
	[InlineData("ősz", "az ősz")]
	[InlineData("Tigris", "a Tigris")]
	[InlineData("Zene", "a Zene")]
	public void HungarianArticleFollowsTheFirstLetter(string name, string expected)
	{
		TestWorld.Reset();
		Assert.Equal(expected, TextManager.HungaryEndScreenExceptionUnlockName(name));
	}

	[Fact]
	public void HungarianTypeWordIsLowerCaseInBrackets()
	{
		TestWorld.Reset();
		// Only the background word is given, and the helper lower-cases it and wraps it in
		// brackets. The song case uses the built-in text, so both sources are covered.
		TextManager.Init(new Dictionary<int, string> { { (int)TextID.customise_background, "Háttér" } });
		Assert.Equal("(háttér)", TextManager.HungaryEndScreenExcepctionIconType(BrushTimeEndScreen.AssetIconType.Background));
		Assert.Equal("(" + TextManager.GetTextForID(TextID.customise_song).ToLower() + ")",
			TextManager.HungaryEndScreenExcepctionIconType(BrushTimeEndScreen.AssetIconType.Track));
	}

	/// <summary>
	/// Decimal codes and hexadecimal codes with x or X become their characters. A code above
	/// U+FFFF, such as 128512, becomes a surrogate pair. Named entities like &amp;amp;, malformed
	/// codes and bare ampersands stay untouched, and null passes through as null.
	/// </summary>
	[Theory]
	[InlineData("Caf&#233;", "Café")]
	[InlineData("Caf&#xE9; &#Xe9;t&#233;", "Café été")]
	[InlineData("Smile &#128512;", "Smile \U0001F600")]
	[InlineData("Tom &amp; &#xZZ; 5 & 6", "Tom &amp; &#xZZ; 5 & 6")]
	[InlineData(null, null)]
	public void CharacterCodesBecomeTheirCharacters(string input, string expected)
	{
		TestWorld.Reset();
		Assert.Equal(expected, TextManager.ReplaceASCIICodesWithUTF(input));
	}

	// ---- BaseMenu ----

	class ProbeMenu : BaseMenu
	{
		/// <summary>
		/// Each lifecycle hook appends its name, so a test can assert the exact order of callbacks.
		/// </summary>
		public List<string> calls = new List<string>();
		protected override void OnStart() { calls.Add("start"); }
		protected override void OnShow() { calls.Add("show"); }
		protected override void OnHide() { calls.Add("hide"); }
		protected override void OnShowFinished() { calls.Add("shown"); }
		protected override void OnHideFinished() { calls.Add("hidden"); }
	}

	[Fact]
	public void MenusStartWithTheSceneAndOnlyTheFrontMenuStaysShown()
	{
		TestWorld.Reset();
		GameObject controller = new GameObject("Menus");
		// The controller's object stays inactive while Instance and frontMenuPanel are wired up;
		// the first Step then starts every menu.
		controller.SetActive(false);
		MenuController.Instance = controller.AddComponent<MenuController>();
		ProbeMenu front = new GameObject("Front").AddComponent<ProbeMenu>();
		ProbeMenu other = new GameObject("Other").AddComponent<ProbeMenu>();
		MenuController.Instance.frontMenuPanel = front;
		EngineHost.Step();

		// After one frame each menu has had only OnStart: the front menu is shown and active, and
		// the other is hidden and deactivated without any show or hide hook.
		Assert.Equal(new[] { "start" }, front.calls);
		Assert.Equal(new[] { "start" }, other.calls);
		Assert.True(front.isShown && front.gameObject.activeSelf);
		Assert.False(other.isShown || other.gameObject.activeSelf);

		other.Show();
		// Show activates the object and sets isShown at once while the animation runs; 0.6 virtual
		// seconds is enough for it to finish and call OnShowFinished.
		Assert.True(other.IsAnimating && other.isShown && other.gameObject.activeSelf);
		EngineHost.RunSeconds(0.6f);
		Assert.False(other.IsAnimating);
		Assert.Equal(new[] { "start", "show", "shown" }, other.calls);

		other.Hide();
		// Hide clears isShown immediately but keeps the object active until the animation ends;
		// only then is the object deactivated and OnHideFinished called.
		Assert.True(other.IsAnimating && !other.isShown && other.gameObject.activeSelf);
		EngineHost.RunSeconds(0.6f);
		Assert.False(other.IsAnimating || other.gameObject.activeSelf);
		Assert.Equal("hidden", other.calls.Last());

		// A Show during a running Hide wins.
		front.Hide();
		EngineHost.Step();
		// A Show one frame into a Hide cancels it: no "hidden" is recorded, and the menu ends
		// shown, active and idle.
		front.Show();
		EngineHost.RunSeconds(1f);
		Assert.True(front.isShown && front.gameObject.activeSelf && !front.IsAnimating);
		Assert.Equal(new[] { "start", "hide", "show", "shown" }, front.calls);
	}

	// ---- LockedItem ----

	static LockedItem NewLockedItem()
	{
		// Builds a LockedItem hierarchy by hand: a lock icon, a Text for the count and a Button,
		// each parented under the root. The button's object is named Download because
		// EngineHost.Tap finds it by that name.
		GameObject root = new GameObject("LockedItem", typeof(RectTransform));
		LockedItem item = root.AddComponent<LockedItem>();
		item.lockIcon = new GameObject("Lock", typeof(RectTransform));
		item.lockIcon.transform.SetParent(root.transform, false);
		GameObject text = new GameObject("BrushesNeeded", typeof(RectTransform));
		text.transform.SetParent(root.transform, false);
		item.brushesNeededText = text.AddComponent<Text>();
		GameObject button = new GameObject("Download", typeof(RectTransform));
		button.transform.SetParent(root.transform, false);
		item.downloadButton = button.AddComponent<Button>();
		return item;
	}

	[Fact]
	public void LockedItemShowsTheLockAndTheBrushesStillNeeded()
	{
		TestWorld.Reset();
		LockedItem item = NewLockedItem();
		// Only the second argument shows in the asserted text: 3 gives "brushes" and 1 gives
		// "brush".
		item.SetupForLockedItem(4, 3);
		Assert.True(item.lockIcon.activeSelf);
		Assert.False(item.downloadButton.gameObject.activeSelf);
		Assert.True(item.brushesNeededText.gameObject.activeSelf);
		Assert.Equal("3 brushes to go", item.brushesNeededText.text);

		item.SetupForLockedItem(4, 1);
		Assert.Equal("1 brush to go", item.brushesNeededText.text);

		// A negative count keeps the lock but hides the count text entirely.
		item.SetupForLockedItem(4, -1);
		Assert.True(item.lockIcon.activeSelf);
		Assert.False(item.brushesNeededText.gameObject.activeSelf);
	}

	[Fact]
	public void UnlockedItemShowsADownloadButtonThatCallsBackWithItsId()
	{
		TestWorld.Reset();
		LockedItem item = NewLockedItem();
		var downloads = new List<int>();
		// Setting the item up as locked first shows that SetupForUnlockedItem hides the lock and
		// the count left over from that state.
		item.SetupForLockedItem(4, 3);
		item.SetupForUnlockedItem(9, downloads.Add);
		Assert.False(item.lockIcon.activeSelf);
		Assert.False(item.brushesNeededText.gameObject.activeSelf);
		// Tap returns whether an object was found, and the callback must receive the id 9 given to
		// SetupForUnlockedItem, exactly once.
		Assert.True(EngineHost.Tap("Download"));
		Assert.Equal(new[] { 9 }, downloads);
	}

	// ---- MainThreadEvents ----

	[Fact]
	public void QueuedCallsRunOnTheMainLoopInQueueOrder()
	{
		TestWorld.Reset();
		// Calls are queued from the test thread and from a second thread. None may run until the
		// main loop steps, and then all run in queue order.
		MainThreadEvents.Init();
		var ran = new List<string>();
		Action<string> queue = name => MainThreadEvents.Instance.QueueOnMainThread(
			new QueuedDictionaryEvent(d => ran.Add(name + d.Count), new Dictionary<int, string>()));
		queue("a");
		Thread other = new Thread(() => queue("b"));
		other.Start();
		// Join makes "b" queue before "c" and "d", so the expected order is fixed.
		other.Join();
		// A JSON event with a null payload must pass that null through to its callback, giving
		// "c".
		MainThreadEvents.Instance.QueueOnMainThread(new QueuedBaseJSONEvent(l => ran.Add(l == null ? "c" : "?"), null));
		queue("d");
		Assert.Empty(ran);

		// By the second step the queue must be drained, and each dictionary callback sees an empty
		// dictionary, hence the 0 suffix.
		EngineHost.Step();
		EngineHost.Step();
		Assert.Equal(new[] { "a0", "b0", "c", "d0" }, ran);
	}

	// ---- Built-in content ----

	static JArray List(string name)
	{
		// Parses the JSON array in src/Resources/<name>.json under the repository root.
		return JArray.Parse(File.ReadAllText(Path.Combine(TestWorld.RepoRoot, "src", "Resources", name + ".json")));
	}

	/// <summary>
	/// Stores whatever the finished event delivers, fires the request, then steps up to 100 frames
	/// until something arrives; the test fails if nothing does.
	/// </summary>
	static T Request<T>(Action<Action<T>> subscribe, Action request) where T : class
	{
		T got = null;
		subscribe(e => got = e);
		request();
		for (int i = 0; i < 100 && got == null; i++)
			EngineHost.Step();
		Assert.NotNull(got);
		return got;
	}

	[Fact]
	public void EveryBuiltInItemLoadsWithItsArtAndName()
	{
		TestWorld.Reset();
		ContentController cc = ContentController.Instance;
		string resources = Path.Combine(TestWorld.RepoRoot, "src", "Resources");
		// Each of the four lists must contain an item with id -1.
		foreach (string list in new[] { "BuiltInBackgrounds", "BuiltInCharacters", "BuiltInDances", "BuiltInTracks" })
			Assert.Contains(List(list), e => (int)e["id"] == -1);

		foreach (JToken e in List("BuiltInBackgrounds"))
		{
			int id = (int)e["id"];
			var bg = Request<BrushTimeBackground>(h => cc.OnBackgroundFinished += h, () => cc.RequestBackground(id));
			Assert.Equal((string)e["name"], bg.name);
			Assert.NotNull(bg.background);
			// The midground and foreground layers are optional: each must be loaded exactly when
			// its PNG exists in that background's folder, e.g. Backgrounds/-1/Midground.png for id
			// -1.
			Assert.Equal(File.Exists(Path.Combine(resources, "Backgrounds", id.ToString(), "Midground.png")), bg.midGround != null);
			Assert.Equal(File.Exists(Path.Combine(resources, "Backgrounds", id.ToString(), "Foreground.png")), bg.foreground != null);
		}
		foreach (JToken e in List("BuiltInCharacters"))
		{
			var c = Request<BrushTimeCharacter>(h => cc.OnCharacterFinished += h, () => cc.RequestCharacter((int)e["id"]));
			Assert.Equal((string)e["name"], c.name);
			// A loaded character's prefab must carry an Animator.
			Assert.NotNull(c.prefab.GetComponent<Animator>());
		}
		foreach (JToken e in List("BuiltInDances"))
		{
			var d = Request<BrushTimeDance>(h => cc.OnDanceFinished += h, () => cc.RequestDance((int)e["id"]));
			Assert.Equal((string)e["name"], d.name);
			Assert.True(d.clip.length > 0);
		}
		foreach (JToken e in List("BuiltInTracks"))
		{
			var t = Request<BrushTimeTrack>(h => cc.OnTrackFinished += h, () => cc.RequestTrack((int)e["id"], true));
			Assert.Equal((string)e["name"], t.name);
			Assert.NotNull(t.clip);
			// The track with id -1 must be no longer than 120 seconds, the length of the brushing
			// timer.
			if (t.id == -1)
				Assert.True(t.clip.length <= 120, "track -1 keeps the two-minute timer");
		}
	}
}

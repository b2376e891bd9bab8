/*
 * Runs BackendHandler against a live Parse server, reading and writing the PlayerData class. A
 * static constructor empties that class once, before the first test of the class. Each test's
 * constructor gives the player a fresh id in PlayerPrefs and on the local social user, builds one
 * GameObject carrying the managers the handler works with, and runs a few frames so their start-up
 * code runs. Tests then call handler methods and poll the server through Rows and Row inside
 * Until, which keeps running frames so asynchronous answers are delivered. Rows pile up across
 * tests, so tests that count rows compare against a count taken at their start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using GooglePlayGames.BasicApi;
using Parse;
using UnityEngine;
using Xunit;

/// <summary>Against the Parse Server that stubs/parse-server/start.sh runs; PlayerData is emptied first.</summary>
public class BackendTests : Scene
{
	/// <summary>
	/// xUnit builds a new instance for every test, so each test gets its own id; the "N" format
	/// gives 32 hex digits with no dashes.
	/// </summary>
	readonly string id = Guid.NewGuid().ToString("N");
	readonly BackendHandler backend;

	static BackendTests()
	{
		// Each of the three environment variables falls back to a local default when unset. The
		// request carries the master key header as well as the application id.
		var purge = new HttpRequestMessage(HttpMethod.Delete, (Environment.GetEnvironmentVariable("PARSE_SERVER_URL") ?? "http://127.0.0.1:1337/parse") + "/purge/PlayerData");
		purge.Headers.Add("X-Parse-Application-Id", Environment.GetEnvironmentVariable("PARSE_APP_ID") ?? "ballgame");
		purge.Headers.Add("X-Parse-Master-Key", Environment.GetEnvironmentVariable("PARSE_MASTER_KEY") ?? "ballgame-master");
		// Send is synchronous and its response is not checked, so a failed purge does not stop the
		// tests from running.
		new HttpClient().Send(purge);
	}

	public BackendTests()
	{
		// The id is stored before the managers are added, so their start-up code can read it; the
		// first test checks that gamestats picked it up.
		PlayerPrefs.SetString("GPGID", id);
		Social.localUser = new PlayGamesLocalUser { Email = id + "@example.com" };
		var go = new GameObject("Backend");
		go.AddComponent<GameManager>();
		go.AddComponent<MenuManager>();
		go.AddComponent<TheGameManager>();
		go.AddComponent<FacebookManager>();
		// Only the handler is kept; the other managers are reached later through their static
		// Instance.
		backend = go.AddComponent<BackendHandler>();
		// 0.1 s at 60 frames a second is 6 frames, enough for the components' start-up code to run
		// before the test body.
		Run(0.1f);
	}

	static List<ParseObject> Rows(string gpgid = null)
	{
		var query = ParseObject.GetQuery("PlayerData");
		// With no id, the query returns every PlayerData row, including rows left by earlier
		// tests.
		if (gpgid != null) query.WhereEqualTo("GPGid", gpgid);
		// Result blocks the test thread until the server answers.
		return query.FindAsync().Result.ToList();
	}

	/// <summary>Waits until the player's row has the key.</summary>
	static ParseObject Row(string gpgid, string key = "GPGid")
	{
		ParseObject row = null;
		// The assignment inside the lambda keeps the last fetched row for the return. Writes land
		// asynchronously, so this polls until the row and key appear, and fails after Until's
		// 10-second default.
		Until(() => (row = Rows(gpgid).FirstOrDefault()) != null && row.ContainsKey(key));
		return row;
	}

	/// <summary>Makes the calls with the server's address on a closed port of this machine, as when offline.</summary>
	static void Offline(Action calls)
	{
		// The previous value, which may be null, is restored in finally even if calls throws.
		var url = Environment.GetEnvironmentVariable("PARSE_SERVER_URL");
		Environment.SetEnvironmentVariable("PARSE_SERVER_URL", "http://127.0.0.1:9/parse");
		try { calls(); }
		finally { Environment.SetEnvironmentVariable("PARSE_SERVER_URL", url); }
	}

	/// <summary>
	/// The stored array comes back as a list of objects holding longs, so each element is cast; a
	/// missing key makes Get throw.
	/// </summary>
	static List<long> Longs(ParseObject row, string key) { return row.Get<List<object>>(key).Cast<long>().ToList(); }

	[Fact]
	public void StartReadsTheIdAndRegisterUserAddsARowForANewIdOnly()
	{
		Assert.Equal(id, GameManager.Instance.gamestats.GooglePlayGamesID);
		bool registered = false;
		BackendHandler.RegisteredSuccesfully += () => registered = true;
		backend.RegisterUser();
		Until(() => registered);
		// Single also proves that the first registration made exactly one row, and that row starts
		// with ten zero scores.
		Assert.Equal(new long[10], Longs(Rows(id).Single(), "Scores"));
		backend.RegisterUser();
		registered = false;
		// The offline save must add no row and must not raise the success event.
		Offline(backend.saveUserOnParse);
		// There is no event to wait for when nothing should happen, so the test waits a fixed 1.5
		// s of real time before counting.
		var settled = DateTime.Now.AddSeconds(1.5);
		Until(() => DateTime.Now > settled);
		Assert.Single(Rows(id));
		Assert.False(registered);
	}

	[Fact]
	public void FirstLoginSavesTheSignedInEmailAndTheRoundScores()
	{
		// Player 0's round scores are what FirstLogin stores as Scores.
		TheGameManager.Instance.players[0].roundScores = new[] { 3, 3, 1, 0, 0, 0, 0, 0, 0, 0 };
		backend.FirstLogin(id);
		// The test waits on EmailAddress rather than GPGid, so the fields under test are present
		// when it reads them.
		var row = Row(id, "EmailAddress");
		Assert.Equal(id + "@example.com", row.Get<string>("EmailAddress"));
		Assert.Equal(new long[] { 3, 3, 1, 0, 0, 0, 0, 0, 0, 0 }, Longs(row, "Scores"));
	}

	[Fact]
	public void UpdatePlayerDataWritesTheStatsThenOpensCharacterSelection()
	{
		backend.FirstLogin(id);
		// The test waits for the row to exist so the update has a row to change.
		Row(id);
		var stats = GameManager.Instance.gamestats;
		stats.Coins = 7;
		stats.player = "Sam";
		stats.Field = "Park";
		TheGameManager.Instance.players[0].roundScores = new[] { 0, 4, 4, 9, 0, 0, 0, 0, 0, 0 };
		BackendHandler.UpdatePlayerData();
		// Completion shows as the switch to CharacterSelection; after that the row is read once,
		// without polling.
		Until(() => GameManager.Instance.currentState == GameManager.GameState.CharacterSelection);
		var row = Rows(id).Single();
		Assert.Equal("Sam", row.Get<string>("UserName"));
		Assert.Equal("Park", row.Get<string>("Field"));
		Assert.Equal(7, row.Get<int>("Coins"));
		Assert.Equal(new long[] { 0, 4, 4, 9, 0, 0, 0, 0, 0, 0 }, Longs(row, "Scores"));
	}

	[Fact]
	public void UpdateImageSavesTheLink()
	{
		backend.FirstLogin(id);
		Row(id);
		BackendHandler.UpdateImage("http://localhost/me.png");
		Assert.Equal("http://localhost/me.png", Row(id, "ProfilePicLink").Get<string>("ProfilePicLink"));
	}

	[Fact]
	public void GetPlayersListsEveryOtherPlayerAndOpensTheirMenu()
	{
		string other = id + "-other";
		int before = Rows().Count;
		backend.FirstLogin(id);
		backend.FirstLogin(other);
		backend.UploadRandomData();
		// Two logins plus one random upload make three new rows.
		Until(() => Rows().Count == before + 3);
		bool updated = false;
		BackendHandler.UpdatedOtherPlayersList += () => updated = true;
		backend.GetPlayers();
		Until(() => updated);
		Assert.Equal(GameManager.GameState.MultiPlayerManager, MenuManager.Instance.menuStack.Peek());
		var others = Rows().Where(r => r.Get<string>("GPGid") != id);
		// Otherplayers must hold every row except this player's, earlier tests' rows included,
		// with a row lacking UserName counted as an empty name. Both sides are sorted because the
		// order is not fixed, and the counts must match too.
		Assert.Equal(others.Select(r => r.ContainsKey("UserName") ? r.Get<string>("UserName") : "").OrderBy(n => n), backend.Otherplayers.Select(p => p.PlayerName).OrderBy(n => n));
		Assert.Contains(backend.Otherplayers, p => p.GooglePlayGamesID == other);
	}

	[Fact]
	public void GetTopPlayersRanksTenByHighScore()
	{
		int before = Rows().Count;
		// Ten uploads guarantee at least ten rows to rank, even right after the purge.
		for (int i = 0; i < 10; i++) backend.UploadRandomData();
		Until(() => Rows().Count == before + 10);
		bool updated = false;
		BackendHandler.UpdatedTopPlayersList += () => updated = true;
		backend.GetTopPlayers();
		Until(() => updated);
		var scores = backend.Topplayers.Select(p => p.PlayerHighScore).ToList();
		Assert.Equal(10, scores.Count);
		Assert.Equal(scores.OrderByDescending(s => s), scores);
		// The first entry must be the highest HighScore over all rows, with a missing key counted
		// as 0.
		Assert.Equal(Rows().Max(r => r.ContainsKey("HighScore") ? r.Get<int>("HighScore") : 0), scores[0]);
	}

	[Fact]
	public void AFailedPlayersOrTopPlayersQueryLetsTheNextOneRun()
	{
		backend.FirstLogin(id);
		Row(id);
		bool others = false, top = false;
		BackendHandler.UpdatedOtherPlayersList += () => others = true;
		BackendHandler.UpdatedTopPlayersList += () => top = true;
		// After each kind of query fails offline, the other kind is called again on every frame
		// until its event fires. The test passes only if a call made after the failure still gets
		// an answer.
		Offline(backend.GetTopPlayers);
		Until(() => { if (!others) backend.GetPlayers(); return others; });
		Offline(backend.GetPlayers);
		Until(() => { if (!top) backend.GetTopPlayers(); return top; });
	}

	[Fact]
	public void UploadRandomDataAddsAPlayerWithTenScoresUnlikeTheirNeighbours()
	{
		int before = Rows().Count;
		backend.UploadRandomData();
		Until(() => Rows().Count == before + 1);
		// The newest row by createdAt is the one just uploaded.
		var row = ParseObject.GetQuery("PlayerData").OrderByDescending("createdAt").Limit(1).FindAsync().Result.Single();
		var scores = Longs(row, "Scores");
		Assert.Equal(10, scores.Count);
		Assert.All(scores, s => Assert.InRange(s, 1, 4));
		// Zip pairs each score with the one before it: for 1, 3, 3 the pairs are (3, 1) and (3,
		// 3), and the second pair fails.
		Assert.All(scores.Skip(1).Zip(scores), p => Assert.NotEqual(p.First, p.Second));
		Assert.StartsWith("RandGPG", row.Get<string>("GPGid"));
	}

	[Fact]
	public void SaveAsFriendThenGetFriendsListFetchesTheFriend()
	{
		string friend = id + "-friend";
		backend.FirstLogin(id);
		backend.FirstLogin(friend);
		var friendRow = Row(friend);
		// The friend's id goes into this player's Friends array.
		backend.SaveAsFriend(friend);
		Assert.Equal(new object[] { friend }, Row(id, "Friends").Get<List<object>>("Friends"));
		bool updated = false;
		BackendHandler.UpdatedFriendsList += () => updated = true;
		backend.GetFriendsList();
		Until(() => updated);
		Assert.Equal(friend, backend.FriendsList.Single().GooglePlayGamesID);
		// The friend's row is changed directly on the server, so the second fetch must show the
		// friend's current row.
		friendRow["UserName"] = "Kim";
		friendRow.SaveAsync().Wait();
		// The flag is reset so Until waits for the new answer, not the earlier one.
		updated = false;
		backend.GetFriendsList();
		Until(() => updated);
		Assert.Equal("Kim", backend.FriendsList.Single().PlayerName);
	}

	[Fact]
	public void GetRandomPlayerChallengesAnotherPlayerAndSavesThemAsFriend()
	{
		int before = Rows().Count;
		backend.FirstLogin(id);
		backend.UploadRandomData();
		// One login plus one upload make two new rows.
		Until(() => Rows().Count == before + 2);
		backend.GetRandomPlayer();
		Until(() => GameManager.Instance.currentState == GameManager.GameState.CharacterSelection);
		var friend = (string)Row(id, "Friends").Get<List<object>>("Friends").Single();
		Assert.NotEqual(id, friend);
		var found = TheGameManager.Instance.players[1].roundScores.Select(s => (long)s);
		// Player 1's round scores must equal the Scores of a row carrying the saved friend's id; a
		// row without Scores compares as an empty list.
		Assert.Contains(Rows(friend), r => (r.ContainsKey("Scores") ? Longs(r, "Scores") : new List<long>()).SequenceEqual(found));
	}

	[Fact]
	public void UploadImageSavesAJpegThatDownloadImageTurnsIntoTestPic()
	{
		// An 8 by 4 texture makes the width and height distinguishable after the round trip.
		backend.DefaultPhoto = new Texture2D(8, 4);
		backend.FirstLogin(id);
		Row(id);
		backend.UploadImage();
		var jpeg = Convert.FromBase64String(Row(id, "ProfilePic").Get<string>("ProfilePic"));
		// The saved text is base64; its first two decoded bytes must be the JPEG start-of-image
		// marker.
		Assert.Equal(new byte[] { 0xFF, 0xD8 }, jpeg.Take(2));
		backend.DownloadImage();
		// Unity's Object converts to true once testPic is assigned and not destroyed.
		Until(() => backend.testPic);
		Assert.Equal(8, backend.testPic.width);
		Assert.Equal(4, backend.testPic.height);
	}

	[Fact]
	public void FetchFriendsDataPrintsTheCloudAnswerOrItsErrorCode()
	{
		var log = new StringWriter();
		var console = Console.Out;
		// A synchronized writer keeps log lines written from other threads from interleaving while
		// the test reads the log.
		Console.SetOut(TextWriter.Synchronized(log));
		try
		{
			backend.FetchFriendsData();
			// The first fetch runs before this player has a row and must log that error code.
			Until(() => log.ToString().Contains("Error code: 101"));
			// The stats id is set to the id about to log in, so both name the same row.
			GameManager.Instance.gamestats.GooglePlayGamesID = "player.test@example.com";
			backend.FirstLogin("player.test@example.com");
			Row("player.test@example.com");
			backend.SaveAsFriend("buddy");
			Row("player.test@example.com", "Friends");
			backend.FetchFriendsData();
			// The Friends array is expected to be printed as JSON text.
			Until(() => log.ToString().Contains("[\"buddy\"]"));
		}
		finally
		{
			// The console is restored even when Until times out.
			Console.SetOut(console);
		}
	}

	[Fact]
	public void UpdateFBDataSavesTheFacebookNameLinkAndId()
	{
		backend.FirstLogin(id);
		Row(id);
		backend.UpdateFBData("Sam", "http://localhost/fb.png", "fb" + id);
		// The test waits on FBid, the last field the update adds.
		var row = Row(id, "FBid");
		Assert.Equal("fb" + id, row.Get<string>("FBid"));
		Assert.Equal("Sam", row.Get<string>("FBName"));
		Assert.Equal("http://localhost/fb.png", row.Get<string>("ProfilePicLink"));
	}

	[Fact]
	public void GetFBFriendSavesThePlayerWithThatFacebookIdAsFriend()
	{
		// The friend's row is created directly with a Facebook id, so GetFBFriend has exactly one
		// row to find by that id.
		var friend = new ParseObject("PlayerData");
		friend["GPGid"] = id + "-fb";
		friend["FBid"] = "fb" + id;
		friend["HighScore"] = 0;
		friend.SaveAsync().Wait();
		backend.FirstLogin(id);
		Row(id);
		backend.GetFBFriend("fb" + id);
		Assert.Equal(new object[] { id + "-fb" }, Row(id, "Friends").Get<List<object>>("Friends"));
	}
}

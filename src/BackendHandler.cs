/*
 * Keeps the local player's record in the Parse "PlayerData" class and reads other players' records
 * from it for multiplayer menus, friends and challenges. Parse queries finish in ContinueWith
 * callbacks, which mostly just store the raw results in fields and raise bool flags. Update runs
 * on Unity's main thread, polls those flags, turns the stored records into FetchedPlayers lists,
 * and raises the matching static events. FetchedObject is shared by the player, top-player and
 * friend queries, and the GettingPlayers guard stops a second player or top-player query from
 * starting while one is still running. The local player is always found by
 * gamestats.GooglePlayGamesID matched against the "GPGid" column.
 */
using UnityEngine;
using System.Collections;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using Frankfort.Threading;
using System.Collections.Generic;
using Parse;
using System.Threading.Tasks;
using System.Linq;
using System;
using UnityEngine.UI;


public class BackendHandler : Singleton<BackendHandler> {

	public object[] test;

	bool FetchedPlayers;
	bool FetchFriends;
	bool GetTPlayers;
    public Texture2D testPic;
	/// <summary>
	/// Raw records from the most recent query. Update reads this when FetchedPlayers or GetTPlayers
	/// is set, so a newer query that finishes first replaces what Update converts.
	/// </summary>
	IEnumerable<ParseObject> FetchedObject;
	public List<FetchedPlayers> Otherplayers = new List<FetchedPlayers>();
	public List<FetchedPlayers> Topplayers = new List<FetchedPlayers>();
	public List<FetchedPlayers> FriendsList = new List<FetchedPlayers>();
    public List<string> FriendsgpgID = new List<string>();
	/// <summary>
	/// One result set per friend query. Callbacks add to it under a lock, and GetFriendsList clears
	/// it.
	/// </summary>
	public List<IEnumerable<ParseObject>> RecievedFriends = new List<IEnumerable<ParseObject>>();

	bool CallSaveOnParse;

	bool FetchedFriendsList;
	bool FetchingFriendsList;

	public Texture2D DefaultPhoto;

	public FetchedPlayers RandomPlayer;
	/// <summary>
	/// Number of friend ids GetFriendsList sent out. Update builds FriendsList only once
	/// RecievedFriends.Count reaches this value.
	/// </summary>
	public int recievedFriends;
    public bool GotRandomPlayer;
    /// <summary>
    /// Set by GetPlayers and GetTopPlayers so that only one of them queries at a time. It is
    /// released in Update after conversion, or in the callback when the query fails.
    /// </summary>
    bool GettingPlayers;
    public delegate void registeredSuccess();
    public static event registeredSuccess RegisteredSuccesfully;
    public delegate void UpdatListOthers();
    public static event UpdatListOthers UpdatedOtherPlayersList;
    public delegate void UpdatListTopPlayers();
    public static event UpdatListTopPlayers UpdatedTopPlayersList;
    public delegate void UpdatListFriends();
    public static event UpdatListFriends UpdatedFriendsList;
    /// <summary>
    /// Base64 JPEG text from DownloadImage. Update decodes it on the main thread whenever it is not
    /// empty.
    /// </summary>
    string image = string.Empty;

    /// <summary>
    /// Starts the Loom main-thread dispatcher that UpdatePlayerData depends on, then restores the
    /// Google Play Games id saved under the "GPGID" PlayerPrefs key, if there is one.
    /// </summary>
    private void Start()
    {
        Frankfort.Threading.Internal.MainThreadDispatcher.Init();
        if(PlayerPrefs.HasKey("GPGID"))
        GameManager.Instance.gamestats.GooglePlayGamesID = PlayerPrefs.GetString("GPGID");
    }

    /// <summary>
    /// Polls flags set by Parse callbacks so that Unity objects, menus and event handlers are only
    /// touched here on the main thread. Each block clears its own flag so its work runs once per
    /// completed query.
    /// </summary>
    void Update()
	{
		// ParseServerResponse also clears FetchedPlayers and GetTPlayers, so one conversion
		// consumes whichever of the two results is stored in FetchedObject.
		if (FetchedPlayers) {
			Otherplayers = ParseServerResponse (FetchedObject);
			MenuManager.Instance.PushMenu(GameManager.GameState.MultiPlayerManager);
			if (UpdatedOtherPlayersList != null) {
				UpdatedOtherPlayersList ();
			}
			FetchedPlayers = false;
            GettingPlayers = false;
        }

		// GetFriendsList clears this flag as its first step, so setting it starts exactly one
		// friends refresh on the next frame.
		if (FetchingFriendsList) {
			GetFriendsList();
			
		}

        // Waits for every per-friend query. For example, with 3 friend ids recievedFriends is 3,
        // and the list is built on the first frame after the third response arrives. A response
        // with no records still counts.
        if (FetchedFriendsList && recievedFriends == RecievedFriends.Count)
        {
            foreach (IEnumerable<ParseObject> fr in RecievedFriends)
            {
                FriendsList.Add(ParseServerResponseObject(fr));
            }
			FetchedFriendsList = false;
            if (UpdatedFriendsList != null) {
				UpdatedFriendsList ();
			}
		}

        // Same pattern as the other-players block, but the result goes to Topplayers, which
        // GetTopPlayers limits to 10 rows.
        if (GetTPlayers)
        {
            Topplayers = ParseServerResponse(FetchedObject);
            if (UpdatedTopPlayersList != null)
            {
                UpdatedTopPlayersList();
            }
            GetTPlayers = false;
            GettingPlayers = false;
        }

		// Raised by RegisterUser when no record matches the local id. saveUserOnParse clears it,
		// so only one record is created.
		if (CallSaveOnParse) {
			saveUserOnParse ();
		}

        // ChallengeRandomPlayer clears GotRandomPlayer first, so each random player found starts
        // only one challenge.
        if (GotRandomPlayer)
        {
            ChallengeRandomPlayer(RandomPlayer);
        }

        // Clearing the string after decoding stops the texture from being rebuilt on every frame.
        if (image != string.Empty)
        {
            testPic = ParseImage(image);
            image = string.Empty;
        }
    }

	/// <summary>
	/// Looks up the local player's record by Google Play Games id. Nothing is written here; a
	/// missing record only raises CallSaveOnParse, and Update then creates the record.
	/// </summary>
	public void RegisterUser(){
		
		var query = new ParseQuery<ParseObject>("PlayerData")
						.WhereEqualTo ("GPGid", GameManager.Instance.gamestats.GooglePlayGamesID);
		query.FindAsync().ContinueWith(t => {
			print("Success");
			var results = t.Result;
			// Zero matches means this id has never registered. A non-empty result leaves the
			// existing record unchanged.
			if(results.Count() == 0){
					print("Login Failed!!!-- RegisteringUser");
					CallSaveOnParse = true;
			}else{
				
			}
			print(results.Count());
			FetchedObject = null;
			FetchedObject = results;
			var enumerator =  results.GetEnumerator();
			enumerator.MoveNext();

			print("Check key " + enumerator.Current.ContainsKey("GPGid"));

		});
		print("Registering");

	}

	/// <summary>
	/// Builds a new PlayerData record from the current game stats and the Play Games e-mail, then
	/// saves it. Scores are appended one by one from players[0].roundScores, keeping their order.
	/// </summary>
	public void FirstLogin(string GPGid){

		var DataRegister = new ParseObject("PlayerData");
		if(DataRegister != null){
			DataRegister["Coins"] = GameManager.Instance.gamestats.Coins;
			DataRegister["ScorePerRound"]= GameManager.Instance.gamestats.Shots;
			DataRegister["HighScore"]= GameManager.Instance.gamestats.Shots;
			DataRegister["EmailAddress"]= ((PlayGamesLocalUser)Social.localUser).Email;
			DataRegister["GPGid"]= GPGid;
			// The scores are copied into an ArrayList first and then added to the "Scores" column
			// one at a time with AddToList.
			ArrayList list1 = new ArrayList();
			foreach(int a in TheGameManager.Instance.players[0].roundScores){
				list1.Add(a);
			}
			if(list1!=null){
				for(int i = list1.Count,j=0;j<i;j++){
					DataRegister.AddToList("Scores",list1[j]);
					print("List"+list1[j]);
				}
			}
			DataRegister.SaveAsync().ContinueWith(t => {
				print("");
			});
		}
	}

	/// <summary>
	/// Finds the local record, writes coins, shots, name, field and the scores of the last game
	/// into it, saves it, and then switches the game to CharacterSelection. The Unwrap makes the
	/// last continuation wait for the save task, not just for the query.
	/// </summary>
	public static void UpdatePlayerData(){
		var query = new ParseQuery<ParseObject>("PlayerData")
			.WhereEqualTo ("GPGid", GameManager.Instance.gamestats.GooglePlayGamesID);
		query.FindAsync().ContinueWith(t => {
			var results = t.Result;
			print(t.Result.ToString());
			var enumerator =  results.GetEnumerator();
			enumerator.MoveNext();
			var token = enumerator.Current;
			// The field writes read game-manager state and are passed to the main thread through
			// Loom, not run in the Parse callback.
			Loom.DispatchToMainThread(() => {
				token["Coins"] = GameManager.Instance.gamestats.Coins;
				token["ScorePerRound"]= GameManager.Instance.gamestats.Shots;
				token["HighScore"]= GameManager.Instance.gamestats.Shots;
				token["UserName"]= GameManager.Instance.gamestats.player;
				// The column name used here is the value of
				// FacebookManager.instance.PRIVATE_ROOM_NAME, not a fixed string.
				token[FacebookManager.instance.PRIVATE_ROOM_NAME]= GameManager.Instance.gamestats.Field;
				ArrayList list1 = new ArrayList();
				foreach(int a in TheGameManager.Instance.players[0].roundScores){
					list1.Add(a);
				}
				if(list1!=null){
					// Putting in a new empty list first means the stored scores are replaced by
					// this round's scores. Without it, AddToList would keep adding to the old
					// list.
					token["Scores"] = new ArrayList();
					for(int i = list1.Count,j=0;j<i;j++){
						token.AddToList("Scores",list1[j]);
						print("List"+list1[j]);
					}
				}
			}, true);
			return token.SaveAsync();
		}).Unwrap().ContinueWith(t => {
			Loom.DispatchToMainThread(() => {
				GameManager.Instance.ConfigureLevelForState(GameManager.GameState.CharacterSelection);
			});
			
		});
	}

	/// <summary>
	/// Writes URL into the local record's "ProfilePicLink" column and saves it. Unwrap makes
	/// "Upload Complete" print after the save, not after the query.
	/// </summary>
	public static void UpdateImage(string URL){
		print("UploadClicked");

		var query = new ParseQuery<ParseObject>("PlayerData")
			.WhereEqualTo ("GPGid", GameManager.Instance.gamestats.GooglePlayGamesID);
		query.FindAsync().ContinueWith(t => {
			var results = t.Result;
			print(t.Result);
			var enumerator =  results.GetEnumerator();
			enumerator.MoveNext();
			var token = enumerator.Current;
            token["ProfilePicLink"] = URL;
			
			return token.SaveAsync();
		}).Unwrap().ContinueWith(t => {
			print("Upload Complete");
		});
	}

	/// <summary>
	/// Fetches every PlayerData row. On success the callback only stores the rows and sets
	/// FetchedPlayers; Update then builds Otherplayers without the local player and opens the
	/// multiplayer menu.
	/// </summary>
	public void GetPlayers(){
        if (GettingPlayers == true)
            return;
        GettingPlayers = true;
		IEnumerable<ParseObject> results = null;

		print("GettingPlayers");
        ParseQuery<ParseObject> GetData = ParseObject.GetQuery("PlayerData");
		GetData.FindAsync().ContinueWith(t =>
		{
			print("Success");
			// A faulted or cancelled query is turned into an empty sequence, so later code never
			// reads t.Result from a failed task.
			results = t.IsFaulted || t.IsCanceled ? Enumerable.Empty<ParseObject>() : t.Result;
			print(results.Count());
			FetchedObject = null;
			FetchedObject = results;
			print("Got Other Players :" + Otherplayers.Count());
			if (t.IsFaulted || t.IsCanceled)
			{
				print("Login Failed!!!");
				GettingPlayers = false;
			}
			else
			{
                FetchedPlayers = true;

            }
        });
	}

	/// <summary>
	/// Asks for the 10 rows with the highest "HighScore", highest first. ParseServerResponse later
	/// drops the local player, so Topplayers can hold 9 entries.
	/// </summary>
	public void GetTopPlayers(){
        if (GettingPlayers == true)
            return;
        GettingPlayers = true;

        print("Fetching Top Players");

		// Order and limit are applied by the server, so the top 10 are taken from all records, not
		// from a page already fetched.
		var query = ParseObject.GetQuery("PlayerData")
			.OrderByDescending("HighScore")
			.Limit(10);

		query.FindAsync().ContinueWith(t =>
		{
			print("Success");
			var results = t.IsFaulted || t.IsCanceled ? Enumerable.Empty<ParseObject>() : t.Result;
			FetchedObject = null;
			FetchedObject = results;
			print("Total Fetched Result : " + results.Count());
			if (t.IsFaulted || t.IsCanceled)
			{
				GetTPlayers = false;
				GettingPlayers = false;
			}
			else{
				GetTPlayers = true;

			}
        });
	}

	/// <summary>
	/// Clears the previous friend data, reads the local record's "Friends" id list, and starts one
	/// FetchFriendsData query per id. Update waits until all of them have answered before it fills
	/// FriendsList.
	/// </summary>
	public void GetFriendsList(){
		FetchingFriendsList = false;
		FriendsList= new List<FetchedPlayers>();
		RecievedFriends.Clear ();
		IEnumerable<ParseObject> results = null;
		
		print("GettingPlayers");
        var query = new ParseQuery<ParseObject> ("PlayerData")
				.WhereEqualTo ("GPGid", GameManager.Instance.gamestats.GooglePlayGamesID);
		query.FindAsync().ContinueWith(t =>
		{
			print("Success");
			results = t.Result;
			FetchedObject = null;
            
            print("Got Friends Players :" + results.Count());
            var enumerator = results.GetEnumerator();
            enumerator.MoveNext();

            print("Check key " + enumerator.Current.ContainsKey("Friends"));
            // The ContainsKey checks read enumerator.Current, the first returned record, while the
            // ids are read from result.
            foreach (ParseObject result in results)
            {
				print("Check key2 " + enumerator.Current.ContainsKey("Friends"));
                if (enumerator.Current.ContainsKey("Friends"))
                {
					List<object> FriendsIDs = result.Get<List<object>>("Friends");
                    print(FriendsIDs[0].GetType());
					var ids = FriendsIDs.Cast<string>();

					int count = 0;

					foreach (var id in ids)
                    {
						print (id + "  "  +count);
						FetchFriendsData (id);
                        count++;
                    }
					// Set only after every query has been started. If a response arrives before
					// this line, the count check in Update still waits for this value, because
					// FetchedFriendsList is set after it.
					recievedFriends = count;
                }
                else
                {
                    print("Scores Empty");
                }

            }
			FetchingFriendsList = false;
			FetchedFriendsList = true;
        });
	}

	/// <summary>
	/// Runs one query for a friend's record by GPGid and adds the whole result set to
	/// RecievedFriends. Update counts these additions against recievedFriends.
	/// </summary>
	public void FetchFriendsData(string friendgpgId){
		

		IEnumerable<ParseObject> results = null;

		print("GettingPlayers");
		var query = ParseObject.GetQuery("PlayerData")
			.WhereEqualTo ("GPGid", friendgpgId);
		query.FindAsync().ContinueWith(t =>
			{
				print("Success");
				results = t.Result;
				print(results.Count());
				FetchedObject = null;
				FetchedObject = results;
				print("Fetching  Friends Data :" + FetchedObject.Count());

                var enumerator = results.GetEnumerator();
                enumerator.MoveNext();
                print("Check key " + enumerator.Current.ContainsKey("UserName"));
                // Friend queries finish on their own callback threads and may overlap, so the
                // shared list is only changed inside a lock.
                lock (RecievedFriends) RecievedFriends.Add(results);
                print("Recieved Friends List :" + RecievedFriends.Count);
                if (t.IsFaulted || t.IsCanceled)
				{
					print("Login Failed!!!");
				}
				else
				{

				}
			});
	}

    /// <summary>
    /// Turns raw PlayerData rows into FetchedPlayers and leaves out the row whose GPGid equals the
    /// local id. A missing column leaves its default: an empty string, 0, or an empty score list.
    /// </summary>
    List<FetchedPlayers> ParseServerResponse(IEnumerable<ParseObject> results)
    {
		FetchFriends = false;
		FetchedPlayers = false;
		GetTPlayers = false;
		List<FetchedPlayers> FetchedPLayerList = new List<FetchedPlayers> ();
		
		var enumerator = results.GetEnumerator();
		enumerator.MoveNext();

		print("Check key " + enumerator.Current.ContainsKey("ProfilePicLink"));
        foreach (ParseObject result in results)
        {
			// This filter is what keeps the local player out of Otherplayers and Topplayers.
			if (result.Get <string> ("GPGid") != GameManager.Instance.gamestats.GooglePlayGamesID) {
				
				List<int> FetchedScores = new List<int>();
				string FetchedName = string.Empty;
				int FetchedMaxScore = 0;
				string FetchedGPGId = string.Empty;
				string FetchedProfPic = string.Empty;
                string FetchedFBID = string.Empty;
                if (result.ContainsKey("UserName"))
				{
					FetchedName = result.Get<string>("UserName");
				}
				else
				{
					print("UserName Empty");
				}
				if (result.ContainsKey("GPGid"))
				{
					FetchedGPGId = result.Get<string>("GPGid");
                    print("GPGid: " + FetchedGPGId);
				}
				else
				{
					print("GPGid Empty");
				}
                FetchedProfPic = string.Empty;
                // A link counts only if it is longer than one character. An empty or one-character
                // link is stored as an empty string.
                var ImageUrl = result.ContainsKey("ProfilePicLink") ? result.Get<string>("ProfilePicLink") : string.Empty;
                if (ImageUrl.Length > 1)
                {
                    FetchedProfPic = ImageUrl;
                }
				print("ProfilePicLink: " + ImageUrl);
				if (result.ContainsKey("HighScore"))
				{
					FetchedMaxScore = result.Get<int>("HighScore");
					print("HighScore: " + FetchedMaxScore);
				}
				else
				{
					print("HighScore Empty");
				}
				if (result.ContainsKey("Scores"))
				{
					List<object> ScoreList = result.Get<List<object>>("Scores");
					print(ScoreList[0].GetType()+"  " + ScoreList.Count);
					// Parse returns the list's numbers as long, so each one is cast to long and
					// then narrowed to int before it is added.
					var Plist = ScoreList.Cast<long>();

					int count = 0;
					foreach (var element in Plist)
					{
						print (element.ToString() + "  "  +count);
						int point = (int)element;
						FetchedScores.Add (point);
						count++;
					}
				}
				else
				{
					print("Scores Empty");
				}
				if (result.ContainsKey("FBid"))
				{
					FetchedFBID = result.Get<string>("FBid");
					print("FBid: " + FetchedFBID);
				}
				else
				{
					print("FBid Empty");
				}
				FetchedPLayerList.Add(CreateFetchedPlayer(FetchedName, FetchedScores, FetchedMaxScore, FetchedGPGId, FetchedFBID,FetchedProfPic));
            } 
        }
		return FetchedPLayerList;
    }

	/// <summary>
	/// Same field mapping as ParseServerResponse, but it returns a single player. With several
	/// non-local rows the last one wins; with none, it returns an empty FetchedPlayers.
	/// </summary>
	FetchedPlayers ParseServerResponseObject(IEnumerable<ParseObject> results)
	{
		FetchedPlayers currentPlayer = new FetchedPlayers ();

		var enumerator = results.GetEnumerator();
		enumerator.MoveNext();
		print("Check key " + enumerator.Current.ContainsKey("ProfilePicLink"));
		foreach (ParseObject result in results)
		{
			if (result.Get <string> ("GPGid") != GameManager.Instance.gamestats.GooglePlayGamesID) {
				List<int> FetchedScores = new List<int>();
				string FetchedName = string.Empty;
				int FetchedMaxScore = 0;
				string FetchedGPGId = string.Empty;
				string FetchedProfPic = string.Empty;
				string FetchedFBID = string.Empty;
				// The key checks in this method test enumerator.Current, the first record, while
				// the values are read from result.
				if (enumerator.Current.ContainsKey("UserName"))
				{
					FetchedName = result.Get<string>("UserName");
				}
				else
				{
					print("UserName Empty");
				}
				if (enumerator.Current.ContainsKey("GPGid"))
				{
					FetchedGPGId = result.Get<string>("GPGid");
					print("GPGid: " + FetchedGPGId);
				}
				else
				{
					print("GPGid Empty");
				}
					FetchedProfPic = string.Empty;
				if (enumerator.Current.ContainsKey("ProfilePicLink"))
				{
					FetchedProfPic = result.Get<string>("ProfilePicLink");
					print("ProfilePicLink: " + FetchedProfPic);
				}
				else
				{
					print("ProfilePicLink Empty");
				}
				if (enumerator.Current.ContainsKey("HighScore"))
				{
					FetchedMaxScore = result.Get<int>("HighScore");
					print("HighScore: " + FetchedMaxScore);
				}
				else
				{
					print("HighScore Empty");
				}
				if (enumerator.Current.ContainsKey("Scores"))
				{
					List<object> ScoreList = result.Get<List<object>>("Scores");
					print(ScoreList[ 0].GetType()+"  " + ScoreList.Count);
					var Plist = ScoreList.Cast<long>();

					int count = 0;
					foreach (var element in Plist)
					{
						print (element.ToString() + "  "  +count);
						int point = (int)element;
						FetchedScores.Add (point);
						count++;
					}
				}
				else
				{
					print("Scores Empty");
				}
				if (enumerator.Current.ContainsKey("FBid"))
				{
					FetchedFBID = result.Get<string>("FBid");
					print("FBid: " + FetchedFBID);
				}
				else
				{
					print("FBid Empty");
				}
				currentPlayer = CreateFetchedPlayer(FetchedName, FetchedScores, FetchedMaxScore, FetchedGPGId, FetchedFBID,FetchedProfPic);
			} 
		}
		return currentPlayer;
	}

	FetchedPlayers CreateFetchedPlayer(string name, List<int> scores, int highScore, string gpgid, string fbid, string profpiclink){
		FetchedPlayers eachPlayer = new FetchedPlayers{
			PlayerName = name,
			Score = scores,
			PlayerHighScore = highScore,
			GooglePlayGamesID = gpgid,
			FacebookID = fbid,
            ProfilePicLink = profpiclink,
		};
        return eachPlayer;
     }

	/// <summary>
	/// Adds FriendGPGID to the local record's "Friends" list and saves it.
	/// </summary>
	public void SaveAsFriend(string FriendGPGID){
		print ("Saving Friend" + FriendGPGID);
		var query = new ParseQuery<ParseObject>("PlayerData")
			.WhereEqualTo ("GPGid", GameManager.Instance.gamestats.GooglePlayGamesID);
		query.FindAsync().ContinueWith(t => {
			var results = t.Result;
			print(t.Result.ToString());
			var enumerator =  results.GetEnumerator();
			enumerator.MoveNext();
			var token = enumerator.Current;
			print( "Check key " + enumerator.Current.ContainsKey("Friends")); 
				// AddUniqueToList skips an id that is already in the list, so adding the same
				// friend twice changes nothing.
				token.AddUniqueToList("Friends", FriendGPGID);
			return token.SaveAsync();

		}).Unwrap().ContinueWith(t => {
			print ("Added Friend :" + FriendGPGID);
		});
	}

    /// <summary>
    /// Asks for one record whose GPGid is not the local id. The server decides which record comes
    /// back; no random choice is made here.
    /// </summary>
    public void GetRandomPlayer()
    {
        RandomPlayer = new FetchedPlayers();
        print("Finding Random Player");
        IEnumerable<ParseObject> results = null;

        // Limit(1) means the loop below runs at most once. With no other players GotRandomPlayer
        // stays false and no challenge starts.
        var query = new ParseQuery<ParseObject>("PlayerData")
                        .WhereNotEqualTo("GPGid", GameManager.Instance.gamestats.GooglePlayGamesID)
                        .Limit(1);

        query.FindAsync().ContinueWith(t =>
        {
            print("Success");
            results = t.Result;
            print(results.Count());
            FetchedObject = null;
            FetchedObject = results;
            print("Getting random Players :" + FetchedObject.Count());
            var enumerator = results.GetEnumerator();
            enumerator.MoveNext();
            foreach (ParseObject result in results)
            {
                print("Got to here loop");
                List<int> FetchedScores = new List<int>();
                string FetchedName = string.Empty;
                int FetchedMaxScore = 0;
                string FetchedGPGId = string.Empty;
                string FetchedFBID = string.Empty;
                string FetchedProfPic = string.Empty;
                if (enumerator.Current.ContainsKey("UserName"))
                {
                    FetchedName = result.Get<string>("UserName");
                }
                else
                {
                    print("UserName Empty");
                }
                if (enumerator.Current.ContainsKey("GPGid"))
                {
                    FetchedGPGId = result.Get<string>("GPGid");
                    print("GPGid: " + FetchedGPGId);
                }
                else
                {
                    print("GPGid Empty");
                }
                FetchedProfPic = string.Empty;
                if (enumerator.Current.ContainsKey("ProfilePicLink"))
                {
                    FetchedProfPic = result.Get<string>("ProfilePicLink");
                    print("ProfilePicLink: " + FetchedProfPic);
                }
                else
                {
                    print("ProfilePicLink Empty");
                }
                if (enumerator.Current.ContainsKey("HighScore"))
                {
                    FetchedMaxScore = result.Get<int>("HighScore");
                    print("HighScore: " + FetchedMaxScore);
                }
                else
                {
                    print("HighScore Empty");
                }
                if (enumerator.Current.ContainsKey("Scores"))
                {
                    List<object> ScoreList = result.Get<List<object>>("Scores");
                    print(ScoreList[0].GetType() + "  " + ScoreList.Count);
                    var Plist = ScoreList.Cast<long>();

                    int count = 0;
                    foreach (var element in Plist)
                    {
                        print(element.ToString() + "  " + count);
                        int point = (int)element;
                        FetchedScores.Add(point);
                        count++;
                    }
                }
                else
                {
                    print("Scores Empty");
                }
                RandomPlayer = CreateFetchedPlayer(FetchedName, FetchedScores, FetchedMaxScore, FetchedGPGId, FetchedFBID, FetchedProfPic);
                // Set on the callback thread. Update sees it and calls ChallengeRandomPlayer on
                // the main thread. "FBid" is not read in this method, so FacebookID stays empty.
                GotRandomPlayer = true;

            }

        });
        print("Got Random Player");
    }

    /// <summary>
    /// Copies the opponent's stored scores into player slot 1, moves to CharacterSelection, and
    /// saves the opponent as a friend. The round is played against those recorded scores.
    /// </summary>
    void ChallengeRandomPlayer(FetchedPlayers thisPlayer)
    {
        GotRandomPlayer = false;
        print(thisPlayer.GooglePlayGamesID + "Challengning");
        // The opponent's Score list becomes the array for players[1], so the number of rounds
        // follows the number of stored scores.
        TheGameManager.Instance.players[1].roundScores = thisPlayer.Score.ToArray();
        GameManager.Instance.ConfigureLevelForState(GameManager.GameState.CharacterSelection);
        SaveAsFriend(thisPlayer.GooglePlayGamesID);
    }

	/// <summary>
	/// Encodes DefaultPhoto as JPEG and stores it as Base64 text in "ProfilePic" of the local
	/// record. DownloadImage and ParseImage reverse this. The byte ArrayList is only used for the
	/// logged count.
	/// </summary>
	public void UploadImage(){
		print("UploadClicked");
		byte[] Image = DefaultPhoto.EncodeToJPG();
		ArrayList list = new ArrayList();
		foreach(byte b in Image){
			list.Add(b);
		}
		var query = new ParseQuery<ParseObject>("PlayerData")
			.WhereEqualTo ("GPGid", GameManager.Instance.gamestats.GooglePlayGamesID);
		query.FindAsync().ContinueWith(t => {
			var results = t.Result;
			print(t.Result);
			var enumerator =  results.GetEnumerator();
			enumerator.MoveNext();
			var token = enumerator.Current;
			print("UploadImage :" + Image.Count().ToString() + " List  " + list.Count.ToString());
			token["ProfilePic"] = Convert.ToBase64String(Image);
			return token.SaveAsync();
		}).Unwrap().ContinueWith(t => {
			print("Upload Complete");
		});
	}

	/// <summary>
	/// Calls the cloud function "FetchFriendsList" with a fixed "MyGPGid" argument and only logs
	/// the result. On failure it logs a message only when the inner exception is a ParseException.
	/// </summary>
	public void FetchFriendsData(){
		
		Dictionary<string, object> Excutedata = new Dictionary<string, object>();
		Excutedata.Add("MyGPGid", "player.test@example.com");
		print ("is Sam a Good Boy ?");
		ParseCloud.CallFunctionAsync<string>("FetchFriendsList", Excutedata).ContinueWith(task =>
			{
				if (task.IsFaulted)
				{
					var exception = task.Exception.InnerException as ParseException;
					if (exception != null)
					{
						print("Error message " + exception.Message);
						print("Error code: " + exception.Code);
					}
				}
				else
				{
					print (task.Result);
				}
			});
	}

	/// <summary>
	/// Writes the Facebook name, image link and id into the local record. The stored "FBid" is what
	/// GetFBFriend later searches by.
	/// </summary>
	public void UpdateFBData(string FBName, string FBImgURL, string FBid){
		var query = new ParseQuery<ParseObject>("PlayerData")
			.WhereEqualTo ("GPGid", GameManager.Instance.gamestats.GooglePlayGamesID);
		query.FindAsync().ContinueWith(t => {
			var results = t.Result;
			print(t.Result.ToString());
			var enumerator =  results.GetEnumerator();
			enumerator.MoveNext();
			var token = enumerator.Current;
			token["FBName"] = FBName;
			token["ProfilePicLink"] = FBImgURL;
			token["FBid"] = FBid;

			print( "Check key " + enumerator.Current.ContainsKey("Friends")); 

			return token.SaveAsync();

		}).Unwrap().ContinueWith(t => {
			print ("Added Friend :" + FBName);
		});
	}

	/// <summary>
	/// Creates the local player's PlayerData record with current stats, a default avatar link and
	/// ten zero scores.
	/// </summary>
	public void saveUserOnParse(){
		// Cleared first, because Update calls this method on every frame while the flag is set.
		CallSaveOnParse = false;
		print("SaveUserCalled");
		var Register = new ParseObject("PlayerData");
		if(Register != null){
			print("GettingData Called");
			Register["Coins"] = GameManager.Instance.gamestats.Coins;
			Register["HighScore"]= GameManager.Instance.gamestats.Shots;
			Register["GPGid"]= GameManager.Instance.gamestats.GooglePlayGamesID;
			Register["UserName"]= GameManager.Instance.gamestats.PlayerName;
			Register["ProfilePicLink"] = "https://parsefiles.back4app.com/YOUR_APP_ID/db2d921b718fae8fd26e040687ef4e31_default-avatar.png";
			ArrayList list1 = new ArrayList();
			// Ten zeros, so a new player has a full score list that ParseServerResponse and
			// ChallengeRandomPlayer can read.
			for (int i = 0; i < 10; i++) {
				list1.Add (0);
			}
			if(list1!=null){
				for(int i = list1.Count,j=0;j<i;j++){
					Register.AddToList("Scores",list1[j]);
					print("List"+list1[j]);
				}
			}
			// RegisteredSuccesfully is raised from the save callback, not from Update, and only
			// when the save did not fault.
			Register.SaveAsync().ContinueWith(t => {
				print("");
                if (!t.IsFaulted && RegisteredSuccesfully != null)
                {
                    RegisteredSuccesfully();
                }
			});
		}
	}

	/// <summary>
	/// Reads the Base64 "ProfilePic" text of the local record into image. Update then turns it into
	/// testPic on the main thread.
	/// </summary>
	public void DownloadImage(){
		print("Downloading Image");
		var query = new ParseQuery<ParseObject>("PlayerData")
			.WhereEqualTo ("GPGid", GameManager.Instance.gamestats.GooglePlayGamesID);
		query.FindAsync().ContinueWith(t => {
			var results = t.Result;
			var enumerator = results.GetEnumerator();
			enumerator.MoveNext();
			var token = enumerator.Current;
			print("Found Query Profile Pic " + enumerator.Current.ContainsKey("ProfilePic"));
			image = token.Get<string>("ProfilePic");
		});
	}

	/// <summary>
	/// LoadImage replaces the 100x100 starting size with the size of the decoded JPEG.
	/// </summary>
	Texture2D ParseImage(string ImageString){
		Texture2D Profilepic = new Texture2D(100, 100);
		Profilepic.LoadImage(Convert.FromBase64String(ImageString));
		print("Download Complete");
		return Profilepic;
	}

	/// <summary>
	/// Saves a made-up PlayerData record with ten random scores, random coins and high score, and
	/// an id, name and e-mail built from random numbers.
	/// </summary>
	public void UploadRandomData(){
		int[] RandomScores = new int[10];
		int rand = UnityEngine.Random.Range(1, 5);
		for (int i = 0; i < RandomScores.Length; i++)
		{
			if (i > 0)
			{
				// Range(1, 5) on ints excludes 5, so scores are 1 to 4, and this loop redraws
				// until a score differs from the one before it. Example: 2, 4, 1, 4 is possible,
				// but 2, 2 is not.
				while (rand == RandomScores[i - 1])
				{
					rand = UnityEngine.Random.Range(1, 5);
				}
			}
			RandomScores[i] = rand;
		}
		print("RandomUploadCalled");
		var Register = new ParseObject("PlayerData");
		if (Register != null)
		{
			Register["Coins"] = UnityEngine.Random.Range(10000, 150000);
			Register["HighScore"] = UnityEngine.Random.Range(10, 30);
			Register["EmailAddress"] = "rand" + UnityEngine.Random.Range(50, 99) + "other" + UnityEngine.Random.Range(500, 999) + "1@gmail.com";
			Register["GPGid"] = "RandGPG" + UnityEngine.Random.Range(200, 999);
			Register["UserName"] = "Random"+ UnityEngine.Random.Range(200, 999) +  " Name" + UnityEngine.Random.Range(200, 999);
			ArrayList list1 = new ArrayList();
			foreach (int score in RandomScores)
			{
				list1.Add(score);
			}
			if (list1 != null)
			{
				for (int a = list1.Count, b = 0; b < a; b++)
				{
					Register.AddToList("Scores", list1[b]);
					print("List" + list1[b]);
				}
			}
			Register.SaveAsync().ContinueWith(t => {
				print("Success");
			});
		}
	}


	/// <summary>
	/// Finds every record whose "FBid" matches and saves each one's GPGid as a friend of the local
	/// player.
	/// </summary>
	public void GetFBFriend(string FBid){
		var query = new ParseQuery<ParseObject>("PlayerData")
			.WhereEqualTo ("FBid", FBid);
		query.FindAsync().ContinueWith(t => {
			foreach (ParseObject result in t.Result)
			{
				// Each SaveAsFriend call runs its own query and save, so two matches mean two
				// separate updates of the local record.
				SaveAsFriend(result.Get<string>("GPGid"));
			}
		});
    }
}

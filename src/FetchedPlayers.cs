using System;
using System.Collections.Generic;

/// <summary>
/// A player read from the PlayerData class.
/// </summary>
[Serializable]
public class FetchedPlayers
{
	public string PlayerName;
	public List<int> Score;
	public int PlayerHighScore;
	public string GooglePlayGamesID;
	public string FacebookID;
	public string ProfilePicLink;
}

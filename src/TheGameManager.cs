using UnityEngine;
using System;

[Serializable]
public class Player
{
	public int[] roundScores = new int[10];
}

/// <summary>
/// The match's two players: players[0] is this one, players[1] the one challenged.
/// </summary>
public class TheGameManager : Singleton<TheGameManager>
{
	public Player[] players = { new Player(), new Player() };
}

using UnityEngine;
using System;

/// <summary>
/// Serializable, so adding GameManager fills a null gamestats with a new GameStats.
/// </summary>
[Serializable]
public class GameStats
{
	public string GooglePlayGamesID;
	public string PlayerName;
	public string player;
	public string Field;
	public int Coins;
	public int Shots;
}

public class GameManager : Singleton<GameManager>
{
	public enum GameState
	{
		None,
		MultiPlayerManager,
		CharacterSelection
	}

	public GameStats gamestats;
	public GameState currentState;

	public void ConfigureLevelForState(GameState state)
	{
		currentState = state;
	}
}

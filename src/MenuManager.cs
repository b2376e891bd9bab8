using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The menus opened so far; the top of menuStack is the open one.
/// </summary>
public class MenuManager : Singleton<MenuManager>
{
	public Stack<GameManager.GameState> menuStack = new Stack<GameManager.GameState>();

	public void PushMenu(GameManager.GameState menu)
	{
		menuStack.Push(menu);
	}
}

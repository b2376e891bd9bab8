using UnityEngine;

public class FacebookManager : MonoBehaviour
{
	public static FacebookManager instance;

	/// <summary>
	/// The PlayerData column that keeps the player's field.
	/// </summary>
	public string PRIVATE_ROOM_NAME = "Field";

	void Awake()
	{
		instance = this;
	}
}

using UnityEngine;

/// <summary>
/// The player's touch controls; TouchOn says whether they take the finger.
/// </summary>
public class TouchControls : MonoBehaviour
{
	public bool TouchOn = true;
}

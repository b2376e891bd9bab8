/*
 * Reveals a message in a UI Text one character per step, each step waiting one frame and then
 * letterPause seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class AutoType : Singleton <AutoType>
{
	public Text _text;
	private string _message;
	public float letterPause = 0.2f;

	// Use this for initialization
	void Start()
	{
	}

	public void TypeMessage(string message) 
	{
		// Stops any earlier run so two messages never append into the same text.
		StopCoroutine ("TypeText");
		_message = message;
		_text.text = string.Empty;
		StartCoroutine ("TypeText");
	}

	IEnumerator TypeText() 
	{
		foreach(char letter in _message.ToCharArray())
		{
			_text.text += letter;
			yield return 0;
			yield return new WaitForSeconds (letterPause);
		}
	}
}

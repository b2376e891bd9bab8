using UnityEngine;

/// <summary>
/// Both Unity messages here are empty, so this component adds no behaviour.
/// </summary>
public class PowerupsTutorial : MonoBehaviour
{
	// Use this for initialization
	void Start()
	{
	
	}
	
	// Update is called once per frame
	void Update()
	{
	
	}
}

using UnityEngine;


public class StageScript:MonoBehaviour
{
	// Use this for initialization
	void Start () {
		// Keeps this object alive across scene loads.
		DontDestroyOnLoad (gameObject);
	}
	
	// Update is called once per frame
	void Update () {

		
	}

	
		
		
}

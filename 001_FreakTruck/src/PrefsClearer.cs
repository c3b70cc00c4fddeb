/*
 * Wipes all saved PlayerPrefs on Awake when clear is ticked.
 */
using UnityEngine;

public class PrefsClearer : MonoBehaviour {

	public bool clear;

	void Awake(){
		if (clear)
			PlayerPrefs.DeleteAll ();
	}
}

/*
 * Component that only exposes an AudioSource reference set in the Inspector.
 */
using UnityEngine;

public class PreparedAudioSource : MonoBehaviour {

	public AudioSource source;
}

/*
 * Plays the assigned AudioSource once, delay seconds after the component starts, through Unity's
 * Invoke.
 */
using UnityEngine;

public class AudioDelay : MonoBehaviour {
    
    public AudioSource audioSource;
    public float delay;

    // Use this for initialization
	void Start () {
		
        //without AudioSource
        if(audioSource == null) {
            return;
        }

        // Cancelling first keeps at most one delayed Play pending.
        if(IsInvoking("Play")) {
            CancelInvoke("Play");
        }
        //invoke
        Invoke("Play",delay);
    }

    //play memberFunction
    void Play() {
        // Stopping first makes the clip restart from its beginning.
        if(audioSource.isPlaying) {
            audioSource.Stop();
        }

        audioSource.Play();
    }
}

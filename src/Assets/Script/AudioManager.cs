/*
 * Picks one background track at random from audioInfos when the scene starts and plays it through
 * bgmSource. The integer Random.Range excludes its upper bound, so three entries give index 0, 1
 * or 2.
 */
using UnityEngine;

public class AudioManager : MonoBehaviour {
    
    //AudioInfo
    [System.Serializable]
    public struct AudioInfo {
        public AudioClip audioClip;
        public float volume;
    }

    public AudioInfo[] audioInfos;
    public AudioSource bgmSource;

    // Use this for initialization
    void Start() {
        SetBGM();
    }

    //set bgm
    void SetBGM() {

        //without bgmSource
        if(bgmSource == null) {
            return;
        }

        //stop
        if(bgmSource.isPlaying) {
            // Stopping first lets the new clip replace one that is already playing.
            bgmSource.Stop();
        }

        //index
        int index = Random.Range(0,audioInfos.Length);

        //select bgm
        bgmSource.clip = audioInfos[index].audioClip;
        // Volume comes from the same chosen entry as the clip, so each track plays at its own
        // level.
        bgmSource.volume = audioInfos[index].volume;

        //play
        bgmSource.Play();
    }
}

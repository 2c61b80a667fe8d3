/*
 * Plays one clip from an AudioSource added to its own GameObject, then destroys that GameObject
 * once the clip stops playing.
 */
using UnityEngine;

public class SelfDestructingAudioSource : MonoBehaviour {

    private AudioSource                         mSource;
    private bool                                setup = false;

    public void     PlayPitchBendedClip(AudioClip clipIn, Vector3 positionIn, float volumeIn, float pitchIn) {
        setup                   = true;
        gameObject.name         = "Self-Destructing Audio Source";
        transform.position      = positionIn;
        mSource                 = gameObject.AddComponent<AudioSource>();
        mSource.clip            = clipIn;
        mSource.volume          = volumeIn;
        mSource.pitch           = pitchIn;
        mSource.Play();
    }

    void Update() {
        // setup keeps Update from reading mSource before PlayPitchBendedClip has run; pitch
        // changes playing time, so a 3 s clip at pitch 2 ends after about 1.5 s.
        if (setup && !mSource.isPlaying) {
            Destroy(gameObject);
        }
    }

}

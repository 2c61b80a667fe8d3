using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine;
using UnityEngine.VR;

/**
 * SINGLETON STYLE.
 * This script loads scenes asynchronously, while playing some visual effects to make the transition seem
 * more seamless. Though it isn't completely seamless, as there's nothing preventing the game from loading
 * the scene before it has finished playing the transition effect, which isn't something I wanted to deal with.
 */

public class SceneLoader : MonoBehaviour {
    public static SceneLoader instance;

    public Animator anim;           // Transition effect when going between scenes.
    public GameObject newScene;     // Previous scene.
    public string levelToLoad = string.Empty;   // Will be desired level.
    public string introName = "FadeIn";             // Transition effect name.
    public string outroName = "FadeOut";


    void Awake() {
        // A second instance destroys itself, so the first loader keeps ownership across scenes.
        if (instance != null) {      // SINGLETON.
            Destroy(gameObject);
            return;
        }
        instance = this;
    }

    /**
     * _FadeOutGrab_     /
     * 0----0.4-----1 Time  #45 HHHHHHHHHHHHHHHHHHHHHHHHHHH#
     * _____SCALE____ 0.4sec   HHHHHHHHHHHHHHHHHHHHHHHHHHHHH 
     * ___GAMEOBJECT__ FALSE    HH HHHHHHHHHHHHHHHHHHHHHHH HH    
     * 0.4-----1 Time  #45 HHHHHHH#  #HHHHHHH#  #HHHHHHHHHHHHHH
     * _SCALE_ 0.6sec   HHHHHHHHHHHH  HHHHHHHHH  HHHHHHHHHHHHHH 
     * _______ FALSE          HHHHHHH#  #HHHHHHHHHHHHHHHHHHHHHH    
     */
    //Transition to the next scene.
    public IEnumerator FadeToNextScene() {
        // Make sure the objects persist across scenes.
        SceneManager.MoveGameObjectToScene(Manipulator.instance.gameObject, SceneManager.GetSceneByName("VVR_ROOT"));
        SceneManager.MoveGameObjectToScene(Teleporter.instance.gameObject, SceneManager.GetSceneByName("VVR_ROOT"));
        SceneManager.MoveGameObjectToScene(Teleporter.instance.teleportIndicator, SceneManager.GetSceneByName("VVR_ROOT"));

        // Get all the particle systems and blow them off.
        foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>()) {
            ps.Play();
        }
        // Particles get 5 seconds to play before the fade-out starts.
        yield return new WaitForSeconds(5f);
        anim.Play(outroName);       // Play the transition effect.
        Manipulator.instance.enabled = false;
        Manipulator.instance.AnimateGrabToLength(0f, 0f, false);

        // Wait until the fade effect ends. Then quit to the loadingscene.
        yield return new WaitForSeconds(anim.runtimeAnimatorController.animationClips[1].length);
        SceneManager.LoadScene("Loading");

        // Recenter the camera, and begin asynchronous level loading.
        InputTracking.Recenter();
        AsyncOperation async = SceneManager.LoadSceneAsync(levelToLoad);
        // Activation is held back so the intro fade can run before the new scene takes over. It is
        // released after the fade.
        async.allowSceneActivation = false;

        // Wait until the game loads, then blow the fade effect.
        while (async.progress < 0.9f) {
            yield return new WaitForEndOfFrame();
        }
        anim.Play(introName);
        yield return new WaitForSeconds(anim.runtimeAnimatorController.animationClips[0].length);

        // AGAIN - set up the scene to be correct and ready.
        Manipulator.instance.enabled = true;
        async.allowSceneActivation = true;

        // Recenter the camera on the new scene.
        InputTracking.Recenter();
        yield return null;
    }

    // This is in replacement of the Fade function - sets new location, and activates newscene.
    public void SwitchScene() {
        EagerMaster.instance.player.transform.position = newScene.transform.position;
        newScene.SetActive(true);
    }
}

/*
 * Plays the splash sequence while VVR_ROOT loads in the background. Scene activation is held back
 * until the end. Meanwhile the logo is placed in front of the camera and the shaders are warmed
 * up, and the logo stays for at least one second. The screen then fades to black, vvrLogo is
 * swapped for brabeMexLogo, and the screen fades back in. After 1.5 s it fades out again, and only
 * then is the loaded scene allowed to activate.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class VVR_LOGO : MonoBehaviour
{

    private const float guaranteedLogoTime = 1f;

    [SerializeField]
    private float fadeTime;
    [SerializeField]
    private Renderer fadeImage;

    [SerializeField] private ShaderVariantCollection shaderCollection1;

    [SerializeField]
    private float logoDistanceFromFace = 14;
    [SerializeField]
    private Transform logoTransform;

    [SerializeField]
    private GameObject brabeMexLogo;

    [SerializeField]
    private GameObject vvrLogo;

    private AsyncOperation rootLoadOperation;

    Coroutine fadeThread;


    private void Start()
    {
        fadeThread = StartCoroutine(fadeSequence());
        rootLoadOperation = SceneManager.LoadSceneAsync("VVR_ROOT", LoadSceneMode.Single);
        // The loaded scene stays inactive until fadeSequence ends.
        rootLoadOperation.allowSceneActivation = false;
    }

    private System.Collections.IEnumerator fadeSequence()
    {
        System.DateTime startTime = System.DateTime.Now;
        logoTransform.position = Camera.main.transform.position + Camera.main.transform.forward * logoDistanceFromFace;
        // The rotation looks along camera-to-logo, so the logo's forward axis points away from the
        // viewer.
        logoTransform.rotation = Quaternion.LookRotation(-(Camera.main.transform.position - logoTransform.position), Vector3.up);

        yield return null;
        shaderCollection1.WarmUp();
        // The measured time covers the yielded frame and the warm-up. For example, 0.3 s of
        // loading leaves a 0.7 s wait to make up one second.
        System.TimeSpan loadTime = System.DateTime.Now - startTime;

        if (loadTime.TotalSeconds < guaranteedLogoTime)
        {
            yield return new WaitForSeconds((float)(guaranteedLogoTime - loadTime.TotalSeconds));
        }

        float timer = 0;

        yield return null;

        fadeImage.gameObject.SetActive(true);

        while (timer < fadeTime)
        {
            timer += Time.deltaTime;
            fadeImage.sharedMaterial.SetFloat("_Alpha", timer / fadeTime);
            yield return null;
        }
        fadeImage.sharedMaterial.SetFloat("_Alpha", 1);
        vvrLogo.SetActive(false);
        brabeMexLogo.SetActive(true);

        yield return new WaitForSeconds(.5f);
        timer = 0;
        while (timer < fadeTime)
        {
            fadeImage.sharedMaterial.SetFloat("_Alpha", 1f - (timer / fadeTime));
            timer += Time.deltaTime;
            yield return null;
        }
        fadeImage.sharedMaterial.SetFloat("_Alpha", 0);

        yield return new WaitForSeconds(1.5f);
        timer = 0;
        while (timer < fadeTime)
        {
            fadeImage.sharedMaterial.SetFloat("_Alpha", (timer / fadeTime));
            timer += Time.deltaTime;
            yield return null;
        }
        fadeImage.sharedMaterial.SetFloat("_Alpha", 1);
        rootLoadOperation.allowSceneActivation = true;
    }

}

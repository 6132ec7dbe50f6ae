/*
 * Splash screen that loads and applies saved settings, starts loading scene 1 in the background
 * while holding back its activation, and plays the ambient loop on an object kept across scenes.
 * Update counts elapsed time and releases the scene once fadeTime has passed. Over that same span,
 * OnGUI draws the logo fading in and out.
 */
using UnityEngine;

public class SplashScene : MonoBehaviour
{
    private float counter;
    public Texture2D logoImage; //this is the image we're fading in and out
    private GUIStyle style;

    private AsyncOperation levelLoadingOp;
    public AudioClip ambientLoopClip;

    public float fadeTime = 5;

    void Start()
    {
        SettingsHolder.LoadSettings();
        SettingsHolder.ApplySettings(SettingsHolder.currentSettings, false);
        Application.backgroundLoadingPriority = ThreadPriority.Normal;
        levelLoadingOp = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(1);
        // Activation waits until Update allows it, so the splash lasts at least fadeTime even when
        // loading is faster.
        levelLoadingOp.allowSceneActivation = false;

        AudioSource ambientSound = GameObject.Find("MenuAmbientSound").GetComponent<AudioSource>();
        ambientSound.clip = ambientLoopClip;
        ambientSound.Play();
        // The audio object survives the scene change, so the ambient loop carries on into the
        // menu.
        DontDestroyOnLoad(ambientSound.gameObject);
    }

    void Update()
    {
        counter += Time.deltaTime;
        if (counter > fadeTime)
        {
            levelLoadingOp.allowSceneActivation = true;
        }
    }

    public void OnGUI()
    {
        // The style is built on the first OnGUI call, since GUI.skin is only usable inside OnGUI.
        if (style == null)
        {
            style = new GUIStyle(GUI.skin.label);
            style.fontSize = 150;
            style.fontStyle = FontStyle.Bold;
            style.alignment = TextAnchor.MiddleCenter;
            style.normal.textColor = Color.white;
        }
        Color color = Color.white;
        // Alpha rises over the first fifth and falls over the last fifth. With fadeTime 5 the logo
        // fades in from 0 to 1 s, stays solid, then fades out from 4 to 5 s; InverseLerp clamps
        // outside those ranges.
        color.a = counter < fadeTime / 2 ? Mathf.InverseLerp(0, fadeTime / 5, counter) : Mathf.InverseLerp(fadeTime, fadeTime * 4 / 5, counter);

        GUI.color = color;
        GUI.Label(new Rect(0, 0, Screen.width, Screen.height), logoImage, style);
        GUI.color = Color.white; //reset the gui color
    }
}

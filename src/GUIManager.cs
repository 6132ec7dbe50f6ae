/*
 * GUIManager is a single persistent MonoBehaviour that owns every menu and in-game screen, the
 * popup dialogs, the cursor, the menu music and cutscene video playback. Screen changes are a
 * two-step handshake: SetCurrentScreen asks the current screen to Close, and only if it agrees
 * does OpenNextScreen map the GUIScreen value to a screen field and Open it with the previous
 * screen's value. Video runs as a chain: PlayVideo pauses the game and prepares the player, the
 * prepareCompleted event starts it in VideoReady, and Update spots the last frame and calls
 * VideoEnded, which undoes the pause and either returns to the main menu or reports the cutscene
 * to ScriptEngine. The Point struct receives coordinates from the native Windows cursor calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Video;
using UnityEngine.SceneManagement;
using Steamworks;

/// <summary>
/// A struct's fields default to sequential layout, so two ints in this order match the native POINT
/// that GetCursorPos fills through its out parameter.
/// </summary>
public struct Point
{
  public int X;
  public int Y;
  public Point(int x, int y) { this.X = x; this.Y = y; }
  /// <summary>
  /// The casts truncate toward zero, so (2.7, -1.9) becomes (2, -1).
  /// </summary>
  public Point(Vector2 pt) { this.X = (int) pt.x; this.Y = (int) pt.y; }
  public Point(Point pt) { this.X = pt.X; this.Y = pt.Y; }
}

public class GUIManager : Photon.MonoBehaviour
{
  const int messageDialogWidth = 300;
  const int messageDialogHeight = 40;

  /// <summary>
  /// AudioSource on this GameObject, used only by PlayUISound for one-shot effects that may
  /// overlap.
  /// </summary>
  AudioSource UISoundSrc;

  //Screen instances
  internal AbstractUIScreen currentScreen;
  public GameUI gameGUI;
  public LobbyUI lobby;
  public SoloMissionUI solo;
  public CampaignSelectorUI campaign;
  public WorldMapUI worldMap;
  public RoomUI room;
  public MapSelectorUI mapselection;
  public ScoreScreenUI scoreGUI;
  public LoadingScreenUI loadScreen;
  public SettingsUI settings;
  public CharacterEditorUI charEditor;
  public BarracksUI barracks;
  public LeaderboardsUI leaderboards;

  public MapEditorGUI mapEditor;
  public MainMenuUI mainMenu;
  public SPMenu spMenu;
  public SaveLoadWindow saveLoadWindow;

  FaceCache faceCache;
  InputHandler inputHandler;

  //overlay dialog stuff
  public PopupMessage popupMessageUI;
  public GameObject firstRunPopup;

  public PlayerPopupMenu playerPopupMenu;
  public PlayerDetailsPopup playerDetails_Popup;

  public VideoPlayer videoPlayer;
  /// <summary>
  /// PlayVideo sets this and VideoEnded reads it to choose between returning to the main menu and
  /// handing the finished cutscene to ScriptEngine.
  /// </summary>
  bool returnToMenuAfterVideo = false;

  public MapCache mapCache;

  /// <summary>
  /// When true, AddRoofPopOffset does nothing, and GetUnitPreviewImage passes it as the
  /// linear-colour flag of the preview texture.
  /// </summary>
  public static bool isEditingMap = false;

  /// <summary>
  /// CreateNewChar and EditCharacter set this and isNewChar before opening the character editor,
  /// which reads them back through GetEditedCharacter and IsNewCharacter.
  /// </summary>
  CharacterData editedCharData;
  bool isNewChar;

  /// <summary>
  /// The barracks and squadPicker values both open the same barracks screen; OpenNextScreen sets
  /// this flag to true for barracks and false for squadPicker so the screen knows which mode it is
  /// in.
  /// </summary>
  public bool barracksEditMode;

  [System.Serializable]
  public enum GUIScreen
  {
    lobby = 0,
    room,
    settings,
    barracks,
    squadPicker,
    charEditor,
    loadScreen,
    scoreScreen,
    mapSelection,
    ingame,
    mapEditor,
    armory,
    soloMission,
    campaignSelector,
    worldMap,
    leaderboards,
    MainMenu,
    SPMenu
  };

  /// <summary>
  /// Indexed by (int)GameCursor in SetCursor, in parallel with cursorHotSpots, so both arrays need
  /// an entry at the index of every cursor value passed in.
  /// </summary>
  public Texture2D[] cursorTextures;
  public Vector2[] cursorHotSpots;
  internal GameCursor currentCursor;

  /// <summary>
  /// Set by the first Awake to run; later GUIManager objects destroy themselves, so GetInstance
  /// returns this one for the rest of the run.
  /// </summary>
  private static GUIManager instance;

  public bool cutScenePlaying;

  //soundeffects
  public AudioClip hwButtonSmall;
  public AudioClip hwButtonLarge;
  public AudioClip swButton;
  public AudioClip popUpSound;

  public Sprite computerPlayerAvatar;

  //music
  public AudioClip introMusic;
  public AudioClip menuMusicLoop;
  public AudioClip ambientLoop;

  AudioSource introMusicInstance;
  AudioSource musicLoopInstance;
  AudioSource ambientLoopInstance;

  public Sprite[] rankImagesSmall;

  //photon servers
  internal CloudRegionCode currentPhotonRegion;

  //shell stuff

  [DllImport("user32.dll")]
  static extern bool SetCursorPos(int X, int Y);

  /// <summary>
  /// Writes the cursor position in Windows desktop pixels, with y growing downward, unlike Unity's
  /// Input.mousePosition.
  /// </summary>
  [DllImport("user32.dll")]
  static extern bool GetCursorPos(out Point pos);

  /// <summary>
  /// Update compares these three fields with the current fullscreen, focus and lock state once per
  /// frame to detect changes.
  /// </summary>
  bool lastFullscreen;
  bool lastActiveWindow;
  bool wasConfinedBeforeFocusLoss;

  private void Awake ()
  {
    Debug.Log ("Guimanager Awake");
    // A duplicate returns before touching shared state, so the avatar caches, audio sources and
    // settings are set up only once.
    if (instance != null && instance != this) {
      Destroy (gameObject);
      return;
    }
    DontDestroyOnLoad (gameObject);
    instance = this;
    UISoundSrc = GetComponent<AudioSource> ();
    // Registers the computer-player sprite under CSteamID.Nil in the small, medium and large
    // avatar caches, so a nil Steam id resolves to that avatar.
    Utilities.cachedSmallAvatarImages.Add (CSteamID.Nil, new Utilities.AvatarCacheData (computerPlayerAvatar, 0));
    Utilities.cachedMediumAvatarImages.Add (CSteamID.Nil, new Utilities.AvatarCacheData (computerPlayerAvatar, 0));
    Utilities.cachedLargeAvatarImages.Add (CSteamID.Nil, new Utilities.AvatarCacheData (computerPlayerAvatar, 0));

    //audiosources
    introMusicInstance = AssetDB.GetInstance ().CreateAudioSource (gameObject, SoundType.MenuMusic);
    introMusicInstance.clip = this.introMusic;
    introMusicInstance.loop = false;
    introMusicInstance.volume = 0.5f;
    introMusicInstance.Play ();

    musicLoopInstance = AssetDB.GetInstance ().CreateAudioSource (gameObject, SoundType.MenuMusic);
    musicLoopInstance.clip = this.menuMusicLoop;
    musicLoopInstance.loop = true;
    // The loop is scheduled to start when the intro ends; with a 12.5 s intro clip, the loop
    // begins 12.5 s later and repeats after that.
    musicLoopInstance.PlayDelayed (introMusicInstance.clip.length);

    //in case there is a preexisting ambient sound source, dont play a second one
    GameObject preexistingSourceGO = GameObject.Find ("MenuAmbientSound");
    // An ambient source already in the scene is reparented under this DontDestroyOnLoad object, so
    // it survives scene loads. It is not restarted, so there is only one ambient track.
    if (preexistingSourceGO != null) {
      ambientLoopInstance = preexistingSourceGO.GetComponent<AudioSource> ();
      ambientLoopInstance.transform.parent = transform;
    } else {
      ambientLoopInstance = AssetDB.GetInstance ().CreateAudioSource (gameObject, SoundType.MenuAmbient);
      ambientLoopInstance.clip = this.ambientLoop;
      ambientLoopInstance.loop = true;
      ambientLoopInstance.Play ();
    }

    SettingsHolder.LoadSettings ();
    SettingsHolder.ApplySettings (SettingsHolder.currentSettings, false);
    Debug.Log ("Setting cursor");
    this.currentCursor = GameCursor.Normal;



    this.faceCache = GetComponent<FaceCache> ();
    this.mapCache = GetComponent<MapCache> ();

    // Called directly so that inputHandler is looked up in the scene that is already loaded, not
    // only after later scene loads.
    OnLevelWasLoaded (0);

    // Every screen starts inactive; only the one chosen through currentScreen is opened.
    lobby.gameObject.SetActive (false);
    room.gameObject.SetActive (false);
    mapselection.gameObject.SetActive (false);
    barracks.gameObject.SetActive (false);
    charEditor.gameObject.SetActive (false);
    settings.gameObject.SetActive (false);
    gameGUI.gameObject.SetActive (false);
    loadScreen.gameObject.SetActive (false);
    solo.gameObject.SetActive (false);
    campaign.gameObject.SetActive (false);
    worldMap.gameObject.SetActive (false);
    scoreGUI.gameObject.SetActive (false);
    leaderboards.gameObject.SetActive (false);
    mainMenu.gameObject.SetActive (false);
    spMenu.gameObject.SetActive (false);
    saveLoadWindow.gameObject.SetActive (false);

    popupMessageUI.gameObject.SetActive (false);

    // A missing key counts as 1, so the first launch enters this branch; writing 0 and saving at
    // once keeps the prompt from showing again, and a default ServerConfig is stored at the same
    // time.
    if (PlayerPrefs.GetInt ("Firstrun", 1) > 0) {
      PlayerPrefs.SetInt ("Firstrun", 0);
      ServerConfig serverConfig = new ServerConfig ();
      serverConfig.SetDefaultValues ();
      PlayerPrefs.SetString ("ServerConfig", Utilities.StringSerializeObject<ServerConfig> (serverConfig));
      PlayerPrefs.Save ();
      firstRunPopup.gameObject.SetActive (true);
      // Answering yes ends any running game and spawns the Tutorial prefab from Resources; either
      // answer hides the first-run popup.
      GetInstance ().OpenMessageDialog (Texts.GetText ("UI.Lobby.OpenTutorialPopup"), DialogType.YesNoMessage, delegate(bool res) {
        if (res) {
          if (GameManager.GetInstance () != null) {
            GameManager.Disconnect ();
          }
          Instantiate (Resources.Load<Tutorial> ("Tutorial"));
        }
        GetInstance ().firstRunPopup.gameObject.SetActive (false);
      });
    } else {
      firstRunPopup.gameObject.SetActive (false);
    }

    // Every screen is deactivated first so only the main menu is open at start. It opens after the
    // first-run prompt, so the main menu's blocking Steam dialog is the one left showing.
    currentScreen = mainMenu;
    currentScreen.Open (GUIScreen.MainMenu);

    // Launching with "+connect_lobby" followed by a decimal Steam lobby id joins that lobby once
    // the lobby screen is ready.
    string[] args = System.Environment.GetCommandLineArgs ();
    int comIndex = Array.IndexOf(args, "+connect_lobby");
    if(comIndex != -1) {
      CSteamID lobbyId = (CSteamID)ulong.Parse(args[comIndex+1]);
      StartCoroutine(SteamStartJoinRoutine(lobbyId));
    }

    lastFullscreen = Screen.fullScreen;

    videoPlayer.errorReceived += VideoError;
    videoPlayer.prepareCompleted += VideoReady;
  }

  IEnumerator SteamStartJoinRoutine (CSteamID id)
  {
    // Polls once per frame with no timeout until the lobby screen is active and Photon is
    // connected, since JoinRoombyID needs both.
    while(lobby.gameObject.activeInHierarchy == false || !PhotonNetwork.connected) {
      yield return null;      
    }
    lobby.JoinRoombyID(id);
  }

  /// <summary>
  /// Restarts the loop and ambient sound only when the loop is silent, so a call during playback
  /// does not jump back to the start; the intro is not replayed.
  /// </summary>
  public void StartMenuMusic ()
  {
    if (!musicLoopInstance.isPlaying) {
      musicLoopInstance.Play ();
      ambientLoopInstance.Play ();
    }
  }

  public void StopMenuMusic ()
  {
    introMusicInstance.Stop ();
    musicLoopInstance.Stop ();
    ambientLoopInstance.Stop ();
  }

  public static GUIManager GetInstance ()
  {
    return instance;
  }

  private void Update ()
  {
    // Fullscreen seems to mess with confine mouse to window mode
    if (Screen.fullScreen != lastFullscreen && Cursor.lockState == CursorLockMode.Confined)
    {
      // Setting None and then Confined again makes the new window mode take the confinement;
      // lastFullscreen is only updated while confined, so a mode change made while unconfined is
      // handled once confinement is back.
      lastFullscreen = Screen.fullScreen;
      Cursor.lockState = CursorLockMode.None;
      Cursor.lockState = CursorLockMode.Confined;
    }
    // On focus loss the lock is released and the confined state is remembered; on regaining focus
    // it is restored, so alt-tabbing does not leave the cursor trapped or permanently freed.
    if (Application.isFocused != lastActiveWindow) {
      lastActiveWindow = Application.isFocused;
      if (!Application.isFocused) {
        wasConfinedBeforeFocusLoss = Cursor.lockState == CursorLockMode.Confined;
        Cursor.lockState = CursorLockMode.None;
      } else {
        Cursor.lockState = wasConfinedBeforeFocusLoss ? CursorLockMode.Confined : CursorLockMode.None;
      }
    }


    // Ends the video on its last frame: with frameCount 300 it ends at frame 299. Negative frame
    // values are skipped, so a player that has not shown a frame is not ended early.
    if (videoPlayer.gameObject.activeInHierarchy) {
      long currentFrame = videoPlayer.frame;
      long totalFrames = Convert.ToInt64(videoPlayer.frameCount);
      if (currentFrame >= 0 && currentFrame >= totalFrames - 1)
        VideoEnded(videoPlayer);
    }

  }



  public CharacterData GetEditedCharacter ()
  {
    return editedCharData;
  }

  public bool IsNewCharacter ()
  {
    return isNewChar;
  }

  /// <summary>
  /// Starts from CharacterData defaults with a fixed face file, marks the character as new and
  /// opens the editor.
  /// </summary>
  public void CreateNewChar ()
  {
    editedCharData = new CharacterData ();
    editedCharData.SetNewCharDefaults ();
    editedCharData.faceFileName = "camraderieguy.jpg";
    isNewChar = true;
    SetCurrentScreen (GUIScreen.charEditor);
  }

  public void EditCharacter (CharacterData charData)
  {
    editedCharData = charData;
    isNewChar = false;
    SetCurrentScreen (GUIScreen.charEditor);
  }

  public GUIScreen GetCurrentScreen ()
  {
    return currentScreen.getScreenEnum ();
  }

  /// <summary>
  /// Close can refuse the change by returning false, in which case nothing happens; forceClose is
  /// passed on to let the caller insist.
  /// </summary>
  public void SetCurrentScreen (GUIScreen nextScreen, bool forceClose = false)
  {
    AbstractUIScreen openedScreen = currentScreen;
    if (openedScreen.Close (nextScreen, forceClose)) {
      OpenNextScreen (openedScreen.getScreenEnum (), nextScreen);
    }

  }

  /// <summary>
  /// Opens the target without closing the current screen, so callers must already have closed it,
  /// as SetCurrentScreen and VideoEnded do. The save/load window is hidden on every screen change.
  /// </summary>
  public void OpenNextScreen (GUIScreen lastScreen, GUIScreen nextScreen)
  {
    Debug.Log ("Setting screen " + nextScreen);

    switch (nextScreen) {
      case GUIScreen.lobby:
        currentScreen = lobby;
        break;
      case GUIScreen.room:
        currentScreen = room;
        break;
      case GUIScreen.soloMission:
        currentScreen = solo;
        break;
      case GUIScreen.campaignSelector:
        currentScreen = campaign;
        break;
      case GUIScreen.worldMap:
        currentScreen = worldMap;
        break;
      case GUIScreen.settings:
        currentScreen = settings;
        break;
      case GUIScreen.barracks:
        // Both barracks values reuse one screen; only this flag tells them apart.
        barracksEditMode = true;
        currentScreen = barracks;
        break;
      case GUIScreen.squadPicker:
        barracksEditMode = false;
        currentScreen = barracks;
        break;
      case GUIScreen.charEditor:
        currentScreen = charEditor;
        break;
      case GUIScreen.loadScreen:
        currentScreen = loadScreen;
        break;
      case GUIScreen.scoreScreen:
        currentScreen = scoreGUI;
        break;
      case GUIScreen.mapSelection:
        currentScreen = mapselection;
        break;
      case GUIScreen.ingame:
        currentScreen = gameGUI;
        break;
      case GUIScreen.mapEditor:
        currentScreen = mapEditor;
        break;
      case GUIScreen.leaderboards:
        currentScreen = leaderboards;
        break;
      case GUIScreen.MainMenu:
        currentScreen = mainMenu;
        break;
      case GUIScreen.SPMenu:
        currentScreen = spMenu;
        break;
    }

    currentScreen.Open (lastScreen);

    saveLoadWindow.gameObject.SetActive (false);
  }

  public InputHandler GetInputHandler ()
  {
    return inputHandler;
  }

  /// <summary>
  /// Looks up the scene's InputHandler again after each load; it is null when the scene has none,
  /// which the video methods check for.
  /// </summary>
  public void OnLevelWasLoaded (int index)
  {
    Debug.Log ("GuiManager OnLevelWasLoaded " + index);
    inputHandler = (InputHandler) FindObjectOfType (typeof (InputHandler));
  }

  public void OnConnectionFail (DisconnectCause cause)
  {
    // Ends any game in progress, returns to the lobby in the Menu scene, then offers a reconnect
    // through the yes/no dialog.
    Debug.Log ("Connection lost! " + cause);

    if (GameManager.GetInstance () != null) {
      GameManager.Disconnect ();
    }

    SetCurrentScreen (GUIScreen.lobby, false);
    SceneManager.LoadSceneAsync ("Menu");

    GetInstance ().OpenMessageDialog (Texts.GetText ("UI.Lobby.PhotonConnectionLost"), DialogType.YesNoMessage, delegate(bool res) {
      if (res) {
        LobbyUI.TryConnectToPhotonIfNecessary();
      }
    });
  }

  // A late join joins its room once the map has loaded, with the lobby closed: a failed join goes back to the menu scene's lobby.
  public void OnPhotonJoinRoomFailed (object[] codeAndMsg)
  {
    // When the lobby is already active, nothing is done here.
    if (!lobby.gameObject.activeSelf) {
      SetCurrentScreen (GUIScreen.lobby, false);
      SceneManager.LoadSceneAsync ("Menu");
      lobby.OnPhotonJoinRoomFailed (codeAndMsg);
    }
  }

  public FaceCache GetFaceCache()
  {
    return faceCache;
  }

  public void OpenMessageDialog(string text, DialogType type, Action<bool> dialogCallback = null)
  {
    Debug.Log ("OpenDialog" + type);
    popupMessageUI.OpenMessageDialog (text, type, dialogCallback);
  }

  public void OpenInputDialog(string text, bool hideInput, Action<bool,string> dialogCallback)
  {
    // hideInput selects a masked password field instead of plain text; the callback gets the
    // button result and the entered string.
    popupMessageUI.OpenMessageDialog (text, hideInput ? DialogType.PasswordInput : DialogType.PlainTextInput, dialogCallback);
  }

  public void CloseDialog()
  {
    Debug.Log ("CloseDialog");
    popupMessageUI.gameObject.SetActive (false);
  }

  public void ShowMessage(string text)
  {
    popupMessageUI.OpenMessageDialog (text, DialogType.OkMessage, (Action<bool>) null);
  }

  public void ShowMessage (string text, Action<bool> callback)
  {
    popupMessageUI.OpenMessageDialog (text, DialogType.OkMessage, callback);
  }

  /// <summary>
  /// Skips the call when the cursor is unchanged; otherwise it uses the texture and hotspot at the
  /// enum's integer index.
  /// </summary>
  public void SetCursor(GameCursor cursor)
  {
    if (currentCursor != cursor) {
      currentCursor = cursor;
      Cursor.SetCursor (cursorTextures [(int)currentCursor], cursorHotSpots [(int)currentCursor], CursorMode.Auto);
    }
  }

  public bool IsMouseOverGUI()
  {
    // Screens of type AbstractGUIScreen are hit-tested in GUI coordinates. Any other screen uses
    // an EventSystem raycast at the mouse, and one hit on any UI element is enough.
    if (currentScreen is AbstractGUIScreen) {
      return ((AbstractGUIScreen)currentScreen).IsPositionOverGUI(GUIUtility.ScreenToGUIPoint(Input.mousePosition));
    }
    else {
      PointerEventData ped = new PointerEventData(EventSystem.current);
      ped.position = Input.mousePosition;
      List<RaycastResult> results = new List<RaycastResult>();
      EventSystem.current.RaycastAll(ped, results);
      return results.Count > 0;
    }
  }

  public bool IsDragging()
  {
    if (currentScreen is AbstractGUIScreen) {
      return ((AbstractGUIScreen)currentScreen).dragging;
    }
    else {
      return currentScreen.dragging;
    }
  }

  /// <summary>
  /// Deactivates the manager before disconnecting from Photon, then asks the application to quit.
  /// </summary>
  public void QuitGame()
  {
    gameObject.SetActive (false);
    PhotonNetwork.Disconnect ();
    Application.Quit ();
  }

  #region Custom Cursor
  /// <summary>
  /// Fractional coordinates are truncated before the native call; the position is in desktop
  /// pixels, not Unity screen coordinates.
  /// </summary>
  public static void SetCursorPos(Vector2 pos)
  {
    SetCursorPos((int)pos.x, (int)pos.y);
  }

  public static Vector2 GetCursorPos()
  {
    Point pt;
    GetCursorPos(out pt);
    Vector2 v = new Vector2(pt.X, pt.Y);
    return v;
  }
  #endregion

  public bool HasDialogOpen ()
  {
    return popupMessageUI.gameObject.activeInHierarchy;
  }

  public void PlayUISound (AudioClip clip, float volumeScale = 1.0f)
  {
    UISoundSrc.PlayOneShot (clip, volumeScale);
  }

  public Texture2D GetUnitPreviewImage (CharacterData charData, int texWidth, int texHeight)
  {
    // Without the preview anchor, such as outside the barracks scene, the face cache's missingFace
    // texture is returned instead of a render.
    GameObject previewPosts = GameObject.Find ("BarracksPreview");
    if (previewPosts == null) {
      return faceCache.missingFace;
    }

    Transform previewPost = previewPosts.transform;

    GameObject prefab = AssetDB.GetInstance ().GetPrefab<GameObject> ("Entities/Actor_Entity");

    GameObject go = (GameObject) GameObject.Instantiate (prefab, previewPost.position, previewPost.rotation);
    go.transform.parent = previewPost;

    UnitController uc = go.GetComponent<UnitController> ();

    // The inventory is loaded into the spawned unit before InitCharPreview, so the preview shows
    // the character's equipment.
    charData.LoadInventory (uc.inventory);
    uc.InitCharPreview (charData, uc.inventory, Stance.Stand);

    // Gives each name a fixed small turn: hash % 10 ranges from -9 to 9, so the yaw is 351 to 364
    // degrees; a remainder of 7 gives 362, that is 2 degrees.
    go.transform.localRotation = Quaternion.Euler (new Vector3 (0, 360 + ((charData.name.GetHashCode () % 10) - 5) * 1, 0));

    Utilities.SetLayerRecursively (go, LayerMask.NameToLayer("BarracksPreview"));

    //take snapshot
    Camera cam = GameObject.Find ("BarracksCamera").GetComponent<Camera> ();
    // Camera offset and angle come from the preview setup of the unit's shown armour, so framing
    // changes with the armour model.
    cam.transform.localPosition = uc.shownEquipedArmor.GetActiveInstance().armorModelProperties.barracksPreviewCameraSetup.cameraRelativePositon;
    cam.transform.localRotation = Quaternion.Euler(uc.shownEquipedArmor.GetActiveInstance().armorModelProperties.barracksPreviewCameraSetup.cameraRotation);
    // Renders twice as wide and copies the middle texWidth columns: for texWidth 128 it renders
    // 256 and copies columns 64 to 191.
    Texture2D tempTex = Utilities.TakeSnapshot (cam, 2 * texWidth, texHeight, RenderTextureReadWrite.sRGB);
    Texture2D temp2 = new Texture2D (texWidth, texHeight, TextureFormat.ARGB32, false, isEditingMap);
    temp2.SetPixels (0, 0, texWidth, texHeight, tempTex.GetPixels (texWidth / 2, 0, texWidth, texHeight));
    temp2.Apply ();

    // The temporary actor and full snapshot are destroyed at once; the returned texture belongs to
    // the caller.
    GameObject.DestroyImmediate (go);
    GameObject.DestroyImmediate (tempTex);

    return temp2;
  }

  public int GetRoofPopOffset ()
  {
    return inputHandler.roofPopOffset;
  }

  public void AddRoofPopOffset (int offset)
  {
    // Only adjusts during a game: not while editing a map, only with a GameManager present, and
    // not while it is in the Starting state.
    if (!isEditingMap && GameManager.GetInstance () != null && GameManager.GetInstance ().currentState != GameState.Starting) {
      inputHandler.roofPopOffset += offset;
    }
  }

  public void ResetRoofPopOffset ()
  {
    inputHandler.roofPopOffset = 0;
  }

  public void OpenSaveLoadWindow ()
  {
    // Also clears the in-game menu flag so the two windows are not shown together.
    saveLoadWindow.Open ();
    GameUI.showInGameMenu = false;
  }

  //VideoCutscene handling
  public void PlayVideo (string path, bool externalFile, bool returnToMenu = false)
  {
    Debug.Log ("PlayVideo " + path);
    // Pauses the game, hides the cursor, disables input and camera control, and sets the mixer's
    // GameSoundVolume to -80 dB; VideoEnded reverses each of these steps.
    Time.timeScale = 0;
    Cursor.visible = false;
    if (inputHandler != null) {
      inputHandler.enabled = false;
    }

    if (IsoCameraMovement.GetInstance () != null) {
      IsoCameraMovement.GetInstance ().enabled = false;
    }

    UnityEngine.Audio.AudioMixer gameMixer = Resources.Load("AudioMixer") as UnityEngine.Audio.AudioMixer;
    gameMixer.SetFloat ("GameSoundVolume", -80);
    returnToMenuAfterVideo = returnToMenu;
    Debug.Log("PlayVideo activate");
    videoPlayer.gameObject.SetActive (true);
    if (externalFile) {
      videoPlayer.source = VideoSource.Url;
      videoPlayer.url = path;
    } else {
      //strip extension
      if (path.LastIndexOf ('.') != -1) {
        path = path.Substring(0, path.LastIndexOf ('.'));
      }
      VideoClip clip = Resources.Load(path) as VideoClip;
      videoPlayer.source = VideoSource.VideoClip;
      videoPlayer.clip = clip;
    }
    videoPlayer.isLooping = false;

    videoPlayer.renderMode = VideoRenderMode.RenderTexture;
    // Temporary render texture at screen size, shown through the child RawImage; VideoEnded
    // releases it.
    videoPlayer.targetTexture = RenderTexture.GetTemporary(Screen.width, Screen.height, 24, RenderTextureFormat.ARGB32);
    videoPlayer.GetComponentInChildren<RawImage>().texture = videoPlayer.targetTexture;

    Debug.Log("PlayVideo Prepare");
    // Preparation is asynchronous; playback starts in VideoReady when prepareCompleted fires.
    videoPlayer.Prepare ();
  }

  private void VideoReady (VideoPlayer vp)
  {
    Debug.Log("VideoReady");
    // Sends the clip's first audio track to the AudioSource on the player's object, then rewinds
    // to frame 0 before playing.
    videoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
    videoPlayer.SetTargetAudioSource (0, videoPlayer.GetComponent<AudioSource> ());
    videoPlayer.controlledAudioTrackCount = videoPlayer.audioTrackCount;
    Debug.Log("VideoReady Set Audio");
    videoPlayer.EnableAudioTrack(0, true);
    videoPlayer.frame = 0;
    Debug.Log("VideoReady Play");
    videoPlayer.Play ();
  }

  public void VideoEnded (VideoPlayer vp)
  {
    // Reached from Update on the last frame and from VideoError; it releases the render texture
    // and restores time scale, cursor, input, camera and game volume.
    Debug.Log ("VideoEnded");
    RenderTexture.ReleaseTemporary(videoPlayer.targetTexture);
    videoPlayer.targetTexture = null;
    videoPlayer.GetComponentInChildren<RawImage>().texture = null;
    
    videoPlayer.frame = 0;
    videoPlayer.gameObject.SetActive (false);
    Time.timeScale = 1;
    Cursor.visible = true;
    if (inputHandler != null) {
      inputHandler.enabled = true;
    }

    if (IsoCameraMovement.GetInstance() != null) {
      IsoCameraMovement.GetInstance().enabled = true;
    }

    UnityEngine.Audio.AudioMixer gameMixer = Resources.Load("AudioMixer") as UnityEngine.Audio.AudioMixer;
    gameMixer.SetFloat ("GameSoundVolume", 0);

    if (returnToMenuAfterVideo) {
      // A playtest started from the map editor goes back to the editor instead of the menu.
      if (GameManager.editorPlayTest) {
        GameManager.GetInstance().ReturnToMapEditor();
      }
      else {
        //load episode scene must have happened when we get here
        if (SceneManager.GetActiveScene().buildIndex != 1) {
          // The Menu scene is loaded unless the active scene already has build index 1.
          SceneManager.LoadScene("Menu");
        }
        // Force-closes the current screen, then opens the main menu directly, since
        // SetCurrentScreen would let the screen refuse.
        currentScreen.Close(GUIScreen.MainMenu, true);
        OpenNextScreen(currentScreen.getScreenEnum(), GUIScreen.MainMenu);
        GameManager.Disconnect();
      }
    }
    else {
      // The URL identifies external files; when it is empty, the clip's original path is used for
      // clips loaded from Resources.
      string cutsceneID = videoPlayer.url;
      if (cutsceneID == null || cutsceneID.Length == 0) {
        cutsceneID = videoPlayer.clip.originalPath;
      }
      ScriptEngine.GetInstance ().OnVideoEnded (cutsceneID);
    }
  }

  private void VideoError (VideoPlayer vp, String message)
  {
    // The normal end handling runs first, so the game is unpaused and the script or menu continues
    // before the error message is shown.
    VideoEnded (vp);
    ShowMessage ("Error playing video:\n" + message);
  }
}

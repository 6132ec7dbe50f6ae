/*
 * Drives an isometric camera rig: this object is a ground-level pivot that edge scrolling, keys,
 * mouse drags and the scroll wheel pan, rotate and raise, while isoCamera sits behind it along its
 * own forward axis at the zoom distance. Each LateUpdate measures that distance, then gathers
 * movement from edge scrolling, then keys or buttons, then mouse panning. It applies that
 * movement, advances any timed transition, snaps to a follow target, clamps to bounds and eases
 * the height toward the terrain. SetZoom, SetRotation, SetPosition and PositionCamera either jump
 * at once or arm the shared lerp fields that LateUpdate steps through. ApplyCameraSettings copies
 * user settings onto the camera's effect components and movement options, at Start and whenever
 * called again.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityStandardAssets.ImageEffects;

public class IsoCameraMovement : MonoBehaviour {

	/// <summary>
	/// Multiplied by a tenth of the zoom distance to get pan speed in units per second;
	/// ApplyCameraSettings overwrites it from settings.
	/// </summary>
	public float cameraSpeed = 4.0f;

	public EdgeScrollMode edgeScrollMode = EdgeScrollMode.Always;

	/// <summary>
	/// Pixel band at each screen edge that triggers edge scrolling; LateUpdate uses 2 instead while
	/// the map editor is open.
	/// </summary>
	public int edgeThickness = 20;

	public bool invertRotation = false;
	public bool invertCameraPan = false;
	
	/**How close to the ground the camera can be**/
	[FormerlySerializedAs("minZoom")]
	public float nearestZoom = 30;
	/**How far from the ground the camera can be**/
	[FormerlySerializedAs("maxZoom")]
	public float farthestZoom = 100;

	/// <summary>
	/// Pivot-to-camera distance, recomputed and rounded to hundredths at the start of every
	/// LateUpdate; zoom steps and zoom lerp sources start from it.
	/// </summary>
	internal float currentZoomLevel;

	public Quaternion defaultRotation = Quaternion.Euler(0,135,0);
	public float defaultZoom = 80.0f;

	public bool edgeScrollInEditor = false;

	/**Length of diagonal unit vector on xz plane**/
	private const float diagonalModifier = 0.70710677f;

	private InputHandler inputHandler;
	
	/// <summary>
	/// Half-extents of an origin-centred box the pivot is clamped into each frame, on all three
	/// axes; a zero component pins that axis to 0.
	/// </summary>
	public Vector3 bounds;

	private Vector3 tempVector;

	private RoofPoppingManager roofPoppingManager;

	public Camera isoCamera;

	public Transform audioListener;

	/// <summary>
	/// Follows window focus; edge scrolling stops while the window is unfocused.
	/// </summary>
	private bool playerActive = true;

	private const float maxAudioListenerDistance = 15f;

	private Vector3 lerpTargetPos;
	private Vector3 lerpSrcPos;

	private float lerpZoomSrc;
	private float lerpZoomTarget;

	private Quaternion lerpTargetRot;
	private Quaternion lerpSrcRot;

	private bool lerpPos;
	private bool lerpRot;
	private bool lerpZoom;

	/// <summary>
	/// Seconds left in the current transition; -1 means none is running, and 0 means an instant
	/// move has asked for one final step.
	/// </summary>
	private float lerpCounter = -1;
	private float lerpDuration;

	/// <summary>
	/// Height the pivot eases toward; the terrain step reassigns it on every branch before using
	/// it.
	/// </summary>
	private float targeHeightLevel;

	/// <summary>
	/// When set, the pivot is placed on this object every frame after movement and lerps.
	/// </summary>
	private GameObject followTarget;

	private bool driving;

	public static IsoCameraMovement instance;

	public static IsoCameraMovement GetInstance() {
		return instance;
	}

	private void Awake() {
		inputHandler = gameObject.GetComponent<InputHandler> ();
		roofPoppingManager = FindObjectOfType<RoofPoppingManager>();
		// The last instance to wake is the one GetInstance returns; before any Awake it returns
		// null.
		instance = this;

		targeHeightLevel = transform.position.y;
	}

	private void Start() {
		ApplyCameraSettings ();
	}
	
	private void LateUpdate() {
		// Rounds to hundredths, so 79.996 becomes 80. The listener then sits InverseLerp(nearest,
		// farthest, zoom) times 15 above the pivot, clamped to 2..15: zoom 80 with the 30..100
		// defaults gives about 10.7, and zoom 30 gives 2.
		currentZoomLevel = Vector3.Distance(transform.position, isoCamera.transform.position);
		currentZoomLevel = Mathf.Round(currentZoomLevel * 100f) / 100f;

		//Move the audioListener based on camera zoom with a hardcoded minimum distance from ground 
		audioListener.transform.position = transform.position + Vector3.up * Mathf.Clamp(Mathf.InverseLerp(nearestZoom, farthestZoom, currentZoomLevel) * maxAudioListenerDistance, 2f, maxAudioListenerDistance);

		// Pan speed grows linearly with zoom: zoom 80 and cameraSpeed 4 give 32 units per second.
		float speed = (currentZoomLevel / 10.0f) * cameraSpeed;

		Vector3 mousePos = Input.mousePosition;

		float xAxisValue = 0;
		float zAxisValue = 0;

		int edgeThickness = this.edgeThickness;
		if (GUIManager.isEditingMap) edgeThickness = 2;

		//can't edge scroll in editor
		if (!Application.isEditor || edgeScrollInEditor) {
			//do not move if player isn't active, isn't doing edgescrolling, or is in windowed and not fullscreen
			if (playerActive && edgeScrollMode != EdgeScrollMode.Off) {
				// Always scrolls in any window state; any other mode that is not Off scrolls only
				// in fullscreen.
				if (edgeScrollMode == EdgeScrollMode.Always || Screen.fullScreen) {
					// No edge scrolling while the game manager is missing, the state is Starting,
					// lateJoining is set or dialogue is shown.
					if (GameManager.GetInstance() != null && GameManager.GetInstance().currentState != GameState.Starting && 
						!GameManager.lateJoining && !GameUI.showDialogue){
						//move with edge scrolling
						if (mousePos.x <= edgeThickness){
							xAxisValue = -speed; 
						} else if (mousePos.x >= Screen.width - edgeThickness){
							xAxisValue = speed;
						}
						if (mousePos.y <= edgeThickness){
							zAxisValue = -speed;
						} else if (mousePos.y >= Screen.height - edgeThickness){
							zAxisValue = speed;
						}
					}
				}
			}
		}

		//if player is using inventory or talking, no zoom or movement
		if (GUIManager.GetInstance() == null || !GUIManager.GetInstance().gameGUI.HasWindowOpen() && !GameUI.showDialogue) {
			
			//in map editor, keys move camera
			if (GUIManager.isEditingMap) {
				if (Input.GetKey(KeyCode.LeftArrow)) xAxisValue = -speed;
				else if (Input.GetKey(KeyCode.RightArrow)) xAxisValue = speed;

				if (Input.GetKey(KeyCode.UpArrow)) zAxisValue = speed;
				else if (Input.GetKey(KeyCode.DownArrow)) zAxisValue = -speed;
			} 
			//in game, move with horizontal and vertical inputs
			else {
				// These assignments come after edge scrolling, so a held camera button replaces
				// the edge value on its axis; Left wins over Right and Up over Down when both are
				// held.
				if (inputHandler.GetButtonHold(Controls.Camera_Left)) {
					xAxisValue = -speed;
				} else if (inputHandler.GetButtonHold(Controls.Camera_Right)) {
					xAxisValue = speed;
				}
				
				if (inputHandler.GetButtonHold(Controls.Camera_Up)) {
					zAxisValue = speed;
				} else if (inputHandler.GetButtonHold(Controls.Camera_Down)) {
					zAxisValue = -speed;
				}
			}

			if (inputHandler.GetButtonDown(Controls.Camera_Zoom_Rotate) || inputHandler.GetButtonHold(Controls.Camera_Pan)) {
				// Locking hides and pins the pointer while rotating or panning, and Mouse X/Y keep
				// reporting motion meanwhile.
				Cursor.lockState = CursorLockMode.Locked;
				Cursor.visible = false;
			}
			
			if (inputHandler.GetButtonUp(Controls.Camera_Zoom_Rotate) || inputHandler.GetButtonUp(Controls.Camera_Pan)) {
				//free the cursor in the Unity editor, otherwise keep it confined to the window
				Cursor.lockState = (Application.isEditor ? CursorLockMode.None : CursorLockMode.Confined);
				Cursor.visible = true;
			}

			// Vertical mouse motion dollies the camera and horizontal motion spins the pivot about
			// world up; FilterInput zeroes the weaker axis first, so a drag does one or the other.
			// At zoom 80, a Mouse Y of 2 moves the camera to 78 from the pivot.
			if (inputHandler.GetButtonHold(Controls.Camera_Zoom_Rotate)) {
				float rotationDir = Input.GetAxis ("Mouse Y");
				float zoomDir = Input.GetAxis ("Mouse X");
				FilterInput (ref rotationDir, ref zoomDir);
				float dolly = Mathf.Clamp(currentZoomLevel - rotationDir, nearestZoom, farthestZoom);
				isoCamera.transform.position = transform.position - dolly * isoCamera.transform.forward;
				transform.Rotate (Vector3.up, invertRotation ? -zoomDir : zoomDir);
			} else if (inputHandler.GetButtonHold(Controls.Camera_Pan)) {
				// Panning replaces all earlier movement and ignores the zoom-based speed: a Mouse
				// X of 0.5 gives 3 units per second before the diagonal and invert steps.
				xAxisValue = 6 * Input.GetAxis ("Mouse X");
				zAxisValue = 6 * Input.GetAxis ("Mouse Y");
			}
			
			if (Input.GetKey(KeyCode.KeypadPlus)) {
				// Keypad plus moves the camera 50 units per second toward the pivot and minus away
				// from it, within nearestZoom..farthestZoom. If both are held, minus wins, because
				// each starts from the same currentZoomLevel and minus is applied last.
				float zoomChange = 50 * Time.deltaTime;
				float dolly = Mathf.Clamp(currentZoomLevel - zoomChange, nearestZoom, farthestZoom);
				isoCamera.transform.position = transform.position - dolly * isoCamera.transform.forward;
			} 
			
			if (Input.GetKey(KeyCode.KeypadMinus)) {
				float zoomChange = -50 * Time.deltaTime;
				float dolly = Mathf.Clamp(currentZoomLevel - zoomChange, nearestZoom, farthestZoom);
				isoCamera.transform.position = transform.position - dolly * isoCamera.transform.forward;
			}
			
			//scrollwheel zooming in and out
			if (!GUIManager.isEditingMap && GUIManager.GetInstance() != null && !GUIManager.GetInstance().IsMouseOverGUI() && 
				Input.GetAxis("Mouse ScrollWheel") != 0 && !inputHandler.GetButtonHold(Controls.Manual_Roofpopping)) {
				// One scroll unit moves the camera 10 zoom units; the wheel is ignored in the map
				// editor, over GUI and while the manual roofpopping control is held.
				float zoomChange = 10 * Input.GetAxis("Mouse ScrollWheel");
				float dolly = Mathf.Clamp(currentZoomLevel - zoomChange, nearestZoom, farthestZoom);
				isoCamera.transform.position = transform.position - dolly * isoCamera.transform.forward;
			}
		}

		if (xAxisValue != 0 && zAxisValue != 0) {
			// Equal diagonal input keeps single-axis speed: 32 on both axes becomes about 22.6
			// each, which is 32 along the diagonal.
			xAxisValue *= diagonalModifier;
			zAxisValue *= diagonalModifier;
		}

		if (invertCameraPan) {
			xAxisValue *= -1;
			zAxisValue *= -1;
		}

		driving = false;
		if (!driving) {
			// Translate works in the pivot's local space, so rotation turns the pan directions;
			// unscaled time keeps the camera moving when the time scale is 0.
			transform.Translate(xAxisValue * Time.unscaledDeltaTime, 0, zAxisValue * Time.unscaledDeltaTime);
		}

		// lerpCounter counts down in seconds and, divided by the lerp duration, gives the lerp
		// fraction, running from target toward source over the whole lerpTime.
		if (lerpCounter >= 0) {
			lerpCounter -= Time.unscaledDeltaTime;
			// With lerpTime 0.5, after 0.2 s the counter is 0.3 and the fraction 0.6, so 40% of
			// the way is done. On the last frame the counter goes negative, and Lerp and Slerp
			// clamp the fraction to 0, landing exactly on the target.
			float lerpFraction = lerpDuration > 0 ? lerpCounter / lerpDuration : 0;
			if (lerpPos) {
				transform.position = Vector3.Lerp(lerpTargetPos, lerpSrcPos, lerpFraction);	
			}
			if (lerpZoom) {
				// Applied after the pivot update, so the camera is offset from where the pivot
				// lands this frame.
				isoCamera.transform.position = transform.position - Mathf.Lerp(lerpZoomTarget, lerpZoomSrc, lerpFraction) * isoCamera.transform.forward;
			}
			if (lerpRot) {
				transform.rotation = Quaternion.Slerp(lerpTargetRot, lerpSrcRot, lerpFraction);
			}
			if (lerpCounter <= 0) { 
				lerpCounter = -1;
				lerpPos = false;
				lerpRot = false;
				lerpZoom = false;
			}
		}

		if (followTarget != null) {
			// Runs after the lerp step, so it overrides any position transition while a target is
			// set.
			transform.position = followTarget.transform.position;
		}

		tempVector.x = Mathf.Clamp(transform.position.x, -bounds.x, bounds.x);
		tempVector.y = Mathf.Clamp(transform.position.y, -bounds.y, bounds.y);
		tempVector.z = Mathf.Clamp(transform.position.z, -bounds.z, bounds.z);
		transform.position = tempVector;

		//modify height based on terrain
		if (!GUIManager.isEditingMap && lerpCounter <= 0 && !inputHandler.GetButtonHold(Controls.Manual_Roofpopping) && inputHandler.roofPopOffset == 0) {
			// Terrain height is sampled only while the pivot is moving, the terrain surface is
			// initialized, and the spot is neither transparent nor popped.
			if ((xAxisValue != 0 || zAxisValue != 0) && TerrainSurface.GetInstance() != null && 
				TerrainSurface.GetInstance().initialized &&
				!TerrainSurface.GetInstance().IsTransparentAt(transform.position) && 
			    !roofPoppingManager.IsTerrainPoppedAtPosition(transform.position))
			{
				targeHeightLevel = TerrainSurface.GetInstance().GetHeightAtLocation(transform.position);
			} else {
				// On popped terrain with a unit selected, the target becomes that unit's height;
				// otherwise it is the current height, so the easing below does nothing.
				if (roofPoppingManager != null && GUIManager.GetInstance() != null && roofPoppingManager.IsTerrainPoppedAtPosition(transform.position) && GUIManager.GetInstance().gameGUI.selectedUnit != null) {
					targeHeightLevel = GUIManager.GetInstance().gameGUI.selectedUnit.transform.position.y;
				} else {
					targeHeightLevel = transform.position.y;
				}
			}

			// Closes a third of the gap per frame until within 0.1, so the rate depends on frame
			// rate: going from 0 toward 3 gives 0.99, then about 1.65, then 2.10.
			if (Mathf.Abs(transform.position.y - targeHeightLevel) > 0.1f) {
				Vector3 temp = transform.position;
				temp.y = Mathf.Lerp (temp.y, targeHeightLevel, 0.33f);
				transform.position = temp;
			}
		}

	}

	/// <summary>
	/// Zeroes the axis with the smaller magnitude: (0.3, -0.5) becomes (0, -0.5). Equal magnitudes
	/// keep both, and the second check sees an already-zeroed first axis, so the two are never both
	/// cleared.
	/// </summary>
	public void FilterInput(ref float axis1, ref float axis2) {
		if (Mathf.Abs(axis1) < Mathf.Abs(axis2)) {
			axis1 = 0;
		}
		
		if (Mathf.Abs(axis2) < Mathf.Abs(axis1)) {
			axis2 = 0;
		}
	}

	/// <summary>
	/// With lerp, arms a zoom-only transition from currentZoomLevel and stops any position or
	/// rotation transition where it stands. Without lerp, the camera jumps, and the counter of 0
	/// makes the next LateUpdate finish any still-flagged position or rotation transition at its
	/// target before clearing all flags.
	/// </summary>
	public void SetZoom(float newZoom, bool lerp = false, float lerpTime = 0.5f) {
		if (lerp) {
			lerpZoom = true;
			lerpRot = false;
			lerpPos = false;

			lerpZoomSrc = currentZoomLevel;
			lerpZoomTarget = Mathf.Clamp(newZoom, nearestZoom, farthestZoom);
 			lerpCounter = lerpTime;
			lerpDuration = lerpTime;
		} else {
			lerpCounter = 0;
			lerpZoom = false;
			newZoom = Mathf.Clamp(newZoom, nearestZoom, farthestZoom);
			isoCamera.transform.position = transform.position - newZoom * isoCamera.transform.forward;
		}
	}
	
	/// <summary>
	/// Follows the same pattern as SetZoom; the rotation is applied as given, with no clamping.
	/// </summary>
	public void SetRotation(Quaternion newRotation, bool lerp = false, float lerpTime = 0.5f) {
		if (lerp) {
			lerpRot = true;
			lerpPos = false;
			lerpZoom = false;

			lerpSrcRot = transform.rotation;
			lerpTargetRot = newRotation;
			lerpCounter = lerpTime;
			lerpDuration = lerpTime;
		} else {
			lerpCounter = 0;
			lerpRot = false;
			transform.rotation = newRotation;
		}
	}
	
	/// <summary>
	/// Both paths drop any follow target; otherwise the follow step would overwrite the new
	/// position next frame.
	/// </summary>
	public void SetPosition(Vector3 newPosition, bool lerp = false, float lerpTime = 0.5f) {
		if (lerp) {
			lerpPos = true;
			lerpRot = false;
			lerpZoom = false;

			lerpSrcPos = transform.position;
			lerpTargetPos = newPosition;
			lerpCounter = lerpTime;
			lerpDuration = lerpTime;
		} else {
			lerpCounter = 0;
			lerpPos = false;
			transform.position = newPosition;
			targeHeightLevel = transform.position.y;
		}
		followTarget = null;
	}

	/// <summary>
	/// The lerp path animates position, rotation and zoom together on one shared counter; the
	/// instant path sets all three at once and clamps zoom as SetZoom does.
	/// </summary>
	public void PositionCamera(Vector3 newPosition, Quaternion newRotation, float newZoom, bool lerp, float lerpTime = 0.5f) {
		if (lerp) {
			lerpPos = true;
			lerpSrcPos = transform.position;
			lerpTargetPos = newPosition;

			lerpRot = true;
			lerpSrcRot = transform.rotation;
			lerpTargetRot = newRotation;

			lerpZoom = true;
			lerpZoomSrc = currentZoomLevel;
			lerpZoomTarget = Mathf.Clamp(newZoom, nearestZoom, farthestZoom);

			lerpCounter = lerpTime;
			lerpDuration = lerpTime;
		} else {
			lerpCounter = 0;
			lerpPos = false;
			lerpRot = false;
			lerpZoom = false;
			transform.position = newPosition;
			transform.rotation = newRotation;

			newZoom = Mathf.Clamp(newZoom, nearestZoom, farthestZoom);
			isoCamera.transform.position = transform.position - newZoom * isoCamera.transform.forward;

			targeHeightLevel = transform.position.y;
		}
		followTarget = null;
	}

	/// <summary>
	/// The pivot snaps to this object each frame until SetPosition or PositionCamera runs; passing
	/// null stops following.
	/// </summary>
	public void FollowObject(GameObject followTarget) {
		this.followTarget = followTarget;
	}

	void OnApplicationFocus(bool focusStatus) {
		playerActive = focusStatus;
	}

	/// <summary>
	/// Applies the camera settings relevant to this object.
	/// </summary>
	public void ApplyCameraSettings() {
		if (SettingsHolder.currentSettings != null) {
			AAQuality antiAliasingSetting = SettingsHolder.currentSettings.antiAliasing;
			// Antialiasing and sharpening are both on only for AAQuality.On; Low SSAO enables one
			// effect and High the other, and any other value disables both.
			isoCamera.GetComponent<Antialiasing>().enabled = antiAliasingSetting == AAQuality.On;
			isoCamera.GetComponent<CC_Sharpen>().enabled = antiAliasingSetting == AAQuality.On;

			SSAOQuality SSAOSetting = SettingsHolder.currentSettings.SSAOQuality;
			isoCamera.GetComponent<ScreenSpaceAmbientObscurance>().enabled = (SSAOSetting == SSAOQuality.Low);
			isoCamera.GetComponent<SSAOPro>().enabled = (SSAOSetting == SSAOQuality.High);


			HiddenUnitSettings hiddenUnitSetting = SettingsHolder.currentSettings.hiddenUnitQuality;
			isoCamera.GetComponent<SeeThroughSystem>().enabled = (hiddenUnitSetting == HiddenUnitSettings.Rendered);

			//never show hidden units in the map editor, just the strange dotted lines
			if (GUIManager.isEditingMap) isoCamera.GetComponent<SeeThroughSystem>().enabled = false;

			// Movement options are overwritten from settings, replacing any inspector values.
			cameraSpeed = SettingsHolder.currentSettings.edgeScrollSpeed;
			edgeScrollMode = SettingsHolder.currentSettings.edgeScrollMode;
			invertRotation = SettingsHolder.currentSettings.invertCameraRotation;
			invertCameraPan = SettingsHolder.currentSettings.invertCameraPan;
		} else {
			Debug.LogError("Missing settings on camera apply");
		}
	}

	public bool IsLerping() {
		// Both checks are needed, because a counter of 0 set by an instant move passes the
		// first check.
		return (lerpCounter != -1 && (lerpPos || lerpRot || lerpZoom));
	}
}

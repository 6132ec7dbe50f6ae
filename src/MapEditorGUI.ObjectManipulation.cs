/*
 * Runs the map editor's per-frame object manipulation. This covers click and rectangle selection,
 * moving and rotating through the translate gadget, an A-key mode where the selection follows the
 * cursor, deletion, copy, paste and duplicate, rotation reset, and creating tiles, entities and
 * items. The handlers read Unity input each frame and change the shared selectedObjects list and
 * mode flags, such as isSelecting, rectSelecting, aligningSelection, movingSelection and
 * rotatingSelection, which carry over between frames. Move, rotate and align first save positions
 * and rotations into translateOldPositions and translateOldRotations, matched to the selection by
 * index. On commit they push a TranslateAction through UndoableActionPerformed, then unpop roofs
 * and register the objects with OcclusionData again.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;






public partial class MapEditorGUI : AbstractGUIScreen {

    /// <summary>
    /// Called every frame. A left press records the start points and saves the current selection.
    /// Release either resolves a click through a raycast or commits the rectangle set. While the
    /// button is held and the cursor is more than 5 pixels from the press point, a world-space box
    /// is grown and the highlights are refreshed.
    /// </summary>
    private void HandleSelection() {

		Vector3 mousePos = GetYPlaneMousePos();

        if(Input.GetMouseButtonDown(0)) {
            rectSelectionStartWorldPos = mousePos;
            rectSelectionStartScreenPoint = Input.mousePosition;
            // oldSelection keeps the selection from the moment of the press, so a shift-drag can
            // keep those objects inside the rectangle result.
            oldSelection.Clear();
            oldSelection.UnionWith(selectedObjects);
            isSelecting = true;

            cubeSelectedObjects.Clear();
            // Emptying allObjects makes the first rectangle update of this drag rebuild the
            // candidate list, using the objects in the scene and the filter toggles as they are
            // now.
            allObjects.Clear();
            cubeSelectedObjects.UnionWith(oldSelection);
        }


        if(isSelecting) {
            // The second test also ends the selection when the button is no longer held. In that
            // case the branches below act only on a real GetMouseButtonUp frame, so the flag is
            // cleared without changing the selection.
            if(Input.GetMouseButtonUp(0) || !Input.GetMouseButton(0)) {
                isSelecting = false;

                if(!rectSelecting) {
                    GameObject hit;
                    Vector3 hitPoint, faceNormal;
                    if(RayCastMouse(true, out hitPoint, out faceNormal, out hit, false, false, false)) {

                        TileMetadata tileMetadata = hit == null ? null : hit.GetCachedComponent<TileMetadata>();
                        Entity entity = hit == null ? null : hit.GetCachedComponent<Entity>();
                        bool ctrlPressed = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
                        bool shiftPressed = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);

                        if(Input.GetMouseButtonUp(0)) {
                            lastHit = hit;
                            // The checks run in order: tiles, then units, then other entities, and
                            // each one is gated by its own filter toggle. Shift and Ctrl are
                            // passed on to Select, which decides how they combine with the
                            // existing selection.
                            if(tileMetadata != null && selectTiles) {
                                Select(hit, shiftPressed, ctrlPressed);
                            } else if(entity != null && entity is UnitController && selectUnits) {
                                Select(hit, shiftPressed, ctrlPressed);
                            } else if(entity != null && selectEntities) {
                                Select(hit, shiftPressed, ctrlPressed);
                            } else if(!isMouseOverGUI && selectedObjects.Count > 0 && !shiftPressed) {
                                ClearSelection();
                            }
                        }

                    } else if(Input.GetMouseButtonUp(0) && !isMouseOverGUI && selectedObjects.Count > 0) {
                        ClearSelection();
                    }
                } else {
                    // A finished drag makes the highlighted rectangle set the new selection.
                    Select(cubeSelectedObjects);
                }
                rectSelecting = false;
                UpdateTranslateGadget();
            }
        }

        /*-----------------------------
         *  Manage rectangle selection
         * ---------------------------*/
        if(Input.GetMouseButton(0) && Vector3.Distance(rectSelectionStartScreenPoint, Input.mousePosition) > 5) {
            rectSelecting = true;
			rectSelectionEndWorldPos = new Vector3(mousePos.x, mousePos.y, mousePos.z);
        }

		// The rectangle select bounds
		Vector3 min = Vector3.Min(rectSelectionStartWorldPos, rectSelectionEndWorldPos);
		Vector3 max = Vector3.Max(rectSelectionStartWorldPos, rectSelectionEndWorldPos);
		// The box is padded 0.1 below and 0.2 above, so corners at the same height still form a
		// box with volume. For example, corners at y = 0 give a box from -0.1 to 0.2, which
		// catches objects whose pivots lie in that band.
		selectionBounds.SetMinMax(new Vector3(min.x, min.y - 0.1f, min.z), new Vector3(max.x, max.y + 0.2f, max.z));


		// Utilities.EveryXSeconds, keyed "RectangleSelection", throttles the containment pass to
		// every 0.1 s during a drag.
		if(isSelecting && rectSelecting && Utilities.EveryXSeconds("RectangleSelection", 0.1f, false)) {
			// The scene-wide FindObjectsOfType searches run only once per drag, because allObjects
			// was emptied on the press.
			if(allObjects.Count == 0) {
				TileMetadata[] tiles = FindObjectsOfType<TileMetadata>();
				Entity[] entities = FindObjectsOfType<Entity>();

				if(selectTiles) {
					for(int i = 0; i < tiles.Length; i++) {
						allObjects.Add(tiles[i].gameObject);
					}
				}
				if(selectEntities || selectUnits) {
					for(int i = 0; i < entities.Length; i++) {
						// Units are kept apart from other entities, so selectUnits and
						// selectEntities each filter only their own kind.
						if(entities[i] is UnitController) {
							if(selectUnits) allObjects.Add(entities[i].gameObject);
						} else {
							if(selectEntities)allObjects.Add(entities[i].gameObject);
						}
					}
				}
			}


			bool shiftPressed = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);

			foreach(GameObject obj in allObjects) {
				// Containment tests the object's transform position, its pivot, not its rendered
				// extent. With shift held, objects from the earlier selection stay included even
				// outside the box.
				if(selectionBounds.Contains(obj.transform.position) || (shiftPressed && oldSelection.Contains(obj))) {
					if(!cubeSelectedObjects.Contains(obj)) {
						AddHighlight(obj);
						cubeSelectedObjects.Add(obj);
					}
				} else {
					if(cubeSelectedObjects.Contains(obj)) {
						// Without shift, previously selected objects outside the box are dropped,
						// because cubeSelectedObjects was seeded with them. So a plain drag
						// replaces the selection rather than adding to it.
						if(!shiftPressed || !oldSelection.Contains(obj)) {
							RemoveHighlight(obj);
							cubeSelectedObjects.Remove(obj);
						}
					}
				}
			}
        }
    }

    /// <summary>
    /// Pressing A starts a mode where the selection follows the cursor each frame. Escape restores
    /// the saved transforms, and a left click commits the move as one undoable action. The method
    /// returns true on every frame the mode is active and false otherwise.
    /// </summary>
    private bool HandleAlignSelectedObjects() {

        if(Input.GetKeyDown(KeyCode.A)) {
            aligningSelection = true;

            // A single selected tile keeps its own placementMode. Any other selection falls back
            // to RayCast placement.
            if(selectedObjects.Count == 1 && selectedObjects[0].GetComponent<TileMetadata>() != null) {
                snapMode = selectedObjects[0].GetComponent<TileMetadata>().placementMode;
            } else {
                snapMode = PlacementMode.RayCast;
            }

			// The height offset starts at zero for each align session and then builds up while
			// shift is held.
			placementHeightAdjustValue = 0;

			// Rotations and positions are saved in selection order. TranslateAction pairs them
			// with selectedObjects by index, so the selection must stay unchanged until the mode
			// ends.
			translateOldRotations = new List<Quaternion>();
			foreach(GameObject obj in selectedObjects) {
				translateOldRotations.Add(obj.transform.rotation);
			}

			translateOldPositions = new List<Vector3>();
			foreach(GameObject obj in selectedObjects) {
				translateOldPositions.Add(obj.transform.position);
			}

            translateGadgetInstance.gameObject.SetActive(false);
        }

        if(aligningSelection) {
            if(Input.GetKeyDown(KeyCode.Escape)) {
                aligningSelection = false;

                // Cancel change, and put the dragging object back in place
                TranslateAction undo = new TranslateAction(selectedObjects, translateOldPositions, translateOldRotations);
                undo.Undo(this);

                translateGadgetInstance.gameObject.SetActive(true);
                UpdateTranslateGadget();
                placingGroundLine.positionCount = 0;
                return true;
            } else if(Input.GetMouseButtonDown(0)) {
                aligningSelection = false;

                TranslateAction translateAction = new TranslateAction(selectedObjects, translateOldPositions, translateOldRotations);
                UndoableActionPerformed(translateAction);

                // Roofs are unpopped first. Then every moved object is unregistered and discovered
                // again, so the occlusion data matches the new positions.
                OcclusionData occlusionData = FindObjectOfType<OcclusionData>();
                roofPoppingManager.UnPopRoof();
                foreach(GameObject obj in selectedObjects) {
                    occlusionData.UnRegisterDynamicObject(obj);
                }

                foreach(GameObject obj in selectedObjects) {
                    occlusionData.Discover(obj);
                }

                translateGadgetInstance.gameObject.SetActive(true);
                UpdateTranslateGadget();
                placingGroundLine.positionCount = 0;
                return true;
            }

            // The pivot is the single object's position, or the Utilities.CalculateCenter result
            // for a group. Because it is recomputed each frame from the current positions, the
            // group moves by the gap between this pivot and the hit point.
            Vector3 gcPivotPoint = selectedObjects.Count == 1 ? selectedObjects[0].transform.position : Utilities.CalculateCenter(selectedObjects);
            // The ground line runs from the pivot straight down to y = 0 as a height guide.
            placingGroundLine.positionCount = 2;
            placingGroundLine.SetPosition(0, gcPivotPoint);
            placingGroundLine.SetPosition(1, new Vector3(gcPivotPoint.x, 0.0f, gcPivotPoint.z));

            // Free rotation is only possible without grid snapping. The cursor is hidden and
            // locked, and its position is saved so it can be put back on release.
            if(Input.GetMouseButtonDown(1) && !snapToGrid) {
                placementFreeRotationActive = true;
                freeRotStartMousePos = GUIManager.GetCursorPos();

                Cursor.visible = false;
                Cursor.lockState = CursorLockMode.Locked;
            }

            if(Input.GetMouseButtonUp(1)) {
                // With grid snapping, each right-button release turns every object 90 degrees
                // around the shared pivot.
                if(snapToGrid) {
                    foreach(GameObject obj in selectedObjects) {
                        // Shift turns the selection -90 degrees. Otherwise it turns 90 degrees.
                        obj.transform.RotateAround(gcPivotPoint, Vector3.up, Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) ? -90 : 90);
                    }
                } else {
                    placementFreeRotationActive = false;
                    Cursor.visible = true;
                    Cursor.lockState = Application.isEditor ? CursorLockMode.None : CursorLockMode.Confined;
                    GUIManager.SetCursorPos(freeRotStartMousePos);

                    // Returning here skips placement on the frame the free rotation ends.
                    return true;
                }

            } 


            // Holding shift enters height adjustment. It reuses freeRotStartMousePos to put the
            // cursor back when shift is released.
            if(Input.GetKeyDown(KeyCode.LeftShift) || Input.GetKeyDown(KeyCode.RightShift)) {
                placementHeightAdjustActive = true;
                freeRotStartMousePos = GUIManager.GetCursorPos();

                Cursor.visible = false;
                Cursor.lockState = CursorLockMode.Locked;

            }
            if(Input.GetKeyUp(KeyCode.LeftShift) || Input.GetKeyUp(KeyCode.RightShift)) {
                placementHeightAdjustActive = false;
                Cursor.visible = true;
                Cursor.lockState = Application.isEditor ? CursorLockMode.None : CursorLockMode.Confined;
                GUIManager.SetCursorPos(freeRotStartMousePos);

                return true;
            }

            if(!isMouseOverGUI) {

                // Apply placement modes
                Vector3 hitPoint = Vector3.zero, faceNormal = Vector3.up;
                GameObject objHit = null;

                // YPlane uses the projected plane point. The three raycast modes also provide the
                // surface normal and hit object. Any other mode leaves hitPoint at Vector3.zero
                // and faceNormal pointing up.
                if(snapMode == PlacementMode.YPlane) {
                    hitPoint = GetYPlaneMousePos();
                }

                if(snapMode == PlacementMode.RayCast || snapMode == PlacementMode.RayCastNormalForward || snapMode == PlacementMode.RayCastNormalUp) {
                    RayCastMouse(false, out hitPoint, out faceNormal, out objHit, false, false, true);
                }

                // The selection follows the cursor only when no rotation or height drag is active,
                // so the two inputs do not move the objects at the same time.
                if(!placementFreeRotationActive && !placementHeightAdjustActive) {

                    if(placementHeightAdjustValue != 0.0f) {
                        hitPoint += Vector3.up * placementHeightAdjustValue;
                    }

                    // Snapping happens after the height offset is added, so the offset is rounded
                    // too. For example, a hit at y 0.3 plus an offset of 0.4 gives 0.7, which
                    // snaps to 1.
                    if(snapToGrid) {
                        hitPoint = SnapPosition(hitPoint);
                    }

                    foreach(GameObject obj in selectedObjects) {
                        // Hit points flagged by IsInvalid are skipped, which leaves the objects
                        // where they are for that frame.
                        if(!hitPoint.IsInvalid()) {
                            obj.transform.position += hitPoint - gcPivotPoint;
                        }
                    }
                }

                if(placementFreeRotationActive) {
                    foreach(GameObject obj in selectedObjects) {
                        // Horizontal mouse motion is used directly as degrees around the pivot.
                        // The axis is each object's forward in RayCastNormalForward mode and its
                        // up in every other mode.
                        obj.transform.RotateAround(gcPivotPoint, snapMode == PlacementMode.RayCastNormalForward ? obj.transform.forward : obj.transform.up, -Input.GetAxis("Mouse X"));
                    }
                } else if(placementHeightAdjustActive) {
                    // Vertical mouse motion divided by 100 is added both to the stored offset and
                    // to the objects. For example, an axis value of 5 raises them by 0.05 units
                    // and keeps that lift for later cursor following.
                    placementHeightAdjustValue += Input.GetAxis("Mouse Y") / 100.0f;

                    foreach(GameObject obj in selectedObjects) {
                        obj.transform.position += Vector3.up * (Input.GetAxis("Mouse Y") / 100);
                    }
                } else if(selectedObjects.Count == 1 && snapMode == PlacementMode.RayCastNormalForward) {
                    // The object is rotated so its forward matches the surface normal. The
                    // FromToRotation is multiplied on the left, so it acts in world space.
                    Quaternion fromTo = Quaternion.FromToRotation(selectedObjects[0].transform.forward, faceNormal);
                    selectedObjects[0].transform.rotation = fromTo * selectedObjects[0].transform.rotation;

                    // Determined if this current rotation aligns the cursor
                    if(lastRaycastObj != objHit || lastRayCastNormal != faceNormal) {
                        fromTo = Quaternion.FromToRotation(selectedObjects[0].transform.up, Vector3.up);
                        selectedObjects[0].transform.rotation = fromTo * selectedObjects[0].transform.rotation;
                    }

                } else if(selectedObjects.Count == 1 && snapMode == PlacementMode.RayCastNormalUp) {
                    Quaternion fromTo = Quaternion.FromToRotation(selectedObjects[0].transform.up, faceNormal);
                    selectedObjects[0].transform.rotation = fromTo * selectedObjects[0].transform.rotation;

                    // Determined if this current rotation aligns the cursor
                    if(lastRaycastObj != objHit || lastRayCastNormal != faceNormal) {
                        fromTo = Quaternion.FromToRotation(selectedObjects[0].transform.forward, Vector3.up);
                        selectedObjects[0].transform.rotation = fromTo * selectedObjects[0].transform.rotation;
                    }
                }

                // During free rotation the last hit stays frozen, so the surface-change check
                // still compares against the surface from before the rotation began.
                if(!placementFreeRotationActive) {
                    lastRaycastObj = objHit;
                    lastRayCastNormal = faceNormal;
                }
            }

            return true;
        }

        return false;

    }

    /// <summary>
    /// A press on a gadget collider picks move or rotate from the collider name's prefix, and the
    /// axis or plane from its suffix. Each frame of the drag reapplies the change from the saved
    /// transforms, and release commits an undo action. The method returns true on the grabbing
    /// press and on the commit frame, and otherwise returns movingSelection, so it is false during
    /// a rotation drag.
    /// </summary>
    private bool HandleTranslateselectedObjects() {
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

        if(Input.GetMouseButtonDown(0)) {
            bool isHit = false;
            RaycastHit hit;
            // Only colliders on gadgetLayerMask are tested, and trigger colliders are ignored.
            isHit = Physics.Raycast(ray, out hit, Mathf.Infinity, gadgetLayerMask, QueryTriggerInteraction.Ignore);

            // Get the root of the hit in case the collider is on a child object
            GameObject hitRoot = isHit ? OcclusionData.GetRoot(hit.collider.gameObject) : null;

            if(isHit && hitRoot == translateGadgetInstance.gameObject) {
                translateAxisPlane = new Plane();

                string colliderName = hit.collider.gameObject.name;

                if(colliderName.StartsWith("Move")) {
                    movingSelection = true;
                }
                if(colliderName.StartsWith("Rotate")) {
                    rotatingSelection = true;
                }

                Transform instanceTransform = translateGadgetInstance.transform;
                translateAxisTransform = instanceTransform.transform;

                #region Set AxisPlane
                // Two-letter suffixes are checked before single letters because a name like
                // "MoveXZ" also ends in "Z". Without this order, planar handles would be treated
                // as single axes.
                if(colliderName.EndsWith("XZ")) {
                    // For planar moves, the filter keeps the two named local axes, and the plane's
                    // normal is the third axis.
                    translateAxisFilter = new Vector3(1, 0, 1);
                    translateAxisPlane.SetNormalAndPosition(instanceTransform.up, translateGadgetInstance.transform.position);
                } else if(colliderName.EndsWith("XY")) {
                    translateAxisFilter = new Vector3(1, 1, 0);
                    translateAxisPlane.SetNormalAndPosition(instanceTransform.forward, translateGadgetInstance.transform.position);
                } else if(colliderName.EndsWith("YZ")) {
                    translateAxisFilter = new Vector3(0, 1, 1);
                    translateAxisPlane.SetNormalAndPosition(instanceTransform.right, translateGadgetInstance.transform.position);
                } else if(colliderName.EndsWith("X")) {
                    // A single-axis rotation uses the plane perpendicular to that axis, so the
                    // cursor sweeps out an angle. A single-axis move uses the gadget's horizontal
                    // plane.
                    rotateAxis = instanceTransform.right;
                    translateAxisFilter = new Vector3(1, 0, 0);
                    if(rotatingSelection) {
                        translateAxisPlane.SetNormalAndPosition(instanceTransform.right, translateGadgetInstance.transform.position);
                    } else {
                        translateAxisPlane.SetNormalAndPosition(instanceTransform.up, translateGadgetInstance.transform.position);
                    }
                } else if(colliderName.EndsWith("Z")) {
                    rotateAxis = instanceTransform.forward;
                    translateAxisFilter = new Vector3(0, 0, 1);
                    if(rotatingSelection) {
                        translateAxisPlane.SetNormalAndPosition(instanceTransform.forward, translateGadgetInstance.transform.position);
                    } else {
                        translateAxisPlane.SetNormalAndPosition(instanceTransform.up, translateGadgetInstance.transform.position);
                    }
                } else if(colliderName.EndsWith("Y")) {
                    rotateAxis = instanceTransform.up;
                    translateAxisFilter = new Vector3(0, 1, 0);
                    if(rotatingSelection) {
                        translateAxisPlane.SetNormalAndPosition(instanceTransform.up, translateGadgetInstance.transform.position);
                    } else {
                        // A Y move uses a plane facing the camera's forward direction, because a
                        // horizontal plane could not express vertical motion.
                        translateAxisPlane.SetNormalAndPosition(isoCamera.transform.forward, translateGadgetInstance.transform.position);
                    }

                }
                #endregion

                // The gadget position at press time is the shared rotation center when pivotPoint
                // is off.
                rotateOriginalCenterPivot = translateGadgetInstance.position;
                translateOldRotations = new List<Quaternion>();
                foreach(GameObject obj in selectedObjects) {
                    translateOldRotations.Add(obj.transform.rotation);
                }

                translateOldPositions = new List<Vector3>();
                foreach(GameObject obj in selectedObjects) {
                    translateOldPositions.Add(obj.transform.position);
                }

                float hitDist;
                translateAxisPlane.Raycast(ray, out hitDist);
                // The start point is where the press ray meets the constraint plane. Later frames
                // measure their total motion from this point.
                translateStartWorldPos = ray.GetPoint(hitDist);
                return true;
            }
        } 

        if(Input.GetMouseButtonUp(0) || !Input.GetMouseButton(0)) {
            if(rotatingSelection || movingSelection) {
                
                // Push an undo action
                TranslateAction translateAction = new TranslateAction(selectedObjects, translateOldPositions, translateOldRotations);
                UndoableActionPerformed(translateAction);

                OcclusionData occlusionData = FindObjectOfType<OcclusionData>();
                roofPoppingManager.UnPopRoof();
                foreach(GameObject obj in selectedObjects) {
                    occlusionData.UnRegisterDynamicObject(obj);
                }

                foreach(GameObject obj in selectedObjects) {
                    occlusionData.Discover(obj);
                }


                rotatingSelection = false;
                movingSelection = false;
                return true;
            }
        }

        if(rotatingSelection || movingSelection) {

            float hitDist;
            translateAxisPlane.Raycast(ray, out hitDist);
            Vector3 translateCurrentWorldPos = ray.GetPoint(hitDist);
            // This is the total motion since the press, not the change since last frame. Since
            // every frame starts again from the saved transforms, the error does not build up, and
            // snapping applies to the whole drag.
            Vector3 totalWorldTranslate = translateCurrentWorldPos - translateStartWorldPos;

            for(int i = 0; i < selectedObjects.Count; i++) {

                selectedObjects[i].transform.position = translateOldPositions[i];
                selectedObjects[i].transform.rotation = translateOldRotations[i];

                if(rotatingSelection) {
                    Vector3 rotatePivotVert = pivotPoint ? GetMergedBounds(selectedObjects[i]).center : rotateOriginalCenterPivot;
                    // With pivotPoint on, each object turns around its own saved position. With it
                    // off, all objects turn around the gadget center from press time.
                    Vector3 rotatePivotObj = pivotPoint ? translateOldPositions[i] : rotatePivotVert;
                    // The angle is the signed angle, about rotateAxis, between the start and
                    // current cursor points as seen from the gadget.
                    float signedAngle = Utilities.AngleSigned(translateStartWorldPos - translateGadgetInstance.transform.position, translateCurrentWorldPos - translateGadgetInstance.transform.position, rotateAxis);

                    // Examples: 112 degrees gives 2.49, which rounds to 2 and becomes 90. 113
                    // degrees becomes 135.
                    if(snapToGrid) {
                        // round to nearest 45 degree on the rotation
                        signedAngle = Mathf.Round(signedAngle / 45) * 45;
                    }

                    selectedObjects[i].transform.RotateAround(rotatePivotObj, rotateAxis, signedAngle);

                    // After a snapped rotation, the position is rounded to whole units and each
                    // Euler angle to a multiple of 45.
                    if(snapToGrid) {
                        selectedObjects[i].transform.position = SnapPosition(selectedObjects[i].transform.position);
                        selectedObjects[i].transform.rotation = SnapRotation(selectedObjects[i].transform.rotation);
                    }

                } else if(movingSelection) {
                    // Adding the motion to the gadget's position and transforming that point into
                    // local space gives the motion in gadget axes. The filter zeroes the blocked
                    // axes, and transforming back and subtracting the position gives the allowed
                    // world motion. For example, with the gadget turned 90 degrees about Y and
                    // only X allowed, world motion (0,0,2) becomes local (-2,0,0) and survives,
                    // while (3,0,0) becomes local z and is dropped.
                    Vector3 localTranslate = translateAxisTransform.worldToLocalMatrix.MultiplyPoint(translateAxisTransform.position + totalWorldTranslate);
                    Vector3 filteredLocalTranslate = new Vector3(localTranslate.x * translateAxisFilter.x, localTranslate.y * translateAxisFilter.y, localTranslate.z * translateAxisFilter.z);
                    Vector3 filteredWorldTranslate = translateAxisTransform.localToWorldMatrix.MultiplyPoint(filteredLocalTranslate) - translateAxisTransform.position;
                    
                    selectedObjects[i].transform.position += filteredWorldTranslate;
                    if(snapToGrid) {
                        selectedObjects[i].transform.position = SnapPosition(selectedObjects[i].transform.position);
                    }
                }
            }

            UpdateTranslateGadget();
        }

        return movingSelection;
    }

    /// <summary>
    /// Delete runs the deletion through the action's own Redo and then records it, so the live
    /// change and any later redo use the same code.
    /// </summary>
    public bool HandleDeleteSelectedObjects() {
        if(Input.GetKeyDown(KeyCode.Delete)) {
            IUndoableAction action = new DeleteAction(selectedObjects, true);
            action.Redo(this);
            UndoableActionPerformed(action);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Reads the IMGUI Event.current, so it has to run during OnGUI. Each shortcut fires on a Ctrl
    /// key-up, only when no IMGUI control has keyboard focus, and consumes the event.
    /// </summary>
    public void HandleCopyPasteDuplicate() {

        // Copy
        if(Event.current.type == EventType.KeyUp && Event.current.keyCode == KeyCode.C && Event.current.control && GUIUtility.keyboardControl == 0) {
            Event.current.Use();

            // Only references are stored. Clones are made at paste time from the objects' state at
            // that moment. An empty selection leaves the previous clipboard in place.
            if(selectedObjects.Count > 0) {
                copiedObjects = new List<GameObject>();
                copiedObjects.AddRange(selectedObjects);
            }
        }
		
        // Paste
		else if(Event.current.type == EventType.KeyUp && Event.current.keyCode == KeyCode.V && Event.current.control && GUIUtility.keyboardControl == 0) {
            Event.current.Use();
            Paste(true);
        }

		// Duplicate
		else if(Event.current.type == EventType.KeyUp && Event.current.keyCode == KeyCode.D && Event.current.control && GUIUtility.keyboardControl == 0) {
			Event.current.Use();
			// Duplicate replaces the clipboard with the current selection and pastes in place, so
			// afterwards the clipboard holds the duplicated originals.
			copiedObjects = new List<GameObject>();
			copiedObjects.AddRange(selectedObjects);
			Paste(false);
		}
	}

    /// <summary>
    /// Undoes each object's Euler rotation around its merged-bounds center and records the change
    /// as one TranslateAction. Unity applies Euler angles as Z, then X, then Y about world axes, so
    /// turning back Y, then X, then Z about world axes cancels them.
    /// </summary>
    private void ResetSelectionRotation() {
        Debug.Log("Resetting rotations");

        List<Vector3> startPositions = new List<Vector3>(selectedObjects.Count);
        List<Quaternion> startRotations = new List<Quaternion>(selectedObjects.Count);
        for(int i = 0; i < selectedObjects.Count; i++) {
            startPositions.Add(selectedObjects[i].transform.position);
            startRotations.Add(selectedObjects[i].transform.rotation);
        }

        for(int i = 0; i < selectedObjects.Count; i++) {
            
            Vector3 rotatePivot = GetMergedBounds(selectedObjects[i]).center;
            Vector3 originalRotation = selectedObjects[i].transform.rotation.eulerAngles;

            // eulerAngles returns values from 0 to 360. Mapping them to -180..180 makes each
            // correction use the smaller signed angle, so 350 becomes -10 and the object turns
            // back by +10.
            if(originalRotation.x > 180) originalRotation.x -= 360;
            if(originalRotation.y > 180) originalRotation.y -= 360;
            if(originalRotation.z > 180) originalRotation.z -= 360;

            selectedObjects[i].transform.RotateAround(rotatePivot, Vector3.up, -originalRotation.y);
            selectedObjects[i].transform.RotateAround(rotatePivot, Vector3.right, -originalRotation.x);
            selectedObjects[i].transform.RotateAround(rotatePivot, Vector3.forward, -originalRotation.z);
        }

        // No Redo is called because the rotation is already applied. The action only records the
        // saved values for undo.
        IUndoableAction translateAction = new TranslateAction(selectedObjects, startPositions, startRotations);
        UndoableActionPerformed(translateAction);
    }

    /// <summary>
    /// Builds a copy of every clipboard object, records the copies as one PasteAction, selects
    /// them, and reports each one through OnEntityCreated.
    /// </summary>
    private void Paste(bool moveToCursor) {
		if(copiedObjects.Count > 0) {
			List<GameObject> undoSelectedObjects = new List<GameObject>();

			ClearSelection();

			Vector3 center = Utilities.CalculateCenter(copiedObjects);

			foreach(GameObject obj in copiedObjects) {
				GameObject copyObj = CopyObject(obj);
				copyObj.SetActive(true);

				if(moveToCursor) {
					Vector3 hitPoint, faceNormal;
					GameObject objHit;
					// Each copy keeps its offset from the clipboard's center relative to the
					// cursor hit. For example, with the center at (5,0,5), an object at (6,0,5)
					// and a hit at (10,0,0), the copy lands at (11,0,0). Each copy is then snapped
					// on its own when grid snapping is on.
					RayCastMouse(false, out hitPoint, out faceNormal, out objHit, false, false, true);

					Vector3 offsetFromCenter = obj.transform.position - center;
					copyObj.transform.position = hitPoint + offsetFromCenter;
					if(snapToGrid) {
						copyObj.transform.position = SnapPosition(copyObj.transform.position);
					}
				}

				undoSelectedObjects.Add(copyObj);
			}

			IUndoableAction undoAction = new PasteAction(undoSelectedObjects);
			UndoableActionPerformed(undoAction);

			Select(undoSelectedObjects);

			foreach(GameObject obj in undoSelectedObjects) {
				Entity entity = obj.GetCachedComponent<Entity>();
				OnEntityCreated(entity);
			}
		}
    }

    void RandomizeUnitAppearance(ref ColorWrapper colorWrapper1, ref ColorWrapper colorWrapper2, ref ColorWrapper colorWrapper3, ref List<string> list) {

    }

    /// <summary>
    /// Rounds each Euler angle to a multiple of 45. Math.Round rounds halves to even, so 22.5 goes
    /// to 0 and 67.5 goes to 90.
    /// </summary>
    static public Quaternion SnapRotation(Quaternion quaternion) {
        Vector3 euler = quaternion.eulerAngles;
        euler = new Vector3((float)Math.Round(euler.x / 45) * 45, (float)Math.Round(euler.y / 45) * 45, (float)Math.Round(euler.z / 45) * 45);
        return Quaternion.Euler(euler);
    }
    /// <summary>
    /// Rounds each coordinate to a whole unit, with halves going to even: 2.5 becomes 2 and 3.5
    /// becomes 4.
    /// </summary>
    private Vector3 SnapPosition(Vector3 pos) {
        return new Vector3((float)Math.Round(pos.x), (float)Math.Round(pos.y), (float)Math.Round(pos.z));
    }

    /// <summary>
    /// Units are rebuilt from the Actor_Entity resource, and other entities from their AssetDB
    /// prefab by assetID. Both copy their state by serializing the original, passing the dictionary
    /// through Utilities.LazyClone, deserializing into the new instance, and then calling
    /// InitEntity. UnitController is checked first so units take the actor route.
    /// </summary>
    private GameObject CopyObject(GameObject obj) {
        // Entity type copy logic
        if(obj.GetComponent<UnitController>() != null) {
            GameObject prefabObj = Resources.Load<GameObject>("Entities/Actor_Entity");
            GameObject actorInstance = Instantiate(prefabObj, obj.transform.position, obj.transform.rotation);
            UnitController duplicateUnitController = actorInstance.GetComponent<UnitController>();

            UnitController originalUnitController = obj.GetComponent<UnitController>();

            Dictionary<string, object> dict = new Dictionary<string, object>();
            originalUnitController.SerializeEntity(dict);
            dict = Utilities.LazyClone(dict);

            duplicateUnitController.DeserializeEntity(dict, editedMap, false);

            duplicateUnitController.InitEntity();

            return actorInstance;
        } else if(obj.GetComponent<Entity>() != null) {
            Entity entity = obj.GetComponent<Entity>();
            Entity entityPrefab = AssetDB.GetInstance().GetPrefab<Entity>(obj.GetComponent<Entity>().assetID);

            GameObject entityInstance = Instantiate(entityPrefab.gameObject, obj.transform.position, obj.transform.rotation);
            Entity duplicateEntity = entityInstance.GetComponent<Entity>();

            Dictionary<string, object> dict = new Dictionary<string, object>();
            entity.SerializeEntity(dict);
            dict = Utilities.LazyClone(dict);

            duplicateEntity.DeserializeEntity(dict, editedMap, false);
            duplicateEntity.InitEntity();

            return entityInstance;
        } else {
            // General game object copy logic
            return Instantiate(obj);
        }
    }

    private void CalcCameraSizeAndPos() {
        // For example, a scaled panel 300 pixels wide on a 1200-pixel screen gives 0.25, so the
        // camera viewport starts at x 0.25 with width 0.75.
        float leftBlank = AbstractGUIScreen.ScaledSize(EDITORWINDOWWIDTH) / Screen.width; // Ratio of screen dedicated to GUI Sidepanel
        Camera.main.rect = new Rect(leftBlank, 0, 1 - leftBlank, 1);
    }

    private GameObject InstantiateTile(Vector3 pos, Quaternion rot) {
        // Randomly pull from alternatives if any exist
        GameObject tempObjBeingPlaced; // In case there are some alt objects we want to temporarily select to place
        // Runs in Grid mode when temporary instances exist, or in BluePrint mode. It picks a
        // random alternative whose assetID differs from every neighbor's among the eight cells
        // placementSpacing away.
        if(tempInstances.Count > 0 && placementmode == TilePlacementMode.Grid || placementmode == TilePlacementMode.BluePrint) {

            // The neighbor positions are used as exact dictionary keys. A neighbor is only found
            // if its stored position matches exactly.
            Vector3 l = pos + new Vector3(-placementSpacing, 0, 0);
            Vector3 r = pos + new Vector3(placementSpacing, 0, 0);
            Vector3 f = pos + new Vector3(0, 0, placementSpacing);
            Vector3 b = pos + new Vector3(0, 0, -placementSpacing);
            Vector3 tl = new Vector3(pos.x - placementSpacing, pos.y, pos.z + placementSpacing);
            Vector3 tr = new Vector3(pos.x + placementSpacing, pos.y, pos.z + placementSpacing);
            Vector3 bl = new Vector3(pos.x - placementSpacing, pos.y, pos.z - placementSpacing);
            Vector3 br = new Vector3(pos.x + placementSpacing, pos.y, pos.z - placementSpacing);

            // Check the alt object against the visible neighbors
            List<GameObject> validObjectList = new List<GameObject>(altObjects);
            foreach(Vector3 neighbor in new Vector3[] { l, r, f, b, tl, tr, bl, br }) {
                for(int i = 0; i < validObjectList.Count; i++) {

                    TileMetadata altObjTileMeta = validObjectList[i].GetComponent<TileMetadata>();

                    // Check the object against its neighboring tiles to make sure it can be placed on its sides
                    if(tempInstances.ContainsKey(neighbor)) {
                        TileMetadata neighborMeta = tempInstances[neighbor].GetComponent<TileMetadata>();
                        if(neighborMeta != null && neighborMeta.assetID.Equals(altObjTileMeta.assetID)) {
                            // Stepping i back after RemoveAt keeps the loop from skipping the
                            // element that moves into the removed slot.
                            validObjectList.RemoveAt(i);
                            i--;
                            continue;
                        }
                    }
                }
            }

            // If every alternative matches some neighbor, any alternative is allowed rather than
            // placing nothing.
            if(validObjectList.Count > 0) {
                tempObjBeingPlaced = validObjectList[Random.Range(0, validObjectList.Count)];
            } else {
                tempObjBeingPlaced = altObjects[Random.Range(0, altObjects.Length)];
            }

        } else {
            tempObjBeingPlaced = objectBeingPlaced;
        }
        GameObject instanceGO = Instantiate(tempObjBeingPlaced, pos, rot);

        return instanceGO;
    }

    private GameObject InstantiateEntity(Vector3 pos, Quaternion rot) {
        GameObject instanceGO = Instantiate(srcEntityBeingPlaced.gameObject, pos, rot);
        Entity instanceComp = instanceGO.GetComponent<Entity>();
        // The tag comes from objectBeingPlaced's Entity, or is empty when nothing is being placed.
        // It is set before InitEntity runs.
        instanceComp.tagName = (objectBeingPlaced == null) ? string.Empty : objectBeingPlaced.GetComponent<Entity>().tagName;
        instanceComp.InitEntity();

        return instanceGO;
    }

    private GameObject InstantiateItem(Vector3 pos, Quaternion rot) {
        // Create holder object
        GameObject prefabObj = Resources.Load<GameObject>("Entities/DroppedItemHolder");
        GameObject instanceGO = Instantiate(prefabObj, pos, rot);
        DroppedItemHolder itemInstanceObj = instanceGO.GetComponent<DroppedItemHolder>();
        // The holder gets an item reference built from the placed item's assetID and 1f, and is
        // then initialized like any other entity.
        itemInstanceObj.itemRef = new ItemRef(srcItemDataBeingPlaced.assetID, 1f);

        itemInstanceObj.InitEntity();

        return instanceGO;
    }
}

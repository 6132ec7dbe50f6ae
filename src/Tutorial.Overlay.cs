/*
 * Draws the tutorial's per-frame IMGUI overlay and keeps the uGUI tutorial message box in step
 * with it. DrawOverlay hides the tutorial images, then picks one state in priority order: chapter
 * complete, chapter failed, chapterFailedBoom, wrong unit selected, wrong weapon, or else the
 * current page's draw pass. After that it draws the objective text, the "can't do that" notice,
 * the chapter title and the fade quad. SetMessageBoxPositionClamped turns a GUI screen point into
 * the message box's parent space and keeps the box inside that parent.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public partial class Tutorial : AbstractGUIScreen {
	/// <summary>
	/// Makes GUI.Label and other IMGUI calls, so it has to run inside an IMGUI pass; it rebuilds
	/// the whole overlay state on every call.
	/// </summary>
	void DrawOverlay() {
		// Every image is hidden first, so an image shows only if the branch taken in this call
		// turns it back on.
		guiManager.gameGUI.tutorialChapterCompleteImage.gameObject.SetActive(false);
		guiManager.gameGUI.tutorialRotateImage.gameObject.SetActive(false);
		guiManager.gameGUI.tutorialScrollUp.gameObject.SetActive(false);
		guiManager.gameGUI.tutorialScrollDown.gameObject.SetActive(false);
		guiManager.gameGUI.tutorialScrollLeft.gameObject.SetActive(false);
		guiManager.gameGUI.tutorialScrollRight.gameObject.SetActive(false);
		guiManager.gameGUI.tutorialLevelScrollImage.gameObject.SetActive(false);

		// When overlays are off or a dialog is open, the message box is hidden at the bottom, but
		// the chapter title and fade still draw.
		if (drawOverlays && !guiManager.HasDialogOpen()) {
			List<UnitController> selectedUnits = guiManager.GetInputHandler().GetSelectedUnits();

			// The branches exclude each other and the first match wins; if chapterComplete and
			// chapterFailed are both set, only the completion image shows.
			if (chapterComplete) {
				guiManager.gameGUI.tutorialChapterCompleteImage.gameObject.SetActive(true);
				guiManager.gameGUI.tutorialMessageBox.gameObject.SetActive(false);
			} else if (chapterFailed) {
				string failText = Texts.GetText("Tutorial.ChapterFailed");
				// The frame is sized to the measured text plus ScaledSize(130), and the text is
				// inset by ScaledSize(60). Its top edge sits ScaledSize(100) above the screen
				// centre.
				GUIStyle style = GetScaledTextStyle("LabelBrightLeft", 50, TextAnchor.UpperLeft, true, true);
				Vector2 textSize = style.CalcSize(new GUIContent(failText));
				float width = textSize.x + ScaledSize(130);
				float height = textSize.y + ScaledSize(130);
				Rect frameRect = new Rect(Screen.width / 2 - width / 2, Screen.height / 2 - ScaledSize(100), width, height);
				GUI.Label(frameRect, GUIContent.none, workingSkin.GetStyle("TutorialBox"));
				GUI.Label(SubRect(frameRect, ScaledSize(60), ScaledSize(60), textSize.x, textSize.y), failText, style);

				guiManager.gameGUI.tutorialMessageBox.gameObject.SetActive(false);
			} else if (chapterFailedBoom) {
				string failText = Texts.GetText("Tutorial.ChapterFailedBoom");
				GUIStyle style = GetScaledTextStyle("LabelBrightLeft", 50, TextAnchor.UpperLeft, true, true);
				Vector2 textSize = style.CalcSize(new GUIContent(failText));
				float width = textSize.x + ScaledSize(130);
				float height = textSize.y + ScaledSize(130);
				Rect frameRect = new Rect(Screen.width / 2 - width / 2, Screen.height / 2 - ScaledSize(100), width, height);
				GUI.Label(frameRect, GUIContent.none, workingSkin.GetStyle("TutorialBox"));
				GUI.Label(SubRect(frameRect, ScaledSize(60), ScaledSize(60), textSize.x, textSize.y), failText, style);

				guiManager.gameGUI.tutorialMessageBox.gameObject.SetActive(false);
			} else if(forcedUnitSelection != null && (selectedUnits.Count != 1 || selectedUnits[0] != forcedUnitSelection)) {
				// HideObjectiveMarker clears objectiveText, so the text is saved and put back; the
				// final else branch then re-shows the marker from it once the right unit is
				// selected.
				if (objectiveMarker.activeInHierarchy) { //prevent hiding objective arrow
					string objectiveTextOld = objectiveText;
					HideObjectiveMarker(); //prevent multiple objective texts appearing
					objectiveText = objectiveTextOld;
				}

				guiManager.gameGUI.tutorialMessageBox.gameObject.SetActive(false);

				// On this page, open game windows are closed for as long as the wrong unit is
				// selected.
				if (currentpageId == TutorialPageID.gunner_seat_loot_ammo) {
					if (guiManager.gameGUI.HasWindowOpen()) {
						guiManager.gameGUI.CloseAllWindows();
					}
				}

				if (forcedUnitSelection.IsAlive()) {
					//Highlight Unit Icon
					int index = GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).units.IndexOf(forcedUnitSelection);
					Rect unitBoxRect = ScaledSubRect(guiManager.gameGUI.middleRect, 80 + index*194, -49, 194, 62);
					DrawQuad(unitBoxRect, OverlayColor);

					// The arrow is 160 wide, so an x offset of width/2 - 80 centres it over the
					// icon, and it sits ScaledSize(190) above the box.
					Rect invArrowRect = SubRect(unitBoxRect, unitBoxRect.width/2 - ScaledSize(80), -ScaledSize(190), ScaledSize(160), ScaledSize(196));
					// Bob offset is pulseDirection * sin(pulsingCounter*π) * ScaledSize(15); at
					// pulsingCounter 0.5 the arrow moves the full ScaledSize(15).
					invArrowRect.y += pulseDirection * Mathf.Sin(pulsingCounter * Mathf.PI) * ScaledSize(15);
					GUI.Label(invArrowRect, GUIContent.none, workingSkin.GetStyle("TutorialArrowDown"));
					//End Highlight Unit Icon

					Rect frameRect = new Rect(Screen.width / 2 - ScaledSize(700) / 2, Screen.height / 2 - ScaledSize(170) / 2, ScaledSize(700), ScaledSize(170));
					GUI.Label(frameRect, GUIContent.none, workingSkin.GetStyle("TutorialBox"));
					GUI.Label(SubRect(frameRect, ScaledSize(60), ScaledSize(60), ScaledSize(600), ScaledSize(50)),
						Texts.GetText("Tutorial.WrongUnitSelected").Replace("{UNIT}", forcedUnitSelection.GetDisplayName()), GetScaledTextStyle("LabelBrightLeft", 50, TextAnchor.UpperLeft, true, true));
				}
			} else if (forcedUnitSelection != null && forcedWeaponSelection != null &&
					forcedUnitSelection.activeWeaponController.GetWeaponItem().itemData.assetID != forcedWeaponSelection.itemData.assetID) {
				if (objectiveMarker.activeInHierarchy) { //prevent hiding objective arrow
					string objectiveTextOld = objectiveText;
					HideObjectiveMarker(); //prevent multiple objective texts appearing
					objectiveText = objectiveTextOld;
				}

				guiManager.gameGUI.tutorialMessageBox.gameObject.SetActive(false);

				// The item is looked up by asset ID in mainCharacter's inventory, then its slot in
				// the forced unit's inventory. None means the weapon is not in a quickslot.
				Item forcedWeapon = mainCharacter.inventory.FindItemByAssetID(forcedWeaponSelection.itemData.assetID);
				InventorySlot forcedItemSlot = forcedUnitSelection.inventory.GetItemsSlot(forcedWeapon);

				// Weapon not in a quickslot: with the inventory open, the player is led to drag it
				// out; with it closed, to open the inventory.
				if (forcedItemSlot == InventorySlot.None) {
					if (guiManager.gameGUI.showInventory) {
						if (forcedUnitSelection.activeWeaponController.GetWeaponItem().itemData.assetID.Equals(forcedWeaponSelection.itemData.assetID)) { //challenge item is equided weapon item
							overlayRect = ScaledSubRect(guiManager.gameGUI.invRect, 1439, 1316, 238, 81); //highlight equipped weapon
						} else if (guiManager.gameGUI.dragging) {
							// While dragging, the drop area is highlighted and labelled "Drop"
							// instead of the item.
							overlayRect = ScaledSubRect(guiManager.gameGUI.invRect, 127, 203, 340, 200); //highlight drop area
							highlightText = Texts.GetText("UI.Generic.Drop"); //Drop
						} else {
							// HighlightInvItem finds the weapon's rect inside the inventory scroll
							// view from its current vertical scroll position.
							overlayRect = HighlightInvItem(guiManager.gameGUI.invScollRect, guiManager.gameGUI.inventoryScrollView.verticalNormalizedPosition, forcedUnitSelection.inventory, forcedWeaponSelection); //highlight weapons
							highlightText = Texts.GetText("UI.Generic.Drag"); //Drag
						}
					} else {
						// With the inventory closed, the inventory icon in the middle bar is
						// highlighted and the wrong-weapon message is shown.
						overlayRect = ScaledSubRect(guiManager.gameGUI.middleRect, 55, 176, 78, 61); //highlight inventory icon
						Rect frameRect = new Rect(Screen.width / 2 - ScaledSize(750) / 2, Screen.height / 2 - ScaledSize(170) / 2, ScaledSize(750), ScaledSize(170));
						GUI.Label(frameRect, GUIContent.none, workingSkin.GetStyle("TutorialBox"));
						GUI.Label(SubRect(frameRect, ScaledSize(60), ScaledSize(60), ScaledSize(650), ScaledSize(50)),
							Texts.GetText("Tutorial.WrongWeaponEquiped").Replace("{WEAPON}", forcedWeaponSelection.GetDisplayName()), GetScaledTextStyle("LabelBrightLeft", 50, TextAnchor.UpperLeft, true, true));
					}
				} else if (forcedItemSlot == InventorySlot.Hand1 && forcedUnitSelection.activeHand != InventorySlot.Hand1 && forcedUnitSelection.activeHand != InventorySlot.Special) {
					overlayRect = ScaledSubRect(guiManager.gameGUI.middleRect, 392, 50, 317, 184); //highlight quickslot 1
					highlightText = Texts.GetText("UI.Generic.LClick");
					Rect frameRect = new Rect(Screen.width / 2 - ScaledSize(700) / 2, Screen.height / 2 - ScaledSize(170) / 2, ScaledSize(700), ScaledSize(170));
					GUI.Label(frameRect, GUIContent.none, workingSkin.GetStyle("TutorialBox"));
					GUI.Label(SubRect(frameRect, ScaledSize(60), ScaledSize(60), ScaledSize(600), ScaledSize(50)),
						Texts.GetText("Tutorial.WrongWeaponSelected").Replace("{WEAPON}", forcedWeaponSelection.GetDisplayName()), GetScaledTextStyle("LabelBrightLeft", 50, TextAnchor.UpperLeft, true, true));
				} else if (forcedItemSlot == InventorySlot.Hand2 && forcedUnitSelection.activeHand != InventorySlot.Hand2 && forcedUnitSelection.activeHand != InventorySlot.Special) {
					overlayRect = ScaledSubRect(guiManager.gameGUI.middleRect, 746, 50, 317, 184); //highlight quickslot 2
					highlightText = Texts.GetText("UI.Generic.LClick");
					Rect frameRect = new Rect(Screen.width / 2 - ScaledSize(700) / 2, Screen.height / 2 - ScaledSize(170) / 2, ScaledSize(700), ScaledSize(170));
					GUI.Label(frameRect, GUIContent.none, workingSkin.GetStyle("TutorialBox"));
					GUI.Label(SubRect(frameRect, ScaledSize(60), ScaledSize(60), ScaledSize(600), ScaledSize(50)),
						Texts.GetText("Tutorial.WrongWeaponSelected").Replace("{WEAPON}", forcedWeaponSelection.GetDisplayName()), GetScaledTextStyle("LabelBrightLeft", 50, TextAnchor.UpperLeft, true, true));
				}

				//render and animate highlight
				DrawQuad(overlayRect, OverlayColor);
				// overlayRect and highlightText are fields, so if no branch above set them in this
				// call they keep their last values; only non-empty text is drawn.
				if (highlightText.Length > 0) {
					DrawTextWithOutline(overlayRect, highlightText, GetScaledTextStyle("LabelBrightCenter", kLargeFont, TextAnchor.MiddleCenter, false, false), Color.black, 1);
				}
				Rect invArrowRect2 = SubRect(overlayRect, overlayRect.width / 2 - ScaledSize(80), -ScaledSize(190), ScaledSize(160), ScaledSize(196));
				// When pulseDirection > 0 the bob is capped at a third of the highlight height,
				// otherwise ScaledSize(30). A 60-high highlight with ScaledSize(30)=30 bobs by
				// min(20,30)=20.
				invArrowRect2.y += pulseDirection * Mathf.Sin(pulsingCounter * Mathf.PI) * (pulseDirection > 0 ? Mathf.Min(overlayRect.height / 3, ScaledSize(30)) : ScaledSize(30));
				GUI.Label(invArrowRect2, GUIContent.none, workingSkin.GetStyle("TutorialArrowDown"));
			} else {
				//restore arrow prefab if needed
				if (!objectiveMarker.activeInHierarchy && objectiveText != null) {
					// Re-shows a marker that the wrong-selection branches hid, at its last
					// position and scale and with the text saved there.
					SetObjectiveMarker(objectiveMarker.transform.position, objectiveMarkerScale.x, objectiveText, null);
				}

				// Reset on every call and read again after the page's draw pass, so an upward
				// arrow comes only from this pass or the screen-top rule below.
				arrowUP = false;
				ProcessCurrentPage(TutorialPass.Draw);
				// An empty overlayRect after the page pass switches to the centred message-box
				// layout in the else branch.
				if (overlayRect != emptyRect) {
					DrawQuad(overlayRect, OverlayColor);
					if (highlightText.Length > 0) {
						DrawTextWithOutline(overlayRect, highlightText, GetScaledTextStyle("LabelBrightCenter", kLargeFont, TextAnchor.MiddleCenter, false, false), Color.black, 1);
					}
					Rect pulseArrowRect = SubRect(overlayRect, overlayRect.width / 2 - ScaledSize(80), -ScaledSize(190), ScaledSize(160), ScaledSize(196));
					// A highlight whose top is less than 200 unscaled pixels from the screen top
					// gets its arrow below it, pointing up, offset by the highlight's own height.
					if (overlayRect.y < 200 || arrowUP) {
						arrowUP = true;
						pulseArrowRect = SubRect(overlayRect, overlayRect.width / 2 - ScaledSize(80), overlayRect.height, ScaledSize(160), ScaledSize(196));
					}

					// The box is shown only if drawBox is set and there is either non-empty
					// boxText or a localized "Tutorial.<page>.Explanation" text; boxText wins when
					// both exist.
					if (drawBox && (boxText != null && boxText.Length > 0 || Texts.HasText("Tutorial." + currentpageId + ".Explanation"))) {
						// Hidden while the inventory is open or in use mode, so it doesn't cover
						// what is being highlighted there.
						if (!guiManager.gameGUI.showInventory && !guiManager.GetInputHandler().IsInUseMode()) {
							string explanation = boxText != null && boxText.Length > 0 ? boxText : Texts.GetText("Tutorial." + currentpageId + ".Explanation");
							string note = Texts.HasText("Tutorial." + currentpageId + ".Note") ? Texts.GetText("Tutorial." + currentpageId + ".Note") : string.Empty;
							if (!guiManager.gameGUI.tutorialMessageBox.gameObject.activeInHierarchy) {
								guiManager.gameGUI.tutorialMessageBox.gameObject.SetActive(true);
							}
							// Texts and layout are refreshed only when the explanation changes, so
							// a note that changes while the explanation stays the same is not
							// picked up.
							if (guiManager.gameGUI.tutorialMessageBoxText1.text != explanation) {
								guiManager.gameGUI.tutorialMessageBoxText1.text = explanation;
								guiManager.gameGUI.tutorialMessageBoxText2.text = note;
								guiManager.gameGUI.tutorialMessageBoxText2.gameObject.SetActive(note.Length > 0);
								guiManager.gameGUI.tutorialMessageBoxImageGotIt.gameObject.SetActive(false);
								guiManager.gameGUI.tutorialMessageBoxImageArrow.gameObject.SetActive(false);
								guiManager.gameGUI.tutorialMessageBoxButtonRow.gameObject.SetActive(false);
								if (currentChapterId == TutorialPageID.megaboom) {
									guiManager.gameGUI.tutorialMessageBoxImageArrow.gameObject.SetActive(true);
								}
								// The immediate rebuild gives the box its new size before
								// SetMessageBoxPositionClamped reads rt.rect for clamping.
								LayoutRebuilder.ForceRebuildLayoutImmediate(guiManager.gameGUI.tutorialMessageBox);
							}

							// Arrow up: yPivot 1 puts the box's top edge at the arrow's bottom.
							// Arrow down: yPivot 0 puts its bottom edge at the arrow's top.
							if (arrowUP) {
								Vector2 targetPos = new Vector2(pulseArrowRect.x + pulseArrowRect.width / 2, pulseArrowRect.y + pulseArrowRect.height);
								SetMessageBoxPositionClamped(targetPos, 1);
							} else {
								Vector2 targetPos = new Vector2(pulseArrowRect.x + pulseArrowRect.width / 2, pulseArrowRect.y);
								SetMessageBoxPositionClamped(targetPos, 0);
							}
						} else if (guiManager.gameGUI.tutorialMessageBox.gameObject.activeInHierarchy) {
							guiManager.gameGUI.tutorialMessageBox.gameObject.SetActive(false); //if item inventory is open (highlightning) and the explanation text is set through selecting an item in inventory
						}
					} else if (guiManager.gameGUI.tutorialMessageBox.gameObject.activeInHierarchy) {
						guiManager.gameGUI.tutorialMessageBox.gameObject.SetActive(false);
					}

					// The bob is applied after the box is placed, so the box follows the arrow's
					// rest position and does not jitter.
					pulseArrowRect.y += pulseDirection * Mathf.Sin(pulsingCounter * Mathf.PI) * (pulseDirection > 0 ? Mathf.Min(overlayRect.height / 3, ScaledSize(30)) : ScaledSize(30));
					if (arrowUP) {
						GUI.Label(pulseArrowRect, GUIContent.none, workingSkin.GetStyle("TutorialArrowUp"));
					} else {
						GUI.Label(pulseArrowRect, GUIContent.none, workingSkin.GetStyle("TutorialArrowDown"));
					}
				} else {
					if (drawBox && (boxText != null && boxText.Length > 0 || Texts.HasText("Tutorial." + currentpageId + ".Explanation"))) {
						if (!guiManager.gameGUI.showInventory && !guiManager.gameGUI.showSkillItemPicker && !guiManager.GetInputHandler().IsInUseMode()) {
							string explanation = boxText != null && boxText.Length > 0 ? boxText : Texts.GetText("Tutorial." + currentpageId + ".Explanation");
							string note = Texts.HasText("Tutorial." + currentpageId + ".Note") ? Texts.GetText("Tutorial." + currentpageId + ".Note") : string.Empty;
							if (!guiManager.gameGUI.tutorialMessageBox.gameObject.activeInHierarchy) {
								guiManager.gameGUI.tutorialMessageBox.gameObject.SetActive(true);
							}
							if (guiManager.gameGUI.tutorialMessageBoxText1.text != explanation) {
								guiManager.gameGUI.tutorialMessageBoxText1.text = explanation;
								guiManager.gameGUI.tutorialMessageBoxText2.text = note;
								guiManager.gameGUI.tutorialMessageBoxText2.gameObject.SetActive(note.Length > 0);
								// A ClickNext attribute on the page's enum value shows the "got
								// it" button row; without it the arrow image is shown instead.
								ClickNext nextAttribute = Utilities.GetEnumAttribute<TutorialPageID, ClickNext>(currentpageId);
								bool showGotItButton = (nextAttribute != null);

								guiManager.gameGUI.tutorialMessageBoxButtonRow.gameObject.SetActive(showGotItButton);
								guiManager.gameGUI.tutorialMessageBoxImageGotIt.gameObject.SetActive(showGotItButton);
								guiManager.gameGUI.tutorialMessageBoxImageArrow.gameObject.SetActive(!showGotItButton);

								LayoutRebuilder.ForceRebuildLayoutImmediate(guiManager.gameGUI.tutorialMessageBox);
							}

							// scroll the text down to give more room for the avatar
							// this assumes there's only two lines of text
							if (guiManager.gameGUI.tutorialMessageBox.rect.height > 200) {
								SetMessageBoxPositionClamped(new Vector2(Screen.width / 2, Screen.height * 0.83f), 0.0f);
							}
							else {
								SetMessageBoxPositionClamped(new Vector2(Screen.width / 2, Screen.height * 0.6f), 1.0f);
							}
						} else if (guiManager.gameGUI.tutorialMessageBox.gameObject.activeInHierarchy) {
							guiManager.gameGUI.tutorialMessageBox.gameObject.SetActive(false); //if item inventory is open (highlightning) and the explanation text is set through selecting an item in inventory
						}
					} else if (guiManager.gameGUI.tutorialMessageBox.gameObject.activeInHierarchy) {
						guiManager.gameGUI.tutorialMessageBox.gameObject.SetActive(false);
					}
				}
			}

			//Objective Text
			if (objectiveMarker.activeInHierarchy && !guiManager.gameGUI.HasWindowOpen() && !guiManager.HasDialogOpen()) {
				// WorldToScreenPoint measures y from the bottom while GUI measures from the top,
				// hence Screen.height - y. The 600-wide label is centred on the marker and starts
				// 120 above it.
				Vector3 targetPosition = Camera.main.WorldToScreenPoint(objectiveMarker.transform.position);
				DrawTextWithOutline(new Rect(targetPosition.x - ScaledSize(300), Screen.height - targetPosition.y - ScaledSize(120), ScaledSize(600), ScaledSize(200)), objectiveText,
					GetScaledTextStyle("LabelSelectedCenter", kLargeFont, TextAnchor.MiddleCenter, false, false), Color.black, 2);
			}

			// The notice draws while cantDoThatCounter is positive, except during the complete,
			// failed or fading states.
			if (cantDoThatCounter > 0 && !chapterComplete && !chapterFailed && !chapterFailedBoom && !chapterFading) {
				string cantDoThatText = Texts.GetText("Tutorial.CantDoThat");
				GUIStyle style = GetScaledTextStyle("LabelBrightLeft", 50, TextAnchor.UpperLeft, true, true);
				Vector2 textSize = style.CalcSize(new GUIContent(cantDoThatText));
				float width = textSize.x + ScaledSize(130);
				float height = textSize.y + ScaledSize(130);
				Rect frameRect = new Rect(Screen.width / 2 - width / 2, Screen.height / 2 - ScaledSize(100), width, height);
				GUI.Label(frameRect, GUIContent.none, workingSkin.GetStyle("TutorialBox"));
				GUI.Label(SubRect(frameRect, ScaledSize(60), ScaledSize(60), textSize.x, textSize.y), cantDoThatText, style);
			}
		} else if (guiManager.gameGUI.tutorialMessageBox.gameObject.activeInHierarchy) {
			guiManager.gameGUI.tutorialMessageBox.gameObject.SetActive(false);
		}

		//Chapter Title
		if (drawTitle) {
			// Unlike the other rects, the title rect uses unscaled pixels, 600x200 around the
			// screen centre.
			DrawTextWithOutline(new Rect(Screen.width/2-300, Screen.height/2-100, 600, 200), Texts.GetText("Tutorial." + currentChapterId + ".Title"), GetScaledTextStyle("LabelSelectedCenter", 80, TextAnchor.MiddleCenter), Color.black, 2);
		}

		// Alpha is sin(fadeCounter*π): 0 at 0, fully black at 0.5 and back to 0 at 1. Nothing is
		// drawn once fadeCounter passes 1.
		if (chapterFading && fadeCounter <= 1) {
			Color c = Color.black;
			c.a = Mathf.Sin(fadeCounter * Mathf.PI);
			DrawQuad(new Rect(0, 0, Screen.width, Screen.height), c);
		}
	}

	/// <summary>
	/// targetPos is in GUI screen pixels with y measured down. yPivot 0 places the box's bottom
	/// edge at the target and 1 its top edge; x is always centred.
	/// </summary>
	public void SetMessageBoxPositionClamped(Vector2 targetPos, float yPivot) {
		RectTransform rt = guiManager.gameGUI.tutorialMessageBox;
		rt.pivot = new Vector2(0.5f, yPivot);

		Rect parentWindow = ((RectTransform)rt.parent).rect;
		// Treats anchoredPosition as measured from the parent's bottom-left corner, scaling by
		// parent size and flipping y. On a 1920x1080 screen and parent, (960, 810) becomes (960,
		// 270).
		rt.anchoredPosition = new Vector2(targetPos.x / Screen.width * parentWindow.width, (1 - targetPos.y / Screen.height) * parentWindow.height);

		// rect clamping
		Vector3 pos = rt.anchoredPosition;
		Rect thisRect = new Rect(pos.x, pos.y, rt.rect.width, rt.rect.height);

		// With a pivot x of 0.5, half the width lies on each side. A 400-wide box at x=100 is
		// moved to x=200 so its left edge is at 0.
		if (thisRect.x - thisRect.width / 2 < 0) {
			thisRect.x = thisRect.width / 2;
		}
		if (thisRect.x + thisRect.width / 2 > parentWindow.width) {
			thisRect.x = parentWindow.width - thisRect.width / 2;
		}
		// The part below the pivot is height*yPivot and the part above is height*(1-yPivot). With
		// yPivot 1, height 300 and y 200, y becomes 300 so the bottom edge sits at 0.
		if (thisRect.y - thisRect.height * yPivot < 0) {
			thisRect.y = thisRect.height * yPivot;
		}
		if (thisRect.y + thisRect.height * (1 - yPivot) > parentWindow.height) {
			thisRect.y = parentWindow.height - thisRect.height * (1 - yPivot);
		}
		// For a box wider or taller than its parent, the second clamp runs last and wins, pinning
		// the right or top edge.
		rt.anchoredPosition = new Vector3(thisRect.x, thisRect.y, 0);
	}
}

/*
 * Runs every step of the tutorial from one method. ProcessCurrentPage switches on currentpageId
 * and, inside that page's case, acts only on the TutorialPass it was given. So one case holds the
 * page's entity and character setup (Init), its per-showing setup (Start), its per-frame
 * completion and failure checks (Update) and its hints (Draw). Pages share state through fields of
 * the partial class: mainCharacter, the camera progress flags, counters such as plantMineCounter
 * and forceFireCounter, and the hint outputs overlayRect, highlightText, boxText, drawBox, arrowUP
 * and drawOverlays. A page moves on by calling SetNextPage, ends a chapter by starting the
 * ChapterCompleted or ChapterFailed coroutine, or is rewound by assigning currentpageId directly.
 * Most transitions are rate-limited through Utilities.EveryUnscaledXSeconds under the shared key
 * "TutorialNextPageCondition", and several pages also write global state such as Time.timeScale,
 * InputHandler.ignoreInput and the GameMechanics force flags.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public partial class Tutorial : AbstractGUIScreen
{
	/// <summary>
	/// Handles one pass for the current page. It also calls itself with TutorialPass.Start when an
	/// Update check rewinds currentpageId to switch_mode_loot, so that page's Start work is redone
	/// in the same frame.
	/// </summary>
	private void ProcessCurrentPage(TutorialPass currentPass)
	{
		//generic
		if(currentPass == TutorialPass.Draw && mainCharacter!=null)
			mainCharacter.UpdateActionMask();

		// Each case body is wrapped in braces so pages can reuse local names such as target, pos
		// and door. The pass tests inside a case are separate ifs, but only one can match because
		// currentPass holds a single value.
		switch(currentpageId)
		{
		case TutorialPageID.Chapter_controls:
		{
			// Precondition: an entity tagged "camera" must exist, because the result of
			// GetEntityByTagName is dereferenced without a null check.
			if(currentPass == TutorialPass.Init)
			{
				IsoCameraMovement.GetInstance().SetPosition(GetEntityByTagName("camera").transform.position);
			}
			if(currentPass == TutorialPass.Start)
			{
				// Sets the static InputHandler.ignoreInput flag. It stays set until a later page
				// clears it, as enter_car_all and forcefire_kill do in their Start passes.
				InputHandler.ignoreInput = true;
			}
			if(currentPass == TutorialPass.Draw)
			{
				// The highlight rectangle is rebuilt on every Draw from ScaledSize values, so it
				// follows the current screen scale instead of being fixed when the page starts.
				overlayRect = new Rect(ScaledSize(360),ScaledSize(90),ScaledSize(350),ScaledSize(50));
			}
		}
		break;
		case TutorialPageID.Camera_controls:
		{
			// Enables the "camera" entity and makes it the main character. The as cast leaves
			// mainCharacter null if that entity is not a UnitController.
			if(currentPass == TutorialPass.Init)
			{
				EnableListedEntities(new string[]{"camera"});
				IsoCameraMovement.GetInstance().SetPosition(GetEntityByTagName("camera").transform.position);

				mainCharacter = GetEntityByTagName("camera") as UnitController;
				// Takes the live camera position, rotation and zoom as baselines and clears the
				// four progress flags. Update measures every zoom and turn against these baselines
				// and moves them after each counted step.
				camLastPos = IsoCameraMovement.GetInstance().transform.position;
				camLastRot = IsoCameraMovement.GetInstance().transform.rotation;
				camLastZoom = IsoCameraMovement.GetInstance().currentZoomLevel;
				zoomedIn = false;
				zoomedOut = false;
				rotatedLeft = false;
				rotatedRight = false;
			}
			if(currentPass == TutorialPass.Start)
			{
				InputHandler.ignoreInput = true;
			}
			if(currentPass == TutorialPass.Update)
			{
				// A zoom step counts only when the level moves more than 5 from the baseline, and
				// the baseline then moves to the new level. Example: from a baseline of 30,
				// dropping to 24 sets zoomedIn and makes 24 the baseline, so zoomedOut then needs
				// a level above 29.
				if(zoomedIn == false && IsoCameraMovement.GetInstance().currentZoomLevel < (camLastZoom-5))
				{
					camLastZoom = IsoCameraMovement.GetInstance().currentZoomLevel;
					zoomedIn = true;
				}
				if(zoomedOut == false && IsoCameraMovement.GetInstance().currentZoomLevel > (camLastZoom+5))
				{
					camLastZoom = IsoCameraMovement.GetInstance().currentZoomLevel;
					zoomedOut = true;
				}
				// This runs before the direction tests. Any yaw difference over 20 degrees simply
				// re-takes the baseline, which absorbs the wrap at 0/360: turning from 358 to 2
				// degrees gives |2 - 358| = 356, which would otherwise read as a huge turn.
				if(Mathf.Abs(IsoCameraMovement.GetInstance().transform.rotation.eulerAngles.y-camLastRot.eulerAngles.y)>20)
				{
					camLastRot = IsoCameraMovement.GetInstance().transform.rotation;//prevent O rotated camera or near zoom cast camera
				}
				if(rotatedLeft == false)
				{
					// The meaning of left and right swaps with invertCameraRotation. With
					// inversion off, yaw falling more than 10 degrees below the baseline counts as
					// left; for example, a baseline of 135 and a yaw of 124 sets rotatedLeft. The
					// baseline then moves, so the opposite turn is measured from the new heading.
					if((SettingsHolder.currentSettings.invertCameraRotation)?IsoCameraMovement.GetInstance().transform.rotation.eulerAngles.y>camLastRot.eulerAngles.y+10:IsoCameraMovement.GetInstance().transform.rotation.eulerAngles.y<camLastRot.eulerAngles.y-10)
					{
						camLastRot = IsoCameraMovement.GetInstance().transform.rotation;
						rotatedLeft = true;
					}
				}
				if(rotatedRight == false)
				{
					// This mirrors the left test. With inversion off, yaw more than 10 degrees
					// above the baseline counts as right, and with inversion on a drop of more
					// than 10 does. Because of the 20-degree reset above, a counted turn must land
					// between 10 and 20 degrees from the baseline in one step.
					if((SettingsHolder.currentSettings.invertCameraRotation)?IsoCameraMovement.GetInstance().transform.rotation.eulerAngles.y<camLastRot.eulerAngles.y-10:IsoCameraMovement.GetInstance().transform.rotation.eulerAngles.y>camLastRot.eulerAngles.y+10)
					{
						camLastRot = IsoCameraMovement.GetInstance().transform.rotation;
						rotatedRight = true;
					}
				}
				// Once set, the four flags are never cleared on this page, so the player may do
				// the steps in any order. The page advances at the next firing of the one-second
				// gate after all four are done.
				if(zoomedIn == true && zoomedOut == true && rotatedLeft == true && rotatedRight == true)
				{
					if(Utilities.EveryUnscaledXSeconds("TutorialNextPageCondition", 1))
						SetNextPage();
				}
			}
			if(currentPass == TutorialPass.Draw)
			{
				// Shows the guide image and swaps each arrow to the completed sprite once its flag
				// is set. The up arrow tracks zoomedIn, down tracks zoomedOut, and left and right
				// track the two rotations.
				guiManager.gameGUI.tutorialRotateImage.gameObject.SetActive(true);
				guiManager.gameGUI.tutorialRotateUpArrow.sprite = (zoomedIn)? guiManager.gameGUI.tutorialRotatetArrowCompleted : guiManager.gameGUI.tutorialRotatetArrowNormal;
				guiManager.gameGUI.tutorialRotateDownArrow.sprite = (zoomedOut)? guiManager.gameGUI.tutorialRotatetArrowCompleted : guiManager.gameGUI.tutorialRotatetArrowNormal;
				guiManager.gameGUI.tutorialRotateLeftArrow.sprite = (rotatedLeft)? guiManager.gameGUI.tutorialRotatetArrowCompleted : guiManager.gameGUI.tutorialRotatetArrowNormal;
				guiManager.gameGUI.tutorialRotateRightArrow.sprite = (rotatedRight)? guiManager.gameGUI.tutorialRotatetArrowCompleted : guiManager.gameGUI.tutorialRotatetArrowNormal;
			}
		}//end section
		break;

		case TutorialPageID.Camera_controls_2:
		{
			if(currentPass == TutorialPass.Init)
			{
				// Only the pan flags are reset here. camLastPos and camLastRot carry over from
				// Camera_controls, and the first Update re-takes both if the camera's rotation no
				// longer equals camLastRot.
				pannedLeft = false;
				pannedRight = false;
				pannedUp = false;
				pannedDown = false;
			}
			if(currentPass == TutorialPass.Update)
			{
				// Panning is measured in the camera's own axes, so any change of rotation makes
				// the stored position's local offsets meaningless. Both baselines are therefore
				// re-taken whenever the rotation differs from camLastRot.
				if(camLastRot != IsoCameraMovement.GetInstance().transform.rotation)
				{
					camLastPos = IsoCameraMovement.GetInstance().transform.position;
					camLastRot = IsoCameraMovement.GetInstance().transform.rotation;//changed used to have prevent the is screen stuck on LastPos when the cam slowly rotated from an offcenter cast
					//(Note that you will no hate not be able to proceed the chapter then while slowly rotation without moving the cam, you can simply turn up the rotation speed for the ease of use)
				}
				if(pannedLeft == false)
				{
					// InverseTransformPoint expresses the old camera position in the camera's
					// current local axes. If the camera moved 1.5 units along its own -x, the old
					// point sits at local x = +1.5, which counts as pannedLeft when
					// invertCameraPan is off. Each counted pan re-takes camLastPos, so the next
					// direction is measured from the new spot.
					if((SettingsHolder.currentSettings.invertCameraPan)?IsoCameraMovement.GetInstance().transform.InverseTransformPoint(camLastPos).x<-1:IsoCameraMovement.GetInstance().transform.InverseTransformPoint(camLastPos).x>1)
					{
						pannedLeft = true;
						camLastPos = IsoCameraMovement.GetInstance().transform.position;
					}
				}
				if(pannedRight == false)
				{
					// This is the mirror of the left test. With inversion off, the old position
					// more than 1 unit along local -x means the camera moved along its own +x,
					// which counts as pannedRight.
					if((SettingsHolder.currentSettings.invertCameraPan)?IsoCameraMovement.GetInstance().transform.InverseTransformPoint(camLastPos).x>1:IsoCameraMovement.GetInstance().transform.InverseTransformPoint(camLastPos).x<-1)
					{
						pannedRight = true;
						camLastPos = IsoCameraMovement.GetInstance().transform.position;
					}
				}
				if(pannedUp == false)
				{
					// Up and down use the local z axis the same way. With inversion off, an old
					// position more than 1 unit behind (z < -1) means the camera moved forward and
					// counts as up.
					if((SettingsHolder.currentSettings.invertCameraPan)?IsoCameraMovement.GetInstance().transform.InverseTransformPoint(camLastPos).z>1:IsoCameraMovement.GetInstance().transform.InverseTransformPoint(camLastPos).z<-1)
					{
						pannedUp = true;
						camLastPos = IsoCameraMovement.GetInstance().transform.position;
					}
				}
				if(pannedDown == false)
				{
					// With inversion off, an old position more than 1 unit ahead on local z counts
					// as down. With invertCameraPan on, the two z tests trade places.
					if((SettingsHolder.currentSettings.invertCameraPan)?IsoCameraMovement.GetInstance().transform.InverseTransformPoint(camLastPos).z<-1:IsoCameraMovement.GetInstance().transform.InverseTransformPoint(camLastPos).z>1)
					{
						pannedDown = true;
						camLastPos = IsoCameraMovement.GetInstance().transform.position;
					}
				}
				// Finishing all four pans goes through the ChapterCompleted coroutine rather than
				// SetNextPage. The gate limits the attempts to one per second while the condition
				// holds.
				if(pannedLeft == true && pannedRight == true && pannedUp == true && pannedDown == true)
				{
					if(Utilities.EveryUnscaledXSeconds("TutorialNextPageCondition", 1))
						StartCoroutine("ChapterCompleted");
				}
			}//end section
			if(currentPass == TutorialPass.Draw)
			{
				// Each pan arrow is hidden once its direction is done. The rotate page instead
				// keeps its arrows visible and only changes their sprites.
				guiManager.gameGUI.tutorialScrollUp.gameObject.SetActive(!pannedUp);
				guiManager.gameGUI.tutorialScrollDown.gameObject.SetActive(!pannedDown);
				guiManager.gameGUI.tutorialScrollLeft.gameObject.SetActive(!pannedLeft);
				guiManager.gameGUI.tutorialScrollRight.gameObject.SetActive(!pannedRight);
			}
		}//end section
		break;
		case TutorialPageID.Camera_controls_3:
		{
			if(currentPass == TutorialPass.Init)
			{
				EnableListedEntities(new string[]{"camera"});
				// Enables the "camera" entity again and re-centres on it, so this page does not
				// depend on the camera state left by the pan page.
				IsoCameraMovement.GetInstance().SetPosition(GetEntityByTagName("camera").transform.position);
				
				mainCharacter = GetEntityByTagName("camera") as UnitController;
			}
			if(currentPass == TutorialPass.Start)
			{
				// Turns input off and starts the MessWithCamera coroutine with "CameraMessPos". It
				// then clears cam_reset_triggered, which Update sets on the first Reset_Camera
				// press.
				InputHandler.ignoreInput = true;
				StartCoroutine(MessWithCamera("CameraMessPos"));
				cam_reset_triggered = false;
			}
			if(currentPass == TutorialPass.Update)
			{
				// The press is read straight from guiManager's input handler even though
				// ignoreInput is set. The page itself then places the camera on the "camera"
				// entity with yaw 135 and the default zoom.
				if(guiManager.GetInputHandler().GetButtonDown(Controls.Reset_Camera))
				{//emulate reset camera
					cam_reset_triggered = true;
					var target = GetEntityByTagName("camera");
					IsoCameraMovement.GetInstance().PositionCamera(target.transform.position,Quaternion.Euler(new Vector3(0,135,0)),IsoCameraMovement.GetInstance().defaultZoom,true);
				}

				// The flag latches, so after a single press the page advances at the next firing
				// of the one-second gate, even if the camera is moved again in between.
				if(cam_reset_triggered == true)	//wait until the camera has reset
				{
					if(Utilities.EveryUnscaledXSeconds("TutorialNextPageCondition",1))
						SetNextPage();
				}
			}
		}//end section
		break;

		case TutorialPageID.Line_of_sight_move:
		{
			if(currentPass == TutorialPass.Init)
			{
				// Line_of_sight_see and Attack_Mutant_aggro have no Init of their own. They use
				// the mainCharacter, the mutant and "door 0" set up here.
				EnableListedEntities(new string[]{"attack_w_guns", "mutant", "door 0"});
				IsoCameraMovement.GetInstance().SetPosition(GetEntityByTagName("attack_w_guns").transform.position);
				
				mainCharacter = GetEntityByTagName("attack_w_guns") as UnitController;
				blockInventory = true;
			}
			if(currentPass == TutorialPass.Start)
			{
				// The objective is the first entity tagged "MoveTarget1". Start places the marker
				// there and pans the camera to it, while Update looks the entity up again every
				// frame rather than caching its position.
				Vector3 targetPos = ScriptEngine.GetInstance().FindFirstEntityWithTagName("MoveTarget1").transform.position;
				SetObjectiveMarker(targetPos);
				IsoCameraMovement.GetInstance().SetPosition(targetPos,true);
			}
			if(currentPass == TutorialPass.Update)
			{
				Vector3 targetPos = ScriptEngine.GetInstance().FindFirstEntityWithTagName("MoveTarget1").transform.position;

				// The 1-unit distance test comes first, so because of && short-circuiting the
				// 0.5-second gate is only polled while the player stands within range.
				if(Vector3.Distance(targetPos, mainCharacter.transform.position)<1 && Utilities.EveryUnscaledXSeconds("TutorialNextPageCondition", 0.5f))
				{//cant immediately go to the next pagr, instead check it after awhile
					SetNextPage();
				}
			}
		}
		break;
		case TutorialPageID.Line_of_sight_see:
		{
			if(currentPass == TutorialPass.Start)
			{
				// Moves the marker and camera to "MoveTarget1b" and opens "door 0", which
				// Line_of_sight_move's Init enabled.
				Vector3 id = ScriptEngine.GetInstance().FindFirstEntityWithTagName("MoveTarget1b").transform.position;
				SetObjectiveMarker(id);
				IsoCameraMovement.GetInstance().SetPosition(id,true);

				OpenObjectiveDoor("door 0");
			}
			if(currentPass == TutorialPass.Update)
			{
				Vector3 id = ScriptEngine.GetInstance().FindFirstEntityWithTagName("MoveTarget1b").transform.position;

				// The success radius here is 3.5 units instead of 1, so getting near MoveTarget1b
				// is enough. The gate is again polled only while in range.
				if(Vector3.Distance(id, mainCharacter.transform.position)<3.5f && Utilities.EveryUnscaledXSeconds("TutorialNextPageCondition", 0.5f))
				{//cant immediately go to the next pagr, instead check it after awhile
					SetNextPage();
				}
			}
		}
		break;
		case TutorialPageID.Attack_Mutant_aggro:
		{
			if(currentPass == TutorialPass.Start)
			{
				HideObjectiveMarker();
			}
			if(currentPass == TutorialPass.Update)
			{
				// Completion and failure are tested separately each frame. The chapter completes,
				// behind a one-second gate, once every entity tagged "mutant" is dead.
				if(AreAllTaggedEntitiesDead("mutant") && Utilities.EveryUnscaledXSeconds("TutorialNextPageCondition", 1))
				{//cant immediately go to the next pagr, instead check it after awhile
					StartCoroutine("ChapterCompleted");
				}

				// Failure has no gate and fires on death, knock-out or both arms broken. The later
				// combat pages are stricter and fail on either arm, on both legs, or on
				// weaponDropped.
				if(mainCharacter.IsAlive()==false ||
				   mainCharacter.charInfo.status.knockedOut ||
				   (mainCharacter.charInfo.status.leftArmBroken && mainCharacter.charInfo.status.rightArmBroken))
				{
					StartCoroutine("ChapterFailed");
				}
			}
		}
		break;
		case TutorialPageID.Attack_Melee_Info:
		{
			if(currentPass == TutorialPass.Init)
			{
				// Sets up the melee chapter: enables the melee unit, its target "melee_suxsniper"
				// and both doors, and blocks the inventory. The SetAimTarget(128) call is repeated
				// on Attack_Stealth_Info.
				EnableListedEntities(new string[]{"melee", "melee_suxsniper", "door 0", "door 0b"});
				IsoCameraMovement.GetInstance().SetPosition(GetEntityByTagName("melee").transform.position);
				mainCharacter = GetEntityByTagName("melee") as UnitController;
				blockInventory = true;
				mainCharacter.activeWeaponController.SetAimTarget(128);
			}
		}
		break;
		
		case TutorialPageID.Attack_Melee_move:
		{
			if(currentPass == TutorialPass.Start)
			{
				// The marker is placed one world unit along +z (Vector3.forward) from the target
				// rather than on it. Start also opens "door 0b" toward it.
				SetObjectiveMarker(GetEntityByTagName("melee_suxsniper").transform.position+Vector3.forward);
				OpenObjectiveDoor("door 0b");
			}
			if(currentPass == TutorialPass.Update)
			{
				// GameMechanics.overKillMode is a static flag rewritten every Update, true only
				// while the player attacks or has an attack pending. It keeps the last value
				// written here until other code changes it.
				GameMechanics.overKillMode = (mainCharacter.IsAttacking() || mainCharacter.IsAttackPending())?true:false;
				if(AreAllTaggedEntitiesDead("melee_suxsniper") && Utilities.EveryUnscaledXSeconds("TutorialNextPageCondition", 1))
				{//cant immediately go to the next pagr, instead check it after awhile
					StartCoroutine("ChapterCompleted");
				}	
				
				// Any broken arm, both legs broken, or weaponDropped fails the chapter. This
				// method only reads weaponDropped.
				if(mainCharacter.IsAlive()==false ||
				   mainCharacter.charInfo.status.knockedOut ||
				   mainCharacter.charInfo.status.leftArmBroken ||
				   mainCharacter.charInfo.status.rightArmBroken ||
				   (mainCharacter.charInfo.status.leftLegBroken &&
				 mainCharacter.charInfo.status.rightLegBroken) ||
				   weaponDropped)
				{
					StartCoroutine("ChapterFailed");
				}
			}
		}
		break;
		case TutorialPageID.Attack_Stealth_Info:
		{
			if(currentPass == TutorialPass.Init)
			{
				// The camera is placed on the "melee" entity while the main character becomes
				// "sneak". Both the target and the aim call mirror Attack_Melee_Info.
				EnableListedEntities(new string[]{"sneak", "sneak_good_sniper", "door 0", "door 0b"});
				IsoCameraMovement.GetInstance().SetPosition(GetEntityByTagName("melee").transform.position);
				mainCharacter = GetEntityByTagName("sneak") as UnitController;
				blockInventory = true;
				mainCharacter.activeWeaponController.SetAimTarget(128);
			}
			if(currentPass == TutorialPass.Update)
			{
				// Entering sneak mode advances at once, with no timer gate.
				if(mainCharacter.IsSneaking())
				{
					SetNextPage();
				}
			}
			if(currentPass == TutorialPass.Draw)
			{
				// The same overlay rectangle of middleRect is used by Attack_Stealth_move's Draw
				// while the player is not sneaking.
				overlayRect = ScaledSubRect(guiManager.gameGUI.middleRect,703-648,289-251,78,59);
			}
		}
		break;
		
		case TutorialPageID.Attack_Stealth_move:
		{
			if(currentPass == TutorialPass.Start)
			{
				SetObjectiveMarker(GetEntityByTagName("sneak_good_sniper").transform.position+Vector3.forward);
				OpenObjectiveDoor("door 0b");
			}
			if(currentPass == TutorialPass.Update)
			{
				// Same per-frame overKillMode rule and the same completion gate as
				// Attack_Melee_move, but for "sneak_good_sniper".
				GameMechanics.overKillMode = (mainCharacter.IsAttacking() || mainCharacter.IsAttackPending())?true:false;
				if(AreAllTaggedEntitiesDead("sneak_good_sniper") && Utilities.EveryUnscaledXSeconds("TutorialNextPageCondition", 1))
				{//cant immediately go to the next pagr, instead check it after awhile
					StartCoroutine("ChapterCompleted");
				}	
				
				if(mainCharacter.IsAlive()==false ||
				   mainCharacter.charInfo.status.knockedOut ||
				   mainCharacter.charInfo.status.leftArmBroken ||
				   mainCharacter.charInfo.status.rightArmBroken ||
				   (mainCharacter.charInfo.status.leftLegBroken &&
				 mainCharacter.charInfo.status.rightLegBroken) ||
				   weaponDropped)
				{
					StartCoroutine("ChapterFailed");
				}
				// The door follows the sneak state every frame: "door 0b" is opened while the main
				// character sneaks and locked as soon as it stops.
				if(mainCharacter.IsSneaking())
				{
					OpenObjectiveDoor("door 0b");
				}
				else
				{
					LockObjectiveDoor("door 0b");
				}
			}
			if(currentPass == TutorialPass.Draw)
			{
				// The sneak hint rectangle is only set while the player is not sneaking.
				if(mainCharacter.IsSneaking()==false)
				{
					overlayRect = ScaledSubRect(guiManager.gameGUI.middleRect,703-648,289-251,78,59);
				}
			}
		}
		break;
		
		case TutorialPageID.pushKick_Door:
		{
			if(currentPass == TutorialPass.Init)
			{
				EnableListedEntities(new string[]{"kick","kicktarget","pushkickdoor"});
				IsoCameraMovement.GetInstance().SetPosition(GetEntityByTagName("kick").transform.position);
				
				mainCharacter = GetEntityByTagName("kick") as UnitController;
				// Two routes change speeds here. The player's spent stat points are raised and
				// then CalculateCurrentProperties is called, while the kick target's meleeSpeed is
				// written directly into GetCurrentProperties().
				mainCharacter.charInfo.spentStatPoints.meleeSpeed = 5;//increased to allow finish this chapter quicker
				mainCharacter.charInfo.CalculateCurrentProperties();
				UnitController target = GetEntityByTagName("kicktarget") as UnitController;
				target.charInfo.GetCurrentProperties().meleeSpeed=-70;//slowed down attack to allow player breath after the chapter has been finished (and allow them to continue to the next in time)
				blockInventory = true;
			}
			if(currentPass == TutorialPass.Start)
			{
				// The as cast is used without a check, so the "pushkickdoor" tag must belong to a
				// DoorEntity. Start unlocks it and points the marker and camera at it.
				DoorEntity door = ScriptEngine.GetInstance().FindFirstEntityWithTagName("pushkickdoor") as DoorEntity;
				door.locked = false;
				Vector3 pos = door.transform.position;
				SetObjectiveMarker(pos);
				IsoCameraMovement.GetInstance().SetPosition(pos,true);
			}
			if(currentPass == TutorialPass.Update)
			{
				DoorEntity door = ScriptEngine.GetInstance().FindFirstEntityWithTagName("pushkickdoor") as DoorEntity;
				// Advances once the door reports open, behind a 0.5-second gate, and hides the
				// marker in the same step.
				if(door.open == true && Utilities.EveryUnscaledXSeconds("TutorialNextPageCondition", 0.5f))
				{
					SetNextPage();
					HideObjectiveMarker();
				}
				//iterrupt kicker so he handle target properly
				UnitController target = GetEntityByTagName("kicktarget") as UnitController;
				// While the door is open, each frame makes the kick target drop its active states
				// and shoot the main character. Targets already aiming or with an aim pending are
				// left alone, so an attack in progress is not restarted every frame.
				if(door.open == true &&
				   (!target.IsActionActive(Action.Aim) && !target.IsActionPending(Action.Aim))
				   )//allow the guy to act normally if hes cocked on the trigger
				{
					target.InterruptActiveStates(Action.Stop);
					target.ShootEntity(mainCharacter.photonView.viewID);
				}
				// Sneaking is not allowed on this page. It is switched off with SetSneakRPC(false)
				// and CantDoThat is called, and the same guard repeats on pushKick_kick and
				// pushKick_kill.
				if(mainCharacter.IsSneaking())//player cannu sneak here lol
				{
					mainCharacter.SetSneakRPC(false);
					CantDoThat();
				}
			}
		}//end section
		break;
		case TutorialPageID.pushKick_intro:
		{
			if(currentPass == TutorialPass.Start)
			{
				// Overlays start hidden and are turned on only at the moment the pause below
				// triggers.
				drawOverlays = false;
			}
			if(currentPass == TutorialPass.Update)
			{
				//check if target is visible, if visible, pause the mutha
				if(Time.timeScale==1 &&
				   mainCharacter.inventory.pushKick.weaponController.ValidateRange(mainCharacter,GetEntityByTagName("kicktarget") as DestructibleEntity) &&
				   LOSManager.GetInstance().FindClosestEnemySeen(mainCharacter.photonView.viewID) == GetEntityByTagName("kicktarget"))
				{
					drawOverlays = true;
					Time.timeScale = 0;
				}
				
				// A PushKick press advances even while time is stopped. The next page's Start puts
				// timeScale back to 1.
				if(guiManager.GetInputHandler().GetButtonDown(Controls.PushKick))
				{
					SetNextPage();
				}
			}
		}
		break;
		case TutorialPageID.pushKick_kick:
		{
			if(currentPass == TutorialPass.Start)
			{
				Time.timeScale = 1;
			}
			if(currentPass == TutorialPass.Update)
			{
				UnitController target = GetEntityByTagName("kicktarget") as UnitController;
				// Advances once the target is ragdolled while still alive. If it is dead instead,
				// the chapter fails below.
				if(target.IsAlive() && target.isRagdoll)
				{
					SetNextPage();//go to next page
				}
				// Forced hit and knockdown are on only while the player attacks from the Special
				// slot, and off on every other frame, so other attacks roll normally.
				if(mainCharacter.activeHand == InventorySlot.Special && mainCharacter.IsAttacking())
				{
					//guarantee a hit so its clear your supposed to hit
					GameMechanics.forceHitRollSuccess = true;
					GameMechanics.forceKnocDownSuccess = true;
				}
				else
				{
					GameMechanics.forceHitRollSuccess = false;
					GameMechanics.forceKnocDownSuccess = false;
				}
				if(target.IsAlive()==false)
				{
					StartCoroutine("ChapterFailed");
				}
				
				if(mainCharacter.IsSneaking())
				{
					mainCharacter.SetSneakRPC(false);
					CantDoThat();
				}
			}
		}
		break;
		case TutorialPageID.pushKick_kill:
		{
			if(currentPass == TutorialPass.Start)
			{
				Time.timeScale = 1;
			}
			if(currentPass == TutorialPass.Update)
			{
				// Completion also clears both GameMechanics force flags, since pushKick_kick
				// leaves them as its last Update wrote them. There is no timer gate here.
				if(AreAllTaggedEntitiesDead("kicktarget"))
				{
					StartCoroutine("ChapterCompleted");
					GameMechanics.forceHitRollSuccess = false;
					GameMechanics.forceKnocDownSuccess = false;
				}
				if(mainCharacter.IsSneaking())
				{
					mainCharacter.SetSneakRPC(false);
					CantDoThat();
				}
			}
		}
		break;
				
		case TutorialPageID.Highlight_Intro:
		{
			if(currentPass == TutorialPass.Init)
			{
				// Sets up the highlight chapter with timeScale 1 in Init; Start then sets it to 0,
				// so the page is shown paused. Item_hunt's Init sets timeScale back to 1.
				EnableListedEntities(new string[]{"ctrl_highlight", "teammate_ctrl", "ctrl_deadguy", "item_hunt"});
				mainCharacter = GetEntityByTagName("ctrl_highlight") as UnitController;
				IsoCameraMovement.GetInstance().SetPosition(mainCharacter.transform.position);
				Time.timeScale = 1;
			}
			if(currentPass == TutorialPass.Start)
			{
				Time.timeScale = 0;
			}
			if(currentPass == TutorialPass.Update)
			{
				// The player must hold Highlight_Entities. While it is held the overlays are
				// hidden, and the page advances when the 3-second gate on the shared key fires.
				if(guiManager.GetInputHandler().GetButtonHold(Controls.Highlight_Entities))
				{
					drawOverlays = false;
					if(Utilities.EveryUnscaledXSeconds("TutorialNextPageCondition", 3))
					{
						SetNextPage();
					}
				}
				else
				{
					// Re-primes the shared key with a zero interval and true while the button is
					// up, so the three-second count above starts over after each release.
					Utilities.EveryUnscaledXSeconds("TutorialNextPageCondition", 0, true);
					drawOverlays = true;
				}
			}
		}
		break;
		
		case TutorialPageID.Item_hunt:
		{
			if(currentPass == TutorialPass.Init)
			{
				// Brings the overlays back and resumes time after the paused highlight page.
				drawOverlays = true;
				Time.timeScale = 1;
			}
			if(currentPass == TutorialPass.Update)
			{
				// Counts bag items plus each hand slot that holds something other than the
				// inventory's default melee entry for that hand.
				int itemCount = 0;
				itemCount += mainCharacter.inventory.items.Count;

				// The hand slots are compared with Equals against meleeAttack1 and meleeAttack2.
				// Example: two bag items, a found weapon in Hand1 and Hand2 still meleeAttack2
				// gives 2 + 1 = 3, which completes.
				if(mainCharacter.inventory.slots[(int)InventorySlot.Hand1].Equals(mainCharacter.inventory.meleeAttack1) == false)
				{
					itemCount++;
				}
				if(mainCharacter.inventory.slots[(int)InventorySlot.Hand2].Equals(mainCharacter.inventory.meleeAttack2) == false)
				{
					itemCount++;
				}
	
				// Three or more completes without any timer gate.
				if(itemCount >= 3)
				{//motivate the player
					StartCoroutine("ChapterCompleted");
				}
			}
		}	
		break;
		
		case TutorialPageID.switch_mode_loot:
		{
			if(currentPass == TutorialPass.Init)
			{
				EnableListedEntities(new string[]{"switch_firemodes", "burst_deadguy", "raider 1", "attack_raider_window"});
				mainCharacter = GetEntityByTagName("switch_firemodes") as UnitController;
				IsoCameraMovement.GetInstance().SetPosition(mainCharacter.transform.position);
				// Blocks dropping items for the whole looting sequence; this case sets
				// blockDropItem and nothing below clears it.
				blockDropItem = true;
			}
			if(currentPass == TutorialPass.Start)
			{
				// The marker and camera go to the groin bone of "burst_deadguy" through
				// GetLimbBone(Limb.groin), not to the entity's root.
				UnitController target = ScriptEngine.GetInstance().FindFirstEntityWithTagName("burst_deadguy") as UnitController;
				Vector3 pos = target.GetLimbBone(Limb.groin).transform.position;
				SetObjectiveMarker(pos);
				IsoCameraMovement.GetInstance().SetPosition(pos,true);
			}
			if(currentPass == TutorialPass.Update)
			{
				UnitController target = ScriptEngine.GetInstance().FindFirstEntityWithTagName("burst_deadguy") as UnitController;
				// Looting is done when the dead unit's item list is empty. The next four pages
				// watch the same count and return here if anything is put back.
				if(target.inventory.items.Count == 0)
				{
					SetNextPage();
				}
			}
			if(currentPass == TutorialPass.Draw)
			{
				UnitController target = ScriptEngine.GetInstance().FindFirstEntityWithTagName("burst_deadguy") as UnitController;
				if(guiManager.gameGUI.showInventory)
				{
					if(guiManager.gameGUI.container == target.inventory)
					{
						overlayRect = ScaledSubRect(guiManager.gameGUI.containerRect,206,1295,238,81);
						drawBox = false;
					}
					else
					{
						overlayRect = ScaledSubRect(guiManager.gameGUI.invRect,1439,1316,238,81);
					}
				}
				else
				{
					drawBox = false;
				}
			}
		}
		break;
		
		case TutorialPageID.switch_mode_equip:
		{
			if(currentPass == TutorialPass.Init)
			{
				// Hides the marker left by the loot page.
				HideObjectiveMarker();
			}
			if(currentPass == TutorialPass.Update)
			{
				// Looks up the item with ka75Holder's asset id. Once GetItemsSlot reports any slot
				// other than None, the page advances and the unit is forced to select that item.
				Item ka = mainCharacter.inventory.FindItemByAssetID(ka75Holder.itemData.assetID);
				if(mainCharacter.inventory.GetItemsSlot(ka) != InventorySlot.None)
				{
					SetNextPage();
					SetUnitThatShudBeSelected(mainCharacter,ka);//select this item
				}
				UnitController target = ScriptEngine.GetInstance().FindFirstEntityWithTagName("burst_deadguy") as UnitController;
				// Putting anything back into burst_deadguy rewinds to switch_mode_loot and runs
				// its Start at once through the recursive call, which restores the marker and
				// camera. Later Updates then run the loot page's checks.
				if(target.inventory.items.Count > 0)
				{
					currentpageId = TutorialPageID.switch_mode_loot;//go back a page
					ProcessCurrentPage(TutorialPass.Start);
				}
			}
			if(currentPass == TutorialPass.Draw)
			{
				// The hint order follows the steps: first open the inventory, then, while
				// dragging, the drop area inside invRect, otherwise the item's own cell located by
				// HighlightInvItem from the scroll position.
				if(guiManager.gameGUI.showInventory == false)
				{//open inv
					overlayRect = ScaledSubRect(guiManager.gameGUI.middleRect,703-648,176,78,61);
				}
				else if(guiManager.gameGUI.dragging == true)
				{//equip to hand1
					overlayRect = ScaledSubRect(guiManager.gameGUI.invRect,127,203,340,200);
					highlightText = Texts.GetText("UI.Generic.Drop");
				}
				else
				{//find the ka with inventory rect
					overlayRect = HighlightInvItem(guiManager.gameGUI.invScollRect,guiManager.gameGUI.inventoryScrollView.verticalNormalizedPosition,mainCharacter.inventory,
					                               mainCharacter.inventory.FindItemByAssetID(ka75Holder.itemData.assetID));
					highlightText = Texts.GetText("UI.Generic.Drag");
				}
			}
		}
		break;
		
		case TutorialPageID.switch_mode_reload:
		{
			if(currentPass == TutorialPass.Update)
			{
				// Advances as soon as the active weapon reports any ammo loaded, with no gate.
				if(mainCharacter.activeWeaponController.GetAmmoCount()>0)
				{
					SetNextPage();
				}
				UnitController target = ScriptEngine.GetInstance().FindFirstEntityWithTagName("burst_deadguy") as UnitController;
				if(target.inventory.items.Count > 0)
				{
					// This is the same rewind to switch_mode_loot as on the equip page, applied if
					// the dead unit's inventory refills.
					currentpageId = TutorialPageID.switch_mode_loot;//go back a page
					ProcessCurrentPage(TutorialPass.Start);
				}
			}
			if(currentPass == TutorialPass.Draw)
			{
				if(guiManager.gameGUI.showInventory)
				{
					overlayRect = ScaledSubRect(guiManager.gameGUI.invRect,1439,1316,238,81);
				}
				else if(mainCharacter.activeWeaponController.GetAmmoCount() == 0 && mainCharacter.IsActionActive(Action.Reload)==false)
				{
					Item ka = mainCharacter.inventory.FindItemByAssetID(ka75Holder.itemData.assetID);
					if(mainCharacter.inventory.GetItemsSlot(ka)==InventorySlot.Hand1)
					{
						overlayRect = ScaledSubRect(guiManager.gameGUI.middleRect,1040-648,50,317,184);
						highlightText = Texts.GetText("UI.Generic.LClick");
					}
					else if(mainCharacter.inventory.GetItemsSlot(ka)==InventorySlot.Hand2)
					{
						overlayRect = ScaledSubRect(guiManager.gameGUI.middleRect,746,50,317,184);
						highlightText = Texts.GetText("UI.Generic.LClick");
					}
				}
				else
				{
					drawBox = false;
				}
			}
		}
		break;
		
		case TutorialPageID.switch_mode:
		{
			if(currentPass == TutorialPass.Update)
			{
				// Advances, behind a 0.5-second gate, once the active weapon's mode index is 1.
				// The later pages treat index 0 as the wrong mode.
				if(mainCharacter.activeWeaponController.GetCurrentModeIndex() == 1 && 
				   Utilities.EveryUnscaledXSeconds("TutorialNextPageCondition", 0.5f))
				{
					SetNextPage();
				}
				// Same failure rule as the other armed pages. It is tested every frame,
				// independently of the mode check.
				if(mainCharacter.IsAlive()==false ||
				   mainCharacter.charInfo.status.knockedOut ||
				   mainCharacter.charInfo.status.leftArmBroken ||
				   mainCharacter.charInfo.status.rightArmBroken ||
				   (mainCharacter.charInfo.status.leftLegBroken &&
				 mainCharacter.charInfo.status.rightLegBroken) ||
				   weaponDropped)
				{
					StartCoroutine("ChapterFailed");
				}
				UnitController target = ScriptEngine.GetInstance().FindFirstEntityWithTagName("burst_deadguy") as UnitController;
				if(target.inventory.items.Count > 0)
				{
					currentpageId = TutorialPageID.switch_mode_loot;//go back a page
					ProcessCurrentPage(TutorialPass.Start);
				}
			}
			if(currentPass == TutorialPass.Draw)
			{
				if(guiManager.gameGUI.showInventory)
				{
					overlayRect = ScaledSubRect(guiManager.gameGUI.invRect,1439,1316,238,81);
				}
				else if(mainCharacter.activeWeaponController.GetCurrentModeIndex() == 0)
				{
					Item ka = mainCharacter.inventory.FindItemByAssetID(ka75Holder.itemData.assetID);
					if(mainCharacter.inventory.GetItemsSlot(ka)==InventorySlot.Hand1)
					{
						overlayRect = ScaledSubRect(guiManager.gameGUI.middleRect,1040-648,50,317,184);
						highlightText = Texts.GetText("UI.Generic.RClick");
					}
					else if(mainCharacter.inventory.GetItemsSlot(ka)==InventorySlot.Hand2)
					{
						overlayRect = ScaledSubRect(guiManager.gameGUI.middleRect,746,50,317,184);
						highlightText = Texts.GetText("UI.Generic.RClick");
					}
				}
				else
				{
					drawBox = false;
				}
			}
		}
		break;
		
		case TutorialPageID.switch_mode_move:
		{
			if(currentPass == TutorialPass.Start)
			{
				// Points the marker and camera at "MoveTarget5" and opens "attack_raider_window".
				Vector3 pos = ScriptEngine.GetInstance().FindFirstEntityWithTagName("MoveTarget5").transform.position;
				SetObjectiveMarker(pos);
				IsoCameraMovement.GetInstance().SetPosition(pos,true);
				OpenObjectiveDoor("attack_raider_window");
			}
			if(currentPass == TutorialPass.Update)
			{
				Vector3 pos = ScriptEngine.GetInstance().FindFirstEntityWithTagName("MoveTarget5").transform.position;
				// Reaching within 1 unit of MoveTarget5 advances, with no gate.
				if(Vector3.Distance(pos, mainCharacter.transform.position)<1)
				{
					SetNextPage();
				}
				UnitController target = ScriptEngine.GetInstance().FindFirstEntityWithTagName("burst_deadguy") as UnitController;
				if(target.inventory.items.Count > 0)
				{
					currentpageId = TutorialPageID.switch_mode_loot;//go back a page
					ProcessCurrentPage(TutorialPass.Start);
				}
				
				DoorEntity attack_raider_window = GetEntityByTagName("attack_raider_window") as DoorEntity;
				// These branches keep the window matched to the weapon state, in priority order.
				// Mode 0 with the window open hides the marker, locks the window and rewinds to
				// switch_mode_equip before SetNextPage, so the sequence resumes after the equip
				// step.
				if(mainCharacter.activeWeaponController.GetCurrentModeIndex() == 0 && attack_raider_window.open == true)
				{
					HideObjectiveMarker();
					LockObjectiveDoor("attack_raider_window");
					currentpageId = TutorialPageID.switch_mode_equip;//go back a page
					SetNextPage();
				}
				else if(mainCharacter.activeHand != mainCharacter.inventory.GetItemsSlot(
					mainCharacter.inventory.FindItemByAssetID(ka75Holder.itemData.assetID))
						&& attack_raider_window.open == true)
				{//your not holding ka, so close door
					LockObjectiveDoor("attack_raider_window");
				}
				else if(attack_raider_window.open == false && 
				        mainCharacter.activeWeaponController.GetCurrentModeIndex() == 1 &&
				        mainCharacter.activeHand == mainCharacter.inventory.GetItemsSlot(
					mainCharacter.inventory.FindItemByAssetID(ka75Holder.itemData.assetID)))
				{//ur using the ka in burst mode, so open door
					OpenObjectiveDoor("attack_raider_window");
				}
				if(mainCharacter.IsAlive()==false ||
				   mainCharacter.charInfo.status.knockedOut ||
				   mainCharacter.charInfo.status.leftArmBroken ||
				   mainCharacter.charInfo.status.rightArmBroken ||
				   (mainCharacter.charInfo.status.leftLegBroken &&
				 mainCharacter.charInfo.status.rightLegBroken) ||
				   weaponDropped)
				{
					StartCoroutine("ChapterFailed");
				}
			}
		}
		break;
		
		case TutorialPageID.switch_mode_kill:
		{
			if(currentPass == TutorialPass.Update)
			{
				// Once every "raider 1" is dead, only the 2-second gate runs. The rewinds, window
				// rules and failure checks run only while a raider lives, so nothing can pull the
				// player back after the kill.
				if(AreAllTaggedEntitiesDead("raider 1"))
				{
					// This is the only gate in the method that uses Utilities.EveryXSeconds
					// instead of the unscaled variant, on the same shared key.
					if(Utilities.EveryXSeconds("TutorialNextPageCondition", 2))
					{
						SetNextPage();
					}
				}
				else
				{
					// Same rewind, window and failure rules as switch_mode_move, repeated here
					// because the raider fight can continue into this page.
					UnitController target = ScriptEngine.GetInstance().FindFirstEntityWithTagName("burst_deadguy") as UnitController;
					if(target.inventory.items.Count > 0)
					{
						currentpageId = TutorialPageID.switch_mode_loot;//go back a page
						ProcessCurrentPage(TutorialPass.Start);
					}
					
					DoorEntity attack_raider_window = GetEntityByTagName("attack_raider_window") as DoorEntity;
					if(mainCharacter.activeWeaponController.GetCurrentModeIndex() == 0 && attack_raider_window.open == true)
					{
						HideObjectiveMarker();
						LockObjectiveDoor("attack_raider_window");
						currentpageId = TutorialPageID.switch_mode_equip;//go back a page
						SetNextPage();
					}
					else if(mainCharacter.activeHand != mainCharacter.inventory.GetItemsSlot(
							mainCharacter.inventory.FindItemByAssetID(ka75Holder.itemData.assetID))
					        && attack_raider_window.open == true)
					{//your not holding ka, so close door
						LockObjectiveDoor("attack_raider_window");
					}
					else if(attack_raider_window.open == false && 
					        mainCharacter.activeWeaponController.GetCurrentModeIndex() == 1 &&
					        mainCharacter.activeHand == mainCharacter.inventory.GetItemsSlot(
						mainCharacter.inventory.FindItemByAssetID(ka75Holder.itemData.assetID)))
					{//ur holding the ka, and in burst mode, so open door
						OpenObjectiveDoor("attack_raider_window");
					}
					if(mainCharacter.IsAlive()==false ||
					   mainCharacter.charInfo.status.knockedOut ||
					   mainCharacter.charInfo.status.leftArmBroken ||
					   mainCharacter.charInfo.status.rightArmBroken ||
					   (mainCharacter.charInfo.status.leftLegBroken &&
					 mainCharacter.charInfo.status.rightLegBroken) ||
					   weaponDropped)
					{
						StartCoroutine("ChapterFailed");
					}
				}
			}
		}		
		break;
		
		case TutorialPageID.switch_mode_info:
		{
			if(currentPass == TutorialPass.Start)
			{
				// Only clears the objective marker left by the raider pages.
				HideObjectiveMarker();
			}
		}
		break;
		
		case TutorialPageID.injury_heal:
		{
			if(currentPass == TutorialPass.Init)
			{
				EnableListedEntities(new string[]{"healing", "teammate_healing", "objDoor3", "pitDoor", "attack_raider_window"});
				mainCharacter = GetEntityByTagName("healing") as UnitController;
				IsoCameraMovement.GetInstance().SetPosition(mainCharacter.transform.position);
				// Sets up the healing chapter: the healer, a wounded teammate, and three doors
				// enabled together. The inventory stays blocked.
				blockInventory = true;
			}
			if(currentPass == TutorialPass.Start)
			{
				UnitController teammate = GetEntityByTagName("teammate_healing") as UnitController;
				// The teammate is set to half of GetMaxHP and its current regenHPRate to 0, so the
				// full-health check below is not met by regeneration.
				teammate.charInfo.status.currentHealth = teammate.GetMaxHP()/2;
				teammate.charInfo.GetCurrentProperties().regenHPRate = 0;
			}
			if(currentPass == TutorialPass.Update)
			{
				UnitController teammate = GetEntityByTagName("teammate_healing") as UnitController;
				// The marker follows the teammate only while use mode is on with the Medicine
				// skill and no Use_Skill action is running, pointing at what to click.
				if(guiManager.GetInputHandler().IsInUseMode() && guiManager.GetInputHandler().GetUsedSkill()==Skill.Medicine && mainCharacter.IsActionActive(Action.Use_Skill)==false)
				{
					SetObjectiveMarker(teammate.transform.position);
				}
				else
				{
					HideObjectiveMarker();
				}
				// Advances only when current HP equals GetMaxHP exactly and no limb is crippled,
				// so both health and limbs must be treated.
				if(teammate.GetCurrentHP()==teammate.GetMaxHP() &&
				   teammate.charInfo.status.HasCrippledLimb()==false)	
				{
					SetNextPage();
				}
				// Losing the teammate fails the chapter; the player's own state is not checked on
				// this page.
				if(teammate.IsAlive()==false)
				{
					StartCoroutine("ChapterFailed");
				}
			}
			if(currentPass == TutorialPass.Draw)
			{
				// The skill-button hint shows only before use mode starts and while no Use_Skill
				// action is active or pending.
				if(guiManager.GetInputHandler().IsInUseMode()==false &&
				   mainCharacter.IsActionActive(Action.Use_Skill)==false &&
				   mainCharacter.IsActionPending(Action.Use_Skill)==false)
				{
					overlayRect = ScaledSubRect(guiManager.gameGUI.middleRect,1110,35,110,110);
					highlightText = Texts.GetText("UI.Generic.LClick");
				}
				else
				{
					drawBox = false;
				}
			}
		}
		break;
		
		
		case TutorialPageID.heal_Self:
		{
			if(currentPass == TutorialPass.Start)
			{
				// Same setup as the teammate page, applied to the main character. The chapter
				// completes at full HP with no crippled limb.
				mainCharacter.charInfo.status.currentHealth = mainCharacter.GetMaxHP()/2;
				mainCharacter.charInfo.GetCurrentProperties().regenHPRate = 0;
			}
			if(currentPass == TutorialPass.Update)
			{
				if(mainCharacter.GetCurrentHP()==mainCharacter.GetMaxHP() &&
				   mainCharacter.charInfo.status.HasCrippledLimb()==false)	
				{
					StartCoroutine("ChapterCompleted");
				}
			}
		}
		break;
		
		
		case TutorialPageID.pit_kick:
		{
			if(currentPass == TutorialPass.Init)
			{
				EnableListedEntities(new string[]{"bonus_execution", "raider 2", "pitDoor"});
				mainCharacter = GetEntityByTagName("bonus_execution") as UnitController;
				IsoCameraMovement.GetInstance().SetPosition(mainCharacter.transform.position);
				// Pauses time and clears movedToPitCamYet. Start repeats the pause and calls
				// InterruptActiveStates and ClearTaskQueue with Action.KnockedOut on the main
				// character.
				Time.timeScale = 0;
				movedToPitCamYet = false;
			}
			if(currentPass == TutorialPass.Start)
			{
				Time.timeScale = 0;
				mainCharacter.InterruptActiveStates(Action.KnockedOut);
				mainCharacter.ClearTaskQueue(Action.KnockedOut);
			}
			if(currentPass == TutorialPass.Update)
			{
				UnitController raider = GetEntityByTagName("raider 2") as UnitController;
				// The first frame the raider is ragdolled, the marker is hidden, the camera moves
				// once to "PitCam", and the player's kick is interrupted. movedToPitCamYet keeps
				// this to a single time.
				if(raider.isRagdoll && !movedToPitCamYet)
				{
					HideObjectiveMarker();
					movedToPitCamYet = true;
					Vector3 pos = ScriptEngine.GetInstance().FindFirstEntityWithTagName("PitCam").transform.position;
					IsoCameraMovement.GetInstance().SetPosition(pos,true);
					mainCharacter.InterruptActiveStates(Action.Stop);//interrupt kick
					mainCharacter.ClearTaskQueue(Action.Stop);
				}
				
				// Time resumes and hit and knockdown are forced when the raider is dead, or while
				// paused with the player aiming, or about to aim, from the Special slot. So the
				// kick is lined up in the pause and time starts with it.
				if(raider.IsAlive()==false || ((mainCharacter.IsActionPending(Action.Aim) || mainCharacter.IsActionActive(Action.Aim)) &&
				   mainCharacter.activeHand == InventorySlot.Special &&
				   Time.timeScale==0))
				{
					GameMechanics.forceHitRollSuccess = true;
					GameMechanics.forceKnocDownSuccess = true;
					Time.timeScale = 1;
				}
				
				//roll em
				if(raider.IsAlive() && raider.isRagdoll)
				{
					// A live ragdolled raider whose torso bone drops below y = -3.5 is finished
					// here. It gets a piercing impact effect if one exists, then Die is called and
					// its line of sight is removed.
					if(raider.GetLimbBone(Limb.torso).transform.position.y < -3.5f)
					{
						//spwn fx
						ImpactFX fx = raider.GetEffectSequenceForDamageType(VisualDamageType.Piercing,Limb.torso,HitType.Hard);
						if(fx != null)
						{
							// The effect is only spawned when the sequence carries a real asset
							// id. It is created at this screen object's position, then parented to
							// the torso bone and played.
							if(fx.effectID != AssetDB.ASSET_ID_NONE)
							{
								GameObject effectObj = AssetDB.GetInstance().GetPooledInstance<SpecialEffectSequence>(fx.effectID,transform.position,Quaternion.Euler(Vector3.up));
								effectObj.transform.parent = raider.GetLimbBone(Limb.torso).transform;
								effectObj.GetComponent<SpecialEffectSequence>().Play(true);
							}
						}
						raider.Die(Vector3.zero,true,128,true,1);
						LOSManager.GetInstance().UnitDiedRemoveLOS(raider.photonView.viewID);
					}
				}
				// The force flags are cleared only on completion, one second after the raider is
				// dead.
				if(raider.IsAlive()==false && Utilities.EveryUnscaledXSeconds("TutorialNextPageCondition", 1))
				{
					GameMechanics.forceHitRollSuccess = false;
					GameMechanics.forceKnocDownSuccess = false;
					StartCoroutine("ChapterCompleted");
				}
				// Failure uses the usual rule, but is checked after the completion gate in the
				// same frame.
				if(mainCharacter.IsAlive()==false ||
				   mainCharacter.charInfo.status.knockedOut ||
				   mainCharacter.charInfo.status.leftArmBroken ||
				   mainCharacter.charInfo.status.rightArmBroken ||
				   (mainCharacter.charInfo.status.leftLegBroken &&
				 mainCharacter.charInfo.status.rightLegBroken) ||
				   weaponDropped)
				{
					StartCoroutine("ChapterFailed");
				}
			}//end update
			if(currentPass == TutorialPass.Draw)
			{
				UnitController raider = GetEntityByTagName("raider 2") as UnitController;
				// The hint box is hidden once the raider is ragdolled and while the player attacks
				// or has an attack pending.
				if(raider.isRagdoll || mainCharacter.IsAttacking() || mainCharacter.IsAttackPending())
				{
					drawBox = false;
				}
			}//end section
		}//end section
		break;
		
		
		case TutorialPageID.open_help:
		{
			if(currentPass == TutorialPass.Update)
			{
				// Advances when the help image is shown. close_Help then waits for it to be hidden
				// again.
				if(guiManager.gameGUI.showHelpImage == true)
				{
					SetNextPage();
				}
			}
		}
		break;
		
		case TutorialPageID.close_Help:
		{
			if(currentPass == TutorialPass.Update)
			{
				if(guiManager.gameGUI.showHelpImage == false)
				{
					SetNextPage();
				}
			}
		}
		break;

		case TutorialPageID.torch_scout:
		{
			if(currentPass == TutorialPass.Init)
			{
				EnableListedEntities(new string[]{"flamer_fun","scout","torchme1","torchme2","torchme3","sneakDoor","pitDoor"});
				mainCharacter = GetEntityByTagName("flamer_fun") as UnitController;
				IsoCameraMovement.GetInstance().SetPosition(mainCharacter.transform.position);
				
				// The active weapon's itemData is replaced with the result of Utilities.LazyClone
				// before criticalChanceModifier is set to 100. CalculateCurrentProperties is then
				// called on the weapon controller.
				Item wpn = mainCharacter.activeWeaponController.GetWeaponItem();
				wpn.itemData = Utilities.LazyClone<ItemData>(wpn.itemData);
				wpn.itemData.weaponDefinition.baseProperties.criticalChanceModifier = 100;
				wpn.weaponController.CalculateCurrentProperties();
				torchTrigger = false;
				SetUnitThatShudBeSelected(mainCharacter, wpn);
			}
			if(currentPass == TutorialPass.Start)
			{
				OpenObjectiveDoor("objDoor3");
				Vector3 pos = ScriptEngine.GetInstance().FindFirstEntityWithTagName("torchScoutPos").transform.position;
				SetObjectiveMarker(pos, 0.5f);
				IsoCameraMovement.GetInstance().SetPosition(pos,true);
			}
			if(currentPass == TutorialPass.Update)
			{
				// torchTrigger makes TorchCounterAttack start only once, on the first frame the
				// scout is found dead.
				if(torchTrigger == false && (ScriptEngine.GetInstance().FindFirstEntityWithTagName("scout") as UnitController).IsAlive()==false)
				{
					torchTrigger = true;
					StartCoroutine(TorchCounterAttack());
				}
				// Advances through the 3-second gate once the scout, torchme1 and torchme2 are all
				// dead. torchme3 is left for torch_2.
				if((ScriptEngine.GetInstance().FindFirstEntityWithTagName("scout") as UnitController).IsAlive()==false &&
				   (ScriptEngine.GetInstance().FindFirstEntityWithTagName("torchme1") as UnitController).IsAlive()==false &&
				   (ScriptEngine.GetInstance().FindFirstEntityWithTagName("torchme2") as UnitController).IsAlive()==false)
				{
					if(Utilities.EveryUnscaledXSeconds("TutorialNextPageCondition",3))
						SetNextPage();
				}
			}
		}//end section
		break;
		
		case TutorialPageID.torch_2:
		{
			if(currentPass == TutorialPass.Start)
			{
				Vector3 pos = ScriptEngine.GetInstance().FindFirstEntityWithTagName("barracksPos").transform.position;
				SetObjectiveMarker(pos, 0.5f);
				IsoCameraMovement.GetInstance().SetPosition(pos,true);
			}
			if(currentPass == TutorialPass.Update)
			{
				// When torchme3 dies, the page advances after the gate and empties the
				// flamethrower. Its loaded ammo is set to 0, and its ammo item is removed from the
				// inventory with an amount of 999999.
				if((ScriptEngine.GetInstance().FindFirstEntityWithTagName("torchme3") as UnitController).IsAlive()==false)
				{
					if(Utilities.EveryUnscaledXSeconds("TutorialNextPageCondition",3))
					{
						SetNextPage();
						
						Item item = mainCharacter.inventory.FindItemByAssetID(flamethrowerHolder.itemData.assetID);
						item.weaponController.ammo.SetAmount(0);
						Item ammo = mainCharacter.inventory.FindItemByAssetID(item.weaponController.ammo.itemData.assetID);
						mainCharacter.inventory.Remove(ammo,999999);
					}
				}
				Vector3 pos = ScriptEngine.GetInstance().FindFirstEntityWithTagName("barracksPos").transform.position;
				// The barracks marker is hidden once the player is within 2 units; the kill is
				// what advances the page.
				if(Vector3.Distance(pos, mainCharacter.transform.position)<2)
				{
					HideObjectiveMarker();
				}
			}
		}//end section
		break;
		
		case TutorialPageID.drop_flamer:
		{
			if(currentPass == TutorialPass.Start)
			{
				// Forces selection of the main character, closes every window and stops all
				// actions, so the drop lesson starts from a clean screen.
				SetUnitThatShudBeSelected(mainCharacter);
				closedInvYet = false;
				guiManager.gameGUI.CloseAllWindows();
				mainCharacter.InterruptActiveStates(Action.Stop);
				mainCharacter.ClearTaskQueue(Action.Stop);
			}
			if(currentPass == TutorialPass.Update)
			{
				// Done when the flamethrower's asset id is neither in the bag nor equipped in
				// either hand. GetEquipedItem is dereferenced for both hands, so both must return
				// an item.
				if(mainCharacter.inventory.GetAmountOfItem(flamethrowerHolder.itemData.assetID) == 0 &&
				   mainCharacter.inventory.GetEquipedItem(InventorySlot.Hand1).itemData.assetID.Equals(flamethrowerHolder.itemData.assetID)==false &&
				   mainCharacter.inventory.GetEquipedItem(InventorySlot.Hand2).itemData.assetID.Equals(flamethrowerHolder.itemData.assetID)==false)
				{
					if(Utilities.EveryUnscaledXSeconds("TutorialNextPageCondition",2))
						StartCoroutine("ChapterCompleted");
				}
				// As soon as a drop is active or pending, the inventory is closed, input is
				// locked, and closedInvYet records this. Draw then stops showing hints.
				if(mainCharacter.IsActionActive(Action.Drop_Item) ||
				   mainCharacter.IsActionPending(Action.Drop_Item))
				{
					closedInvYet = true;
					guiManager.gameGUI.CloseInventory();
					InputHandler.ignoreInput = true;
				}
				// If the flamethrower is still carried and no drop action remains, input is
				// unlocked again and the hints return. chapterComplete stops this once the chapter
				// has finished.
				if(chapterComplete == false)
				{
					if(mainCharacter.inventory.GetAmountOfItem(flamethrowerHolder.itemData.assetID) > 0 ||
					   mainCharacter.inventory.GetEquipedItem(InventorySlot.Hand1).itemData.assetID.Equals(flamethrowerHolder.itemData.assetID) ||
					   mainCharacter.inventory.GetEquipedItem(InventorySlot.Hand2).itemData.assetID.Equals(flamethrowerHolder.itemData.assetID))
					{
						if(closedInvYet == true && mainCharacter.IsActionActive(Action.Drop_Item)==false &&
						   mainCharacter.IsActionPending(Action.Drop_Item)==false)
						{
							closedInvYet = false;
							InputHandler.ignoreInput = false;
						}
					}
				}
			}
			if(currentPass == TutorialPass.Draw)
			{
				if(closedInvYet == false )
				{//draw drop
					if(guiManager.gameGUI.showInventory == false)
					{
						//open inv
						overlayRect = ScaledSubRect(guiManager.gameGUI.middleRect,703-648,176,78,61);
					}
					else if(guiManager.gameGUI.dragging == true)
					{
						// While dragging, four quads labelled Drop are drawn around the inventory
						// rectangle. Left and right are 300 scaled units wide, top is 300 high,
						// bottom is 100 high, and top and bottom span inventory width + 600 so
						// they cover the side strips too.
						Rect inventoryRect = Convert(guiManager.gameGUI.invRect);

						Rect dropLeft = SubRect(inventoryRect,ScaledSize(-300),0,ScaledSize(300),inventoryRect.height);
						DrawQuad(dropLeft,OverlayColor);
						DrawTextWithOutline(dropLeft,
						         Texts.GetText("UI.Generic.Drop"),GetScaledTextStyle("LabelBrightCenter",kLargeFont,TextAnchor.MiddleCenter, false, false),Color.black,1);

						Rect dropTop = SubRect(inventoryRect,ScaledSize(-300),ScaledSize(-300),inventoryRect.width+ScaledSize(600),ScaledSize(300));
						DrawQuad(dropTop,OverlayColor);
						DrawTextWithOutline(dropTop,
						         Texts.GetText("UI.Generic.Drop"),GetScaledTextStyle("LabelBrightCenter",kLargeFont,TextAnchor.MiddleCenter, false, false),Color.black,1);
						
						Rect dropBottom = SubRect(inventoryRect,ScaledSize(-300),inventoryRect.height,inventoryRect.width+ScaledSize(600),ScaledSize(100));
						DrawQuad(dropBottom,OverlayColor);
						DrawTextWithOutline(dropBottom,
						         Texts.GetText("UI.Generic.Drop"),GetScaledTextStyle("LabelBrightCenter",kLargeFont,TextAnchor.MiddleCenter, false, false),Color.black,1);

						Rect dropRight = SubRect(inventoryRect,inventoryRect.width,0,ScaledSize(300),inventoryRect.height);
						DrawQuad(dropRight,OverlayColor);
						DrawTextWithOutline(dropRight,
						         Texts.GetText("UI.Generic.Drop"),GetScaledTextStyle("LabelBrightCenter",kLargeFont,TextAnchor.MiddleCenter, false, false),Color.black,1);
					}
					else
					{
						// Without a drag, the hint marks the Hand1 or Hand2 panel if the
						// flamethrower is equipped, and otherwise its cell in the scroll view.
						Item flamer = mainCharacter.inventory.FindItemByAssetID(flamethrowerHolder.itemData.assetID);
						if(mainCharacter.inventory.GetItemsSlot(flamer)==InventorySlot.Hand1)
						{
							overlayRect = ScaledSubRect(guiManager.gameGUI.invRect,127,203,340,200);
						}
						else if(mainCharacter.inventory.GetItemsSlot(flamer)==InventorySlot.Hand2)
						{
							overlayRect = ScaledSubRect(guiManager.gameGUI.invRect,127,449,340,200);
						}
						else
						{//find the flamer with inventory rect
							overlayRect = HighlightInvItem(guiManager.gameGUI.invScollRect,guiManager.gameGUI.inventoryScrollView.verticalNormalizedPosition,mainCharacter.inventory,
							                               flamer);
						}
						highlightText = Texts.GetText("UI.Generic.Drag");
					}
				}
				else
				{
					drawBox = false;
				}
			}
		}//end section
		break;
		
		case TutorialPageID.lockpicks_open:
		{
			if(currentPass == TutorialPass.Init)
			{
				EnableListedEntities(new string[]{"lockpicks","sneakDoor","objDoor4"});
				mainCharacter = GetEntityByTagName("lockpicks") as UnitController;
				IsoCameraMovement.GetInstance().SetPosition(mainCharacter.transform.position);
				
				// Loads a lockpick item from lockpickHolder's asset id and adds it to the main
				// character. Drops are blocked so it cannot be thrown away.
				var lp = Utilities.LoadItem(lockpickHolder.itemData.assetID,true);
				mainCharacter.inventory.Add(lp);
				blockDropItem = true;
			}
			if(currentPass == TutorialPass.Start)
			{
				Vector3 pos = ScriptEngine.GetInstance().FindFirstEntityWithTagName("objDoor4").transform.position;
				SetObjectiveMarker(pos);
				IsoCameraMovement.GetInstance().SetPosition(pos,true);
			}
		}
		break;
		
		case TutorialPageID.lockpicks_skillUse:
		{
			//highlight use
			if(currentPass == TutorialPass.Start)
			{
				Vector3 pos = ScriptEngine.GetInstance().FindFirstEntityWithTagName("objDoor4").transform.position;
				HideObjectiveMarker();
			}
			if(currentPass == TutorialPass.Update)
			{
				// The door marker shows only in use mode, with no Use_Skill action active or
				// pending, while "objDoor4" is still locked.
				if(guiManager.GetInputHandler().IsInUseMode()==true &&
				   mainCharacter.IsActionActive(Action.Use_Skill)==false &&
				   mainCharacter.IsActionPending(Action.Use_Skill)==false &&
				   (GetEntityByTagName("objDoor4") as DoorEntity).locked==true)
				{
					Vector3 pos = ScriptEngine.GetInstance().FindFirstEntityWithTagName("objDoor4").transform.position;
					SetObjectiveMarker(pos, 0.5f);
				}
				else
				{
					HideObjectiveMarker();
				}
				DoorEntity door = GetEntityByTagName("objDoor4") as DoorEntity;
				// Advances as soon as the door is unlocked, with no gate.
				if(door.locked == false)
				{
					SetNextPage();//go to next page
				}
			}
			if(currentPass == TutorialPass.Draw)
			{
				if(guiManager.GetInputHandler().IsInUseMode()==false &&
				   mainCharacter.IsActionActive(Action.Use_Skill)==false &&
				   mainCharacter.IsActionPending(Action.Use_Skill)==false)
				{
					// The lockpick skill slot is turned into a screen rectangle with Convert from
					// its RectTransform.
					overlayRect = Convert((guiManager.gameGUI.LockpickSkillSlot.transform as RectTransform));
					highlightText = Texts.GetText("UI.Generic.LClick");
				}
				else
				{
					drawBox = false;
				}
			}
		}
		break;
		
		case TutorialPageID.lockpicks_open2:
		{
			if(currentPass == TutorialPass.Start)
			{
				Vector3 pos = ScriptEngine.GetInstance().FindFirstEntityWithTagName("objDoor4").transform.position;
				SetObjectiveMarker(pos);
				IsoCameraMovement.GetInstance().SetPosition(pos,true);
				// Takes the lockpicks back from the main character at the start of this page.
				mainCharacter.inventory.Remove(mainCharacter.inventory.FindItemByAssetID(lockpickHolder.itemData.assetID),9999);
				mainCharacter.inventory.Remove(mainCharacter.inventory.FindItemByAssetID(lockpickHolder.itemData.assetID),9999);//remove em
			}
		}
		break;
		
		case TutorialPageID.nade1:
		{
			if(currentPass == TutorialPass.Init)
			{
				EnableListedEntities(new string[]{"nades_frag","nade_me_frag"});
				mainCharacter = GetEntityByTagName("nades_frag") as UnitController;
				IsoCameraMovement.GetInstance().SetPosition(mainCharacter.transform.position);
				
				// Clears every object named "Incendiary_Nade_KS_FX(Clone)". GameObject.Find
				// returns one match at a time, and DestroyImmediate removes it before the next
				// search; a deferred Destroy would let Find return the same object again and never
				// end the loop.
				GameObject fireFx = null;
				while((fireFx = GameObject.Find("Incendiary_Nade_KS_FX(Clone)")) != null)
				{
					DestroyImmediate(fireFx);
				}
			}
			if(currentPass == TutorialPass.Start)
			{
				// Movement is blocked so the throw is made from where the unit stands.
				blockMove = true;
			}
			if(currentPass == TutorialPass.Update)
			{
				// The target marker shows only in use mode with ThrownWeapons, while no attack is
				// running or pending.
				if(guiManager.GetInputHandler().IsInUseMode()==true && guiManager.GetInputHandler().GetUsedSkill() == Skill.ThrownWeapons &&
				   !mainCharacter.IsAttacking() && !mainCharacter.IsAttackPending())
				{
					Vector3 pos = ScriptEngine.GetInstance().FindFirstEntityWithTagName("grenadeTarget").transform.position;
					SetObjectiveMarker(pos);
				}
				else
				{
					HideObjectiveMarker();
				}

				// Advances 3 seconds after the frag target dies, through the shared gate.
				if(AreAllTaggedEntitiesDead("nade_me_frag") && Utilities.EveryUnscaledXSeconds("TutorialNextPageCondition", 3))
				{
					SetNextPage();
				}
				// Besides the usual injuries, running out of frag grenades also fails the chapter.
				if(mainCharacter.IsAlive()==false ||
				   mainCharacter.charInfo.status.knockedOut ||
				   mainCharacter.charInfo.status.leftArmBroken ||
				   mainCharacter.charInfo.status.rightArmBroken ||
				   (mainCharacter.charInfo.status.leftLegBroken &&
				 mainCharacter.charInfo.status.rightLegBroken)||
				   mainCharacter.inventory.GetAmountOfItem(fragnadeHolder.itemData.assetID)==0)
				{
					StartCoroutine("ChapterFailed");
				}
			}
			if(currentPass == TutorialPass.Draw)
			{
				// The thrown-skill hint hides once use mode starts, while an attack is under way,
				// or after the target is dead.
				if(guiManager.GetInputHandler().IsInUseMode()==false &&
				   !mainCharacter.IsAttacking() && !mainCharacter.IsAttackPending() &&
				   !AreAllTaggedEntitiesDead("nade_me_frag"))
				{
					overlayRect = Convert((guiManager.gameGUI.ThrownSkillSlot.transform as RectTransform));
					highlightText = Texts.GetText("UI.Generic.LClick");
				}
				else
				{
					drawBox = false;
				}
			}
		}
		break;
		
		case TutorialPageID.nade_swap:
		{
			if(currentPass == TutorialPass.Init)
			{
				EnableListedEntities(new string[]{"nades_fire","nade_me_fire"});
				mainCharacter = GetEntityByTagName("nades_fire") as UnitController;
				IsoCameraMovement.GetInstance().SetPosition(mainCharacter.transform.position);
				GameObject fireFx = null;
				// Clears leftover incendiary effects the same way as nade1 before the fire-grenade
				// lesson.
				while((fireFx = GameObject.Find("Incendiary_Nade_KS_FX(Clone)")) != null)
				{
					DestroyImmediate(fireFx);
				}
			}
			if(currentPass == TutorialPass.Start)
			{
				blockMove = true;
			}
			if(currentPass == TutorialPass.Update)
			{
				// Advances once the last thrown item is the fire grenade. lastUsedThrownItem is
				// dereferenced without a check, so the unit must already have one.
				if(mainCharacter.lastUsedThrownItem.itemData.assetID == firenadeHolder.itemData.assetID)
				{
					SetNextPage();
				}
				// Entering use mode with any other thrown item is cancelled with CantDoThat, so
				// the player must switch in the picker first.
				if(guiManager.GetInputHandler().IsInUseMode()==true && mainCharacter.lastUsedThrownItem.itemData.assetID != firenadeHolder.itemData.assetID)
				{
					guiManager.GetInputHandler().StopUseMode();
					CantDoThat();
				}
				// Killing the target while still on this page completes the chapter directly.
				if(AreAllTaggedEntitiesDead("nade_me_fire") && Utilities.EveryUnscaledXSeconds("TutorialNextPageCondition", 2))
				{
					StartCoroutine("ChapterCompleted");
				}
				if(mainCharacter.IsAlive()==false ||
				   mainCharacter.charInfo.status.knockedOut ||
				   mainCharacter.charInfo.status.leftArmBroken ||
				   mainCharacter.charInfo.status.rightArmBroken ||
				   (mainCharacter.charInfo.status.leftLegBroken &&
				 mainCharacter.charInfo.status.rightLegBroken)||
				   mainCharacter.inventory.GetAmountOfItem(firenadeHolder.itemData.assetID)==0)
				{
					StartCoroutine("ChapterFailed");
				}
			}
			if(currentPass == TutorialPass.Draw)
			{
				if(guiManager.gameGUI.showSkillItemPicker == false)
				{
					overlayRect = Convert((guiManager.gameGUI.ThrownSkillSlot.transform as RectTransform));
					highlightText = Texts.GetText("UI.Generic.RClick");
				}
				else
				{
					// Finds the picker slot that holds the fire grenade; the loop keeps the last
					// match. Slots are 158 apart from an offset of 32, so index 2 gives x = 32 + 2
					// * 158 = 348.
					int ind = -1;
					for(int i =0; i< guiManager.gameGUI.thrownPickerSlots.Count; i++)
					{
						if(guiManager.gameGUI.thrownPickerSlots[i].itemData.assetID == firenadeHolder.itemData.assetID)
						{
							ind = i;
						}
					}
					if(ind > -1)
					{
						overlayRect = ScaledSubRect(guiManager.gameGUI.itemSelectorRect,32+(ind*158),23f,150f,150f);
					}
					boxText = Texts.GetText("Tutorial.nade_swap.Explanation2");
				}
			}
		}
		break;
		
		case TutorialPageID.nade2:
		{
			if(currentPass == TutorialPass.Start)
			{
				blockMove = true;
			}
			if(currentPass == TutorialPass.Update)
			{
				// Same marker rule as nade1, now aimed at "grenadeTarget2".
				if(guiManager.GetInputHandler().IsInUseMode()==true && guiManager.GetInputHandler().GetUsedSkill() == Skill.ThrownWeapons &&
				   !mainCharacter.IsAttacking() && !mainCharacter.IsAttackPending())
				{
					Vector3 pos = ScriptEngine.GetInstance().FindFirstEntityWithTagName("grenadeTarget2").transform.position;
					SetObjectiveMarker(pos);
				}
				else
				{
					HideObjectiveMarker();
				}
				if(AreAllTaggedEntitiesDead("nade_me_fire") && Utilities.EveryUnscaledXSeconds("TutorialNextPageCondition", 2))
				{
					StartCoroutine("ChapterCompleted");
				}
				if(mainCharacter.IsAlive()==false ||
				   mainCharacter.charInfo.status.knockedOut ||
				   mainCharacter.charInfo.status.leftArmBroken ||
				   mainCharacter.charInfo.status.rightArmBroken ||
				   (mainCharacter.charInfo.status.leftLegBroken &&
				 mainCharacter.charInfo.status.rightLegBroken)||
				   mainCharacter.inventory.GetAmountOfItem(firenadeHolder.itemData.assetID)==0)
				{
					StartCoroutine("ChapterFailed");
				}
				
				// Switching back to another thrown item stops use mode and rewinds currentpageId
				// to nade_swap without running its Start. This runs after the failure checks, so
				// both can act in the same frame.
				if(mainCharacter.lastUsedThrownItem.itemData.assetID != firenadeHolder.itemData.assetID)
				{
					guiManager.GetInputHandler().StopUseMode();
					currentpageId = TutorialPageID.nade_swap;//go back
				}
			}
			if(currentPass == TutorialPass.Draw)
			{
				// The hint shows only when the picker is closed, use mode is off, no attack is
				// running and the target still lives.
				if(guiManager.gameGUI.showSkillItemPicker==false && guiManager.GetInputHandler().IsInUseMode()==false &&
				   !mainCharacter.IsAttacking() && !mainCharacter.IsAttackPending() &&
				   !AreAllTaggedEntitiesDead("nade_me_fire"))
				{
					overlayRect = Convert((guiManager.gameGUI.ThrownSkillSlot.transform as RectTransform));
					highlightText = Texts.GetText("UI.Generic.LClick");
				}
				else 
				{
					drawBox = false;
				}
			}
		}
		break;
		
		case TutorialPageID.stop:
		{
			if(currentPass == TutorialPass.Init)
			{
				// Sets up the stop chapter and clears leftover incendiary effects as the grenade
				// pages do.
				EnableListedEntities(new string[]{"stopmovement"});
				mainCharacter = GetEntityByTagName("stopmovement") as UnitController;
				IsoCameraMovement.GetInstance().SetPosition(mainCharacter.transform.position);
				
				GameObject fireFx = null;
				while((fireFx = GameObject.Find("Incendiary_Nade_KS_FX(Clone)")) != null)
				{
					DestroyImmediate(fireFx);
				}
			}
			// Advances on a Stop press only while the main character is moving; pressing while
			// standing still does nothing.
			if(currentPass == TutorialPass.Update && guiManager.GetInputHandler().GetButtonDown(Controls.Stop) && mainCharacter.IsMoving() == true)
			{
				SetNextPage();
			}
		}
		break;
		
		case TutorialPageID.stop2:
		{
			if(currentPass == TutorialPass.Update && guiManager.GetInputHandler().GetButtonDown(Controls.Stop) && mainCharacter.IsMoving() == true)
			{
				SetNextPage();
			}
		}
		break;
		
		case TutorialPageID.stopAndAttack_Kill:
		{
			if(currentPass == TutorialPass.Init)
			{
				EnableListedEntities(new string[]{"stopkill","stop_kill_me"});
				mainCharacter = GetEntityByTagName("stopkill") as UnitController;
				IsoCameraMovement.GetInstance().SetPosition(mainCharacter.transform.position);
			}
			if(currentPass == TutorialPass.Start)
			{
				// Resets zoom and rotation, makes the camera follow the main character, and sends
				// it walking to "stopKillEndPos" with input ignored. It also primes the
				// "TutorialIdleCount" key used by the patrol loop.
				IsoCameraMovement.GetInstance().SetZoom(IsoCameraMovement.GetInstance().defaultZoom);
				IsoCameraMovement.GetInstance().SetRotation(IsoCameraMovement.GetInstance().defaultRotation);
				IsoCameraMovement.GetInstance().FollowObject(mainCharacter.gameObject);
				mainCharacter.MoveToPoint((ScriptEngine.GetInstance().FindFirstEntityWithTagName("stopKillEndPos") as Entity).transform.position,false);
				InputHandler.ignoreInput = true;
				Utilities.EveryUnscaledXSeconds("TutorialIdleCount", 2,true);
			}
			if(currentPass == TutorialPass.Update)
			{
				// Stop works as press-and-hold: pressing while moving calls StopActions, and
				// releasing calls ResumeActions.
				if(guiManager.GetInputHandler().GetButtonDown(Controls.Stop) && mainCharacter.IsMoving() == true)
				{
					mainCharacter.StopActions();
				}
				if(guiManager.GetInputHandler().GetButtonUp(Controls.Stop))
				{
					mainCharacter.ResumeActions();
				}				
				// Completes, with no gate, once "stop_kill_me" is dead.
				if(AreAllTaggedEntitiesDead("stop_kill_me"))
				{
					StartCoroutine("ChapterCompleted");
				}
				//player loop
				Vector3 pos = ScriptEngine.GetInstance().FindFirstEntityWithTagName("stopKillEndPos").transform.position;
				// The unit patrols between originalPosition and stopKillEndPos. If it idles, both
				// moves are queued every 2 seconds.
				if(mainCharacter.IsActionActive(Action.Idle) && Utilities.EveryUnscaledXSeconds("TutorialIdleCount", 2))
				{
					mainCharacter.ClearTaskQueue(Action.Stop);
					mainCharacter.taskQueue.Add(UnitController.MoveAction.CreateTask(pos,false));//goto the next pos
					mainCharacter.taskQueue.Add(UnitController.MoveAction.CreateTask(mainCharacter.originalPosition,false));//goto the next pos
				}
				// Arriving within 1 unit of either end clears the queue and queues the other end,
				// which keeps the loop going without waiting for the idle check.
				if(Vector3.Distance(mainCharacter.transform.position, mainCharacter.originalPosition) < 1)
				{//fast fwd anim
					mainCharacter.ClearTaskQueue(Action.Stop);
					mainCharacter.taskQueue.Add(UnitController.MoveAction.CreateTask(pos,false));//goto the next pos
				}
				if(Vector3.Distance(mainCharacter.transform.position, pos) < 1)
				{//fast fwd anim
					mainCharacter.ClearTaskQueue(Action.Stop);
					mainCharacter.taskQueue.Add(UnitController.MoveAction.CreateTask(mainCharacter.originalPosition,false));//goto the next pos
				}
			}
		}
		break;
		
		case TutorialPageID.stopAndChop:
		{
			if(currentPass == TutorialPass.Init)
			{
				EnableListedEntities(new string[]{"stopChop","stop_chop_me"});
				mainCharacter = GetEntityByTagName("stopChop") as UnitController;
				IsoCameraMovement.GetInstance().SetPosition(mainCharacter.transform.position);
			}
			if(currentPass == TutorialPass.Start)
			{
				// Same setup as stopAndAttack_Kill; the target is "stop_chop_me" on the same
				// stopKillEndPos path.
				IsoCameraMovement.GetInstance().SetZoom(IsoCameraMovement.GetInstance().defaultZoom);
				IsoCameraMovement.GetInstance().SetRotation(IsoCameraMovement.GetInstance().defaultRotation);
				IsoCameraMovement.GetInstance().FollowObject(mainCharacter.gameObject);
				mainCharacter.MoveToPoint((ScriptEngine.GetInstance().FindFirstEntityWithTagName("stopKillEndPos") as Entity).transform.position,false);
				InputHandler.ignoreInput = true;
				Utilities.EveryUnscaledXSeconds("TutorialIdleCount", 2,true);
			}
			if(currentPass == TutorialPass.Update)
			{
				// Same hold-to-stop, completion and patrol logic as stopAndAttack_Kill.
				if(guiManager.GetInputHandler().GetButtonDown(Controls.Stop) && mainCharacter.IsMoving() == true)
				{
					mainCharacter.StopActions();
				}
				if(guiManager.GetInputHandler().GetButtonUp(Controls.Stop))
				{
					mainCharacter.ResumeActions();
				}				
				if(AreAllTaggedEntitiesDead("stop_chop_me"))
				{
					StartCoroutine("ChapterCompleted");
				}
				//player loop
				Vector3 pos = ScriptEngine.GetInstance().FindFirstEntityWithTagName("stopKillEndPos").transform.position;
				if(mainCharacter.IsActionActive(Action.Idle) && Utilities.EveryUnscaledXSeconds("TutorialIdleCount", 2))
				{
					mainCharacter.ClearTaskQueue(Action.Stop);
					mainCharacter.taskQueue.Add(UnitController.MoveAction.CreateTask(pos,false));//goto the next pos
					mainCharacter.taskQueue.Add(UnitController.MoveAction.CreateTask(mainCharacter.originalPosition,false));//goto the next pos
				}
				if(Vector3.Distance(mainCharacter.transform.position, mainCharacter.originalPosition) < 1)
				{//fast fwd anim
					mainCharacter.ClearTaskQueue(Action.Stop);
					mainCharacter.taskQueue.Add(UnitController.MoveAction.CreateTask(pos,false));//goto the next pos
				}
				if(Vector3.Distance(mainCharacter.transform.position, pos) < 1)
				{//fast fwd anim
					mainCharacter.ClearTaskQueue(Action.Stop);
					mainCharacter.taskQueue.Add(UnitController.MoveAction.CreateTask(mainCharacter.originalPosition,false));//goto the next pos
				}
			}
		}
		break;
		
		
		
		
		case TutorialPageID.freePlay1_Intro:
		{
			if(currentPass == TutorialPass.Init)
			{//clean up
				EnableListedEntities(new string[]{"kick_raider_ass","objDoor5", "raider_ass", "freeplay_item", "freeplayDoor"});
				mainCharacter = GetEntityByTagName("kick_raider_ass") as UnitController;
				IsoCameraMovement.GetInstance().SetPosition(mainCharacter.transform.position);
				
				// Adds an objective with the id "tutorial.freeplay1" and a localized description
				// to the mission list, and stops any running ShowGaragePath.
				Objective objective = new Objective();
				objective.objectiveID = "tutorial.freeplay1";
				objective.objectiveDescription = Texts.GetText("Tutorial.freePlay1_Intro.Explanation");
				GameManager.GetInstance().currentMissionObjectives.Add(objective);
				StopCoroutine("ShowGaragePath");
			}
		}
		break;
		
		case TutorialPageID.freePlay1:
		{
			if(currentPass == TutorialPass.Start)
			{
				// Stops ShowGaragePath before starting it again by name, so showing this page
				// twice does not run two copies.
				StopCoroutine("ShowGaragePath");
				StartCoroutine("ShowGaragePath");
				SetObjectiveMarker(GetEntityByTagName("garageCamPos3").transform.position+Vector3.forward);
			}
			if(currentPass == TutorialPass.Update)
			{
				// Death fails and reaching within 2 units of "garageCamPos3" completes, both
				// without a gate.
				if(mainCharacter.IsAlive()==false)
				{
					StartCoroutine("ChapterFailed");
				}			
				Vector3 pos = ScriptEngine.GetInstance().FindFirstEntityWithTagName("garageCamPos3").transform.position;
				if(Vector3.Distance(pos, mainCharacter.transform.position)<2)
				{//reached the target
					StartCoroutine("ChapterCompleted");
				}
			}
		}
		break;
		
		
		

		case TutorialPageID.forcefire_demo:
		{
			if(currentPass == TutorialPass.Init)
			{
				EnableListedEntities(new string[]{"guessing_target", "target_raider"});
				mainCharacter = GetEntityByTagName("guessing_target") as UnitController;
				// Gives the main character 20 spent points of dodge chance and then recalculates
				// its properties.
				mainCharacter.charInfo.spentStatPoints.dodgeChance = 20;
				mainCharacter.charInfo.CalculateCurrentProperties();
				IsoCameraMovement.GetInstance().SetPosition(mainCharacter.transform.position);
				forceFireCounter = 0;
				Item wpn = mainCharacter.activeWeaponController.GetWeaponItem();
				// The weapon's itemData is replaced with the result of LazyClone before the edits.
				// The edits slow aiming by -80, set a magazine of 100 and zero the first fire
				// mode's cooldown, then the controller recalculates, switches to that mode and
				// reloads.
				wpn.itemData = Utilities.LazyClone<ItemData>(wpn.itemData);
				wpn.itemData.weaponDefinition.baseProperties.aimSpeedModifier = -80;
				wpn.itemData.weaponDefinition.baseProperties.magazineSize = 100;
				wpn.itemData.weaponDefinition.fireModes[0].cooldown = 0;
				wpn.weaponController.CalculateCurrentProperties();
				wpn.weaponController.SetCurrentMode(wpn.itemData.weaponDefinition.fireModes[0]);
				wpn.weaponController.ReloadNow(mainCharacter.inventory,null,true);
				SetUnitThatShudBeSelected(mainCharacter, wpn);
				UnitController enemy = GetEntityByTagName("target_raider") as UnitController;
				Item wpn2 = enemy.activeWeaponController.GetWeaponItem();
				// The raider's weapon gets the same LazyClone step, then criticalChanceModifier
				// -200.
				wpn2.itemData = Utilities.LazyClone<ItemData>(wpn2.itemData);
				wpn2.itemData.weaponDefinition.baseProperties.criticalChanceModifier = -200;
				wpn2.weaponController.CalculateCurrentProperties();
				// Input, the inventory and force fire are all blocked for this watch-only demo.
				// forcefire_kill lifts input and force fire.
				InputHandler.ignoreInput = true;
				blockInventory = true;
				blockForceFire = true;
			}
			if(currentPass == TutorialPass.Start)
			{
				Vector3 pos_out = ScriptEngine.GetInstance().FindFirstEntityWithTagName("target_raider_pos_out").transform.position;
				IsoCameraMovement.GetInstance().SetZoom(IsoCameraMovement.GetInstance().defaultZoom,true);
				// The camera goes to the midpoint between the player and pos_out; for example
				// (0,0,0) and (10,0,4) give (5,0,2).
				IsoCameraMovement.GetInstance().SetPosition((mainCharacter.transform.position+pos_out)/2f,true,1f);
				InputHandler.ignoreInput = true;
			}
			if(currentPass == TutorialPass.Update)
			{//execute FF until condition is met to proceed
				UnitController target = GetEntityByTagName("target_raider") as UnitController;
				Vector3 pos_in = ScriptEngine.GetInstance().FindFirstEntityWithTagName("target_raider_pos_in").transform.position;
				Vector3 pos_out = ScriptEngine.GetInstance().FindFirstEntityWithTagName("target_raider_pos_out").transform.position;
				// Each time the raider idles within 1 unit of target_raider_pos_in, it is sent to
				// pos_out, made to aim at the main character and sent back, and forceFireCounter
				// rises by one.
				if(Vector3.Distance(pos_in, target.transform.position)<1 &&
				   target.IsActionActive(Action.Idle))
				{
					target.taskQueue.Add(UnitController.MoveAction.CreateTask(pos_out,false));//goto to pos_out
					target.taskQueue.Add(UnitController.AimAction.CreateTask(mainCharacter));//aim at player
					target.taskQueue.Add(UnitController.MoveAction.CreateTask(pos_in,false));//goto to pos_in
					forceFireCounter++;
				}
				// The page advances on the frame the fifth round is queued, when forceFireCounter
				// reaches 5.
				if(forceFireCounter >= 5)
				{//done
					SetNextPage();
				}
			}
		}//end section
		break;

		case TutorialPageID.forcefire_kill:
		{
			if(currentPass == TutorialPass.Start)
			{
				// Lifts the force-fire block and the input lock so the player can act.
				blockForceFire = false;
				InputHandler.ignoreInput = false;
			}
			if(currentPass == TutorialPass.Update)
			{//execute FF until target dies
				UnitController target = GetEntityByTagName("target_raider") as UnitController;
				Vector3 pos_in = ScriptEngine.GetInstance().FindFirstEntityWithTagName("target_raider_pos_in").transform.position;
				Vector3 pos_out = ScriptEngine.GetInstance().FindFirstEntityWithTagName("target_raider_pos_out").transform.position;
				// The same out-aim-back loop continues while the player tries to kill the raider.
				if(Vector3.Distance(pos_in, target.transform.position)<1 &&
				   target.IsActionActive(Action.Idle))
				{
					target.SetSneakRPC(true);//no view cone
					target.taskQueue.Add(UnitController.MoveAction.CreateTask(pos_out,false));//goto to pos_out
					target.taskQueue.Add(UnitController.AimAction.CreateTask(mainCharacter));//aim at player
					target.taskQueue.Add(UnitController.MoveAction.CreateTask(pos_in,false));//goto to pos_in
					forceFireCounter++;
				}
				// Completes on the raider's death, with no gate; failure is tested separately
				// below.
				if(target.IsAlive()==false)
				{//done
					StartCoroutine("ChapterCompleted");
				}
				if(mainCharacter.IsAlive()==false ||
				   mainCharacter.charInfo.status.knockedOut ||
				   mainCharacter.charInfo.status.leftArmBroken ||
				   mainCharacter.charInfo.status.rightArmBroken ||
				   (mainCharacter.charInfo.status.leftLegBroken &&
				 mainCharacter.charInfo.status.rightLegBroken) ||
				   weaponDropped)
				{
					StartCoroutine("ChapterFailed");
				}
			}
			if(currentPass == TutorialPass.Draw)
			{
				Vector3 pos_out = ScriptEngine.GetInstance().FindFirstEntityWithTagName("target_raider_pos_out").transform.position;
				// WorldToScreenPoint measures y from the bottom of the screen, so Screen.height -
				// pos.y turns it into a top-down GUI coordinate. The zero-size rect marks a single
				// point for the up arrow.
				Vector3 pos = Camera.main.WorldToScreenPoint(pos_out);
				overlayRect = new Rect(pos.x, Screen.height-pos.y,0,0);
				arrowUP = true;
			}
		}//end section
		break;
		
		case TutorialPageID.bazooka:
		{
			if(currentPass == TutorialPass.Init)
			{
				EnableListedEntities(new string[]{"ground_fire","ground_fire_raider"});
				mainCharacter = GetEntityByTagName("ground_fire") as UnitController;
				IsoCameraMovement.GetInstance().SetPosition(mainCharacter.transform.position);
				// Stops ShowGaragePath, in case it is still running from freePlay1.
				StopCoroutine("ShowGaragePath");
			}
			if(currentPass == TutorialPass.Start)
			{
				Vector3 pos_target = GetEntityByTagName("ground_fire_marker").transform.position;
				// The marker and camera go to "ground_fire_marker", and the active weapon is
				// forced as the selection.
				SetObjectiveMarker(pos_target);
				IsoCameraMovement.GetInstance().SetPosition(pos_target,true,1);
				SetUnitThatShudBeSelected(mainCharacter, mainCharacter.activeWeaponController.GetWeaponItem());
				blockForceFire = false;
			}
			if(currentPass == TutorialPass.Update)
			{
				// Failure is tested first and completion is an else-if, so the chapter cannot both
				// fail and complete in one frame. Either way, the marker is hidden.
				if(mainCharacter.IsAlive()==false ||
				   mainCharacter.charInfo.status.knockedOut ||
				   mainCharacter.charInfo.status.leftArmBroken ||
				   mainCharacter.charInfo.status.rightArmBroken ||
				   (mainCharacter.charInfo.status.leftLegBroken &&
				 mainCharacter.charInfo.status.rightLegBroken) ||
				   weaponDropped)
				{
					StartCoroutine("ChapterFailed");
					HideObjectiveMarker();
				}
				else if(AreAllTaggedEntitiesDead("ground_fire_raider"))
				{
					StartCoroutine("ChapterCompleted");
					HideObjectiveMarker();
				}
			}
		}//end section
		break;

			
		case TutorialPageID.forcefire3_A:
		{
			if(currentPass == TutorialPass.Init)
			{
				EnableListedEntities(new string[]{"target_prio","melee_prio","sux_rifle_prio","sux_sniper_piro"});
				mainCharacter = GetEntityByTagName("target_prio") as UnitController;
				// Gives the main character 10 spent points of dodge chance, pauses time and blocks
				// the inventory.
				mainCharacter.charInfo.spentStatPoints.dodgeChance = 10;
				mainCharacter.charInfo.CalculateCurrentProperties();
				IsoCameraMovement.GetInstance().SetPosition(mainCharacter.transform.position);
				Time.timeScale = 0;
				blockInventory = true;
			}
			if(currentPass == TutorialPass.Start)
			{
				Time.timeScale = 0;
				// The camera goes to the midpoint between the sniper and the main character at the
				// farthest zoom.
				IsoCameraMovement.GetInstance().PositionCamera((GetEntityByTagName("sux_sniper_piro").transform.position+mainCharacter.transform.position)/2f,
				                                                IsoCameraMovement.GetInstance().defaultRotation,
				                                                IsoCameraMovement.GetInstance().farthestZoom,true,1);
				UnitController sniper = GetEntityByTagName("sux_sniper_piro") as UnitController;
				UnitController rifle = GetEntityByTagName("sux_rifle_prio") as UnitController;
				UnitController melee = GetEntityByTagName("melee_prio") as UnitController;
				// All three enemies are told to shoot the main character at once while time is
				// stopped.
				sniper.ShootEntity(mainCharacter.photonView.viewID);
				rifle.ShootEntity(mainCharacter.photonView.viewID);
				melee.ShootEntity(mainCharacter.photonView.viewID);
				SetUnitThatShudBeSelected(mainCharacter, mainCharacter.activeWeaponController.GetWeaponItem());
			}
			if(currentPass == TutorialPass.Update)
			{
				UnitController sniper = GetEntityByTagName("sux_sniper_piro") as UnitController;
				UnitController rifle = GetEntityByTagName("sux_rifle_prio") as UnitController;
				UnitController melee = GetEntityByTagName("melee_prio") as UnitController;
				// Behaviour is written as Passive every frame; forcefire3_C writes Aggressive
				// instead.
				mainCharacter.currentBehavior = Behavior.Passive;
				if(mainCharacter.IsActionPending(Action.Aim) ||
				   mainCharacter.IsActionActive(Action.Aim))
				{
					// Time resumes only when the player's aim, active or pending, is on the
					// sniper's view id. Aiming at anyone else leaves the game paused.
					if(mainCharacter.targetEntity == sniper.photonView.viewID)
					{
						Time.timeScale = 1;//let him shoot the sniper any time
					}
				}
				// Advances 2 seconds after the sniper dies.
				if(sniper.IsAlive()==false && Utilities.EveryUnscaledXSeconds("TutorialNextPageCondition", 2))
				{//done
					SetNextPage();
				}
				if(sniper.IsAlive() && rifle.IsAlive()==false || melee.IsAlive()==false
				   && chapterComplete==false && chapterFailedBoom==false && chapterFading==false)
				{
					StartCoroutine("ChapterFailed");
				}
				// weaponDropped fails only while no chapter end is under way (chapterComplete,
				// chapterFailedBoom and chapterFading all false). The injury causes fail
				// regardless.
				if(mainCharacter.IsAlive()==false ||
				   mainCharacter.charInfo.status.knockedOut ||
				   mainCharacter.charInfo.status.leftArmBroken ||
				   mainCharacter.charInfo.status.rightArmBroken ||
				   (mainCharacter.charInfo.status.leftLegBroken &&
				 mainCharacter.charInfo.status.rightLegBroken) ||
				   (weaponDropped && chapterComplete==false && chapterFailedBoom==false && chapterFading==false))
				{
					StartCoroutine("ChapterFailed");
				}
			}
			if(currentPass == TutorialPass.Draw)
			{
				UnitController sniper = GetEntityByTagName("sux_sniper_piro") as UnitController;
				// An up arrow is drawn at the sniper's screen point while it lives, and the box is
				// hidden after.
				if(sniper.IsAlive())
				{//draw arrows
					Vector3 pos_out = sniper.transform.position;
					Vector3 pos = Camera.main.WorldToScreenPoint(pos_out);
					overlayRect = new Rect(pos.x, Screen.height-pos.y,0,0);
					arrowUP = true;
				}
				else
				{
					drawBox = false;//hide it
				}
			}
		}//end section
		break;
		
		
		
		case TutorialPageID.forcefire3_B:
		{
			if(currentPass == TutorialPass.Start)
			{
				// Pauses time again for the second target.
				Time.timeScale = 0;
			}
			if(currentPass == TutorialPass.Update)
			{
				UnitController rifle = GetEntityByTagName("sux_rifle_prio") as UnitController;
				UnitController melee = GetEntityByTagName("melee_prio") as UnitController;
				mainCharacter.currentBehavior = Behavior.Passive;
				if(mainCharacter.IsActionPending(Action.Aim) ||
				   mainCharacter.IsActionActive(Action.Aim))
				{
					// Time resumes only when the aim is on the rifle unit.
					if(mainCharacter.targetEntity == rifle.photonView.viewID)
					{
						Time.timeScale = 1;//let him shoot the rifle guy any time
					}
				}
				if(rifle.IsAlive()==false && Utilities.EveryUnscaledXSeconds("TutorialNextPageCondition", 2))
				{//done
					SetNextPage();
				}
				// Fails if the melee unit dies while the rifle unit lives, which keeps the kill
				// order sniper, rifle, melee.
				if(rifle.IsAlive() && melee.IsAlive()==false
				   && chapterComplete==false && chapterFailedBoom==false && chapterFading==false)
				{
					StartCoroutine("ChapterFailed");
				}
				if(mainCharacter.IsAlive()==false ||
				   mainCharacter.charInfo.status.knockedOut ||
				   mainCharacter.charInfo.status.leftArmBroken ||
				   mainCharacter.charInfo.status.rightArmBroken ||
				   (mainCharacter.charInfo.status.leftLegBroken &&
				 mainCharacter.charInfo.status.rightLegBroken) ||
				   (weaponDropped && chapterComplete==false && chapterFailedBoom==false && chapterFading==false))
				{
					StartCoroutine("ChapterFailed");
				}
			}
			if(currentPass == TutorialPass.Draw)
			{
				UnitController rifle = GetEntityByTagName("sux_rifle_prio") as UnitController;
				// Same arrow hint as forcefire3_A, now on the rifle unit.
				if(rifle.IsAlive())
				{//draw arrows
					Vector3 pos_out = rifle.transform.position;
					Vector3 pos = Camera.main.WorldToScreenPoint(pos_out);
					overlayRect = new Rect(pos.x, Screen.height-pos.y,0,0);
					arrowUP = true;
				}
				else
				{
					drawBox = false;//hide it
				}
			}
		}//end section
		break;
		
		
		case TutorialPageID.forcefire3_C:
		{
			if(currentPass == TutorialPass.Start)
			{
				// Time runs freely for the last target.
				Time.timeScale = 1;
			}
			if(currentPass == TutorialPass.Update)
			{
				// Behaviour is Aggressive here, and the melee unit's death completes the chapter
				// unless a chapter end is already under way.
				mainCharacter.currentBehavior = Behavior.Aggressive;
				UnitController melee = GetEntityByTagName("melee_prio") as UnitController;
				if(melee.IsAlive()==false
				   && chapterComplete==false && chapterFailedBoom==false && chapterFading==false)
				{
					StartCoroutine("ChapterCompleted");
				}
				if(mainCharacter.IsAlive()==false ||
				   mainCharacter.charInfo.status.knockedOut ||
				   mainCharacter.charInfo.status.leftArmBroken ||
				   mainCharacter.charInfo.status.rightArmBroken ||
				   (mainCharacter.charInfo.status.leftLegBroken &&
				 mainCharacter.charInfo.status.rightLegBroken) ||
				   (weaponDropped && chapterComplete==false && chapterFailedBoom==false && chapterFading==false))
				{
					StartCoroutine("ChapterFailed");
				}
			}
		}//end section
		break;
		
		
		case TutorialPageID.pick_up_repair_kit:
		{
			if(currentPass == TutorialPass.Init)
			{
				EnableListedEntities(new string[]{"car_stuff_1_ash", "car", "car_stuff_1_repairkit", "garageDoor"});
				mainCharacter = GetEntityByTagName("car_stuff_1_ash") as UnitController;
				IsoCameraMovement.GetInstance().SetPosition(mainCharacter.transform.position);
				IsoCameraMovement.GetInstance().SetZoom(IsoCameraMovement.GetInstance().defaultZoom);
				VehicleEntity ve = GetEntityByTagName("car") as VehicleEntity;
				// The car starts at a sixth of its maximum HP; for example a maximum of 600 gives
				// 100.
				ve.currentHP = ve.GetMaxHP()/6;
			}
			if(currentPass == TutorialPass.Start)
			{
				Vector3 pos = GetEntityByTagName("car_stuff_1_repairkit").transform.position;
				IsoCameraMovement.GetInstance().SetPosition(pos,true,1);
				SetObjectiveMarker(pos);
				blockDropItem = true;
			}
			if(currentPass == TutorialPass.Update)
			{
				// Picking up the repair kit hides the marker at once, and the page advances after
				// the one-second gate.
				if(mainCharacter.inventory.GetAmountOfItem(repairKitHolder.itemData.assetID) > 0)
				{
					HideObjectiveMarker();
					if(Utilities.EveryUnscaledXSeconds("TutorialNextPageCondition", 1))
						SetNextPage();
				}
				// This check reads the car field, while Init looked the vehicle up by the "car"
				// tag. Both must refer to the same vehicle for the failure check to watch the
				// damaged car.
				if(car.IsAlive()==false)
				{
					StartCoroutine("ChapterFailed");
				}
			}
		}
		break;
		
		
		case TutorialPageID.repair_car:
		{
			if(currentPass == TutorialPass.Start)
			{
				VehicleEntity veh = GetEntityByTagName("car") as VehicleEntity;
				// Start sets HP to a sixth of maximum again and blocks both dropping and the
				// inventory.
				veh.currentHP = veh.GetMaxHP()/6;
				blockDropItem = true;
				blockInventory = true;
			}
			if(currentPass == TutorialPass.Update)
			{
				VehicleEntity veh = GetEntityByTagName("car") as VehicleEntity;
				// The car marker, with radius 3, shows only in use mode with the Repair skill
				// while no Use_Skill action is active.
				if(guiManager.GetInputHandler().IsInUseMode()==true && guiManager.GetInputHandler().GetUsedSkill()==Skill.Repair && mainCharacter.IsActionActive(Action.Use_Skill)==false)
				{
					SetObjectiveMarker(veh.transform.position,3f);
				}
				else
				{
					HideObjectiveMarker();
				}
				// Advances when HP equals GetMaxHP exactly; the car's destruction fails the
				// chapter.
				if(veh.GetCurrentHP()==veh.GetMaxHP())
				{
					SetNextPage();
				}
				if(veh.IsAlive()==false)
				{
					StartCoroutine("ChapterFailed");
				}
			}
			if(currentPass == TutorialPass.Draw)
			{
				VehicleEntity veh = GetEntityByTagName("car") as VehicleEntity;
				// The repair-skill hint shows only while nothing is being picked or used and the
				// car is still below maximum HP.
				if(guiManager.gameGUI.showSkillItemPicker==false && guiManager.GetInputHandler().IsInUseMode()==false && mainCharacter.IsActionActive(Action.Use_Skill)==false &&
				   mainCharacter.IsActionPending(Action.Use_Skill)==false &&
				   veh.GetCurrentHP()<veh.GetMaxHP())
				{
					overlayRect = Convert((guiManager.gameGUI.RepairSkillSlot.transform as RectTransform));
					highlightText = Texts.GetText("UI.Generic.LClick");
				}
				else
				{
					drawBox = false;
				}
			}
		}
		break;
		
		
		case TutorialPageID.garage_new_unit:
		{
			if(currentPass == TutorialPass.Start)
			{
				// Enables the second unit, selects it, pauses time, and blocks the inventory, car
				// exit and input for this intro.
				EnableListedEntities(new string[]{"car_stuff_1_dog"});
				UnitController target = GetEntityByTagName("car_stuff_1_dog") as UnitController;
				guiManager.GetInputHandler().SelectUnit(target);
				IsoCameraMovement.GetInstance().SetPosition(target.transform.position,true,1);
				Time.timeScale = 0;
				blockInventory = true;
				blockExitCar = true;
				InputHandler.ignoreInput = true;
			}
		}
		break;
		
		case TutorialPageID.enter_car_all:
		{
			if(currentPass == TutorialPass.Start)
			{
				Vector3 pos = ScriptEngine.GetInstance().FindFirstEntityWithTagName("car").transform.position;
				SetObjectiveMarker(pos,3f);
				IsoCameraMovement.GetInstance().SetPosition(pos,true);
				// Input comes back here, after being ignored since garage_new_unit.
				InputHandler.ignoreInput = false;
			}
			if(currentPass == TutorialPass.Update)
			{
				VehicleEntity target = GetEntityByTagName("car") as VehicleEntity;
				// Overhead messages for both units are cleared every frame.
				GameManager.GetInstance().RemoveOverHeadMessages(GetEntityByTagName("car_stuff_1_ash").photonView.viewID);//clean old msgs
				GameManager.GetInstance().RemoveOverHeadMessages(GetEntityByTagName("car_stuff_1_dog").photonView.viewID);//clean old msgs
				UnitController lastok = GetEntityByTagName("car_stuff_1_dog") as UnitController;
				// Forces selection in order: the dog unit until it is in a vehicle, then the main
				// character, then it clears forced selection once both are in.
				if(lastok.currentVehicle == null)//shud be in yet
				{
					SetUnitThatShudBeSelected(lastok);
				}
				else if(mainCharacter.currentVehicle == null)//entering main now
				{
					SetUnitThatShudBeSelected(mainCharacter);
				}
				else
				{//done
					ClearForceSelection();
				}
				// Advances once the car reports at least 2 passengers.
				if(target.GetPassengerCount() >= 2)
				{
					SetNextPage();
				}
			}
		}//end section
		break;

		case TutorialPageID.swapping_seats_select_ash:
		{
			if(currentPass == TutorialPass.Start)
			{
				UnitController target = GetEntityByTagName("car_stuff_1_dog") as UnitController;
				// Seats are set explicitly: the main character goes to seat 2 and the dog to seat
				// 3, the car's seats 0 and 1 are set to 0, and seats 2 and 3 get the units' view
				// ids. Later pages then test for moves into seat 0 and seat 1.
				mainCharacter.SetVehicle(car.photonView.viewID,2,Vector3.zero);
				target.SetVehicle(car.photonView.viewID,3,Vector3.zero);
				car.SetPassenger(0,0);
				car.SetPassenger(0,1);
				car.SetPassenger(mainCharacter.photonView.viewID,2);
				car.SetPassenger(target.photonView.viewID,3);
				SetUnitThatShudBeSelected(mainCharacter);
				HideObjectiveMarker();
			}
			if(currentPass == TutorialPass.Update)
			{
				// Advances as soon as the main character is selected.
				if(mainCharacter.isSelected == true)
				{
					SetNextPage();
				}
			}
		}
		break;
		
		case TutorialPageID.switch_to_driver:
		{
			if(currentPass == TutorialPass.Start)
			{
				SetUnitThatShudBeSelected(mainCharacter);
			}
			if(currentPass == TutorialPass.Update)
			{
				// Advances, behind a 0.5-second gate, once the main character sits in seat 0.
				if(mainCharacter.currentSeat == 0 && Utilities.EveryUnscaledXSeconds("TutorialNextPageCondition", 0.5f))
				{
					SetNextPage();
				}
			}
			if(currentPass == TutorialPass.Draw)
			{
				// selectedUnit is dereferenced without a null check. The hint shows only while the
				// main character is selected, and is hidden whenever the car widget is inactive.
				if(guiManager.gameGUI.selectedUnit.Equals(mainCharacter))
				{
					overlayRect = ScaledSubRect(guiManager.gameGUI.carWidgetRect,16,63,64, 64);
				}
				if(guiManager.gameGUI.carWidgetRect.gameObject.activeInHierarchy==false)
				{
					drawBox = false;
				}
			}
		}
		break;
		
		
		case TutorialPageID.swapping_seats_select_dog:
		{
			if(currentPass == TutorialPass.Start)
			{
				UnitController target = GetEntityByTagName("car_stuff_1_dog") as UnitController;
				SetUnitThatShudBeSelected(target);
			}
			if(currentPass == TutorialPass.Update)
			{
				UnitController target = GetEntityByTagName("car_stuff_1_dog") as UnitController;
				// Advances one second after the dog unit is selected.
				if(target.isSelected == true && Utilities.EveryUnscaledXSeconds("TutorialNextPageCondition", 1))
				{
					SetNextPage();
				}
			}
		}
		break;
		
		case TutorialPageID.swapping_seats_gunner:
		{
			// Fetched before the pass tests, so Start, Update and Draw all use the same target.
			UnitController target = GetEntityByTagName("car_stuff_1_dog") as UnitController;
			if(currentPass == TutorialPass.Start)
			{
				SetUnitThatShudBeSelected(target);
			}
			if(currentPass == TutorialPass.Update)
			{
				// Advances, behind a 0.5-second gate, once the dog unit sits in seat 1.
				if(target.currentSeat == 1 && Utilities.EveryUnscaledXSeconds("TutorialNextPageCondition", 0.5f))
				{
					SetNextPage();
				}
			}
			if(currentPass == TutorialPass.Draw)
			{
				if(guiManager.gameGUI.selectedUnit.Equals(target))
				{
					overlayRect = ScaledSubRect(guiManager.gameGUI.carWidgetRect,93,63,64, 64);
				}
				if(guiManager.gameGUI.carWidgetRect.gameObject.activeInHierarchy==false)
				{
					drawBox = false;
				}
			}
		}
		break;


		case TutorialPageID.gunner_seat_loot_ammo:
		{
			if(currentPass == TutorialPass.Init)
			{
				EnableListedEntities(new string[]{"car_stuff_1_ash", "car_stuff_1_dog", "car", "car_stuff_1_repairkit", "garageDoor"});
				mainCharacter = GetEntityByTagName("car_stuff_1_ash") as UnitController;
				UnitController target = GetEntityByTagName("car_stuff_1_dog") as UnitController;
				// Places both units in the car through UnitEnter, selects the dog unit, and blocks
				// exiting and seat swapping.
				mainCharacter.SetVehicle(car.photonView.viewID,car.UnitEnter(mainCharacter),Vector3.zero);
				target.SetVehicle(car.photonView.viewID,car.UnitEnter(target),Vector3.zero);
				IsoCameraMovement.GetInstance().SetPosition(mainCharacter.transform.position);
				SetUnitThatShudBeSelected(target);
				guiManager.GetInputHandler().SelectUnit(target);
				blockExitCar = true;
				blockSeatSwap = true;
			}
			if(currentPass == TutorialPass.Start)
			{
				blockDropItem = true;
			}
			if(currentPass == TutorialPass.Update)
			{
				UnitController target = GetEntityByTagName("car_stuff_1_dog") as UnitController;
				// Advances once the car holds none of ammo556Holder's asset and the dog unit holds
				// some.
				if(car.inventory.GetAmountOfItem(ammo556Holder.itemData.assetID) == 0 &&
				   target.inventory.GetAmountOfItem(ammo556Holder.itemData.assetID) > 0)
				{
					SetNextPage();
				}
				// The inventory is allowed only while the dog unit is selected, and an inventory
				// opened for anyone else is closed every frame.
				blockInventory = !target.isSelected;
				if(!target.isSelected && guiManager.gameGUI.showInventory)
				{
					guiManager.gameGUI.CloseInventory();
				}
			}
			if(currentPass == TutorialPass.Draw)
			{
				UnitController target = GetEntityByTagName("car_stuff_1_dog") as UnitController;
				if(guiManager.gameGUI.showInventory)
				{
					Item riffleRounds = car.inventory.FindItemByAssetID(ammo556Holder.itemData.assetID);
					// If the rounds are still in the car's inventory, their cell is highlighted
					// for a right-click; if not, the usual invRect rectangle is marked.
					int index = car.inventory.items.IndexOf(riffleRounds);
					if(index >=0)
					{
						overlayRect = HighlightInvItem(guiManager.gameGUI.containerScrollRect,guiManager.gameGUI.containerScrollView.verticalNormalizedPosition,car.inventory,riffleRounds);
						highlightText = Texts.GetText("UI.Generic.RClick");
					}
					else
					{
						overlayRect = ScaledSubRect(guiManager.gameGUI.invRect,1439,1316,238,81);
					}
				}
				else if(car.inventory.GetAmountOfItem(ammo556Holder.itemData.assetID) > 0 && guiManager.gameGUI.selectedUnit.Equals(target))
				{
					overlayRect = ScaledSubRect(guiManager.gameGUI.middleRect,703-648,176,78,61);
				}
			}
		}
		break;
		
		
		case TutorialPageID.gunner_seat_reload:
		{
			if(currentPass == TutorialPass.Start)
			{
				closedInvYet = false;
			}
			if(currentPass == TutorialPass.Update)
			{
				UnitController target = GetEntityByTagName("car_stuff_1_dog") as UnitController;
				// Full means the loaded ammo equals the weapon definition's base magazineSize. The
				// inventory is closed once, guarded by closedInvYet.
				if(target.activeWeaponController.GetAmmoCount()==target.activeWeaponController.GetWeaponItem().itemData.weaponDefinition.baseProperties.magazineSize)
				{
					SetNextPage();
					if(closedInvYet == false)
					{
						closedInvYet = true;
						guiManager.gameGUI.CloseInventory();
					}
				}
				// If ammo is still in the car while the dog unit is selected, the page rewinds to
				// gunner_seat_loot_ammo without running its Start.
				if(car.inventory.GetAmountOfItem(ammo556Holder.itemData.assetID) > 0 && guiManager.gameGUI.selectedUnit.Equals(target))
				{
					currentpageId = TutorialPageID.gunner_seat_loot_ammo;
				}
			}
			if(currentPass == TutorialPass.Draw)
			{
				UnitController target = GetEntityByTagName("car_stuff_1_dog") as UnitController;
				if(guiManager.gameGUI.showInventory)
				{
					overlayRect = ScaledSubRect(guiManager.gameGUI.invRect,1439,1316,238,81);
				}
				else if(target.IsActionActive(Action.Reload)==false && target.IsActionPending(Action.Reload)==false)
				{
					overlayRect = ScaledSubRect(guiManager.gameGUI.middleRect,405,47,640,194);
					highlightText = Texts.GetText("UI.Generic.LClick");
				}
				else
				{
					drawBox = false;
				}
			}
		}
		break;
		
		
		case TutorialPageID.select_driver:
		{
			if(currentPass == TutorialPass.Start)
			{
				ClearForceSelection();
			}
			if(currentPass == TutorialPass.Update)
			{
				// Passes only when exactly one unit is selected and it sits in a vehicle in seat
				// 0.
				if(guiManager.GetInputHandler().GetSelectedUnits().Count == 1 && 
				   guiManager.GetInputHandler().GetSelectedUnits()[0].currentVehicle != null &&  //in car
				   guiManager.GetInputHandler().GetSelectedUnits()[0].currentSeat == 0 &&//select driver
				   Utilities.EveryUnscaledXSeconds("TutorialNextPageCondition", 0.5f)
				   )
				{
					SetNextPage();
				}
			}
			if(currentPass == TutorialPass.Draw)
			{
				UnitController target = GetDriverUnit();
				// The hint is placed by the driver's index in the local player's unit list, 194
				// apart from x = 80; for example, index 1 gives 80 + 194 = 274.
				int index = GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).units.IndexOf(target);
				overlayRect = ScaledSubRect(guiManager.gameGUI.middleRect,80+(index*194),-49,194,62);
			}
		}
		break;
		
		case TutorialPageID.drive_outside:
		{
			if(currentPass == TutorialPass.Start)
			{
				// Marks "carMove1" with radius 3, opens the garage door, forces selection of the
				// main character and spawns "car_raiders_1".
				Vector3 pos = ScriptEngine.GetInstance().FindFirstEntityWithTagName("carMove1").transform.position;
				SetObjectiveMarker(pos,3f);
				IsoCameraMovement.GetInstance().SetPosition(pos,true);
				OpenObjectiveDoor("garageDoor");
				SetUnitThatShudBeSelected(mainCharacter);
				EnableListedEntities(new string[]{"car_raiders_1"});
			}
			if(currentPass == TutorialPass.Update)
			{
				Vector3 pos = ScriptEngine.GetInstance().FindFirstEntityWithTagName("carMove1").transform.position;
				// Advances within 5 units of carMove1 or when the car is destroyed. The destroyed
				// case also starts ChapterFailed in the same frame.
				if(Vector3.Distance(pos, car.transform.position)<5 || car.IsAlive()==false)
				{
					SetNextPage();
				}
				if(car.IsAlive()==false)
				{
					StartCoroutine("ChapterFailed");
				}
			}
		}//end section
		break;
		
		case TutorialPageID.drive_2:
		{
			if(currentPass == TutorialPass.Start)
			{
				Vector3 pos = ScriptEngine.GetInstance().FindFirstEntityWithTagName("carMove2").transform.position;
				SetObjectiveMarker(pos,3f);
				IsoCameraMovement.GetInstance().SetPosition(pos,true);
			}
			if(currentPass == TutorialPass.Update)
			{
				Vector3 pos = ScriptEngine.GetInstance().FindFirstEntityWithTagName("carMove2").transform.position;
				// Same as drive_outside, with "carMove2" and a 3-unit radius.
				if(Vector3.Distance(pos, car.transform.position)<3 || car.IsAlive()==false)
				{
					SetNextPage();
				}
				if(car.IsAlive()==false)
				{
					StartCoroutine("ChapterFailed");
				}
			}
		}
		break;
		
		case TutorialPageID.drive_to_obstruction:
		{
			if(currentPass == TutorialPass.Start)
			{
				Vector3 pos = ScriptEngine.GetInstance().FindFirstEntityWithTagName("carMove3").transform.position;
				SetObjectiveMarker(pos,3f);
				IsoCameraMovement.GetInstance().SetPosition(pos,true);
			}
			if(currentPass == TutorialPass.Update)
			{
				// Completes once all "car_raiders_1" are dead; losing the car fails.
				if(AreAllTaggedEntitiesDead("car_raiders_1"))
				{
					HideObjectiveMarker();
					StartCoroutine("ChapterCompleted");
				}
				if(car.IsAlive()==false)
				{
					StartCoroutine("ChapterFailed");
				}
			}
		}
		break;

		case TutorialPageID.plant_minesA:
		{
			if(currentPass == TutorialPass.Init)
			{
				EnableListedEntities(new string[]{"setting_mines","mines_door1","mines_door2", "mines_door3"});
				mainCharacter = GetEntityByTagName("setting_mines") as UnitController;
				IsoCameraMovement.GetInstance().SetPosition(mainCharacter.transform.position);
				// Resets the mine counter to 1 and blocks the inventory.
				plantMineCounter = 1;
				blockInventory = true;
			}
			if(currentPass == TutorialPass.Update)
			{
				if(guiManager.GetInputHandler().IsInUseMode()==true && guiManager.GetInputHandler().GetUsedSkill()==Skill.Traps && mainCharacter.IsActionActive(Action.Use_Skill)==false)
				{
					// The marker goes to the tag "mines_plantpos_" plus the counter, so a counter
					// of 3 looks up "mines_plantpos_3", with a radius of 0.3.
					SetObjectiveMarker((GetEntityByTagName("mines_plantpos_"+plantMineCounter)as Entity).transform.position,0.3f);
				}
				else
				{
					HideObjectiveMarker();
				}
				
				// Starting at 1 with a threshold of 6, the marker walks mines_plantpos_1 through
				// mines_plantpos_5 before the page advances.
				if(plantMineCounter >= 6)
				{
					SetNextPage();
				}
				if(mainCharacter.IsAlive()==false ||
				   mainCharacter.charInfo.status.knockedOut ||
				   mainCharacter.charInfo.status.leftArmBroken ||
				   mainCharacter.charInfo.status.rightArmBroken ||
				   (mainCharacter.charInfo.status.leftLegBroken &&
				 mainCharacter.charInfo.status.rightLegBroken) ||
				   weaponDropped)
				{
					StartCoroutine("ChapterFailed");
				}
			}
			if(currentPass == TutorialPass.Draw)
			{
				// The traps-skill hint shows only before use mode and while no Use_Skill action is
				// active or pending.
				if(guiManager.GetInputHandler().IsInUseMode()==false &&
				   mainCharacter.IsActionActive(Action.Use_Skill)==false &&
				   mainCharacter.IsActionPending(Action.Use_Skill)==false)
				{
					overlayRect = Convert((guiManager.gameGUI.TrapsSkillSlot.transform as RectTransform));
					highlightText = Texts.GetText("UI.Generic.LClick");
				}
				else
				{
					drawBox = false;
				}
			}//end section
		}//end section
		break;
		
		case TutorialPageID.plant_minesB:
		{
			if(currentPass == TutorialPass.Start)
			{
				// Marks "mines_pedestal_pos" and moves the camera there.
				Vector3 pos = (GetEntityByTagName("mines_pedestal_pos") as Entity).transform.position;
				SetObjectiveMarker(pos);
				IsoCameraMovement.GetInstance().SetPosition(pos,true,1);
			}
			if(currentPass == TutorialPass.Update)
			{
				Vector3 pos = ScriptEngine.GetInstance().FindFirstEntityWithTagName("mines_pedestal_pos").transform.position;
				// Reaching within 1 unit of the pedestal advances after a 0.5-second gate, and the
				// marker is hidden.
				if(Vector3.Distance(pos, mainCharacter.transform.position)<1 && Utilities.EveryUnscaledXSeconds("TutorialNextPageCondition", 0.5f))
				{
					HideObjectiveMarker();
					SetNextPage();
				}
				if(mainCharacter.IsAlive()==false ||
				   mainCharacter.charInfo.status.knockedOut ||
				   mainCharacter.charInfo.status.leftArmBroken ||
				   mainCharacter.charInfo.status.rightArmBroken ||
				   (mainCharacter.charInfo.status.leftLegBroken &&
				 mainCharacter.charInfo.status.rightLegBroken) ||
				   weaponDropped)
				{
					StartCoroutine("ChapterFailed");
				}
			}
		}//end section
		break;
		case TutorialPageID.plant_minesC:
		{
			if(currentPass == TutorialPass.Start)
			{
				// Shows the mined area from the farthest zoom and opens all three mine doors.
				IsoCameraMovement.GetInstance().PositionCamera(GetEntityByTagName("mines_plantpos_3").transform.position,IsoCameraMovement.GetInstance().defaultRotation,IsoCameraMovement.GetInstance().farthestZoom,true,1);
				OpenObjectiveDoor("mines_door1");//open up the sesame, lemme in
				OpenObjectiveDoor("mines_door2");//open up the sesame, lemme in
				OpenObjectiveDoor("mines_door3");//open up the sesame lemme out
				//spawn soup
				EnableListedEntities(new string[]{"mines_raider"});
				//raid pos 
				Vector3 pos = ScriptEngine.GetInstance().FindFirstEntityWithTagName("mines_pedestal_pos").transform.position;
				// Only entities that cast to UnitController are changed. Each gets 1 spent point
				// of movementSpeed, a recalculation and an order to walk to the pedestal.
				foreach(Entity ent in GetEntitiesByTagName("mines_raider"))
				{
					UnitController uc = ent as UnitController;
					if(uc != null)
					{
						//need time for 3 mines
						uc.charInfo.spentStatPoints.movementSpeed = 1;
						uc.charInfo.CalculateCurrentProperties();
						uc.MoveToPoint(pos, false);
					}
				}//end loop
			}
			if(currentPass == TutorialPass.Update)
			{
				// Completes, with no gate, once all "mines_raider" are dead.
				if(AreAllTaggedEntitiesDead("mines_raider"))
				{
					StartCoroutine("ChapterCompleted");
				}
				if(mainCharacter.IsAlive()==false ||
				   mainCharacter.charInfo.status.knockedOut ||
				   mainCharacter.charInfo.status.leftArmBroken ||
				   mainCharacter.charInfo.status.rightArmBroken ||
				   (mainCharacter.charInfo.status.leftLegBroken &&
				 mainCharacter.charInfo.status.rightLegBroken) ||
				   weaponDropped)
				{
					StartCoroutine("ChapterFailed");
				}
			}			
		}//end section
		break;
		
		case TutorialPageID.plant_C4_switch:
		{
			if(currentPass == TutorialPass.Init)
			{
				EnableListedEntities(new string[]{"setting_C4","mines_door1","mines_door2", "mines_door3",
					""});
				mainCharacter = GetEntityByTagName("setting_C4") as UnitController;
				IsoCameraMovement.GetInstance().SetPosition(mainCharacter.transform.position);
				// Resets the counter to 1 for the C4 placements and blocks the inventory.
				plantMineCounter = 1;
				blockInventory = true;
			}
			if(currentPass == TutorialPass.Update)
			{
				// Use mode with any trap other than C4 is cancelled with CantDoThat.
				if(guiManager.GetInputHandler().IsInUseMode()==true && mainCharacter.lastUsedTrapItem.itemData.assetID != c4Holder.itemData.assetID)
				{
					guiManager.GetInputHandler().StopUseMode();
					CantDoThat();
				}
				// Advances once the last used trap item is C4. lastUsedTrapItem is dereferenced
				// without a check.
				if(mainCharacter.lastUsedTrapItem.itemData.assetID == c4Holder.itemData.assetID)
				{
					SetNextPage();//go to other page
				}
			}
			if(currentPass == TutorialPass.Draw)
			{
				// The box is forced visible on every Draw. With the picker open, the C4 slot is
				// marked, 158 apart from x = 32 as on nade_swap.
				drawBox = true;
				if(guiManager.gameGUI.showSkillItemPicker==true)
				{
					int ind = -1;
					for(int i =0; i< guiManager.gameGUI.trapPickerSlots.Count; i++)
					{
						if(guiManager.gameGUI.trapPickerSlots[i].itemData.assetID == c4Holder.itemData.assetID)
						{
							ind = i;
						}
					}
					if(ind > -1)
					{
						overlayRect = ScaledSubRect(guiManager.gameGUI.itemSelectorRect,32+(ind*158),23f,150f,150f);
					}
					boxText = Texts.GetText("Tutorial.plant_C4_switch.Explanation2");
				}
				else
				{
					overlayRect = Convert((guiManager.gameGUI.TrapsSkillSlot.transform as RectTransform));
					highlightText = Texts.GetText("UI.Generic.RClick");
				}
			}//end section
		}//end section
		break;

		case TutorialPageID.plant_C4:
		{
			if(currentPass == TutorialPass.Start)
			{
				Vector3 pos = GetEntityByTagName("C4_plantpos_3").transform.position;
				// Centres the camera on "C4_plantpos_3" at the farthest zoom.
				IsoCameraMovement.GetInstance().PositionCamera(pos,IsoCameraMovement.GetInstance().defaultRotation,IsoCameraMovement.GetInstance().farthestZoom,true,1);
			}
			if(currentPass == TutorialPass.Update)
			{
				if(guiManager.GetInputHandler().IsInUseMode()==true && guiManager.GetInputHandler().GetUsedSkill()==Skill.Traps && mainCharacter.IsActionActive(Action.Use_Skill)==false)
				{
					// Same marker rule as plant_minesA, with the tags "C4_plantpos_" plus the
					// counter.
					SetObjectiveMarker((GetEntityByTagName("C4_plantpos_"+plantMineCounter)as Entity).transform.position,0.3f);
				}
				else
				{
					HideObjectiveMarker();
				}
				// The threshold is 5 here, so the marker walks C4_plantpos_1 through
				// C4_plantpos_4.
				if(plantMineCounter >= 5)
				{
					SetNextPage();
				}
				if(mainCharacter.IsAlive()==false ||
				   mainCharacter.charInfo.status.knockedOut ||
				   mainCharacter.charInfo.status.leftArmBroken ||
				   mainCharacter.charInfo.status.rightArmBroken ||
				   (mainCharacter.charInfo.status.leftLegBroken &&
				 mainCharacter.charInfo.status.rightLegBroken) ||
				   weaponDropped)
				{
					StartCoroutine("ChapterFailed");
				}
				// Choosing any other trap stops use mode and rewinds to plant_C4_switch without
				// running its Start.
				if(mainCharacter.lastUsedTrapItem.itemData.assetID != c4Holder.itemData.assetID)
				{
					guiManager.GetInputHandler().StopUseMode();
					currentpageId = TutorialPageID.plant_C4_switch;
				}
			}
			if(currentPass == TutorialPass.Draw)
			{
				if(guiManager.GetInputHandler().IsInUseMode()==false &&
				   mainCharacter.IsActionActive(Action.Use_Skill)==false &&
				   mainCharacter.IsActionPending(Action.Use_Skill)==false)
				{
					overlayRect = Convert((guiManager.gameGUI.TrapsSkillSlot.transform as RectTransform));
					highlightText = Texts.GetText("UI.Generic.LClick");
				}
				else
				{
					drawBox = false;
				}
			}//end section
		}//end section
		break;
		
		case TutorialPageID.plant_C4_move:
		{
			if(currentPass == TutorialPass.Start)
			{
				Vector3 pos = GetEntityByTagName("mines_pedestal_pos").transform.position;
				// Marks the pedestal and moves the camera there, as plant_minesB does.
				SetObjectiveMarker(pos);
				IsoCameraMovement.GetInstance().SetPosition(pos,true,1);
			}
			if(currentPass == TutorialPass.Update)
			{
				Vector3 pos = ScriptEngine.GetInstance().FindFirstEntityWithTagName("mines_pedestal_pos").transform.position;
				// Same 1-unit arrival test and 0.5-second gate as plant_minesB.
				if(Vector3.Distance(pos, mainCharacter.transform.position)<1 && Utilities.EveryUnscaledXSeconds("TutorialNextPageCondition", 0.5f))
				{
					HideObjectiveMarker();
					SetNextPage();
				}
				if(mainCharacter.IsAlive()==false ||
				   mainCharacter.charInfo.status.knockedOut ||
				   mainCharacter.charInfo.status.leftArmBroken ||
				   mainCharacter.charInfo.status.rightArmBroken ||
				   (mainCharacter.charInfo.status.leftLegBroken &&
				 mainCharacter.charInfo.status.rightLegBroken) ||
				   weaponDropped)
				{
					StartCoroutine("ChapterFailed");
				}
			}
		}//end section
		break;
		
		case TutorialPageID.plant_C4_killA:
		{
			if(currentPass == TutorialPass.Start)
			{
				//spawn soup
				OpenObjectiveDoor("mines_door2");//open up the sesame, lemme in
				// Opens "mines_door2", centres the camera on it, spawns "c4_raider1" and primes
				// the separate key "TutorialDoorCondition".
				Vector3 pos = GetEntityByTagName("mines_door2").transform.position;
				IsoCameraMovement.GetInstance().SetPosition(pos,true,1);
				EnableListedEntities(new string[]{"c4_raider1"});
				Utilities.EveryUnscaledXSeconds("TutorialDoorCondition", 2,true);
			}
			if(currentPass == TutorialPass.Update)
			{
				DoorEntity door = ScriptEngine.GetInstance().FindFirstEntityWithTagName("mines_door2") as DoorEntity;
				// The door is locked again once it has been open and the 2-second door gate fires.
				// The separate key keeps this timing apart from the page-advance gate.
				if(door.open == true && Utilities.EveryUnscaledXSeconds("TutorialDoorCondition", 2))
				{
					LockObjectiveDoor("mines_door2");
				}
				// Advances 4 seconds after every "c4_raider1" is dead.
				if(AreAllTaggedEntitiesDead("c4_raider1"))
				{
					if(Utilities.EveryUnscaledXSeconds("TutorialNextPageCondition", 4))
						SetNextPage();
				}
				if(mainCharacter.IsAlive()==false ||
				   mainCharacter.charInfo.status.knockedOut ||
				   mainCharacter.charInfo.status.leftArmBroken ||
				   mainCharacter.charInfo.status.rightArmBroken ||
				   (mainCharacter.charInfo.status.leftLegBroken &&
				 mainCharacter.charInfo.status.rightLegBroken) ||
				   weaponDropped)
				{
					StartCoroutine("ChapterFailed");
				}
			}
		}//end section
		break;
		
		case TutorialPageID.plant_C4_killB:
		{
			if(currentPass == TutorialPass.Start)
			{
				//spawn soup
				OpenObjectiveDoor("mines_door2");//open up the sesame, lemme in
				Vector3 pos = GetEntityByTagName("mines_door2").transform.position;
				// Same door and spawn sequence as plant_C4_killA, for "c4_raider2", without moving
				// the camera.
				EnableListedEntities(new string[]{"c4_raider2"});
				Utilities.EveryUnscaledXSeconds("TutorialDoorCondition", 2,true);
			}
			if(currentPass == TutorialPass.Update)
			{
				DoorEntity door = ScriptEngine.GetInstance().FindFirstEntityWithTagName("mines_door2") as DoorEntity;
				// Same timed relock of "mines_door2" as on plant_C4_killA.
				if(door.open == true && Utilities.EveryUnscaledXSeconds("TutorialDoorCondition", 2))
				{
					LockObjectiveDoor("mines_door2");
				}
				if(AreAllTaggedEntitiesDead("c4_raider2"))
				{
					if(Utilities.EveryUnscaledXSeconds("TutorialNextPageCondition", 4))
						SetNextPage();
				}
				if(mainCharacter.IsAlive()==false ||
				   mainCharacter.charInfo.status.knockedOut ||
				   mainCharacter.charInfo.status.leftArmBroken ||
				   mainCharacter.charInfo.status.rightArmBroken ||
				   (mainCharacter.charInfo.status.leftLegBroken &&
				 mainCharacter.charInfo.status.rightLegBroken) ||
				   weaponDropped)
				{
					StartCoroutine("ChapterFailed");
				}
			}
		}//end section
		break;
		
		case TutorialPageID.plant_C4_killC:
		{
			if(currentPass == TutorialPass.Start)
			{
				//spawn soup
				OpenObjectiveDoor("mines_door2");//open up the sesame, lemme in
				Vector3 pos = GetEntityByTagName("mines_door2").transform.position;
				// The third wave spawns "c4_raider3" through the same door.
				EnableListedEntities(new string[]{"c4_raider3"});
				Utilities.EveryUnscaledXSeconds("TutorialDoorCondition", 2,true);
			}
			if(currentPass == TutorialPass.Update)
			{
				DoorEntity door = ScriptEngine.GetInstance().FindFirstEntityWithTagName("mines_door2") as DoorEntity;
				if(door.open == true && Utilities.EveryUnscaledXSeconds("TutorialDoorCondition", 2))
				{
					LockObjectiveDoor("mines_door2");
				}
				// The last wave completes the chapter 4 seconds after the kill instead of calling
				// SetNextPage.
				if(AreAllTaggedEntitiesDead("c4_raider3"))
				{
					if(Utilities.EveryUnscaledXSeconds("TutorialNextPageCondition", 4))
						StartCoroutine("ChapterCompleted");
				}
				if(mainCharacter.IsAlive()==false ||
				   mainCharacter.charInfo.status.knockedOut ||
				   mainCharacter.charInfo.status.leftArmBroken ||
				   mainCharacter.charInfo.status.rightArmBroken ||
				   (mainCharacter.charInfo.status.leftLegBroken &&
				 mainCharacter.charInfo.status.rightLegBroken) ||
				   weaponDropped)
				{
					StartCoroutine("ChapterFailed");
				}
			}
		}//end section
		break;
		
		case TutorialPageID.megaboom:
		{
			if(currentPass == TutorialPass.Init)
			{
				EnableListedEntities(new string[]{"megaboom","mega_bomb","megaboom_Raider"});
				mainCharacter = GetEntityByTagName("megaboom") as UnitController;
				IsoCameraMovement.GetInstance().SetPosition(mainCharacter.transform.position);
				IsoCameraMovement.GetInstance().SetZoom(IsoCameraMovement.GetInstance().farthestZoom);
				// Clears megaboom_pause so the one-time pause in Update can fire again.
				megaboom_pause = false;
				foreach(Entity item in GetEntitiesByTagName("mega_bomb"))
				{
					// For each "mega_bomb" holding a dropped item, the item's owner is set to the
					// main character's owner, its indicator colour is refreshed and it is revealed
					// with SetSneakRPC(false).
					DroppedItemHolder diholder = item as DroppedItemHolder;
					if(diholder != null)
					{
						diholder.currentItemInstance.ownerPlayerID = mainCharacter.GetOwnerPlayerID();
						diholder.currentItemInstance.UpdateIndicatorColor();//cus its undefined..and it wont update during play for some reasoN:(
						diholder.currentItemInstance.SetSneakRPC(false);//revealed
					}
				}
			}
			if(currentPass == TutorialPass.Start)
			{
				Vector3 pos = ScriptEngine.GetInstance().FindFirstEntityWithTagName("mines_pedestal_pos").transform.position;
				// Same slow-walk setup as plant_minesC, for the "megaboom_Raider" group.
				foreach(Entity ent in GetEntitiesByTagName("megaboom_Raider"))
				{
					UnitController uc = ent as UnitController;
					if(uc != null)
					{
						//need time for 3 mines
						uc.charInfo.spentStatPoints.movementSpeed = 1;
						uc.charInfo.CalculateCurrentProperties();
						uc.MoveToPoint(pos, false);
					}
				}
			}
			if(currentPass == TutorialPass.Update)
			{
				// Pauses once, the first time the one-second gate on "TutorialPauseCondition"
				// fires.
				if(megaboom_pause == false && Utilities.EveryUnscaledXSeconds("TutorialPauseCondition", 1))
				{
					megaboom_pause = true;
					Time.timeScale = 0;
				}
				// Resumes time once the bomb's IsTrapActive returns false. The explicit cast
				// throws if the tagged entity is not a DroppedItemHolder.
				if(Time.timeScale == 0 && ((DroppedItemHolder)GetEntityByTagName("mega_bomb")).currentItemInstance.IsTrapActive()==false)
				{
					Time.timeScale = 1;
				}
				
				if(AreAllTaggedEntitiesDead("megaboom_Raider"))
				{
					if(Utilities.EveryUnscaledXSeconds("TutorialNextPageCondition", 4))
						StartCoroutine("ChapterCompleted");
				}
				if(mainCharacter.IsAlive()==false ||
				   mainCharacter.charInfo.status.knockedOut ||
				   mainCharacter.charInfo.status.leftArmBroken ||
				   mainCharacter.charInfo.status.rightArmBroken ||
				   (mainCharacter.charInfo.status.leftLegBroken &&
				 mainCharacter.charInfo.status.rightLegBroken) ||
				   weaponDropped)
				{
					StartCoroutine("ChapterFailed");
				}
			}
			if(currentPass == TutorialPass.Draw)
			{
				// Points the hint at the detonate-all button on every Draw.
				overlayRect = Convert((guiManager.gameGUI.detonateAllButton.transform as RectTransform));
			}
		}
		break;
		
		case TutorialPageID.disarm_trap_skill:
		{
			if(currentPass == TutorialPass.Init)
			{
				EnableListedEntities(new string[]{"mines_disarm_LMB","mine"});
				mainCharacter = GetEntityByTagName("mines_disarm_LMB") as UnitController;
				IsoCameraMovement.GetInstance().SetPosition(mainCharacter.transform.position);
				blockDropItem = true;
				DroppedItemHolder mineH = GetEntityByTagName("mine") as DroppedItemHolder;
				// The mine's item data is replaced with the result of LazyClone before its trap
				// damage is set to 1000.
				mineH.currentItemInstance.itemData = Utilities.LazyClone<ItemData>(mineH.currentItemInstance.itemData);
				mineH.currentItemInstance.itemData.trapProperties.trapAttackMode.baseDamage = 1000;//make it a 1 hit
			}
			if(currentPass == TutorialPass.Start)
			{
				Vector3 pos = GetEntityByTagName("mine").transform.position;
				IsoCameraMovement.GetInstance().SetPosition(pos,true,1);
			}
			if(currentPass == TutorialPass.Update)
			{
				// Once the mine entity is gone, the 2-second gate decides the outcome. On this
				// skill page it must now be in the inventory; otherwise the chapter fails and a
				// pop-up is shown.
				Item mine = ScriptEngine.GetInstance().FindFirstEntityWithTagName("mine") as Item;
				if(mine == null && Utilities.EveryUnscaledXSeconds("TutorialNextPageCondition", 2))
				{
					if(mainCharacter.inventory.GetAmountOfItem(mineHolder.itemData.assetID)==0)
					{
						StartCoroutine("ChapterFailed");
						guiManager.ShowMessage(Texts.GetText("Tutorial.disarm_trap_skill.PopUpText"));
					}
					else
					{
						SetNextPage();
					}
				}
				// Getting stuck on the trap explodes the mine and fails the chapter.
				if(mainCharacter.IsActionActive(Action.StuckOnTrap))
				{
					mine.TrapExplosion();
					StartCoroutine("ChapterFailed");//dont remove the condition!! its the fall back objective
				}
			}
			if(currentPass == TutorialPass.Draw)
			{
				// The arrow shows only while the mine exists and no use mode or skill action is
				// running.
				if(ScriptEngine.GetInstance().FindFirstEntityWithTagName("mine") != null &&
				   guiManager.GetInputHandler().IsInUseMode()==false &&
				   mainCharacter.IsActionActive(Action.Use_Skill)==false &&
				   mainCharacter.IsActionPending(Action.Use_Skill)==false)
				{
					Vector3 pos_out = GetEntityByTagName("mine").transform.position;
					Vector3 pos = Camera.main.WorldToScreenPoint(pos_out);
					overlayRect = new Rect(pos.x, Screen.height-pos.y,0,0);
					arrowUP = true;
				}
				else
				{
					drawBox = false;
				}
			}
		}//end section
		break;
		
		case TutorialPageID.disarm_trap_replant:
		{
			if(currentPass == TutorialPass.Start)
			{
				// Clears replantTrigger, which is only read in this method, and marks
				// "replantPos".
				replantTrigger = false;
				Vector3 pos = GetEntityByTagName("replantPos").transform.position;
				SetObjectiveMarker(pos,0.5f);
				IsoCameraMovement.GetInstance().SetPosition(pos,true,0.5f);
				blockDropItem = true;
			}
			if(currentPass == TutorialPass.Update)
			{
				// The replant marker, with radius 0.3, shows only in use mode with the Traps skill
				// while no skill action is active.
				if(guiManager.GetInputHandler().IsInUseMode()==true && guiManager.GetInputHandler().GetUsedSkill()==Skill.Traps && mainCharacter.IsActionActive(Action.Use_Skill)==false)
				{
					SetObjectiveMarker(GetEntityByTagName("replantPos").transform.position,0.3f);
				}
				else
				{
					HideObjectiveMarker();
				}
				if(mainCharacter.IsAlive()==false ||
				   mainCharacter.charInfo.status.knockedOut ||
				   mainCharacter.charInfo.status.leftArmBroken ||
				   mainCharacter.charInfo.status.rightArmBroken ||
				   (mainCharacter.charInfo.status.leftLegBroken &&
				 mainCharacter.charInfo.status.rightLegBroken) ||
				   weaponDropped)
				{
					StartCoroutine("ChapterFailed");
				}
				// Advances 2 seconds after replantTrigger becomes true.
				if(replantTrigger == true && Utilities.EveryUnscaledXSeconds("TutorialNextPageCondition", 2))
				{
					SetNextPage();
				}
			}
			if(currentPass == TutorialPass.Draw)
			{
				// The traps-skill hint also needs at least one mine in the inventory.
				if(guiManager.GetInputHandler().IsInUseMode()==false &&
				   mainCharacter.IsActionActive(Action.Use_Skill)==false &&
				   mainCharacter.IsActionPending(Action.Use_Skill)==false &&
				   mainCharacter.inventory.GetAmountOfItem(mineHolder.itemData.assetID)>0)
				{
					overlayRect = Convert((guiManager.gameGUI.TrapsSkillSlot.transform as RectTransform));
					highlightText = Texts.GetText("UI.Generic.LClick");
				}
				else
				{
					drawBox = false;
				}
			}
		}
		break;

		case TutorialPageID.disarm_trap_axe:
		{
			if(currentPass == TutorialPass.Init)
			{
				EnableListedEntities(new string[]{"mines_disarm_axe","mine2"});
				mainCharacter = GetEntityByTagName("mines_disarm_axe") as UnitController;
				IsoCameraMovement.GetInstance().SetPosition(mainCharacter.transform.position);
				DroppedItemHolder mineH = GetEntityByTagName("mine2") as DroppedItemHolder;
				mineH.currentItemInstance.itemData = Utilities.LazyClone<ItemData>(mineH.currentItemInstance.itemData);
				// Same one-hit mine setup as disarm_trap_skill, for "mine2".
				mineH.currentItemInstance.itemData.trapProperties.trapAttackMode.baseDamage = 1000;//make it a 1 hit
			}
			if(currentPass == TutorialPass.Start)
			{
				Vector3 pos = GetEntityByTagName("mine2").transform.position;
				IsoCameraMovement.GetInstance().SetPosition(pos,true,1);
			}
			if(currentPass == TutorialPass.Update)
			{
				// The axe page reverses the skill page's rule. Once the mine is gone, success
				// needs no mine in the inventory, and carrying one fails with the axe pop-up.
				Item mine = ScriptEngine.GetInstance().FindFirstEntityWithTagName("mine2") as Item;
				if(mine == null && Utilities.EveryUnscaledXSeconds("TutorialNextPageCondition", 2))
				{
					if(mainCharacter.inventory.GetAmountOfItem(mineHolder.itemData.assetID)==0)
					{
						SetNextPage();
					}
					else
					{
						StartCoroutine("ChapterFailed");
						guiManager.ShowMessage(Texts.GetText("Tutorial.disarm_trap_axe.PopUpText"));
					}
				}
				if(mainCharacter.IsActionActive(Action.StuckOnTrap))
				{
					mine.TrapExplosion();
					StartCoroutine("ChapterFailed");//dont remove the condition!! its the fall back objective
				}
			}
			if(currentPass == TutorialPass.Draw)
			{
				// The arrow shows while the mine exists and the player is not attacking.
				if(ScriptEngine.GetInstance().FindFirstEntityWithTagName("mine2") != null &&
				   mainCharacter.IsAttacking()==false &&
				   mainCharacter.IsAttackPending()==false)
				{
					Vector3 pos_out = GetEntityByTagName("mine2").transform.position;
					Vector3 pos = Camera.main.WorldToScreenPoint(pos_out);
					overlayRect = new Rect(pos.x, Screen.height-pos.y,0,0);
					arrowUP = true;
				}
				else
				{
					drawBox = false;
				}
			}
		}//end section
		break;
		
		
		case TutorialPageID.disarm_trap_shoot:
		{
			if(currentPass == TutorialPass.Init)
			{
				EnableListedEntities(new string[]{"mines_disarm_gun","mine3"});
				mainCharacter = GetEntityByTagName("mines_disarm_gun") as UnitController;
				IsoCameraMovement.GetInstance().SetPosition(mainCharacter.transform.position);
				DroppedItemHolder mineH = GetEntityByTagName("mine3") as DroppedItemHolder;
				mineH.currentItemInstance.itemData = Utilities.LazyClone<ItemData>(mineH.currentItemInstance.itemData);
				// Same one-hit mine setup for "mine3", and ShowOutpostPath is stopped.
				mineH.currentItemInstance.itemData.trapProperties.trapAttackMode.baseDamage = 1000;//make it a 1 hit
				StopCoroutine("ShowOutpostPath");
			}
			if(currentPass == TutorialPass.Start)
			{
				Vector3 pos = GetEntityByTagName("mine3").transform.position;
				IsoCameraMovement.GetInstance().SetPosition(pos,true,1);
			}
			if(currentPass == TutorialPass.Update)
			{
				// Same rule as the axe page: the mine must be gone and not carried, but success
				// here completes the chapter.
				Item mine = ScriptEngine.GetInstance().FindFirstEntityWithTagName("mine3") as Item;
				if(mine == null && Utilities.EveryUnscaledXSeconds("TutorialNextPageCondition", 2))
				{
					if(mainCharacter.inventory.GetAmountOfItem(mineHolder.itemData.assetID)==0)
					{
						StartCoroutine("ChapterCompleted");
					}
					else
					{
						StartCoroutine("ChapterFailed");
						guiManager.ShowMessage(Texts.GetText("Tutorial.disarm_trap_axe.PopUpText"));
					}
				}
				// Getting stuck on the trap again explodes the mine and fails.
				if(mainCharacter.IsActionActive(Action.StuckOnTrap))
				{
					mine.TrapExplosion();
					StartCoroutine("ChapterFailed");//dont remove the condition!! its the fall back objective
				}
			}
			if(currentPass == TutorialPass.Draw)
			{
				if(ScriptEngine.GetInstance().FindFirstEntityWithTagName("mine3") != null &&
				   mainCharacter.IsAttacking()==false &&
				   mainCharacter.IsAttackPending()==false)
				{
					Vector3 pos_out = GetEntityByTagName("mine3").transform.position;
					Vector3 pos = Camera.main.WorldToScreenPoint(pos_out);
					overlayRect = new Rect(pos.x, Screen.height-pos.y,0,0);
					arrowUP = true;
				}
				else
				{
					drawBox = false;
				}
			}
		}//end section
		break;
		
		case TutorialPageID.freePlay2_Intro:
		{
			if(currentPass == TutorialPass.Init)
			{
				EnableListedEntities(new string[]{"car_carnage","car_carnage_snout","car","optionalRaider"});
				mainCharacter = GetEntityByTagName("car_carnage") as UnitController;
				// Teleports the car to the position and rotation of "hillroad1" and seats both
				// units through UnitEnter.
				car.Teleport(ScriptEngine.GetInstance().FindFirstEntityWithTagName("hillroad1").transform.position,
				             ScriptEngine.GetInstance().FindFirstEntityWithTagName("hillroad1").transform.rotation);
				UnitController secondCarGuy = GetEntityByTagName("car_carnage_snout") as UnitController;
				mainCharacter.SetVehicle(car.photonView.viewID,car.UnitEnter(mainCharacter),Vector3.zero);
				secondCarGuy.SetVehicle(car.photonView.viewID,car.UnitEnter(secondCarGuy),Vector3.zero);
				// The ammo type is seat 1's item's defaultAmmoID. All of it is removed from the
				// car, the returned stack is given to the second unit, and that unit reloads at
				// once.
				Item riffleRounds = car.inventory.FindItemByAssetID(car.vehicleData.seats[1].item.itemData.weaponDefinition.defaultAmmoID);
				Item realRounds = car.inventory.Remove(riffleRounds,riffleRounds.GetAmount());//remove all so halfway wont be complete
				secondCarGuy.inventory.Add(realRounds);
				secondCarGuy.activeWeaponController.ReloadNow(secondCarGuy.inventory,null,true);
				IsoCameraMovement.GetInstance().SetPosition(ScriptEngine.GetInstance().FindFirstEntityWithTagName("hillroad1").transform.position);
				
				// Adds an objective with the id "tutorial.freePlay2" and its localized
				// description.
				Objective objective = new Objective();
				objective.objectiveID = "tutorial.freePlay2";
				objective.objectiveDescription = Texts.GetText("Tutorial.freePlay2_Intro.Explanation");
				GameManager.GetInstance().currentMissionObjectives.Add(objective);
			}
			if(currentPass == TutorialPass.Start)
			{
				SetObjectiveMarker(ScriptEngine.GetInstance().FindFirstEntityWithTagName("carMove4").transform.position);
				// Restarts ShowOutpostPath by name, so it never runs twice.
				StopCoroutine("ShowOutpostPath");
				StartCoroutine("ShowOutpostPath");
			}
		}//end section
		break;
		
		case TutorialPageID.freePlay2_Drive:
		{
			if(currentPass == TutorialPass.Update)
			{
				Vector3 pos = ScriptEngine.GetInstance().FindFirstEntityWithTagName("carMove4").transform.position;
				// Advances within 5 units of "carMove4", behind a 0.5-second gate, and hides the
				// marker.
				if(Vector3.Distance(pos, car.transform.position)<5 && Utilities.EveryUnscaledXSeconds("TutorialNextPageCondition", 0.5f))
				{
					HideObjectiveMarker();
					SetNextPage();
				}
				if(car.IsAlive()==false)
				{
					StartCoroutine("ChapterFailed");
				}
			}
		}
		break;

		case TutorialPageID.freePlay2_Exit:
		{
			if(currentPass == TutorialPass.Update)
			{
				UnitController lastok = GetEntityByTagName("car_carnage_snout") as UnitController;
				// Forces selection in order: the main character while it is in the car, then the
				// second unit, then clears selection and completes once both are out.
				if(mainCharacter.currentVehicle != null)
				{
					SetUnitThatShudBeSelected(mainCharacter);
				}
				else if(lastok.currentVehicle != null)
				{
					SetUnitThatShudBeSelected(lastok);
				}
				else
				{//done
					ClearForceSelection();
					StartCoroutine("ChapterCompleted");
				}
				if(car.IsAlive()==false)
				{
					StartCoroutine("ChapterFailed");
				}
			}
			if(currentPass == TutorialPass.Draw)
			{
				// The exit-button hint shows while the selected unit is in a vehicle, and is
				// hidden whenever the car widget is inactive.
				if(guiManager.gameGUI.selectedUnit != null && guiManager.gameGUI.selectedUnit.currentVehicle != null)
				{
					overlayRect = ScaledSubRect(guiManager.gameGUI.carWidgetRect,150,200,386,116);
				}
				if(guiManager.gameGUI.carWidgetRect.gameObject.activeInHierarchy==false)
				{
					drawBox = false;
				}
			}
		}
		break;

		case TutorialPageID.roofpopping_A:
		{
			if(currentPass == TutorialPass.Init)
			{
				EnableListedEntities(new string[]{"look_inside_buildings"});
				mainCharacter = GetEntityByTagName("look_inside_buildings") as UnitController;
				IsoCameraMovement.GetInstance().SetPosition(mainCharacter.transform.position);
				// Takes the camera position as camLastPos, clears both pop flags, ignores input
				// and stops ShowOutpostPath.
				camLastPos = IsoCameraMovement.GetInstance().transform.position;
				poppedUp = false;
				poppedDown = false;
				InputHandler.ignoreInput = true;
				StopCoroutine("ShowOutpostPath");
			}
			if(currentPass == TutorialPass.Start)
			{
				IsoCameraMovement.GetInstance().SetPosition(ScriptEngine.GetInstance().FindFirstEntityWithTagName("groundFloorPos").transform.position,true,1);
				InputHandler.ignoreInput = true;
			}
			if(currentPass == TutorialPass.Update)
			{
				// Advances once Manual_Roofpopping is held when the 3-second gate fires. Unlike
				// Highlight_Intro, the key is not re-primed on release.
				if(guiManager.GetInputHandler().GetButtonHold(Controls.Manual_Roofpopping) && Utilities.EveryUnscaledXSeconds("TutorialNextPageCondition",3))
				{
					SetNextPage();
				}
			}
		}
		break;
		case TutorialPageID.roofpopping_B:
		{
			if(currentPass == TutorialPass.Start)
			{
				poppedDown = false;
				poppedUp = false;
				IsoCameraMovement.GetInstance().SetPosition(ScriptEngine.GetInstance().FindFirstEntityWithTagName("groundFloorPos").transform.position,true,1);
			}
			if(currentPass == TutorialPass.Update)
			{
				// A negative roofPopOffset counts as popped down and a positive one as popped up.
				// Once both have been seen, the chapter completes behind a one-second gate.
				if(guiManager.GetInputHandler().roofPopOffset < 0)
				{
					poppedDown = true;
				}
				if(guiManager.GetInputHandler().roofPopOffset > 0)
				{
					poppedUp = true;
				}
				if(poppedDown == true && poppedUp == true && Utilities.EveryUnscaledXSeconds("TutorialNextPageCondition",1))
				{
					StartCoroutine("ChapterCompleted");
				}
			}
			if(currentPass == TutorialPass.Draw)
			{
				// Uses the same arrow sprites as the camera page, showing which pop direction is
				// done.
				guiManager.gameGUI.tutorialLevelScrollImage.gameObject.SetActive(true);
				guiManager.gameGUI.tutorialLevelUpArrow.sprite = (poppedUp)? guiManager.gameGUI.tutorialRotatetArrowCompleted : guiManager.gameGUI.tutorialRotatetArrowNormal;
				guiManager.gameGUI.tutorialLevelDownArrow.sprite = (poppedDown)? guiManager.gameGUI.tutorialRotatetArrowCompleted : guiManager.gameGUI.tutorialRotatetArrowNormal;
			}
		}
		break;

		case TutorialPageID.roofpopping_move_basement:
		{
			if(currentPass == TutorialPass.Init)
			{
				EnableListedEntities(new string[]{"moving_to_basement"});
				mainCharacter = GetEntityByTagName("moving_to_basement") as UnitController;
				IsoCameraMovement.GetInstance().SetPosition(mainCharacter.transform.position);
			}
			if(currentPass == TutorialPass.Start)
			{//pop down
				IsoCameraMovement.GetInstance().SetPosition(ScriptEngine.GetInstance().FindFirstEntityWithTagName("groundFloorPos").transform.position,true,1);
			}
			if(currentPass == TutorialPass.Update)
			{
				// The unit counts as on the basement level when its y is within 1 unit of
				// basementPos's y. It then advances when idle, and the 3-second gate is only
				// polled while it is not idle.
				if(Mathf.Abs(ScriptEngine.GetInstance().FindFirstEntityWithTagName("basementPos").transform.position.y - mainCharacter.transform.position.y)<1)
				{
					if(mainCharacter.IsActionActive(Action.Idle)==true || Utilities.EveryUnscaledXSeconds("TutorialNextPageCondition",3))
					{
						HideObjectiveMarker();
						SetNextPage();
					}
				}
				// The basement marker shows only while the view is popped below (negative offset)
				// with the button held, and is hidden as soon as either stops.
				if(objectiveMarker.activeInHierarchy == false && 
				   guiManager.GetInputHandler().roofPopOffset < 0 && guiManager.GetInputHandler().GetButtonHold(Controls.Manual_Roofpopping))
				{
					SetObjectiveMarker(ScriptEngine.GetInstance().FindFirstEntityWithTagName("basementPos").transform.position,1);
				}
				if(objectiveMarker.activeInHierarchy == true)
				{
					if(guiManager.GetInputHandler().roofPopOffset >= 0 || guiManager.GetInputHandler().GetButtonHold(Controls.Manual_Roofpopping)==false)
					{
						HideObjectiveMarker();
					}
				}
			}
			if(currentPass == TutorialPass.Draw)
			{
				if(mainCharacter.IsMoving() || mainCharacter.IsActionPending(Action.Move))
				{
					drawBox = false;
				}
			}
		}
		break;

		case TutorialPageID.roofpopping_move_up:
		{
			if(currentPass == TutorialPass.Update)
			{
				// Same arrival rule as the basement page, against groundFloorPos, and this one
				// completes the chapter.
				if(Mathf.Abs(ScriptEngine.GetInstance().FindFirstEntityWithTagName("groundFloorPos").transform.position.y - mainCharacter.transform.position.y)<1)
				{
					if(mainCharacter.IsActionActive(Action.Idle)==true || Utilities.EveryUnscaledXSeconds("TutorialNextPageCondition",3))
					{
						HideObjectiveMarker();
						StartCoroutine("ChapterCompleted");
					}
				}
				// Here the marker needs roofPopOffset to equal exactly 3 with the button held.
				if(objectiveMarker.activeInHierarchy == false && 
				   guiManager.GetInputHandler().roofPopOffset == 3 && guiManager.GetInputHandler().GetButtonHold(Controls.Manual_Roofpopping))
				{
					SetObjectiveMarker(ScriptEngine.GetInstance().FindFirstEntityWithTagName("groundFloorPos").transform.position,1);
				}
				if(objectiveMarker.activeInHierarchy == true)
				{
					if(guiManager.GetInputHandler().roofPopOffset != 3 || guiManager.GetInputHandler().GetButtonHold(Controls.Manual_Roofpopping)==false)
					{
						HideObjectiveMarker();
					}
				}
			}
			if(currentPass == TutorialPass.Draw)
			{
				// The hint box hides while the unit moves or has a move pending.
				if(mainCharacter.IsMoving() || mainCharacter.IsActionPending(Action.Move))
				{
					drawBox = false;
				}
			}
		}
		break;
			
			
		case TutorialPageID.ladders:
		{
			if(currentPass == TutorialPass.Init)
			{
				EnableListedEntities(new string[]{"using_ladders","sniperRifle","outpostDoor1"});
				mainCharacter = GetEntityByTagName("using_ladders") as UnitController;
				IsoCameraMovement.GetInstance().SetPosition(mainCharacter.transform.position);
				blockDropItem = true;
			}
			if(currentPass == TutorialPass.Start)
			{
				Vector3 pos = ScriptEngine.GetInstance().FindFirstEntityWithTagName("outpostladder").transform.position;
				// The marker and camera sit half a unit above the ladder's position.
				pos = pos + Vector3.up/2f;
				IsoCameraMovement.GetInstance().SetPosition(pos,true,1);
				SetObjectiveMarker(pos);
			}
			if(currentPass == TutorialPass.Update)
			{
				// Completes once the main character's y rises above 7, behind a one-second gate.
				if(mainCharacter.transform.position.y > 7 && Utilities.EveryUnscaledXSeconds("TutorialNextPageCondition",1))
				{
					StartCoroutine("ChapterCompleted");
				}
			}
		}//end section
		break;
		
		case TutorialPageID.hover:
		{
			if(currentPass == TutorialPass.Init)
			{
				EnableListedEntities(new string[]{"crouching","raiderScout"});
				mainCharacter = GetEntityByTagName("crouching") as UnitController;
				UnitController dummy = GetEntityByTagName("raiderScout") as UnitController;
				// The camera looks at the midpoint of the two units at ground level (y set to 0)
				// with yaw 90 and the farthest zoom.
				Vector3 midPoint = (mainCharacter.transform.position+dummy.transform.position)/2f;
				midPoint.y = 0;
				IsoCameraMovement.GetInstance().PositionCamera(midPoint,
				                                               Quaternion.Euler(new Vector3(0,90,0)),
				                                               IsoCameraMovement.GetInstance().farthestZoom,true,1);
				SetUnitThatShudBeSelected(mainCharacter, mainCharacter.activeWeaponController.GetWeaponItem());
				// The dummy gets 33 spent points of dodge chance, and moving, aiming, the
				// inventory, dropping and force fire are all blocked.
				dummy.charInfo.spentStatPoints.dodgeChance = 33;
				dummy.charInfo.CalculateCurrentProperties();
				blockMove = true;
				blockAim = true;
				blockInventory = true;
				blockDropItem = true;
				blockForceFire = true;
			}
			if(currentPass == TutorialPass.Start)
			{
				Vector3 posDummy = GetEntityByTagName("raiderScout").transform.position;
				IsoCameraMovement.GetInstance().SetPosition(posDummy,true,2);
				SetObjectiveMarker(posDummy);
				// After pointing the camera at the dummy, Start places it on the midpoint of the
				// two units with yaw 90 and the farthest zoom.
				IsoCameraMovement.GetInstance().PositionCamera((mainCharacter.transform.position+posDummy)/2f,
				                                               Quaternion.Euler(new Vector3(0,90,0)),
				                                               IsoCameraMovement.GetInstance().farthestZoom,true,9999999);
			}
			if(currentPass == TutorialPass.Draw)
			{
				// Forces the hint box visible on every Draw of this page.
				drawBox = true;
			}
		}//end section
		break;
		case TutorialPageID.crouching:
		{
			if(currentPass == TutorialPass.Start)
			{
				HideObjectiveMarker();
			}
			if(currentPass == TutorialPass.Update)
			{
				// Completes once "raiderScout" is dead, with no gate.
				if(AreAllTaggedEntitiesDead("raiderScout"))
				{
					StartCoroutine("ChapterCompleted");
				}
			}
			if(currentPass == TutorialPass.Draw)
			{
				overlayRect = ScaledSubRect(guiManager.gameGUI.middleRect,703-648,109,78,61);
			}
		}//end section
		break;

		case TutorialPageID.repair_turret:
		{
			if(currentPass == TutorialPass.Init)
			{
				EnableListedEntities(new string[]{"turets_barricades","hurt_turret","hurt_barricade","outpostDoor1",""});
				mainCharacter = GetEntityByTagName("turets_barricades") as UnitController;
				// Opens "outpostDoor1" and network-destroys any barricade or turret still under
				// construction, so the build pages later start without one.
				IsoCameraMovement.GetInstance().PositionCamera(mainCharacter.transform.position,IsoCameraMovement.GetInstance().defaultRotation,IsoCameraMovement.GetInstance().farthestZoom,true,1);
				OpenObjectiveDoor("outpostDoor1");
				if(barricadeUnderConstruction != null)
				{
					GameManager.GetInstance().NetDestroy(barricadeUnderConstruction.gameObject);
				}
				if(turretUnderConstruction != null)
				{
					GameManager.GetInstance().NetDestroy(turretUnderConstruction.gameObject);
				}
				blockDropItem = true;
			}
			if(currentPass == TutorialPass.Start)
			{
				IsoCameraMovement.GetInstance().SetPosition(GetEntityByTagName("hurt_turret").transform.position,true,1);
			}
			if(currentPass == TutorialPass.Update)
			{
				// The turret marker shows only in use mode with the Repair skill while no skill
				// action is active.
				if(guiManager.GetInputHandler().IsInUseMode()==true && guiManager.GetInputHandler().GetUsedSkill()==Skill.Repair && mainCharacter.IsActionActive(Action.Use_Skill)==false)
				{
					SetObjectiveMarker(GetEntityByTagName("hurt_turret").transform.position);
				}
				else
				{
					HideObjectiveMarker();
				}
				// Advances when the turret's HP equals its maximum; losing either the turret or
				// the barricade fails.
				Turret turret = GetEntityByTagName("hurt_turret") as Turret;
				if(turret.GetCurrentHP()==turret.GetMaxHP())
				{
					SetNextPage();
				}
				if(turret.IsAlive()==false)
				{
					StartCoroutine("ChapterFailed");
				}
				Barricade barr = GetEntityByTagName("hurt_barricade") as Barricade;
				if(barr.IsAlive()==false)
				{
					StartCoroutine("ChapterFailed");
				}
			}
			if(currentPass == TutorialPass.Draw)
			{
				// The repair-skill hint shows only before use mode and while no Use_Skill action
				// is active or pending.
				if(guiManager.GetInputHandler().IsInUseMode()==false &&
				   mainCharacter.IsActionActive(Action.Use_Skill)==false &&
				   mainCharacter.IsActionPending(Action.Use_Skill)==false)
				{
					overlayRect = Convert((guiManager.gameGUI.RepairSkillSlot.transform as RectTransform));
					highlightText = Texts.GetText("UI.Generic.LClick");
				}
				else
				{
					drawBox = false;
				}
			}//end section
		}//end section
		break;
		
		case TutorialPageID.repair_barricade:
		{
			if(currentPass == TutorialPass.Start)
			{
				IsoCameraMovement.GetInstance().SetPosition(GetEntityByTagName("hurt_barricade").transform.position,true,1);
			}
			if(currentPass == TutorialPass.Update)
			{
				if(guiManager.GetInputHandler().IsInUseMode()==true && guiManager.GetInputHandler().GetUsedSkill()==Skill.Repair && mainCharacter.IsActionActive(Action.Use_Skill)==false)
				{
					SetObjectiveMarker(GetEntityByTagName("hurt_barricade").transform.position);
				}
				else
				{
					HideObjectiveMarker();
				}
				// Same repair pattern as repair_turret, now for the barricade.
				Barricade barr = GetEntityByTagName("hurt_barricade") as Barricade;
				if(barr.GetCurrentHP()==barr.GetMaxHP())
				{
					SetNextPage();
				}
				if(barr.IsAlive()==false)
				{
					StartCoroutine("ChapterFailed");
				}
				Turret turret = GetEntityByTagName("hurt_turret") as Turret;
				if(turret.IsAlive()==false)
				{
					StartCoroutine("ChapterFailed");
				}
			}
			if(currentPass == TutorialPass.Draw)
			{
				if(guiManager.GetInputHandler().IsInUseMode()==false &&
				   mainCharacter.IsActionActive(Action.Use_Skill)==false &&
				   mainCharacter.IsActionPending(Action.Use_Skill)==false)
				{
					overlayRect = Convert((guiManager.gameGUI.RepairSkillSlot.transform as RectTransform));
					highlightText = Texts.GetText("UI.Generic.LClick");
				}
				else
				{
					drawBox = false;
				}
			}
		}//end section
		break;
		
		case TutorialPageID.build_baricade_pickup:
		{
			if(currentPass == TutorialPass.Start)
			{
				// Enables the dropped barricade kit, marks it with radius 1.5 and asks LOSManager
				// to re-evaluate the main character's line of sight next frame.
				EnableListedEntities(new string[]{"droppedBarricade"});
				Vector3 barrpos = ScriptEngine.GetInstance().FindFirstEntityWithTagName("droppedBarricade").transform.position;
				SetObjectiveMarker(barrpos,1.5F);
				IsoCameraMovement.GetInstance().SetPosition(barrpos,true,1);
				LOSManager.GetInstance().ForceRevalNextFrame(mainCharacter.photonView.viewID);
			}
			if(currentPass == TutorialPass.Update)
			{
				// Advances once the main character carries the kit's asset id.
				if(mainCharacter.inventory.GetAmountOfItem(barricadeKitHolder.itemData.assetID) > 0)
				{
					HideObjectiveMarker();
					SetNextPage();
				}
			}
		}
		break;

		case TutorialPageID.build_baricade_enter:
		{
			if(currentPass == TutorialPass.Update)
			{
				// Advances as soon as build mode is entered; the Draw pass marks the barricade
				// deploy panel.
				if(guiManager.GetInputHandler().IsInBuildMode()==true)
				{
					SetNextPage();
				}
			}
			if(currentPass == TutorialPass.Draw)
			{
				if(guiManager.GetInputHandler().IsInBuildMode()==false&&
				   mainCharacter.IsActionActive(Action.BuildItem)==false)
				{
					overlayRect = Convert((guiManager.gameGUI.deployBarricadeWidgetPanel));
				}
			}
		}
		break;
		
		case TutorialPageID.build_baricade:
		{
			if(currentPass == TutorialPass.Start)
			{
				Transform point = ScriptEngine.GetInstance().FindFirstEntityWithTagName("barricadePos").transform;
				Vector3 pos = point.position;
				SetObjectiveMarker(pos);
				IsoCameraMovement.GetInstance().SetPosition(pos,true,0.5f);
				
				// A preview is instantiated once from the prefab the kit builds, at barricadePos's
				// position and rotation. The null check keeps a second Start from making another.
				if(baricadePreview == null)
				{
					Barricade prefab = AssetDB.GetInstance().GetPrefab<Barricade>(barricadeKitHolder.itemData.constructibleProperties.builtEntityID);
					GameObject barricadeGO = GameObject.Instantiate(prefab.gameObject,pos,point.rotation) as GameObject;
					baricadePreview = barricadeGO.GetComponent<Barricade>();
					baricadePreview.InitPreview();
					baricadePreview.SetFadeShader(true, 0.7f, 1.0f);
					buildTargetColor = Color.green;
					baricadePreview.SetHightlight(buildTargetColor);
				}
			}
			if(currentPass == TutorialPass.Update)
			{
				if(baricadePreview != null)
				{
					// The highlight alpha pulses as |sin(2t)|, repeating every π/2 ≈ 1.57 seconds.
					buildTargetColor.a = Mathf.Abs(Mathf.Sin(Time.time*2));
					baricadePreview.SetHightlight(buildTargetColor);
				}
				if(barricadeUnderConstruction != null)
				{
					// Once a construction exists, the page advances when it reaches full HP or the
					// build action stops.
					if(barricadeUnderConstruction.GetCurrentHP()==barricadeUnderConstruction.GetMaxHP() || mainCharacter.IsActionActive(Action.BuildItem)==false)
					{
						HideObjectiveMarker();
						SetNextPage();
					}
				}
				// With no construction, no build mode and no pending build, the one-second gate
				// rewinds currentpageId to build_baricade_pickup before SetNextPage, so the player
				// goes through the enter step again.
				if(barricadeUnderConstruction == null && !guiManager.GetInputHandler().IsInBuildMode() && !mainCharacter.IsActionPending(Action.BuildItem)
				   && Utilities.EveryUnscaledXSeconds("TutorialNextPageCondition", 1))
				{
					currentpageId = TutorialPageID.build_baricade_pickup;//scapegoat
					SetNextPage();
				}
			}
			if(currentPass == TutorialPass.Draw)
			{
				if(mainCharacter.IsActionActive(Action.BuildItem)==true || mainCharacter.IsActionPending(Action.BuildItem)==true)
				{
					drawBox = false;
				}
			}
		}
		break;

		case TutorialPageID.build_turret_pickup:
		{
			if(currentPass == TutorialPass.Start)
			{
				// Same pickup pattern as the barricade, for the dropped turret.
				EnableListedEntities(new string[]{"DroppedTurret"});
				Vector3 barrpos = ScriptEngine.GetInstance().FindFirstEntityWithTagName("DroppedTurret").transform.position;
				SetObjectiveMarker(barrpos,1.5F);
				IsoCameraMovement.GetInstance().SetPosition(barrpos,true,0.5f);
				LOSManager.GetInstance().ForceRevalNextFrame(mainCharacter.photonView.viewID);
			}
			if(currentPass == TutorialPass.Update)
			{
				if(mainCharacter.inventory.GetAmountOfItem(turretHolder.itemData.assetID) > 0)
				{
					HideObjectiveMarker();
					SetNextPage();
				}
			}
		}
		break;

		case TutorialPageID.build_turret_enter:
		{
			if(currentPass == TutorialPass.Update)
			{
				// Advances on entering build mode; the Draw pass marks the turret deploy panel.
				if(guiManager.GetInputHandler().IsInBuildMode()==true)
				{
					SetNextPage();
				}
			}
			if(currentPass == TutorialPass.Draw)
			{
				if(guiManager.GetInputHandler().IsInBuildMode()==false&&
				   mainCharacter.IsActionActive(Action.BuildItem)==false)
				{
					overlayRect = Convert((guiManager.gameGUI.deployTurretWidgetPanel));
				}
			}
		}
		break;
		
		case TutorialPageID.build_turret:
		{
			if(currentPass == TutorialPass.Start)
			{
				Transform point = ScriptEngine.GetInstance().FindFirstEntityWithTagName("turretPos").transform;
				Vector3 pos = point.position;
				SetObjectiveMarker(pos);
				IsoCameraMovement.GetInstance().SetPosition(pos,true,0.5f);

				// Same one-time preview setup as the barricade, using turretPos and the turret
				// prefab.
				if(turretPreview == null)
				{
					Turret prefab = AssetDB.GetInstance().GetPrefab<Turret>(turretHolder.itemData.constructibleProperties.builtEntityID);
					GameObject turretGO = GameObject.Instantiate(prefab.gameObject,pos,point.rotation) as GameObject;
					turretPreview = turretGO.GetComponent<Turret>();
					turretPreview.InitPreview();
					turretPreview.SetFadeShader(true, 0.7f, 1.0f);
					buildTargetColor = Color.green;
					turretPreview.SetHightlight(buildTargetColor);
				}
			}
			if(currentPass == TutorialPass.Update)
			{
				if(turretPreview != null)
				{
					buildTargetColor.a = Mathf.Abs(Mathf.Sin(Time.time*2));
					turretPreview.SetHightlight(buildTargetColor);
				}
				// Same finish rule as the barricade, but a built or stopped turret completes the
				// chapter.
				if(turretUnderConstruction != null)
				{
					if(turretUnderConstruction.GetCurrentHP()==turretUnderConstruction.GetMaxHP() || mainCharacter.IsActionActive(Action.BuildItem)==false)
					{
						HideObjectiveMarker();
						StartCoroutine("ChapterCompleted");
					}
				}
				// Same rewind as the barricade, to build_turret_pickup.
				if(turretUnderConstruction == null && !guiManager.GetInputHandler().IsInBuildMode() && !mainCharacter.IsActionPending(Action.BuildItem)
				   && Utilities.EveryUnscaledXSeconds("TutorialNextPageCondition", 1))
				{
					currentpageId = TutorialPageID.build_turret_pickup;//scapegoat
					SetNextPage();
				}
			}
			if(currentPass == TutorialPass.Draw)
			{
				if(mainCharacter.IsActionActive(Action.BuildItem)==true || mainCharacter.IsActionPending(Action.BuildItem)==true)
				{
					drawBox = false;
				}
			}
		}
		break;
		
		case TutorialPageID.prepare_defend:
		{
			if(currentPass == TutorialPass.Init)
			{
				EnableListedEntities(new string[]{"final_showdown","hurt_turret","hurt_barricade","outpostDoor1","teammaet_finalshowdown","DroppedTurret","droppedBarricade"});
				mainCharacter = GetEntityByTagName("final_showdown") as UnitController;
				IsoCameraMovement.GetInstance().SetPosition(mainCharacter.transform.position);
				OpenObjectiveDoor("outpostDoor1");
				
				// Sets the hour of day to 19, then restores the turret and barricade to maximum HP
				// and refreshes the barricade meshes.
				DayLightCycle.GetInstance().hourOfDay = 19;//low visibility
				(GetEntityByTagName("hurt_turret") as Turret).currentProperties.currentHP = (GetEntityByTagName("hurt_turret") as Turret).currentProperties.maxHP;
				(GetEntityByTagName("hurt_barricade") as Barricade).currentProperties.currentHP = (GetEntityByTagName("hurt_barricade") as Barricade).currentProperties.maxHP;
				(GetEntityByTagName("hurt_barricade") as Barricade).UpdateBarricadeMeshes((GetEntityByTagName("hurt_barricade") as Barricade).currentProperties.currentHP);
				//spawn response barricade
				Transform point = ScriptEngine.GetInstance().FindFirstEntityWithTagName("barricadePos").transform;
				// The barricade's asset comes from the dropped kit's item id. FindItemData gives
				// its builtEntityID, which GetAssetPath turns into the path passed to
				// PhotonNetwork.Instantiate at barricadePos.
				int assetID = AssetDB.GetInstance().FindItemData((GetEntityByTagName("droppedBarricade") as DroppedItemHolder).itemRef.itemID).constructibleProperties.builtEntityID;
				Transform ins_barricade = PhotonNetwork.Instantiate(AssetDB.GetAssetPath(assetID),point.position,point.rotation,0).transform;
				Entity barricadenp = ins_barricade.GetComponent<Entity>();
				// InitEntity and UpdateBarricadeMeshes are sent to all players over RPC, and the
				// barricade is registered as a built entity.
				barricadenp.photonView.RPC("InitEntity", PhotonTargets.All);
				barricadenp.photonView.RPC("UpdateBarricadeMeshes", PhotonTargets.All,(barricadenp as Barricade).currentProperties.currentHP);
				GameManager.GetInstance().RegisterBuiltEntity(barricadenp);
			}
		}
		break;

		case TutorialPageID.defend_outpost:
		{
			if(currentPass == TutorialPass.Start)
			{
				// Resets the wave systems, activates "Final standoff" and shows the first system's
				// timer. Every wave is set to wait until all its spawned units die.
				GameManager.GetInstance().ResetWaveSystems();
				GameManager.GetInstance().ActivateWaveSystem("Final standoff");
				GameManager.GetInstance().currentMapData.wavesystems[0].displayTimer = true;
				foreach(var wave in GameManager.GetInstance().currentMapData.wavesystems[0].waves)
				{
					//hacks
					wave.waitForAllSpawnedUnitsToDie = true;
				}
				defendTextCounter = 5;
			}
			if(currentPass == TutorialPass.Update)
			{
				//objective
				if(mainCharacter.IsAlive()==false && GameManager.GetInstance().currentMapData.wavesystems[0].waves[0].startedSpawning == false)
				{
					StartCoroutine("ChapterFailed");
				}
				// Either team 0 or team 1 no longer alive ends the page after the 3-second gate,
				// with the victory label and an achievement. The check does not tell which team
				// fell.
				if(GameManager.GetInstance().IsTeamAlive(1)==false || GameManager.GetInstance().IsTeamAlive(0)==false)
				{
					if(Utilities.EveryUnscaledXSeconds("TutorialNextPageCondition",3))
					{
						guiManager.gameGUI.ShowVictoryLabel(RoundEndReason.None);
						SteamAchievements.GetInstance().GrantAchievement(SteamAchievementID.Smartypants.ToString());//give me dat
						SetNextPage();
					}
				}
				// The counter drops by scaled frame time once spawning starts, so 5 lasts about
				// 300 frames at 60 frames per second.
				if(defendTextCounter>0 && GameManager.GetInstance().currentMapData.wavesystems[0].waves[0].startedSpawning==true)
				{
					defendTextCounter-= Time.deltaTime;
				}
			}
			if(currentPass == TutorialPass.Draw)
			{
				// Before spawning, the Prepare text is drawn one rect-height below the wave
				// timer's parent rect. After spawning starts, AttackBegins shows a tenth of the
				// way down the screen while the counter is positive.
				if(GameManager.GetInstance().currentMapData.wavesystems[0].waves[0].startedSpawning==false)
				{
					Rect baseRect = Convert((guiManager.gameGUI.waveTimerValue.transform.parent as RectTransform));
					Rect outlinePosRect = SubRect(baseRect,0,baseRect.height,baseRect.width,baseRect.height);
					DrawTextWithOutline(outlinePosRect,Texts.GetText("Tutorial.defend_outpost.Prepare"),
					                    GetScaledTextStyle("LabelWhite",90,TextAnchor.MiddleCenter, false, false),Color.black,2);
				}
				else if(defendTextCounter>0)
				{
					Rect startPos = new Rect(0,Screen.height/10f,Screen.width,500);
					DrawTextWithOutline(startPos,Texts.GetText("Tutorial.defend_outpost.AttackBegins"),
					                    GetScaledTextStyle("LabelWhite",90,TextAnchor.UpperCenter, false, false),Color.black,2);
				}
			}
		}//end section
		break;
		
		case TutorialPageID.exit:
		{
			if(currentPass == TutorialPass.Init)
			{
				// The exit page only calls Exit, in its Init pass.
				Exit();
			}
			
		}
		break;
		}
	}
}

/*
 * Runs the tutorial's chapter flow. Pages are TutorialPageID values, a value marked ChapterStart
 * begins a chapter, and a ClickNext value sets Time.timeScale to 0 until the player presses OK.
 * Game events such as skill use, construction, door use and zone exits are routed to the current
 * page. They either advance the page or start one of the ChapterCompleted, ChapterFailed or
 * ChapterFailedBoom coroutines. Every chapter switch goes through FadeCurrentPage, which blocks
 * input, resets the scene through InitCurrentChapter and then runs the page's Start pass. The
 * flags chapterComplete, chapterFailed, chapterFailedBoom and chapterFading act as shared guards,
 * and coroutines are started by string name so that StopCoroutine(string) can cancel a pending
 * one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class Tutorial : AbstractGUIScreen
{
	/// <summary>
	/// The guard lets only the first outcome of a chapter run, and setting chapterComplete blocks
	/// later failures. Overlays are hidden for 1 second, then the sound plays and 2 more seconds
	/// pass before advancing. Realtime waits keep this going while timeScale is 0.
	/// </summary>
	private IEnumerator ChapterCompleted()
	{
		if (!chapterComplete && !chapterFailed && !chapterFailedBoom && !chapterFading)
		{
			Debug.Log("ChapterCompleted");
			chapterComplete = true;
			drawOverlays = false;
			yield return new WaitForSecondsRealtime(1f);
			drawOverlays = true;
			if (chapterCompleteSound != null)
			{
				guiManager.PlayUISound(chapterCompleteSound, 1f);
			}
			yield return new WaitForSecondsRealtime(2f);
			SetNextChapter();
		}
	}

	/// <summary>
	/// Restarts the current chapter after 2 realtime seconds by fading to currentChapterId.
	/// FadeCurrentPage clears chapterFailed again.
	/// </summary>
	private IEnumerator ChapterFailed()
	{
		if (!chapterComplete && !chapterFailed && !chapterFailedBoom && !chapterFading)
		{
			Debug.Log("ChapterFailed");
			chapterFailed = true;
			yield return new WaitForSecondsRealtime(2f);
			StopCoroutine("FadeCurrentPage");
			StartCoroutine("FadeCurrentPage", currentChapterId);
		}
	}

	/// <summary>
	/// Same restart as ChapterFailed but with a 5-second wait, used after ZoneExited kills the main
	/// character.
	/// </summary>
	private IEnumerator ChapterFailedBoom()
	{
		if (!chapterComplete && !chapterFailed && !chapterFailedBoom && !chapterFading)
		{
			Debug.Log("ChapterFailedBoom");
			chapterFailedBoom = true;
			yield return new WaitForSecondsRealtime(5f);
			StopCoroutine("FadeCurrentPage");
			StartCoroutine("FadeCurrentPage", currentChapterId);
		}
	}

	/// <summary>
	/// Advances by one enum value. Reaching a ChapterStart value ends the current chapter:
	/// FindNextChapter scans from currentChapterId + 1, so it normally returns the page just
	/// reached. Any other page gets its timeScale from ClickNext, then its Init and Start passes in
	/// that order.
	/// </summary>
	public void SetNextPage()
	{
		currentpageId++;
		if (Utilities.GetEnumAttribute<TutorialPageID, ChapterStart>(currentpageId) != null)
		{
			StopCoroutine("FadeCurrentPage");
			StartCoroutine("FadeCurrentPage", FindNextChapter());
			return;
		}
		if (Utilities.GetEnumAttribute<TutorialPageID, ClickNext>(currentpageId) != null)
		{
			Time.timeScale = 0f;
		}
		else
		{
			Time.timeScale = 1f;
		}
		ProcessCurrentPage(TutorialPass.Init);
		ProcessCurrentPage(TutorialPass.Start);
	}

	/// <summary>
	/// Does nothing during a fade. Clearing the flags and stopping pending outcome coroutines keeps
	/// a late ChapterFailed from restarting the chapter after the skip. If no later chapter exists,
	/// the fade reloads the current page.
	/// </summary>
	public void SetNextChapter()
	{
		if (!chapterFading)
		{
			Debug.Log("SetNextChapter");
			chapterComplete = false;
			chapterFailed = false;
			chapterFailedBoom = false;
			StopCoroutine("ChapterCompleted");
			StopCoroutine("ChapterFailed");
			StopCoroutine("ChapterFailedBoom");
			StopCoroutine("FadeCurrentPage");
			StartCoroutine("FadeCurrentPage", FindNextChapter());
		}
	}

	/// <summary>
	/// Only works once the current page is past Chapter_controls. The reset is the same as in
	/// SetNextChapter.
	/// </summary>
	public void SetPreviousChapter()
	{
		if (!chapterFading && currentpageId > TutorialPageID.Chapter_controls)
		{
			Debug.Log("SetPreviousChapter");
			chapterComplete = false;
			chapterFailed = false;
			chapterFailedBoom = false;
			StopCoroutine("ChapterCompleted");
			StopCoroutine("ChapterFailed");
			StopCoroutine("ChapterFailedBoom");
			StopCoroutine("FadeCurrentPage");
			StartCoroutine("FadeCurrentPage", FindPrevChapter());
		}
	}

	/// <summary>
	/// Scans downward from the value just below currentChapterId. For example, with
	/// currentChapterId 12 and starts at 5 and 9, it returns 9. If no start is found, it returns
	/// currentpageId.
	/// </summary>
	private TutorialPageID FindPrevChapter()
	{
		for (int pageId = (int)currentChapterId - 1; pageId >= 0; pageId--)
		{
			if (Utilities.GetEnumAttribute<TutorialPageID, ChapterStart>((TutorialPageID)pageId) != null)
			{
				return (TutorialPageID)pageId;
			}
		}
		return currentpageId;
	}

	/// <summary>
	/// The upper bound is the count of enum values, so this depends on TutorialPageID being
	/// numbered 0 to Length-1 without gaps. It falls back to currentpageId when no later start
	/// exists.
	/// </summary>
	private TutorialPageID FindNextChapter()
	{
		TutorialPageID[] enumValues = Utilities.GetEnumValues<TutorialPageID>();
		for (int pageId = (int)currentChapterId + 1; pageId < enumValues.Length; pageId++)
		{
			if (Utilities.GetEnumAttribute<TutorialPageID, ChapterStart>((TutorialPageID)pageId) != null)
			{
				return (TutorialPageID)pageId;
			}
		}
		return currentpageId;
	}

	/// <summary>
	/// Takes 2 realtime seconds in total. Input and page updates stay off until the new page is set
	/// up, and the message box and help image are hidden.
	/// </summary>
	private IEnumerator FadeCurrentPage(TutorialPageID page)
	{
		InputHandler.ignoreInput = true;
		guiManager.SetCursor(GameCursor.Normal);
		chapterFading = true;
		drawOverlays = false;
		processPageUpdate = false;
		fadeCounter = 0f;
		guiManager.gameGUI.tutorialMessageBox.gameObject.SetActive(false);
		guiManager.gameGUI.showHelpImage = false;
		// Realtime waits, because a ClickNext page may have set timeScale to 0.
		yield return new WaitForSecondsRealtime(0.5f);
		// Both ids move together, so a skip to a page in the middle of a chapter makes that page
		// the chapter start for retries and for the next or previous search.
		currentpageId = page;
		currentChapterId = page;
		if (Utilities.GetEnumAttribute<TutorialPageID, ClickNext>(currentpageId) != null)
		{
			Time.timeScale = 0f;
		}
		else
		{
			Time.timeScale = 1f;
		}
		// Exceptions are logged rather than thrown, so the coroutine still reaches the line that
		// clears chapterFading. If it stayed set, every later chapter change would be refused.
		try
		{
			InitCurrentChapter();
		}
		catch (Exception exception)
		{
			Debug.LogException(exception);
		}
		chapterComplete = false;
		chapterFailed = false;
		chapterFailedBoom = false;
		drawTitle = true;
		yield return new WaitForSecondsRealtime(0.5f);
		// From here on, outcome coroutines and chapter changes are accepted again, a second before
		// overlays return.
		chapterFading = false;
		yield return new WaitForSecondsRealtime(1f);
		drawOverlays = true;
		drawTitle = false;
		// ClickNext pages keep input blocked, and onOKPressed re-enables it.
		if (Utilities.GetEnumAttribute<TutorialPageID, ClickNext>(currentpageId) == null)
		{
			InputHandler.ignoreInput = false;
		}
		try
		{
			// processPageUpdate is switched back on before the Start pass, so per-frame page
			// updates resume together with it.
			processPageUpdate = true;
			ProcessCurrentPage(TutorialPass.Start);
		}
		catch (Exception exception2)
		{
			Debug.LogException(exception2);
		}
	}

	private void InitCurrentChapter()
	{
		Debug.Log("InitCurrentChapter " + currentChapterId);
		// Selection, marker, entities, main character, forced selection, world items, objectives,
		// input and windows are all reset before the page's Init pass, so that setup is not undone
		// afterwards.
		guiManager.GetInputHandler().ClearSelection();
		HideObjectiveMarker();
		DisableAllEntities();
		mainCharacter = null;
		weaponDropped = false;
		ClearForceSelection();
		PostChapterCleanup();
		GameManager.GetInstance().currentMissionObjectives.Clear();
		guiManager.GetInputHandler().Reset();
		guiManager.gameGUI.CloseAllWindows();
		Utilities.EveryUnscaledXSeconds("TutorialNextPageCondition", 2f, true);
		ResetInputBlock();
		// Behaviour changes are blocked in every chapter except defend_outpost, and force fire in
		// chapters before forcefire_demo. The flags are only set here, so ResetInputBlock is expected to
		// clear them.
		if (currentChapterId != TutorialPageID.defend_outpost)
		{
			blockBehaviorChange = true;
		}
		if (currentChapterId < TutorialPageID.forcefire_demo)
		{
			blockForceFire = true;
		}
		// The car gun and the three GameMechanics overrides are reset for every chapter. A page's
		// Init pass, run next, can change them again.
		blockCarGun = true;
		GameMechanics.forceHitRollSuccess = false;
		GameMechanics.forceKnocDownSuccess = false;
		GameMechanics.overKillMode = false;
		ProcessCurrentPage(TutorialPass.Init);
		// The key is built from the enum name, for example "Tutorial.ladders.Title".
		guiManager.gameGUI.tutorialChapterTitle.text = Texts.GetText("Tutorial." + currentChapterId + ".Title");
		Utilities.EveryUnscaledXSeconds("TutorialNextPageCondition", 0f, true);
		// playerInfo is null when no GameManager exists. The first owned unit is selected only if
		// the Init pass left nothing selected.
		PlayerInfo playerInfo = ((!(GameManager.GetInstance() != null)) ? null : GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player));
		if (guiManager.GetInputHandler().GetSelectedUnits().Count == 0 && playerInfo != null && playerInfo.units.Count > 0)
		{
			guiManager.GetInputHandler().SelectUnit(playerInfo.units[0]);
		}
	}

	/// <summary>
	/// Each Item is taken out of its container for its full amount and destroyed. Networked items
	/// (non-zero viewID) go through NetDestroy, and others are destroyed locally. The null check
	/// skips objects Unity already reports as destroyed.
	/// </summary>
	private void PostChapterCleanup()
	{
		UnityEngine.Object[] items = UnityEngine.Object.FindObjectsOfType(typeof(Item));
		foreach (UnityEngine.Object obj in items)
		{
			Item item = (Item)obj;
			if (item == null)
			{
				continue;
			}
			if (item.container != null)
			{
				item.container.Remove(item, item.GetAmount());
			}
			if (item.photonView.viewID != 0)
			{
				GameManager.GetInstance().NetDestroy(item.gameObject);
			}
			else
			{
				UnityEngine.Object.Destroy(item.gameObject);
			}
		}
		// Projectiles are reset and returned to the pool with no delay, so nothing in flight
		// carries into the new chapter.
		Projectile[] projectiles = UnityEngine.Object.FindObjectsOfType<Projectile>();
		foreach (Projectile projectile in projectiles)
		{
			projectile.Reset();
			projectile.ReturnToPoolAfterDelay(0f);
		}
		GameManager.GetInstance().CleanUpBuiltEntities();
	}

	/// <summary>
	/// A null parent detaches the marker, so it stays at the world position. The scale is only
	/// stored in objectiveMarkerScale here. With no text given, the key
	/// "Tutorial.&lt;page&gt;.ObjectiveMarkerText" is used for the current page.
	/// </summary>
	private void SetObjectiveMarker(Vector3 pos, float scale = 1f, string text = null, Transform parent = null)
	{
		objectiveMarker.transform.position = pos;
		if (parent == null)
		{
			objectiveMarker.transform.parent = null;
		}
		else
		{
			objectiveMarker.transform.parent = parent;
		}
		objectiveMarkerScale = new Vector3(scale, scale, scale);
		objectiveMarker.SetActive(true);
		if (text == null)
		{
			objectiveText = Texts.GetText("Tutorial." + currentpageId + ".ObjectiveMarkerText");
		}
		else
		{
			objectiveText = text;
		}
	}

	/// <summary>
	/// Clearing objectiveText as well keeps the old label from showing with a later marker.
	/// </summary>
	private void HideObjectiveMarker()
	{
		objectiveMarker.SetActive(false);
		objectiveText = null;
	}

	/// <summary>
	/// Every entity with the tag is cast to DoorEntity without a check, so the tag must only name
	/// doors. Each door is unlocked before being opened.
	/// </summary>
	private void OpenObjectiveDoor(string name)
	{
		List<Entity> list = ScriptEngine.GetInstance().FindAllEntitiesWithTagName(name);
		foreach (Entity item in list)
		{
			DoorEntity doorEntity = item as DoorEntity;
			doorEntity.locked = false;
			doorEntity.SetState(true);
		}
	}

	/// <summary>
	/// The reverse order of OpenObjectiveDoor: each door is closed first, then locked.
	/// </summary>
	private void LockObjectiveDoor(string name)
	{
		List<Entity> list = ScriptEngine.GetInstance().FindAllEntitiesWithTagName(name);
		foreach (Entity item in list)
		{
			DoorEntity doorEntity = item as DoorEntity;
			doorEntity.SetState(false);
			doorEntity.locked = true;
		}
	}

	/// <summary>
	/// Returns a screen rectangle (y growing downward) for the slot of the first stack with the
	/// item's asset id, clipped to the scroll view. It gives emptyRect for other containers or when
	/// no slot is found.
	/// </summary>
	private Rect HighlightInvItem(RectTransform scrollRectTransform, float normalizedScrollPos, Inventory container, Item item)
	{
		Rect viewRect = Convert(scrollRectTransform);
		if (container == guiManager.gameGUI.container || container == guiManager.gameGUI.inventory)
		{
			Item firstStack = container.FindItemByAssetID(item.itemData.assetID);
			int slotIndex = container.items.IndexOf(firstStack);
			if (slotIndex >= 0)
			{
				// The GUI is refreshed first, so the active slot lists line up with
				// container.items indices.
				guiManager.gameGUI.UpdateInventoryScreen();
				Rect result = emptyRect;
				if (container == guiManager.gameGUI.container)
				{
					result = Convert(guiManager.gameGUI.activeContainerList[slotIndex].image.rectTransform);
				}
				else if (container == guiManager.gameGUI.inventory)
				{
					result = Convert(guiManager.gameGUI.activeInventoryList[slotIndex].image.rectTransform);
				}
				// A slot entirely below the view becomes a zero-height strip on the view's bottom
				// edge. A slot entirely above becomes one on the top edge.
				if (result.y > viewRect.y + viewRect.height)
				{
					return new Rect(result.x, viewRect.y + viewRect.height, result.width, 0f);
				}
				if (result.y + result.height < viewRect.y)
				{
					return new Rect(result.x, viewRect.y, result.width, 0f);
				}
				// Partly below the view: the height is trimmed. For example, slot y 180 with
				// height 40 against a view from 100 to 200 gives height 20.
				if (result.y + result.height > viewRect.y + viewRect.height)
				{
					result.height = viewRect.y + viewRect.height - result.y;
					return result;
				}
				if (result.y < viewRect.y)
				{
					// overlap is negative. For example a slot at y 80 with height 40 against a view
					// top of 100 gives overlap of -20, so the result is y 100 with height 20.
					float overlap = result.y - viewRect.y;
					result.y = viewRect.y;
					result.height += overlap;
					return result;
				}
				return result;
			}
			return emptyRect;
		}
		return emptyRect;
	}

	/// <summary>
	/// Zeroes the knockout, broken-limb and winded timers. Other status values are left unchanged.
	/// </summary>
	private void RemoveInjuries(UnitController unit)
	{
		unit.charInfo.status.knockoutTimer = 0f;
		unit.charInfo.status.leftArmBrokenCounter = 0f;
		unit.charInfo.status.leftLegBrokenCounter = 0f;
		unit.charInfo.status.rightLegBrokenCounter = 0f;
		unit.charInfo.status.rightArmBrokenCounter = 0f;
		unit.charInfo.status.windedCounter = 0f;
	}

	/// <summary>
	/// Returns the first of the local player's units that sits in a Driver seat of a vehicle, or
	/// null.
	/// </summary>
	private UnitController GetDriverUnit()
	{
		List<UnitController> units = GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).units;
		for (int i = 0; i < units.Count; i++)
		{
			if (units[i].currentVehicle != null && units[i].currentVehicle.vehicleData.seats[units[i].currentSeat].type == SeatType.Driver)
			{
				return units[i];
			}
		}
		return null;
	}

	/// <summary>
	/// The single-argument form also clears any forced weapon.
	/// </summary>
	private void SetUnitThatShudBeSelected(UnitController unit)
	{
		forcedUnitSelection = unit;
		forcedWeaponSelection = null;
	}

	private void SetUnitThatShudBeSelected(UnitController unit, Item weapon)
	{
		forcedUnitSelection = unit;
		forcedWeaponSelection = weapon;
	}

	private void ClearForceSelection()
	{
		forcedUnitSelection = null;
		forcedWeaponSelection = null;
	}

	/// <summary>
	/// Routes skill events by current page. Only a successful lockpick on objDoor4 advances. Mine
	/// plants on both planting pages are counted whatever the outcome, and any skill use on
	/// disarm_trap_replant sets replantTrigger.
	/// </summary>
	public void OnSkillUsed(UnitController unit, Entity target, Vector3 location, Skill skill, bool success, int itemPrefabID)
	{
		switch (currentpageId)
		{
		case TutorialPageID.lockpicks_open:
			if (success && skill == Skill.Lockpick && target.tagName.Equals("objDoor4"))
			{
				SetNextPage();
			}
			break;
		case TutorialPageID.plant_minesA:
		case TutorialPageID.plant_C4:
			plantMineCounter++;
			break;
		case TutorialPageID.disarm_trap_replant:
			replantTrigger = true;
			break;
		}
	}

	/// <summary>
	/// On the two build pages, a build counts only with the preview's asset, within 0.5 units, and
	/// facing within 25 degrees either way. For example, 0.3 units away and rotated 170 degrees
	/// gives a reversed-facing angle of 10, which is accepted. Accepted builds replace the preview.
	/// Rejected ones are stopped, destroyed over the network, refunded as a kit, and answered with
	/// a dialog.
	/// </summary>
	public void OnConstructedEntity(UnitController unit, Entity entity)
	{
		if (currentpageId == TutorialPageID.build_baricade)
		{
			if (entity.assetID.Equals(baricadePreview.assetID) && Vector3.Distance(entity.transform.position, baricadePreview.transform.position) < 0.5f && (Vector3.Angle(entity.transform.forward, baricadePreview.transform.forward) < 25f || Vector3.Angle(-entity.transform.forward, baricadePreview.transform.forward) < 25f))
			{
				barricadeUnderConstruction = (Barricade)entity;
				UnityEngine.Object.Destroy(baricadePreview.gameObject);
			}
			else
			{
				unit.StopActions();
				GameManager.GetInstance().NetDestroy(entity.gameObject);
				unit.inventory.Add(Utilities.LoadItem(barricadeKitHolder.itemData.assetID, true));
				GUIManager.GetInstance().OpenMessageDialog(Texts.GetText("Tutorial.buildTryAgain"), DialogType.OkMessage);
			}
		}
		else if (currentpageId == TutorialPageID.build_turret)
		{
			if (entity.assetID.Equals(turretPreview.assetID) && Vector3.Distance(entity.transform.position, turretPreview.transform.position) < 0.5f && (Vector3.Angle(entity.transform.forward, turretPreview.transform.forward) < 25f || Vector3.Angle(-entity.transform.forward, turretPreview.transform.forward) < 25f))
			{
				turretUnderConstruction = (Turret)entity;
				UnityEngine.Object.Destroy(turretPreview.gameObject);
			}
			else
			{
				unit.StopActions();
				GameManager.GetInstance().NetDestroy(entity.gameObject);
				unit.inventory.Add(Utilities.LoadItem(turretHolder.itemData.assetID, true));
				GUIManager.GetInstance().OpenMessageDialog(Texts.GetText("Tutorial.buildTryAgain"), DialogType.OkMessage);
			}
		}
		else if (currentpageId != TutorialPageID.defend_outpost)
		{
			unit.StopActions();
			GameManager.GetInstance().NetDestroy(entity.gameObject);
			if (entity is Turret)
			{
				unit.inventory.Add(Utilities.LoadItem(turretHolder.itemData.assetID, true));
			}
			else if (entity is Barricade)
			{
				unit.inventory.Add(Utilities.LoadItem(barricadeKitHolder.itemData.assetID, true));
			}
			GUIManager.GetInstance().OpenMessageDialog(Texts.GetText("Tutorial.buildNotAllowed"), DialogType.OkMessage);
		}
	}

	/// <summary>
	/// Only the main character counts. The second check reads currentpageId after the first may
	/// have advanced it, so if the next page is lockpicks_open2, one use can trigger both.
	/// </summary>
	public void OnDoorUsed(UnitController unit, Entity door)
	{
		if (currentpageId == TutorialPageID.lockpicks_open && door.tagName.Equals("objDoor4") && unit.Equals(mainCharacter))
		{
			SetNextPage();
		}
		if (currentpageId == TutorialPageID.lockpicks_open2 && door.tagName.Equals("objDoor4") && unit.Equals(mainCharacter))
		{
			HideObjectiveMarker();
			StartCoroutine("ChapterCompleted");
		}
	}

	/// <summary>
	/// Only the main character's exits matter. The outpost check is a separate if over a range of
	/// page values, so it relies on enum order and also applies during the grenade and ladder
	/// pages.
	/// </summary>
	public void ZoneExited(Entity target, string zoneTagName)
	{
		if (currentpageId == TutorialPageID.nade1 || currentpageId == TutorialPageID.nade_swap || currentpageId == TutorialPageID.nade2)
		{
			if (zoneTagName.Equals("NadeZone") && target.Equals(mainCharacter))
			{
				StartCoroutine("ChapterFailed");
			}
		}
		else if (currentpageId == TutorialPageID.ladders && zoneTagName.Equals("snipernestZoneLarge") && target.Equals(mainCharacter))
		{
			mainCharacter.Die(Vector3.up * 3000f, true, 128, true, 16);
			StartCoroutine("ChapterFailedBoom");
		}
		if (currentpageId >= TutorialPageID.nade1 && currentpageId <= TutorialPageID.defend_outpost && zoneTagName.Equals("outpostZoneLarge") && target.Equals(mainCharacter))
		{
			mainCharacter.Die(Vector3.up * 3000f, true, 128, true, 16);
			StartCoroutine("ChapterFailedBoom");
		}
	}

	public void ZoneEntered(Entity target, string zoneTagName)
	{
	}

	/// <summary>
	/// Freezes game time while the camera flies to garageCamPos3 and back, using realtime waits of
	/// about 3 seconds. It then restores time and opens objDoor5.
	/// </summary>
	private IEnumerator ShowGaragePath()
	{
		Time.timeScale = 0f;
		Entity target = ScriptEngine.GetInstance().FindFirstEntityWithTagName("garageCamPos3");
		Vector3 pos2 = target.transform.position;
		SetObjectiveMarker(pos2);
		IsoCameraMovement.GetInstance().PositionCamera(pos2, IsoCameraMovement.GetInstance().defaultRotation, IsoCameraMovement.GetInstance().farthestZoom, true, 1f);
		yield return new WaitForSecondsRealtime(1f);
		IsoCameraMovement.GetInstance().SetPosition(pos2, true, 2f);
		yield return new WaitForSecondsRealtime(2f);
		pos2 = mainCharacter.transform.position;
		IsoCameraMovement.GetInstance().PositionCamera(pos2, IsoCameraMovement.GetInstance().defaultRotation, IsoCameraMovement.GetInstance().defaultZoom, true, 0.5f);
		Time.timeScale = 1f;
		OpenObjectiveDoor("objDoor5");
	}

	/// <summary>
	/// Uses scaled WaitForSeconds, so the tour stalls if timeScale is 0. Seven hill-road stops at
	/// 1.25 seconds each and three 0.5-second holds on carMove4 take 10.25 seconds before the page
	/// advances.
	/// </summary>
	private IEnumerator ShowOutpostPath()
	{
		Entity target = ScriptEngine.GetInstance().FindFirstEntityWithTagName("hillroad1");
		Vector3 pos = target.transform.position;
		IsoCameraMovement.GetInstance().SetPosition(pos, true, 1f);
		IsoCameraMovement.GetInstance().SetZoom(110f, false, 0.5f);
		yield return new WaitForSeconds(1.25f);
		target = ScriptEngine.GetInstance().FindFirstEntityWithTagName("hillroad2");
		pos = target.transform.position;
		IsoCameraMovement.GetInstance().SetPosition(pos, true, 1f);
		yield return new WaitForSeconds(1.25f);
		target = ScriptEngine.GetInstance().FindFirstEntityWithTagName("hillroad3");
		pos = target.transform.position;
		IsoCameraMovement.GetInstance().SetPosition(pos, true, 1f);
		yield return new WaitForSeconds(1.25f);
		target = ScriptEngine.GetInstance().FindFirstEntityWithTagName("hillroad4");
		pos = target.transform.position;
		IsoCameraMovement.GetInstance().SetPosition(pos, true, 1f);
		yield return new WaitForSeconds(1.25f);
		target = ScriptEngine.GetInstance().FindFirstEntityWithTagName("hillroad5");
		pos = target.transform.position;
		IsoCameraMovement.GetInstance().SetPosition(pos, true, 1f);
		yield return new WaitForSeconds(1.25f);
		target = ScriptEngine.GetInstance().FindFirstEntityWithTagName("hillroad6");
		pos = target.transform.position;
		IsoCameraMovement.GetInstance().SetPosition(pos, true, 1f);
		yield return new WaitForSeconds(1.25f);
		target = ScriptEngine.GetInstance().FindFirstEntityWithTagName("hillroad7");
		pos = target.transform.position;
		IsoCameraMovement.GetInstance().SetPosition(pos, true, 1f);
		yield return new WaitForSeconds(1.25f);
		target = ScriptEngine.GetInstance().FindFirstEntityWithTagName("carMove4");
		pos = target.transform.position;
		IsoCameraMovement.GetInstance().SetPosition(pos, true, 0.5f);
		yield return new WaitForSeconds(0.5f);
		IsoCameraMovement.GetInstance().SetPosition(pos, true, 0.5f);
		yield return new WaitForSeconds(0.5f);
		IsoCameraMovement.GetInstance().SetPosition(pos, true, 0.5f);
		yield return new WaitForSeconds(0.5f);
		pos = mainCharacter.transform.position;
		IsoCameraMovement.GetInstance().SetPosition(pos, true, 0.5f);
		SetNextPage();
	}

	/// <summary>
	/// Opens sneakDoor and, one scaled second later, sends the units tagged torchme1 and torchme2
	/// to outside_barracks.
	/// </summary>
	private IEnumerator TorchCounterAttack()
	{
		OpenObjectiveDoor("sneakDoor");
		HideObjectiveMarker();
		yield return new WaitForSeconds(1f);
		UnitController unit1 = ScriptEngine.GetInstance().FindFirstEntityWithTagName("torchme1") as UnitController;
		UnitController unit2 = ScriptEngine.GetInstance().FindFirstEntityWithTagName("torchme2") as UnitController;
		Vector3 pos = ScriptEngine.GetInstance().FindFirstEntityWithTagName("outside_barracks").transform.position;
		unit1.MoveToPoint(pos, false);
		unit2.MoveToPoint(pos, false);
	}

	/// <summary>
	/// Jumps directly to the named page, which also becomes the chapter id. The fade clears the
	/// outcome flags.
	/// </summary>
	public void SkipToGarage()
	{
		if (tutorialStartedYet)
		{
			StopCoroutine("FadeCurrentPage");
			StartCoroutine("FadeCurrentPage", TutorialPageID.pick_up_repair_kit);
		}
	}

	public void SkipToOutpost()
	{
		if (tutorialStartedYet)
		{
			StopCoroutine("FadeCurrentPage");
			StartCoroutine("FadeCurrentPage", TutorialPageID.roofpopping_A);
		}
	}

	/// <summary>
	/// A missing mine is rebuilt from the DroppedItemHolder with the same tag. The tag is queried
	/// again after CleanUpEntity and used directly, so the cleanup must leave an Item with that
	/// tag. Line-of-sight is then re-evaluated for the mine and the main character.
	/// </summary>
	private void CheckAndReviveMine(string tagName)
	{
		Item item = ScriptEngine.GetInstance().FindFirstEntityWithTagName(tagName) as Item;
		if (item == null)
		{
			Debug.Log("Respawning mine");
			DroppedItemHolder[] droppedHolders = UnityEngine.Object.FindObjectsOfType<DroppedItemHolder>();
			foreach (DroppedItemHolder droppedItemHolder in droppedHolders)
			{
				if (tagName.Equals(droppedItemHolder.tagName))
				{
					ResetCarIfTooCloseToMines(droppedItemHolder.transform.position);
					droppedItemHolder.CleanUpEntity();
					item = ScriptEngine.GetInstance().FindFirstEntityWithTagName(tagName) as Item;
					item.SetSneakRPC(false);
					LOSManager.GetInstance().ForceRevalNextFrame(item.photonView.viewID);
					LOSManager.GetInstance().ForceRevalNextFrame(mainCharacter.photonView.viewID);
					break;
				}
			}
		}
		else if (!item.IsTrapActive())
		{
			Debug.Log("Rearming mine");
			ResetCarIfTooCloseToMines(item.transform.position);
			item.ActivateTrap(-1, 0, item.GetActiveTrapSkillRequirement());
		}
	}

	/// <summary>
	/// Within 3 units, the car is teleported to carMove3 and keeps its current rotation.
	/// </summary>
	private void ResetCarIfTooCloseToMines(Vector3 pos)
	{
		if (Vector3.Distance(car.transform.position, pos) < 3f)
		{
			Vector3 position = ScriptEngine.GetInstance().FindFirstEntityWithTagName("carMove3").transform.position;
			car.Teleport(position, car.transform.rotation);
		}
	}

	/// <summary>
	/// Returns true when no living DestructibleEntity in allEntities has the tag, including when
	/// none has the tag at all.
	/// </summary>
	private bool AreAllTaggedEntitiesDead(string tagName)
	{
		bool result = true;
		for (int i = 0; i < allEntities.Count; i++)
		{
			if (allEntities[i].tagName == tagName && allEntities[i] is DestructibleEntity && ((DestructibleEntity)allEntities[i]).IsAlive())
			{
				result = false;
			}
		}
		return result;
	}

	/// <summary>
	/// Hides overlays for one scaled second while the camera moves to the target's position and
	/// rotation at nearest zoom.
	/// </summary>
	private IEnumerator MessWithCamera(string targetName)
	{
		Debug.Log("MessWithCamera");
		drawOverlays = false;
		Entity target = ScriptEngine.GetInstance().FindFirstEntityWithTagName(targetName);
		IsoCameraMovement.GetInstance().PositionCamera(target.transform.position, target.transform.rotation, IsoCameraMovement.GetInstance().nearestZoom, true, 1f);
		yield return new WaitForSeconds(1f);
		drawOverlays = true;
	}

	/// <summary>
	/// Matches by photon view id, and only for the main character.
	/// </summary>
	public void WeaponDropped(int unitID)
	{
		if (mainCharacter != null && mainCharacter.photonView.viewID == unitID)
		{
			weaponDropped = true;
		}
	}

	/// <summary>
	/// Re-enables the input that FadeCurrentPage left blocked on ClickNext pages before advancing.
	/// </summary>
	public void onOKPressed()
	{
		InputHandler.ignoreInput = false;
		SetNextPage();
	}

	/// <summary>
	/// Converts to a GUI rectangle: y is flipped against Screen.height, the size is scaled by
	/// lossyScale, and the origin moves from the pivot to the top-left. For example, position (200,
	/// 500), size 100x50, pivot (0.5, 0.5) and screen height 800 give x 150 and y 275.
	/// </summary>
	public static Rect Convert(RectTransform transform)
	{
		Vector2 size = Vector2.Scale(transform.rect.size, transform.lossyScale);
		Rect result = new Rect(transform.position.x, (float)Screen.height - transform.position.y, size.x, size.y);
		result.x -= transform.pivot.x * size.x;
		result.y -= (1f - transform.pivot.y) * size.y;
		return result;
	}

	/// <summary>
	/// Offsets and sizes are multiplied by half the parent's lossyScale. At scale 2 the values are
	/// used as given, and at scale 1 they are halved.
	/// </summary>
	public static Rect ScaledSubRect(RectTransform parent, float x, float y, float w, float h)
	{
		Rect rect = Convert(parent);
		return new Rect(rect.x + parent.lossyScale.x / 2f * x, rect.y + parent.lossyScale.y / 2f * y, parent.lossyScale.x / 2f * w, parent.lossyScale.y / 2f * h);
	}

	public override void Open(GUIManager.GUIScreen lastScreen)
	{
	}

	/// <summary>
	/// The screen never refuses to close.
	/// </summary>
	public override bool Close(GUIManager.GUIScreen nextScreen, bool forceClose)
	{
		return true;
	}

	public override GUIManager.GUIScreen getScreenEnum()
	{
		return GUIManager.GUIScreen.ingame;
	}
}

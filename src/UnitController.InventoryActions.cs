/*
 * Nested action classes of UnitController carry out inventory and body-state work: reloading,
 * switching hands, equipping, picking up, dropping, changing fire mode, being knocked out and
 * looting. Each action is built for one unit and fed a Task made by its static CreateTask. Start
 * returns false when the work is finished or cannot begin, and true when later Process polling or
 * animation callbacks must finish it. Process reports a done flag that ProcessAnimationEvent and
 * OnAnimationEnd set. After any inventory change, the actions call Synchronize,
 * CalculateCurrentProperties and SynchCharData in that order, and several put follow-up tasks into
 * the unit's taskQueue.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[System.Serializable]
[RequireComponent(typeof(RagdollHelper))]
[RequireComponent(typeof(MecanimControl))]
[RequireComponent(typeof(Inventory))]
public partial class UnitController : DestructibleEntity 
{
	
	public partial class UseSkillAction : AbstractAction
	{
		/// <summary>
		/// The target position defaults to Vector3.zero when the caller leaves it out.
		/// </summary>
		public static Task CreateTask(int itemId, int entityId, Skill skill, Vector3 position = default(Vector3))
		{
			Task result = new Task(Action.Use_Skill, itemId, entityId, skill, position);
			
			return result;
		}
	}
	
	[System.Serializable]
	public class ReloadAction : AbstractAction
	{
		/// <summary>
		/// Set only when the last reload animation stage ends or no post animation is configured;
		/// Process returns it.
		/// </summary>
		private bool	done = false;
		/// <summary>
		/// Stays null when the task carries no item id; it is passed as-is to CanReload and
		/// ReloadNow.
		/// </summary>
		private Item	newAmmo;

		public ReloadAction(UnitController unit) : base(unit)
		{
			action = Action.Reload;
		}
		
		public override bool Start()
		{
			done		= false;
			if (unit.activeWeaponController == null)
			{
				return false;
			}
			newAmmo		= null;

			// A non-zero id names the ammo to load; the found item is replaced by the result of
			// LoadItem on its asset id before use.
			if (currentTask.netId != 0)
			{
				newAmmo		= Utilities.FindItemById(currentTask.netId);
				newAmmo		= Utilities.LoadItem(newAmmo.itemData.assetID, false);
			}

			// A mode that consumes no ammo per shot never reloads, so the action ends at once.
			if (unit.activeWeaponController.GetCurrentMode().ammoConsumptionPerShot == 0)
			{
				return false;
			}

			// With zero reload time the reload runs immediately through the same handler the
			// animation event uses, and no animation plays. The action ends in this call either
			// way, with the empty-magazine sound when reloading is not possible.
			if (unit.activeWeaponController.GetCurrentProperties().reloadTime == 0)
			{
				if (unit.activeWeaponController.CanReload(unit.inventory, newAmmo))
				{
					ProcessAnimationEvent("ReloadNow");
				}
				else
				{
					unit.activeWeaponController.photonView.RPC("PlayEmptyMagSFX", PhotonTargets.All);
				}
				return false;
			}

			if (!unit.activeWeaponController.CanReload(unit.inventory, newAmmo))
			{
				unit.activeWeaponController.photonView.RPC("PlayEmptyMagSFX", PhotonTargets.All);
				return false;
			}

			// A full magazine normally blocks the reload, but an explicit ammo id overrides this;
			// e.g. magazineSize 30 and ammo 30 returns false with netId 0 and plays the animation
			// with netId set.
			if (unit.activeWeaponController.GetAmmoCount() < unit.activeWeaponController.GetCurrentProperties().magazineSize || currentTask.netId != 0)
			{
				// The pre animation only starts the sequence; OnAnimationEnd chains it into the
				// main reload animation.
				if (unit.shownEquipedItem.GetActiveInstance().weaponModelProperties.playReloadPre)
				{
					PlayPreAnimation();
				}
				else
				{
					PlayReloadAnimation();
				}
				return true;
			}

			return false;
		}

		public override bool Process()
		{
			return done;
		}

		public override void ProcessAnimationEvent(string eventName)
		{
			// The ammo moves on the animation event, not at Start, so an interrupted animation
			// loads nothing. The sync calls follow the transfer so clients see the new inventory,
			// stats, character data and weapon state before the loaded effects update.
			if (eventName.Equals("ReloadNow"))
			{
				unit.activeWeaponController.ReloadNow(unit.inventory, newAmmo, false);
				unit.inventory.Synchronize(unit.photonView, null);
				unit.charInfo.CalculateCurrentProperties();
				unit.SynchCharData();
				unit.activeWeaponController.SynchWeapon();
				unit.activeWeaponController.photonView.RPC("UpdateLoadedFX", PhotonTargets.All);
			}
			else if (eventName.StartsWith("PlayReloadFX"))
			{
				// The text after the 12-character prefix is the mask, e.g. "PlayReloadFX3" sends
				// mask 3 to all clients.
				int mask = -1;
				int.TryParse(eventName.Substring(12), out mask);
				if (mask != -1)
				{
					unit.activeWeaponController.photonView.RPC("PlayReloadSFX", PhotonTargets.All, mask);
				}
			}
		}

		private void PlayPreAnimation()
		{
			// The FastReload perk plays the pre animation 1.5 times as fast.
			float animMultiplier = 1f;
			if(unit.HasPerk(PerkID.FastReload)) {
				animMultiplier = 1.5f;
			}
			unit.PlayAnimation(AnimationSlot.Reload_Pre, unit.currentStance, unit.GetCurrentWeaponType(), AttackType.None, 0, animMultiplier);
		}

		private void PlayReloadAnimation()
		{
			// Speed comes from animControl for this reload time and slot, and the perk multiplies
			// it after that, e.g. a computed 1.2 becomes 1.8.
			float reloadTime = unit.activeWeaponController.GetCurrentProperties().reloadTime;
			float animationSpeed = unit.animControl.CalculateAnimationSpeed(reloadTime, AnimationSlot.Reload, unit.currentStance, unit.GetCurrentWeaponType(), AttackType.None);

			if(unit.HasPerk(PerkID.FastReload)) {
				animationSpeed *= 1.5f;
			}

			unit.PlayAnimation(AnimationSlot.Reload,unit.currentStance, unit.GetCurrentWeaponType(),AttackType.None,0, animationSpeed);
		}

		private void PlayPostAnimation()
		{
			float animMultiplier = 1f;
			if(unit.HasPerk(PerkID.FastReload)) {
				animMultiplier = 1.5f;
			}
			unit.PlayAnimation(AnimationSlot.Reload_Post, unit.currentStance, unit.GetCurrentWeaponType(), AttackType.None, 0.0f, animMultiplier);
		}

		/// <summary>
		/// Runs the stages Reload_Pre, then Reload (repeated as needed), then optional Reload_Post,
		/// then done.
		/// </summary>
		public override void OnAnimationEnd(AnimationData animData)
		{
			if (animData.slot == AnimationSlot.Reload_Pre)
			{
				PlayReloadAnimation();
			}
			else if (animData.slot == AnimationSlot.Reload)
			{
				// The reload animation repeats until the magazine is full or the inventory holds
				// none of the weapon's ammo; e.g. magazine 5 holding 3 with ammo left in the
				// inventory plays Reload again.
				if (((animData.slot == AnimationSlot.Reload) && (unit.activeWeaponController.GetAmmoCount() == unit.activeWeaponController.GetCurrentProperties().magazineSize))
				    || (((unit.inventory.GetAmountOfItem(unit.activeWeaponController.ammo)== 0 ))))
				{
					if (unit.shownEquipedItem.GetActiveInstance().weaponModelProperties.playReloadPost)
					{
						PlayPostAnimation();
					}
					else
					{
						done = true;

					}
				}
				else
				{
					PlayReloadAnimation();
				}
			}
			else if (animData.slot == AnimationSlot.Reload_Post)
			{
				done = true;
			}
		}

		public override void Stop()
		{
			// Resets the weapon controller at whatever stage the reload stopped.
			unit.activeWeaponController.Reset();
		}

		/// <summary>
		/// An itemId of 0 leaves newAmmo null in Start, so the magazine-full check applies.
		/// </summary>
		public static Task CreateTask(int itemId = 0) {
			Task reloadTask = new Task(Action.Reload, itemId);
			return reloadTask;
		}
	}
	
	[System.Serializable]
	public class SwitchHandsAction : AbstractAction
	{
		private bool	done			= false;
		private bool	weaponsSwapped	= false;
		private bool	moving			= false;

		public SwitchHandsAction(UnitController unit) : base(unit)
		{
			action = Action.Switch_Hands;
			// A hand switch may run alongside moving, changing stance and climbing a ladder.
			concurrentActions = new Action[] {Action.Move, Action.Change_Stance, Action.ClimbLadder};
		}
		
		public override bool Start()
		{
			// The swap is done in one call and Start returns false, so the action never stays
			// active.
			DoSwap(currentTask.slot);
			return false;
		}

		/// <summary>
		/// Sets the active hand and tells all clients which item to show, sending view id 0 for an
		/// empty slot. Outside a vehicle it then replays the running move, idle or stance animation
		/// with the new weapon type, so the pose matches the held item. Move and stance animations
		/// resume at the current clip position so the cycle does not restart.
		/// </summary>
		public void DoSwap(InventorySlot slot)
		{
			unit.activeHand = slot;
			unit.photonView.RPC("ShowEquipedItem", PhotonTargets.All, unit.inventory.GetEquipedItem(slot) == null ? 0 : unit.inventory.GetEquipedItem(slot).photonView.viewID);

			if (unit.currentVehicle == null)
			{
				if (unit.IsActionActive(Action.Move))
				{
					MoveAction currentMoveAction = (MoveAction)unit.GetActionInstance(Action.Move);
					currentMoveAction.PlayAnimation(unit.animControl.GetCurrentClipPosition());
				}
				else if (unit.IsActionActive(Action.Idle))
				{
					unit.PlayAnimation(AnimationSlot.Idle, unit.currentStance, unit.GetCurrentWeaponType(), AttackType.None);
				}
				else if (unit.IsActionActive(Action.Change_Stance))
				{
					unit.PlayAnimation(unit.animControl.GetCurrentAnimationData().slot, unit.animControl.GetCurrentAnimationData().stance, unit.GetCurrentWeaponType(), AttackType.None, unit.animControl.GetCurrentClipPosition());
				}
			}
		}

		/// <summary>
		/// With both walk and transferTake set, the swap is still done before agreeing to cancel.
		/// Otherwise cancelling is allowed only when walk is false.
		/// </summary>
		public override bool CanCancelTask(Action reason)
		{
			if (currentTask.walk && currentTask.transferTake)
			{
				DoSwap(currentTask.slot);
				return true;
			}

			return !currentTask.walk;
		}

		public static Task CreateTask(InventorySlot newSlot) {
			Task task = new Task(Action.Switch_Hands, newSlot);
			return task;
		}

		public static Task CreateTask(InventorySlot newSlot, bool mandatory) {
			Task task = new Task(Action.Switch_Hands, newSlot, mandatory);
			return task;
		}
	}
	
	[System.Serializable]
	public class EquipItemAction : AbstractAction
	{
		public EquipItemAction(UnitController unit) : base(unit)
		{
			action = Action.Equip_Item;
			concurrentActions = new Action[] {Action.Move};
		}
		
		public override bool Start()
		{
			// netId names the item (null means clearing the slot) and netId2 the entity whose
			// inventory supplies it; the source may be the unit itself.
			Item	item			= Utilities.FindItemById(currentTask.netId);
			Entity	sourceEntity	= Utilities.FindEntityById(currentTask.netId2);
			Inventory sourceInventory;

			sourceInventory = sourceEntity.gameObject.GetComponent<Inventory>();
			InventorySlot	slot			= currentTask.slot;
			InventorySlot	swappingSlot	= InventorySlot.None;

			// No item: the slot is emptied. From another inventory's view, the unequipped item is
			// handed to that inventory, which requires being in reach.
			if(item == null) {
				if(unit.inventory != sourceInventory) {
					if (!unit.IsEntityInReach(sourceEntity))
					{
						GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.OutOfReach, null);
						return false;
					}
					Item equipedItem;
					equipedItem = unit.inventory.GetEquipedItem(slot);
					// The slot is cleared before the item is removed from the unit's inventory.
					unit.EquipItemImpl(slot, 0, false, true, true);
					sourceInventory.Add(unit.inventory.Remove(equipedItem, 1));

					if (sourceInventory.isTrader)
					{
						PlayerInfo info = GameManager.GetInstance().FindPlayerInfo(unit.ownerPlayer);
						// A trader pays buyPricePercent of the unit cost, e.g. cost 200 at 50
						// percent adds 100 cash.
						info.cash += equipedItem.itemData.collectibleProps.costPerUnit * sourceInventory.buyPricePercent / 100f;
					}
					if (slot != InventorySlot.None)
					{
						unit.taskQueue.Insert(0, UnitController.SwitchHandsAction.CreateTask(slot));
					}
				} else {
					unit.EquipItemImpl(slot, currentTask.netId, false, true, true);
					if (slot != InventorySlot.None)
					{
						unit.taskQueue.Insert(0, UnitController.SwitchHandsAction.CreateTask(slot));
					}
				}
			} else if(item != null && unit.inventory.IsItemEquiped(item)) {
				Item oldEquipedItem;
				oldEquipedItem  = unit.inventory.GetEquipedItem(slot);
				swappingSlot = unit.inventory.GetItemsSlot(item);
				unit.inventory.SwapHandSlots();
				bool armorSlot = item.itemData.itemType == ItemType.Armor;
				unit.EquipItemImpl(swappingSlot, oldEquipedItem == null ? 0 : oldEquipedItem.photonView.viewID, true, false, armorSlot);
				unit.EquipItemImpl(slot, item.photonView.viewID, true, false, armorSlot);
				// Armor does not occupy a hand, so no hand switch is queued.
				if (!armorSlot)
				{
					unit.taskQueue.Insert(0, UnitController.SwitchHandsAction.CreateTask(slot));
				}
			} else {
				// Item from another inventory: it is first moved into the unit's inventory, bought
				// from a trader or taken from anything else.
				if(unit.inventory != sourceInventory) {
					if (!unit.IsEntityInReach(sourceEntity))
					{
						GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.OutOfReach, null);
						return false;
					}
					if (sourceInventory.isTrader)
					{
						PlayerInfo info = GameManager.GetInstance().FindPlayerInfo(unit.ownerPlayer);
						// The price uses sellPricePercent, e.g. cost 200 at 150 percent is 300.
						// Cash must exceed the price, so exactly 300 cash is refused.
						float cost = item.itemData.collectibleProps.costPerUnit * sourceInventory.sellPricePercent / 100f;
						if (info.cash > cost)
						{
							Item newItem = sourceInventory.Remove(item, 1);
							item = unit.inventory.Add(newItem);
							info.cash -= cost;
							
						}
						else
						{
							GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.NotEnoughCash);
							return false;
						}
					}
					else
					{
						item = sourceInventory.Remove(item, 1);
						ScriptEngine.GetInstance().OnItemPickedUp(item, unit);
						item = unit.inventory.Add(item);
					}

					// A dead unit that lost an item refreshes the items it shows.
					UnitController collectorUnit = sourceInventory.gameObject.GetComponent<UnitController>();
					if (collectorUnit != null && !collectorUnit.IsAlive())
					{
						collectorUnit.CheckForMissingShownItems();
					}
				}

				bool armorSlot = item != null && item.itemData.itemType == ItemType.Armor;
				unit.EquipItemImpl(slot, item == null ? 0 : item.photonView.viewID, false, false, armorSlot);
				// The hand switch goes to index 0 and a weapon's reload to index 1, so the switch
				// runs first and the reload follows, with no ammo id.
				if (!armorSlot)
				{
					unit.taskQueue.Insert(0, UnitController.SwitchHandsAction.CreateTask(slot));
					if (item.itemData.itemType == ItemType.Weapon)
					{
						unit.taskQueue.Insert(1, UnitController.ReloadAction.CreateTask(0));
					}
				}
			}

			// Both inventories are synced when they differ, so the source's clients also see the
			// removed item.
			unit.inventory.Synchronize(unit.photonView, null);
			unit.charInfo.CalculateCurrentProperties();
			unit.SynchCharData();
			
			if(unit.inventory != sourceInventory) {
				sourceInventory.Synchronize(sourceInventory.photonView, null);
			}

			// Warns the owner when the weapon's skill level is below 75, sending the skill enum as
			// its integer in a string.
			if (item!= null && item.itemData.itemType == ItemType.Weapon && unit.charInfo.GetBaseProperties().GetSkillLevel(item.weaponController.GetUsedSkill()) < 75)
			{
				GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.LowSkill, "" + (int)item.weaponController.GetUsedSkill());
			}
			// All equip work is done in this call, so the action ends at once.
			return false;
		}

		public static Task CreateTask(int itemId, int sourceContainerID, InventorySlot slot) {
			Task task = new Task(Action.Equip_Item, itemId, sourceContainerID, slot);
			return task;
		}
	}
	
	[System.Serializable]
	public class PickUpItemAction : AbstractAction
	{
		private bool	done = false;

		public PickUpItemAction(UnitController unit) : base(unit)
		{
			action = Action.Pick_Up_Item;
		}
		
		public override bool Start()
		{
			// When out of reach, a move task and then this same task are appended to the queue, so
			// the pickup retries after walking there.
			Item item = (Item)Utilities.FindEntityById(currentTask.netId);
			if (item == null)
			{
				return false;
			}

			if (!unit.IsEntityInReach(item))
			{
				this.unit.taskQueue.Add(MoveAction.CreateTask(Utilities.GetReachPosition(item, unit), currentTask.walk));
				this.unit.taskQueue.Add(currentTask);
				return false;
			}

			// The held item is hidden while the hands are busy; Stop shows it again.
			unit.photonView.RPC("SetEquipedItemVisibility", PhotonTargets.All, false);
			done = false;
			// An item more than 0.5 units above the unit's position uses the take animation
			// instead of picking it up from the ground.
			if (item.transform.position.y > unit.transform.position.y + 0.5f)
			{
				unit.PlayAnimation(AnimationSlot.Take_Item,unit.currentStance, WeaponType.None, AttackType.None, 0.0f);
			}
			else
			{
				unit.PlayAnimation(AnimationSlot.Pick_Up_Item,unit.currentStance, WeaponType.None, AttackType.None, 0.0f);
			}

			return true;
		}

		public override bool Process()
		{
			// Keeps the unit facing the item while it still lies in the world.
			Item item = Utilities.FindItemById(currentTask.netId);
			if (item != null)
			{
				if (item.IsDropped())
				{
					unit.RotateTowards(item.transform.position);
				}
			}
			return done;
		}

		public override void Stop()
		{
			unit.photonView.RPC("SetEquipedItemVisibility", PhotonTargets.All, true);
		}
		
		public override void ProcessAnimationEvent(string eventName)
		{
			// The transfer happens on the animation event, and reach is checked again because the
			// item may have moved since Start. A triggered trap ends the action without the
			// pickup.
			if (eventName == "PickUpItem")
			{
				Item item = (Item)Utilities.FindEntityById(currentTask.netId);

				if (unit.IsEntityInReach(item))
				{
					if (GameManager.GetInstance().gameMechanics.CheckForTraps(unit, item))
					{
						done = true;
						return;
					}
					ScriptEngine.GetInstance().OnItemPickedUp(item, unit);

					item.photonView.RPC("PickedUp", PhotonTargets.All);
					unit.inventory.Add(item);
					unit.inventory.Synchronize(unit.photonView, null);
					unit.charInfo.CalculateCurrentProperties();
					unit.SynchCharData();
				}
				else
				{
					Debug.Log("Out of reach");
				}
			}
		}

		public override void OnAnimationEnd(AnimationData animData)
		{
			if ((animData.slot == AnimationSlot.Pick_Up_Item) || (animData.slot == AnimationSlot.Take_Item))
			{
				done = true;
			}
		}

		public static Task CreateTask(int itemId, bool walk) {
			Task task = new Task(Action.Pick_Up_Item, itemId, walk);
			return task;
		}
	}

	[System.Serializable]
	public class DropItemAction : AbstractAction
	{
		private bool	done	= false;
		/// <summary>
		/// Holds the item taken out of the inventory until DoDrop puts it in the world.
		/// </summary>
		internal Item	droppingItem;
		/// <summary>
		/// True when the item was visibly held (active hand or armor), so DoDrop must clear its
		/// display.
		/// </summary>
		private bool wasEquiped = false;
		/// <summary>
		/// Guards DoDrop so it runs only once per drop.
		/// </summary>
		private bool dropped = false;
		/// <summary>
		/// Set by the animation event and acted on in the next Process.
		/// </summary>
		private bool eventTriggered = false;

		public DropItemAction(UnitController unit) : base(unit)
		{
			action = Action.Drop_Item;

			concurrentActions = new Action[] {Action.Move};
		}
		
		public override bool Start()
		{
			done	= false;
			wasEquiped = false;
			dropped = false;
			eventTriggered = false;
			Item item = Utilities.FindItemById(currentTask.netId);

			// An equipped item is dropped whole from its slot; otherwise itemAmount units are
			// removed, e.g. CreateTask(id, 3) removes 3.
			if(unit.inventory.IsItemEquiped(item)) {
				InventorySlot slot = unit.inventory.GetItemsSlot(item);

				wasEquiped = unit.activeHand == slot || slot == InventorySlot.Armor;

				unit.inventory.DropFromSlot(slot);

				droppingItem = item;
				
			} else {
				droppingItem = unit.inventory.Remove(item, currentTask.itemAmount);
			}
			
			// The inventory changes before the animation, so the item leaves the inventory at once
			// even though it appears in the world later.
			unit.inventory.Synchronize(unit.photonView, null);
			unit.charInfo.CalculateCurrentProperties();
			unit.SynchCharData();

			// While moving, the item is dropped at once without an animation.
			if(unit.IsMoving()) {
				DoDrop();
				return false;
			}

			unit.photonView.RPC ("SetEquipedItemVisibility", PhotonTargets.All, false);
			unit.PlayAnimation(AnimationSlot.Drop_Item, unit.currentStance, WeaponType.None, AttackType.None, 0, 1);
			return true;
		}

		public override bool Process()
		{
			if(eventTriggered && !dropped) {
				DoDrop();
			}

			return done;
		}

		/// <summary>
		/// Dropping here if not already done means an interrupted drop still puts the item in the
		/// world.
		/// </summary>
		public override void Stop()
		{
			if(!dropped) {
				DoDrop();
			}

			unit.photonView.RPC ("SetEquipedItemVisibility", PhotonTargets.All, true);
		}

		/// <summary>
		/// Interruption is always allowed, and Stop runs first to finish the drop.
		/// </summary>
		public override bool CanBeInterrupted (Action reason)
		{
			Stop ();
			return true;
		}

		/// <summary>
		/// Removes the item's display when it was held, then drops it with zero velocity and the
		/// unit's view id. Dropped armor replays Drop_Item from 0.1 past the current clip position.
		/// </summary>
		private void DoDrop() {
			dropped = true;
			if(wasEquiped) {
				if(droppingItem.itemData.itemType == ItemType.Armor) {
					float startTime = unit.animControl.GetCurrentClipPosition() + 0.1f;
					unit.photonView.RPC("ShowEquipedArmor", PhotonTargets.All, 0);
					unit.PlayAnimation(AnimationSlot.Drop_Item, unit.currentStance, WeaponType.None, AttackType.None, startTime, 1);
				} else {
					unit.photonView.RPC("ShowEquipedItem", PhotonTargets.All, 0);
				}
			}

			// The hand mount point is the default; a vehicle overrides it, and a missing hand
			// mount falls back to the unit transform, even inside a vehicle.
			Transform dropPoint = unit.handMountPoint;
			if(unit.currentVehicle != null) {
				dropPoint = unit.currentVehicle.transform;
			}

			if (unit.handMountPoint == null) {
				dropPoint = unit.transform;
			}
			
			droppingItem.Drop(dropPoint.position, dropPoint.rotation, true, Vector3.zero, unit.photonView.viewID);
		}

		public override void ProcessAnimationEvent(string eventName)
		{

			if (eventName == "DropItem")
			{
				eventTriggered = true;
			}
		}

		public override void OnAnimationEnd(AnimationData animData)
		{
			if (animData.slot == AnimationSlot.Drop_Item)
			{
				done = true;
			}
		}

		public static Task CreateTask(int itemId, int count) {
			Task task = new Task(Action.Drop_Item, itemId, (float)count);
			return task;
		}
	}

	[System.Serializable]
	public class SwitchFireModeSlot1Action : AbstractAction
	{
		public SwitchFireModeSlot1Action(UnitController unit) : base(unit)
		{
			action = Action.Switch_FireModeSlot1;
			// The mode switch may run alongside moving, reloading and aiming.
			concurrentActions = new Action[] {Action.Move, Action.Reload, Action.Aim};
		}
		
		public override bool Start()
		{
			Item item = Utilities.FindItemById(currentTask.netId);
			WeaponController wc = item.GetComponent<WeaponController>();

			if (wc != null)
			{
				// An itemAmount of -1 cycles to the next mode; any other value indexes fireModes,
				// e.g. CreateTask(id, 2) selects fireModes[2].
				if (currentTask.itemAmount == -1)
				{
					wc.SwitchMode();
				}
				else
				{
					wc.SetCurrentMode(item.itemData.weaponDefinition.fireModes[currentTask.itemAmount]);
				}
				wc.SynchWeapon();
				wc.photonView.RPC("UpdateLoadedFX", PhotonTargets.All);
			}
			return false;
		}

		public override bool CanCancelTask(Action reason)
		{
			// A queued fire-mode change cannot be cancelled.
			return false;
		}

		public static Task CreateTask(int itemID, int modeIndex) {
			Task sfmTask = new Task(Action.Switch_FireModeSlot1, itemID, (float)modeIndex);
			return sfmTask;
		}
	}
	
	[System.Serializable]
	public class SwitchFireModeSlot2Action : AbstractAction
	{
		public SwitchFireModeSlot2Action(UnitController unit) : base(unit)
		{
			action = Action.Switch_FireModeSlot2;
			// Same behaviour as the slot 1 action, with its own action id.
			concurrentActions = new Action[] {Action.Move, Action.Reload, Action.Aim};
		}
		
		public override bool Start()
		{
			Item item = Utilities.FindItemById(currentTask.netId);
			WeaponController wc = item.GetComponent<WeaponController>();
			
			if (wc != null)
			{
				// -1 cycles the mode; other values index fireModes.
				if (currentTask.itemAmount == -1)
				{
					wc.SwitchMode();
				}
				else
				{
					wc.SetCurrentMode(item.itemData.weaponDefinition.fireModes[currentTask.itemAmount]);
				}
				wc.SynchWeapon();
				wc.photonView.RPC("UpdateLoadedFX", PhotonTargets.All);
			}
			return false;
		}

		public override bool CanCancelTask(Action reason)
		{
			return false;
		}
		
		public static Task CreateTask(int itemID, int modeIndex) {
			Task sfmTask = new Task(Action.Switch_FireModeSlot2, itemID, (float)modeIndex);
			return sfmTask;
		}
	}

	[System.Serializable]
	public class KnockedOutAction : AbstractAction
	{
		private bool done = false;

		public KnockedOutAction(UnitController unit) : base(unit)
		{
			action = Action.KnockedOut;
		}
		
		public override bool Start()
		{
			this.done = false;
			// The task force is applied to the torso. knockedOut and knockedDown are set as
			// opposites, and the timer starts at the task time in seconds.
			unit.photonView.RPC("EnableRagDoll", PhotonTargets.All, currentTask.force, (int)Limb.torso);
			unit.charInfo.status.knockedOut = currentTask.knockedOut;
			unit.charInfo.status.knockedDown = !currentTask.knockedOut;
			unit.charInfo.status.knockoutTimer = currentTask.time;
			unit.SynchCharData();

			if (currentTask.knockedOut)
			{
				unit.photonView.RPC("PlayCrippledSound", PhotonTargets.All, 4);
			}

			return true;
		}

		public override bool Process()
		{
			// The timer counts down each frame. Once it reaches zero while ragdolled, the unit
			// recovers only when its body has settled and no vehicle overlaps it.
			unit.charInfo.status.knockoutTimer -= Time.deltaTime;
			if (unit.charInfo.status.knockoutTimer <= 0 && unit.ragdollHelper.state == RagdollHelper.RagdollState.ragdolled)
			{
				Vector3 speed = Utilities.GetCachedComponent<Rigidbody>(unit.GetLimbBone(Limb.torso).gameObject).velocity;
				Vector3 rightLegSpeed = Utilities.GetCachedComponent<Rigidbody>(unit.GetLimbBone(Limb.groin).gameObject).velocity;
				// While both the torso and groin bodies move faster than 0.3, 0.1 seconds is added
				// back and recovery waits.
				if (speed.magnitude > 0.3f && rightLegSpeed.magnitude > 0.3f)
				{
					unit.charInfo.status.knockoutTimer += 0.1f;
					return false;
				}
				if (CheckForCollidingVehicle())
				{
					// An overlapping vehicle delays recovery by a further second.
					unit.charInfo.status.knockoutTimer += 1.0f;
					return false;
				}
				unit.charInfo.status.knockoutTimer = 0;
				if (unit.charInfo.status.knockedOut)
				{
					unit.charInfo.status.knockedOut = false;
				}
				if (unit.charInfo.status.knockedDown)
				{
					unit.charInfo.status.knockedDown = false;
				}
				unit.SynchCharData();
				unit.photonView.RPC("DisableRagDoll", PhotonTargets.All);
				// When the task's transferTake flag is set, the unit's task queue is cleared on
				// recovery.
				if (currentTask.transferTake)
				{
					unit.ClearTaskQueue(Action.KnockedOut);
				}
			}

			// The action ends when the get-up animation finishes, or as a fallback once the timer
			// reaches -10, ten seconds past zero.
			return done || unit.charInfo.status.knockoutTimer <= -10;
		}

		public override void Stop()
		{
			// Clears every knockout flag whatever stage was reached, so an interrupted knockout
			// leaves no status behind.
			base.Stop();
			unit.charInfo.status.knockedOut = false;
			unit.charInfo.status.knockedDown = false;
			unit.charInfo.status.knockoutTimer = 0;
			unit.SynchCharData();
		}

		public override void OnAnimationEnd(AnimationData animData)
		{
			if ((animData.slot == AnimationSlot.Get_Up_From_Back) || (animData.slot == AnimationSlot.Get_Up_From_Belly))
			{
				this.done = true;
			}
		}

		/// <summary>
		/// A new knockout replaces this one, and incapacitation first clears the knockout status;
		/// any other action can interrupt only a dead unit.
		/// </summary>
		public override bool CanBeInterrupted(Action reason)
		{
			if (reason == Action.KnockedOut)
			{
				return true;
			}
			else if (reason == Action.Incapacitated)
			{
				Stop();
				return true;
			}

			return !unit.IsAlive();
		}

		public override bool CanCancelTask(Action reason)
		{
			return false;
		}

		public override bool CanStartConcurrently(List<AbstractAction> others)
		{
			// A knockout may start regardless of which actions are running.
			return true;
		}

		private bool CheckForCollidingVehicle()
		{
			Vector3 start = unit.GetLimbBone(Limb.groin).position;
			Vector3 desiredPos = Utilities.RayCastGround(start);
			// Tests a capsule of the unit's height and radius, standing on the ground point below
			// the groin, against the Vehicle layer only.
			return Physics.CheckCapsule(desiredPos, desiredPos + Vector3.up*unit.capsule.height, unit.capsule.radius, 1 << LayerMask.NameToLayer("Vehicle"));
		}

		public static Task CreateTask(bool knockedOut, Vector3 force, float time, bool clearTasks) {
			Task koTask = new Task(Action.KnockedOut, knockedOut, force, time, clearTasks);
			return koTask;
		}
	}

	[System.Serializable]
	public class LootAction : AbstractAction
	{
		private bool	done = false;
		/// <summary>
		/// Kept from Start; Process ends the action if it becomes null.
		/// </summary>
		private Entity	inventoryParent;

		public LootAction(UnitController unit) : base(unit)
		{
			action = Action.Loot;
		}
		
		public override bool Start()
		{
			// netId is a network view id, so the looted object and its inventory are looked up
			// through the view.
			PhotonView collector	= PhotonView.Find(currentTask.netId);

			inventoryParent			= collector == null ? null : collector.gameObject.GetComponent<Entity>();
			Inventory inventory		= collector == null ? null : Utilities.GetCachedComponent<Inventory>(collector.gameObject);
			
			if (inventoryParent != null)
			{
				// When out of reach, a move task and this task are appended so the loot retries
				// after walking there.
				if (!unit.IsEntityInReach(inventoryParent))
				{
					this.unit.taskQueue.Add(MoveAction.CreateTask(Utilities.GetReachPosition(inventoryParent, unit), currentTask.walk));
					this.unit.taskQueue.Add(currentTask);
					return false;
				}

				unit.photonView.RPC("SetEquipedItemVisibility", PhotonTargets.All, false);
				
				done = false;
				// Traders use the take animation, units the pick-up animation, and every other
				// entity the open animation.
				if (      inventory != null 
					  && inventory.isTrader)
				{
					unit.PlayAnimation(AnimationSlot.Take_Item,unit.currentStance, WeaponType.None, AttackType.None, 0.0f);
				}
				else if (inventoryParent.entityType == EntityType.Unit)
				{
					unit.PlayAnimation(AnimationSlot.Pick_Up_Item,unit.currentStance, WeaponType.None, AttackType.None, 0.0f);
				}
				else
				{
					unit.PlayAnimation(AnimationSlot.Open_Entity,unit.currentStance, WeaponType.None, AttackType.None, 0.0f);
				}
			}
			else
			{
				return false;
			}

			return true;
		}

		public override bool Process()
		{
			if (inventoryParent == null)
			{
				return true;
			}
			unit.RotateTowards(inventoryParent.transform.position);

			return done;
		}

		public override void Stop()
		{
			unit.photonView.RPC("SetEquipedItemVisibility", PhotonTargets.All, true);
		}

		public override void ProcessAnimationEvent(string eventName)
		{
			// The entity is looked up again on the event, and a missing entity ends the action
			// without looting.
			if ((eventName == "PickUpItem") || (eventName == "OpenEntity"))
			{
				Entity lootedEntity = Utilities.FindEntityById(currentTask.netId);

				if (lootedEntity == null || lootedEntity.gameObject == null)
				{
					done = true;
					return;
				}

				if (unit.IsEntityInReach(lootedEntity))
				{
					// A triggered trap ends the action without opening anything.
					if (GameManager.GetInstance().gameMechanics.CheckForTraps(unit,inventoryParent))
					{
						done = true;
						return;
					}
					else if (lootedEntity.entityType == EntityType.Container)
					{
						Container cont = (Container)lootedEntity;
						// An unlocked container is opened and the loot screen shown to the unit's
						// owner: directly when the local player owns the unit, otherwise by RPC to
						// that owner. A locked one sends the owner an event and plays its locked
						// sound to all clients.
						if (!cont.locked)
						{
							cont.SetState(true);
							if (unit.IsOwnedBy(PhotonNetwork.player))
							{
								unit.OpenLootGUIAtOwner(currentTask.netId);
							}
							else if (unit.ownerPlayer != null)
							{
								unit.photonView.RPC("OpenLootGUIAtOwner", unit.ownerPlayer, currentTask.netId);
							}
						}
						else
						{
							GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.ContainerLocked);
							cont.photonView.RPC("PlayLockedSound", PhotonTargets.All);
						}
					}
					else if (lootedEntity.entityType == EntityType.Unit || lootedEntity.entityType == EntityType.Turret || lootedEntity.entityType == EntityType.Vehicle)
					{
						if (unit.IsOwnedBy(PhotonNetwork.player))
						{
							unit.OpenLootGUIAtOwner(currentTask.netId);
						}
						else if (unit.ownerPlayer != null)
						{
							unit.photonView.RPC("OpenLootGUIAtOwner", unit.ownerPlayer, currentTask.netId);
						}
						unit.photonView.RPC("PlayLootSound", PhotonTargets.All);
					}
					
				}
				else
				{
					GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.OutOfReach);
				}
			}
		}

		public override void OnAnimationEnd(AnimationData animData)
		{
			if ((animData.slot == AnimationSlot.Pick_Up_Item) || (animData.slot == AnimationSlot.Open_Entity))
			{
				done = true;
			}
		}

		/// <summary>
		/// inventoryId is the network view id that Start resolves.
		/// </summary>
		public static Task CreateTask(int inventoryId, bool walk) {
			Task lootTask = new Task(Action.Loot, inventoryId, walk);
			return lootTask;
		}
	}

	[System.Serializable]
	public partial class TransferItemAction : AbstractAction
	{
		private bool done = false;

		public TransferItemAction(UnitController unit) : base(unit)
		{
			action = Action.TransferItem;
		}
	}
}

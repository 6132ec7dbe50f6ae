/*
 * Runs a wheeled or tracked vehicle over Photon networking. On the master client, key flags from
 * the ManualControl RPC or a point given to SetTarget become torque, steering and braking, and
 * FixedUpdate applies them to the wheel colliders; other clients keep the rigidbody kinematic and
 * mirror torque, HP, grounded state, local velocity and track RPM read in StreamSerializeSubclass.
 * Seats in vehicleData hold passengers and optional mounted items: the master loads the items and
 * sends their view IDs, and seat and team changes go out through the SetPassenger and SetTeam
 * RPCs. Impacts turn speed into damage, and ApplyShotResult ejects the passengers and broadcasts
 * Die when HP first reaches zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using Random = UnityEngine.Random;

[System.Serializable]
[RequireComponent(typeof(Inventory))]
[RequireComponent(typeof(Rigidbody))]
public class VehicleEntity : DestructibleEntity
{
	#region variables

	/// <summary>
	/// Bitmask of the layers treated as scenery by OnCollisionEnter, built in Awake; a layer with
	/// index n contributes bit 1 &lt;&lt; n.
	/// </summary>
	private int collisionEnvMask;
	
	/// <summary>
	/// Item references that the master loads into the Inventory in Init and CleanUpEntity;
	/// DeserializeEntity replaces the list.
	/// </summary>
	public List<ItemRef> vehicleInventoryRefs = new List<ItemRef>();
	/// <summary>
	/// When true, SerializeEntity writes the whole vehicleData and DeserializeEntity reads it back;
	/// otherwise the vehicleData assigned on the component is kept.
	/// </summary>
	public bool customVehicleData;
	public VehicleData vehicleData;
	/// <summary>
	/// Speed cap used by the controls, the engine pitch and the collision damage; it divides
	/// several values, so it must not be zero. SetPassenger resets it to vehicleData.maxSpeed
	/// whenever the driver seat changes.
	/// </summary>
	internal float currentMaxSpeed;

	#region unity references

	public Transform centerOfMass;
	public VehicleWheels[] wheels;
	public SkinnedMeshRenderer leftTrack;
	public SkinnedMeshRenderer rightTrack;
	/// <summary>
	/// On the master, the rpm of this wheel collider drives the scroll of the left track texture;
	/// the RPMs are streamed only when both track sources are assigned.
	/// </summary>
	public WheelCollider leftTrackSrc;
	public WheelCollider rightTrackSrc;
	/// <summary>
	/// Texture offset per rpm per second; for example, 100 rpm at 0.01 moves the track texture 1
	/// unit each second.
	/// </summary>
	public float rpmToOffsetRatio = 0.01f;
	/// <summary>
	/// The master copies these from the track colliders each Update; other clients receive them
	/// through the stream.
	/// </summary>
	private float leftRpm, rightRpm;
	/// <summary>
	/// Small positive torque used at the speed cap, or when keys are released while moving forward
	/// faster than 0.2.
	/// </summary>
	private const float COAST_THROTTLE = 0.1f;

	/// <summary>
	/// Looping source that switches between the idle, forward and reverse clips; otherSounds plays
	/// the single on, off and rev clips.
	/// </summary>
	public AudioSource engineLoopSound;
	public AudioSource otherSounds;
	public AudioClip idleSound;
	public AudioClip forwardSound;
	public AudioClip reverseSound;
	public AudioClip onSound;
	public AudioClip offSound;
	public AudioClip revUpSound;
	public AudioClip revDownSound;

	public Light[] headLights;
	/// <summary>
	/// Switched by SetBreakLights; only the master updates them each physics step.
	/// </summary>
	public Light[] breakLights;
	/// <summary>
	/// Tracks whether headLights are lit, so Update only touches them when the day/night or
	/// occupancy state changes.
	/// </summary>
	private bool headLightOn;

	public SpecialEffect deadFX;

	/// <summary>
	/// Enabled on the master only while the vehicle is not moving.
	/// </summary>
	public NavMeshObstacle navCut;

	internal Inventory inventory;

	public BoxCollider bodyCollider;
	/// <summary>
	/// Trigger box that FixedUpdate stretches toward the direction of motion; units inside it are
	/// knocked down by OnTriggerEnter.
	/// </summary>
	public BoxCollider collisionTrigger;

	public Transform unitMountPoint;
	/// <summary>
	/// Each mount adds two synchronized transforms (rotX, rotY) and an itemMountPoint, which a seat
	/// picks through itemMountPointIndex.
	/// </summary>
	public VehicleWeaponMount[] weaponMounts;

	#endregion
	
	public SurfaceType surfaceType = SurfaceType.Metal;
	public ImpactFXHolder impactEffects;

	/// <summary>
	/// Waypoint steering runs only while targetReached is false. Any direction key sets
	/// targetReached to true and autoPilot to false, and SetTarget reverses both.
	/// </summary>
	private bool targetReached = true;
	private bool autoPilot = true;
	/// <summary>
	/// The master recomputes this each physics step as an OR over all wheels, and it is streamed to
	/// the other clients.
	/// </summary>
	public bool isGrounded = true;

	#region internal

	/// <summary>
	/// Sideways stiffness of the first wheel, taken in Start; braking wheels get it back each step
	/// before the handbrake drift is applied.
	/// </summary>
	public float normalStiffness = 0;
	/// <summary>
	/// Signed motor torque, where the sign gives the direction. SetTorque changes it with rev
	/// sounds; the reset paths write it directly and play no sound.
	/// </summary>
	private float torque;
	/// <summary>
	/// Degrees per second that inputSteer moves; at a 0.02 s frame, 300 gives 6 degrees per frame
	/// before the speed reduction.
	/// </summary>
	public float steeringSensitivity = 300;
	private bool breaking;
	private bool handbreaking;
	/// <summary>
	/// Sideways stiffness set on braking wheels while the handbrake is held without the normal
	/// brake.
	/// </summary>
	private float driftStiffness = 1.0f;
	private bool turn;
	/// <summary>
	/// Current steer angle in degrees; each wheel applies it multiplied by its steerStrength.
	/// </summary>
	private float inputSteer;
	/// <summary>
	/// Snaps the yaw of the wheel meshes to multiples of 90 degrees and scrolls the track textures.
	/// </summary>
	public bool tankSteering;
	private Vector3 targetPoint = Vector3.zero;

	/// <summary>
	/// Base size and center of the trigger, taken in Start, so the stretched box is derived from
	/// them each step instead of from the last stretch.
	/// </summary>
	private Vector3 colliderTriggerNormalSize;
	private Vector3 colliderTriggerNormalCenter;

	#endregion

	#region synchronized values

	/// <summary>
	/// Key states stored on the master by ManualControl and read by UpdateManualControls.
	/// </summary>
	private bool forward = false;
	private bool backward = false;
	private bool left = false;
	private bool right = false;
	private bool handBreak = false;

	#endregion

	internal float currentHP;
	/// <summary>
	/// HP taken at DeserializeEntity and restored by CleanUpEntity.
	/// </summary>
	private float savedHP;

	/// <summary>
	/// Local-space velocity received from the stream; GetRelativeVelocity uses it on non-master
	/// clients, whose rigidbody is kinematic.
	/// </summary>
	private Vector3 synchedVelocity = Vector3.zero;
	private RoofPoppingManager roofPoppingManager;

	private DayLightCycle daylight;
	/// <summary>
	/// Update adds the frame time here. Once it passes 0.5 s, the roof-popping update runs and 0.5
	/// is subtracted; for example, 0.48 + 0.03 = 0.51 triggers it and leaves 0.01.
	/// </summary>
	private float counterhalfs;

	#region Components

	private Rigidbody rbody;
	#endregion
	
	#endregion
	

	#region Unity Lifecycle

	/// <summary>
	/// Caches the components, builds the scenery mask, starts HP at vehicleData.maxHP and keeps the
	/// body kinematic until Init turns on physics.
	/// </summary>
	public override void Awake()
	{
		base.Awake();
		
		rbody = GetComponent<Rigidbody>();
		inventory = GetComponent<Inventory>();
		
		// A missing layer name makes NameToLayer return -1, and 1 << -1 sets the top bit of the
		// mask.
		collisionEnvMask = (1 << LayerMask.NameToLayer("EnvironmentOpaque")) | (1 << LayerMask.NameToLayer("EnvironmentTransparent")) | (1 << LayerMask.NameToLayer("Object")) | (1 << LayerMask.NameToLayer("Entity"))| (1 << LayerMask.NameToLayer("EntityTransparent")) | (1 << LayerMask.NameToLayer("Player"))| (1 << LayerMask.NameToLayer("Vehicle"))| (1 << LayerMask.NameToLayer("MiniMap"));
		currentHP = vehicleData.maxHP;
		rbody.isKinematic = true;
	}

	public override void Start()
	{
		base.Start();

		roofPoppingManager = RoofPoppingManager.GetInstance();
		colliderTriggerNormalSize = collisionTrigger.size;
		colliderTriggerNormalCenter = collisionTrigger.center;
		// With no wheels, normalStiffness keeps its field value.
		if (wheels.Length > 0)
		{
			normalStiffness = wheels[0].wheelCollider.sidewaysFriction.stiffness;
		}

		// Init assigns 5 to the same property, so whichever of the two runs last sets the value.
		rbody.maxDepenetrationVelocity = 0.5f;
		
		daylight = DayLightCycle.GetInstance();
		
		Utilities.CloneMaterials(gameObject);
	}

	/// <summary>
	/// Clears the passenger links and destroys the seat items before vehicleData is set to null,
	/// because ClearSeatItems walks vehicleData.seats.
	/// </summary>
	public override void OnDestroy()
	{
		base.OnDestroy();
		roofPoppingManager = null;
		for (var i = 0; i < vehicleData.seats.Count; ++i)
		{
			vehicleData.seats[i].passenger = null;
		}

		ClearSeatItems();
		vehicleData = null;
		var inv = GetComponent<Inventory>();
		inv.Reset();
	}

	#endregion
	
	/// <summary>
	/// Runs Init, then in the map editor hides the indicators and makes every child rigidbody
	/// kinematic, which overrides the non-kinematic state Init leaves on the body.
	/// </summary>
	public override void InitEntity()
	{
		base.InitEntity();
		Init();
		if (GUIManager.isEditingMap)
		{
			if (indicator != null)
			{
				indicator.gameObject.SetActive(false);
			}
			if (minimapIndicator != null)
			{
				minimapIndicator.gameObject.SetActive(false);
			}
			if (targetIndicator != null)
			{
				targetIndicator.gameObject.SetActive(false);
			}

			foreach (var rb in GetComponentsInChildren<Rigidbody>())
			{
				rb.isKinematic = true;
			}
		}
	}

	/// <summary>
	/// Sets up physics, network synchronization, seat items and inventory for a spawned vehicle;
	/// relies on the rigidbody and inventory cached in Awake.
	/// </summary>
	private void Init()
	{
		currentMaxSpeed = vehicleData.maxSpeed;



		// The kinematic flag set here is overwritten below; non-master clients set it again
		// further down, and InitEntity handles the map editor case.
		if (GUIManager.isEditingMap || PhotonNetwork.isNonMasterClientInRoom)
		{
			navCut.enabled = false;
			rbody.isKinematic = true;
		}
		else
		{
			navCut.enabled = true;
		}

		rbody.centerOfMass = centerOfMass.localPosition;
		
		rbody.maxDepenetrationVelocity = 5.0f;

		rbody.isKinematic = false;
		
		targetPoint = gameObject.transform.position;
		breaking = true;
		SetBreakLights(false);


		// Non-master clients freeze the body and disable the wheel colliders, so the vehicle moves
		// only through synchronization.
		if (PhotonNetwork.isNonMasterClientInRoom)
		{
			rbody.isKinematic = true;
			rbody.interpolation = RigidbodyInterpolation.Extrapolate;
			rbody.collisionDetectionMode = CollisionDetectionMode.Discrete;
			rbody.constraints = RigidbodyConstraints.FreezePosition | RigidbodyConstraints.FreezeRotation;
			foreach (var wheel in wheels)
			{
				wheel.wheelCollider.enabled = false;
			}
		}

		// Layout: slot 0 is the body, the next slots are the wheel meshes, and then come one
		// rotX/rotY pair per mount. With 4 wheels and 2 mounts the array holds 9, and mount 1 uses
		// slots 7 and 8.
		var transforms = new Transform[wheels.Length + 1 + weaponMounts.Length * 2];
		transforms[0] = transform;
		for (var i = 0; i < wheels.Length; i++)
		{
			transforms[i + 1] = wheels[i].mesh.transform;
		}

		for (var i = 0; i < weaponMounts.Length; i++)
		{
			transforms[i * 2 + wheels.Length + 1] = weaponMounts[i].rotX.transform;
			transforms[i * 2 + wheels.Length + 2] = weaponMounts[i].rotY.transform;
		}

		InitSynchronization(transforms);

		UpdateVisibility(isSeen, isHeard, sneaking, popped);

		// Only the master creates seat items and loads the inventory; the view IDs go to the other
		// clients except in the map editor.
		if (PhotonNetwork.isMasterClient)
		{
			var seatsItemIDs = InstantiateSeatItemsServer();
			if (!GUIManager.isEditingMap)
			{
				photonView.RPC("ShowSeatItemsClient", PhotonTargets.Others, seatsItemIDs);
			}
			
			
			var veInventory = GetComponent<Inventory>();
			veInventory.LoadInventory(vehicleInventoryRefs, null, null, null, null, null, 0, 0, 0, !GUIManager.isEditingMap);
			if (!GUIManager.isEditingMap) veInventory.Synchronize(photonView);
		}
		
		CloneMaterials();
		UpdateIndicatorColor();
	}
	
	/// <summary>
	/// Returns the vehicle to its spawn state. It clears the team and the passengers, restores
	/// savedHP, empties the inventory and seat items before the master reloads them, resets the
	/// controls and velocities, and restarts synchronization with the existing transforms.
	/// </summary>
	public override void CleanUpEntity()
	{
		base.CleanUpEntity();
		alwaysVisible = false;
		team = -1;
		UpdateIndicatorColor();
		for (var i1 = 0; i1 < vehicleData.seats.Count; ++i1)
		{
			vehicleData.seats[i1].passenger = null;
		}
		currentHP = savedHP;
		var veInventory = GetComponent<Inventory>();
		veInventory.Reset();
		ClearSeatItems();
		if (PhotonNetwork.isMasterClient)
		{
			veInventory.LoadInventory(vehicleInventoryRefs, null, null, null, null, null, 0, 0, 0, !GUIManager.isEditingMap);
			var seatsItemIDs = InstantiateSeatItemsServer();
			if (!GUIManager.isEditingMap)
			{
				photonView.RPC("ShowSeatItemsClient", PhotonTargets.Others, seatsItemIDs);
				veInventory.Synchronize(photonView);
			}
		}
		
		forward = false;
		backward = false;
		left = false;
		right = false;
		handBreak = false;
		autoPilot = true;
		targetReached = true;
		torque = 0;
		handbreaking = false;
		// Leaves the wheels braking until new input arrives.
		breaking = true;
		rbody.velocity = Vector3.zero;
		rbody.angularVelocity = Vector3.zero;
		
		InitSynchronization(synchedTransforms);
		deadFX.Stop();
	}

	#region item seat management

	/// <summary>
	/// Returns an array parallel to vehicleData.seats; a seat without an item stays 0, which
	/// ShowSeatItemsClient reads as empty. For example, seats [none, gun with view 1001] give [0,
	/// 1001].
	/// </summary>
	internal int[] InstantiateSeatItemsServer()
	{
		var viewIDs = new int[vehicleData.seats.Count];
		for (var index = 0; index < vehicleData.seats.Count; index++)
		{
			if (vehicleData.seats[index].itemID != AssetDB.ASSET_ID_NONE)
			{
				vehicleData.seats[index].item = Utilities.LoadItem(vehicleData.seats[index].itemID, !GUIManager.isEditingMap);
				viewIDs[index] = vehicleData.seats[index].item.photonView.viewID;
				// Only seats with a mount index and no live instance get a model. Weapons are
				// equipped with the model's muzzle, and every collider on the model is disabled.
				if (vehicleData.seats[index].itemMountPointIndex != -1 && vehicleData.seats[index].item.GetActiveInstance() == null)
				{
					var mountPoint = weaponMounts[vehicleData.seats[index].itemMountPointIndex].itemMountPoint;
					var itemModel =
						vehicleData.seats[index].item.Instantiate(true, false, mountPoint,
							LayerMask.NameToLayer("Vehicle"));
					if (vehicleData.seats[index].item.itemData.itemType == ItemType.Weapon)
					{
						vehicleData.seats[index].item.weaponController.WeaponEquiped(this,
							itemModel.weaponModelProperties.weapon_muzzle);
					}

					foreach (var col in itemModel.GetComponentsInChildren<Collider>())
					{
						col.enabled = false;
					}
				}
			}
		}

		CloneMaterials();
		return viewIDs;
	}

	/// <summary>
	/// Client mirror of InstantiateSeatItemsServer: it finds each item by the view ID it received
	/// and mounts it the same way. itemIDs must have at least as many entries as there are seats.
	/// </summary>
	[PunRPC]
	public void ShowSeatItemsClient(int[] itemIDs)
	{
		for (var index = 0; index < vehicleData.seats.Count; index++)
		{
			if (itemIDs[index] != 0)
			{
				var item = Utilities.FindItemById(itemIDs[index]);
				vehicleData.seats[index].item = item;
				if (vehicleData.seats[index].itemMountPointIndex != -1 && vehicleData.seats[index].item.GetActiveInstance() == null)
				{
					var mountPoint = weaponMounts[vehicleData.seats[index].itemMountPointIndex].itemMountPoint;
					var itemModel =
						vehicleData.seats[index].item.Instantiate(true, false, mountPoint,
							LayerMask.NameToLayer("Vehicle"));
					if (vehicleData.seats[index].item.itemData.itemType == ItemType.Weapon)
					{
						vehicleData.seats[index].item.weaponController.WeaponEquiped(this,
							itemModel.weaponModelProperties.weapon_muzzle);
					}

					foreach (var col in itemModel.GetComponentsInChildren<Collider>())
					{
						col.enabled = false;
					}
				}
			}
		}

		CloneMaterials();
	}

	/// <summary>
	/// Destroys each seat item's instance; only the master, when online, also destroys the item
	/// object over the network.
	/// </summary>
	internal void ClearSeatItems()
	{
		for (var i = 0; i < vehicleData.seats.Count; ++i)
		{
			if (vehicleData.seats[i].item != null)
			{
				vehicleData.seats[i].item.DestroyInstance();
				if (PhotonNetwork.isMasterClient && !PhotonNetwork.offlineMode)
				{
					GameManager.GetInstance().NetDestroy(vehicleData.seats[i].item.gameObject);
				}

				vehicleData.seats[i].item = null;
			}
		}
	}

	#endregion
	
	private void SetBreakLights(bool on)
	{
		foreach (var light in breakLights)
		{
			light.enabled = on;
		}
	}


	#region Unity Update


	/// <summary>
	/// Time is counted before the base update, and the map editor stops after it. The master then
	/// runs the control logic and the nav obstacle, and every client runs sound, track scrolling
	/// and headlights.
	/// </summary>
	public override void Update()
	{
		counterhalfs += Time.deltaTime;
		base.Update();
		
		if (GUIManager.isEditingMap) return;

		if (PhotonNetwork.isMasterClient)
		{
			UpdateManualControls();
			if (IsMoving())
			{
				navCut.enabled = false;
			}
			else if(!navCut.enabled)
			{
				navCut.enabled = true;
			}
		}

		PlayEngineSound();
		//Updating the roof poppers, needed for the smoke effect to update
		if (IsAlive() && IsMoving() && counterhalfs > 0.5f && this.roofPoppingManager != null)
		{
			roofPoppingManager.UpdateMovingEntity(this, transform.position);
		}
		
		// Only the master poses the wheel meshes, because the wheel colliders are disabled on
		// other clients.
		if (PhotonNetwork.isMasterClient)
		{
			//wheel transform visual adjustment (only for the Master Client)
			foreach (var wheel in wheels)
			{
				if (wheel.mesh != null)
				{
					wheel.wheelCollider.GetWorldPose(out Vector3 position, out Quaternion rotation);
					wheel.mesh.position = position;
					wheel.mesh.rotation = rotation;
					if (tankSteering)
					{
						var ea = wheel.mesh.localRotation;
						var fixedY = ea.eulerAngles;
						// Rounds the yaw to the nearest quarter turn: 87 degrees gives round(0.97)
						// = 1, so 90; 44 gives 0.
						fixedY.y = Mathf.RoundToInt(fixedY.y / 90) * 90;
						wheel.mesh.localRotation = Quaternion.Euler(fixedY);
					}
				}
			}
		}
		

		if (tankSteering)
		{
			//tank track texture sliding (occurs for all clients)
			if (leftTrack != null && leftTrackSrc != null)
			{
				if(PhotonNetwork.isMasterClient) leftRpm = leftTrackSrc.rpm;
				// For example, 200 rpm at 0.01 over a 0.02 s frame shifts the main and bump
				// textures by 0.04.
				var offsetChange = (leftRpm * rpmToOffsetRatio) * Time.deltaTime;
				var mainOffset = leftTrack.material.mainTextureOffset;
				mainOffset.x += offsetChange;
				leftTrack.material.mainTextureOffset = mainOffset;
				var bumpOffset = leftTrack.material.GetTextureOffset("_BumpMap");
				bumpOffset.x += offsetChange;
				leftTrack.material.SetTextureOffset("_BumpMap", bumpOffset);
			}

			if (rightTrack != null && rightTrackSrc != null)
			{
				if(PhotonNetwork.isMasterClient) rightRpm = rightTrackSrc.rpm;
				var offsetChange = (rightRpm * rpmToOffsetRatio) * Time.deltaTime;
				var mainOffset = rightTrack.material.mainTextureOffset;
				mainOffset.x += offsetChange;
				rightTrack.material.mainTextureOffset = mainOffset;
				var bumpOffset = rightTrack.material.GetTextureOffset("_BumpMap");
				bumpOffset.x += offsetChange;
				rightTrack.material.SetTextureOffset("_BumpMap", bumpOffset);
			}
		}

		// Lights turn on when the hour is after sunset or before sunrise and someone is aboard,
		// and turn off when it is strictly between or the seats are empty; at exactly the sunset
		// or sunrise hour the state stays as it is.
		if (daylight != null)
		{
			//update headlights state
			if (!headLightOn)
			{
				if (daylight.hourOfDay > daylight.sunsetHour || daylight.hourOfDay < daylight.sunriseHour)
				{
					if (GetPassengerCount() > 0)
					{
						headLightOn = true;
						for (var i = 0; i < headLights.Length; i++)
						{
							headLights[i].enabled = true;
						}
					}
				}
			}

			if (headLightOn)
			{
				if ((daylight.hourOfDay < daylight.sunsetHour && daylight.hourOfDay > daylight.sunriseHour) || GetPassengerCount() == 0)
				{
					headLightOn = false;
					for (var i = 0; i < headLights.Length; i++)
					{
						headLights[i].enabled = false;
					}
				}
			}
		}

		// Subtracting keeps the remainder, so the half-second rhythm does not drift.
		if (counterhalfs > 0.5)
		{
			counterhalfs = counterhalfs - 0.5f;
		}
	}
	

	/// <summary>
	/// The master only: steers toward the waypoint, then sets motor, brake, steer and friction on
	/// each wheel, updates the brake lights, stretches the trigger and adds extra gravity when
	/// airborne.
	/// </summary>
	public void FixedUpdate()
	{
		if(GUIManager.isEditingMap)return;

		// Cleared each step, so only the first scenery collision in a step does damage.
		hadSceneryCollisionThisFixedUpdate = false; //used to prevent multiple collision calls on all clients

		var localVelocity = transform.InverseTransformDirection(rbody.velocity);
		var forwardVelocity = localVelocity.z;
		if (PhotonNetwork.isMasterClient)
		{
			isGrounded = false;

			// Runs before the wheel loop, so the torque and steer it sets apply in the same step.
			NavigateTowardsWaypoint();

			foreach (var wheel in wheels)
			{
				isGrounded |= wheel.wheelCollider.isGrounded;
					
				if (wheel.driven)
				{
					if (!breaking && !handbreaking)
					{
						wheel.wheelCollider.motorTorque = torque;
						
					}
					else
					{
						wheel.wheelCollider.motorTorque = 0.0f;
					}
				}
				else
				{
					// For a non-driven wheel that also has brakesApplied, the brake loop below
					// overwrites this brake torque.
					wheel.wheelCollider.motorTorque = 0.001f;
					wheel.wheelCollider.brakeTorque = 0.001f;
				}

				//rear wheel steering
				if (wheel.steerStrength != 0)
				{
					// For example, inputSteer 20 with steerStrength -0.5 turns that wheel to -10
					// degrees.
					wheel.wheelCollider.steerAngle = inputSteer * wheel.steerStrength;
				}
				
				//breaking hack
				if (wheel.brakesApplied)
				{
					// Stiffness is restored first, so the drift stiffness lasts only for steps
					// where the handbrake alone is on; the normal brake takes precedence.
					var frictionCurve = wheel.wheelCollider.sidewaysFriction;
					frictionCurve.stiffness = normalStiffness;
					wheel.wheelCollider.sidewaysFriction = frictionCurve;
					if (breaking)
					{
						wheel.wheelCollider.brakeTorque = vehicleData.brakeStrength;
					}
					else if (handbreaking)
					{
						wheel.wheelCollider.brakeTorque = vehicleData.brakeStrength;
						frictionCurve = wheel.wheelCollider.sidewaysFriction;
						frictionCurve.stiffness = driftStiffness;
						wheel.wheelCollider.sidewaysFriction = frictionCurve;
					}
					else
					{
						wheel.wheelCollider.brakeTorque = 0;
					}
				}
			}

			// Mathf.Sign(0) is 1, so zero torque lights the brakes while rolling backward but not
			// while rolling forward.
			SetBreakLights(IsAlive() && GetPassengerCount() > 0 && (breaking || handbreaking ||
			                               Mathf.Sign(torque) != Mathf.Sign(forwardVelocity)));

			// Each axis grows by |v|/10 while the center moves v/20, half the growth, so the rear
			// face stays put and the front extends. At 10 forward the box is 1 longer and its
			// center moves 0.5. It is resized only while moving, so the last size remains after
			// stopping.
			if (IsMoving())
			{
				collisionTrigger.size = new Vector3(
					colliderTriggerNormalSize.x + Math.Abs(localVelocity.x) / 10,
					colliderTriggerNormalSize.y,
					colliderTriggerNormalSize.z + Math.Abs(localVelocity.z) / 10);
			
				collisionTrigger.center = new Vector3(
					colliderTriggerNormalCenter.x + localVelocity.x / 20,
					colliderTriggerNormalCenter.y,
					colliderTriggerNormalCenter.z + localVelocity.z / 20);
			}

			// a bit of hack to get rid of rolling-over and drifting issues
			if (!isGrounded)
			{
				// Adds ten times gravity while no wheel touches the ground.
				rbody.AddForce(Physics.gravity * 10);
			}
		}
	}

	/// <summary>
	/// Stops the loop when the vehicle is empty and waits while the start-up clip plays. Otherwise
	/// it picks forward, reverse or idle by the sign of the torque, which is streamed to other
	/// clients.
	/// </summary>
	private void PlayEngineSound()
	{
		if (GetPassengerCount() == 0)
		{
			engineLoopSound.Stop();
			return;
		}

		if (otherSounds.clip != null && otherSounds.clip.Equals(onSound) && otherSounds.isPlaying)
		{
			return;
		}
		
		var relVel = GetRelativeVelocity();
		// The magnitude includes sideways motion.
		var relSpeed = relVel.magnitude; //used to handle when the vehicle is going backwards

		if (torque > 0)
		{
			PlayEngineSound(forwardSound, GetPitch(relSpeed));
		}
		else if (torque < 0)
		{
			if (torque != 0)
			{
				PlayEngineSound(reverseSound, GetPitch(relSpeed));
			}
		}
		else if (torque == 0)
		{
			PlayEngineSound(idleSound, 1);
		}
	}
	#endregion

	#region Vehicle Movement

	/// <summary>
	/// Velocity in the vehicle's local space; non-master clients return the streamed value instead
	/// of the frozen body's velocity.
	/// </summary>
	public Vector3 GetRelativeVelocity()
	{
		var rv = transform.InverseTransformDirection(rbody.velocity);
		if (PhotonNetwork.isNonMasterClientInRoom)
		{
			rv = synchedVelocity;
		}

		return rv;
	}

	public Vector3 GetWorldVelocity()
	{
		return rbody.velocity;
	}

	/// <summary>
	/// A non-master client forwards the keys to the master and returns; only the master stores
	/// them.
	/// </summary>
	[PunRPC]
	public void ManualControl(bool forward, bool backward, bool left, bool right, bool handBreak)
	{
		if (PhotonNetwork.isNonMasterClientInRoom)
		{
			photonView.RPC("ManualControl", PhotonTargets.MasterClient, forward, backward, left, right, handBreak);
			return;
		}

		this.forward = forward;
		this.backward = backward;
		this.left = left;
		this.right = right;
		this.handBreak = handBreak;
	}

	/// <summary>
	/// Any direction key switches to manual control, and only SetTarget turns autopilot back on.
	/// </summary>
	public void UpdateManualControls()
	{
		if (forward || backward || left || right)
		{
			targetReached = true;
			autoPilot = false;
		}

		if (!autoPilot)
		{
			var forwardVel = transform.InverseTransformDirection(rbody.velocity).z;

			if (forward || backward)
			{
				breaking = false;
				var dir = forward ? 1 : -1;
				// Accelerates when the key matches the direction of motion or the vehicle is
				// nearly still; otherwise it brakes. Pressing backward at 5 forward brakes with
				// zero torque until the speed is under 0.2, then reverses.
				if (dir == Math.Sign(forwardVel) || Math.Abs(forwardVel) < 0.2f)
				{
					if (Math.Abs(forwardVel) < currentMaxSpeed)
					{
						SetTorque(vehicleData.acceleration * dir);
					}
					else
					{
						SetTorque(COAST_THROTTLE);
					}
				}
				else
				{
					breaking = true;
					SetTorque(0);
				}
			}
			else if (forwardVel <= 0.2f)
			{
				SetTorque(0);
			}
			else
			{
				SetTorque(COAST_THROTTLE);
			}

			handbreaking = handBreak;

			if (left || right)
			{
				var dir = left ? -1 : 1;
				// Changing direction starts the steer from the center.
				if (Mathf.Sign(inputSteer) != Mathf.Sign(dir))
				{
					inputSteer = 0;
				}

				var steerLimit = vehicleData.turnRate;
				var steerIncrement = steeringSensitivity * Time.deltaTime;

				var normalizedTurnAtSpeed = Math.Abs(forwardVel) / currentMaxSpeed;
				var sharpTurningReductionMagnitude = 0.70f; //70% turn angle reduction and sensitivity at max speed
				// At half of max speed, 1 - 0.7 * 0.5 = 0.65, so a turnRate of 30 limits steering
				// to 19.5 degrees; at max speed the factor is 0.3.
				var sicknessMultiplier = 1f - sharpTurningReductionMagnitude * normalizedTurnAtSpeed;

				steerLimit *= sicknessMultiplier;
				steerIncrement *= sicknessMultiplier;

				if (Math.Abs(inputSteer) < steerLimit)
				{
					inputSteer += Mathf.Sign(dir) * steerIncrement;
				}

				inputSteer = Mathf.Clamp(inputSteer, -steerLimit, steerLimit);
			}
			else
			{
				// Returns toward the center at the full sensitivity rate and snaps to 0 once
				// within one step.
				var steerDecrement = steeringSensitivity * Time.deltaTime;
				if (Math.Abs(inputSteer) > steerDecrement)
				{
					inputSteer += inputSteer < 0 ? steerDecrement : -steerDecrement;
				}
				else
				{
					inputSteer = 0;
				}
			}
		}
	}
		
	/// <summary>
	/// Autopilot: steers and throttles toward targetPoint, reverses when the target lies well
	/// behind, and calls Stop within 2 units.
	/// </summary>
	private void NavigateTowardsWaypoint()
	{
		if (!targetReached)
		{
			var relativeTarget =
				transform.InverseTransformPoint(new Vector3(targetPoint.x, transform.position.y, targetPoint.z));
			var forwardVel = transform.InverseTransformDirection(rbody.velocity).z;

			var angle = relativeTarget.Equals(Vector3.zero)
				? 0
				: Quaternion.LookRotation(relativeTarget).eulerAngles.y;
			// Maps the yaw into -180..180; 350 becomes -10.
			if (angle > 180)
			{
				angle = (360 - angle) * -1;
			}

			var sign = 1;

			if (relativeTarget.magnitude > 0)
			{
				//moving backwards to reach
				if (relativeTarget.z < 0 && Mathf.Abs(angle) > 120)
				{
					sign = -1;

					if (angle < 0)
					{
						angle = 180 - Mathf.Abs(angle);
					}
					else
					{
						angle = -(180 - angle);
					}
				}

				var steerLimit = vehicleData.turnRate;
				var steerIncrement = steeringSensitivity * Time.deltaTime;

				var normalizedTurnAtSpeed = Math.Abs(forwardVel) / currentMaxSpeed;
				var sharpTurningReductionMagnitude = 0.70f; //70% turn angle reduction and sensitivity at max speed
				var sicknessMultiplier = 1f - sharpTurningReductionMagnitude * normalizedTurnAtSpeed;

				steerLimit *= sicknessMultiplier;
				steerIncrement *= sicknessMultiplier;
				
				var steer = Mathf.Clamp(angle, -steerLimit, steerLimit);

				// While |inputSteer| is under the clamped angle, it moves by one increment in the
				// sign of the travel direction; otherwise it is set to that sign times the clamped
				// angle.
				if (Math.Abs(inputSteer) < steer)
				{
					inputSteer += Mathf.Sign(sign) * steerIncrement;
				}
				else
				{
					inputSteer = Mathf.Sign(sign) * steer;
				}
			}
			else
			{
				inputSteer = 0;
			}

			if (sign == Math.Sign(forwardVel) || Mathf.Abs(forwardVel) < 0.2f)
			{
				breaking = false;
				if (Math.Abs(forwardVel) < currentMaxSpeed)
				{
					// Throttle falls with the angle: 0 degrees gives 1.01, 90 gives 0.51 and 180
					// gives 0.01 of the acceleration.
					var throttleMultiplier = (1.01f - Mathf.Abs(angle) / 180);
					SetTorque(vehicleData.acceleration * sign * throttleMultiplier);
				}
				else
				{
					SetTorque(COAST_THROTTLE);
				}
			}
			else
			{
				// Moving against the wanted direction brakes and leaves the torque as it was.
				breaking = true;
			}
			if (relativeTarget.magnitude < 2)
			{
				Stop();
			}
		}
	}

	/// <summary>
	/// Broadcasts RevDown when the torque drops to zero and RevUp when it rises from zero; coasting
	/// at 0.1 counts as nonzero.
	/// </summary>
	private void SetTorque(float newTorque)
	{
		if (Math.Abs(torque) > 0.0f && newTorque == 0.0f)
		{
			photonView.RPC("PlayOtherSound", PhotonTargets.All, (int)CarSound.RevDown);
		}
		else if (torque == 0.0f && Math.Abs(newTorque) > 0.0f)
		{
			photonView.RPC("PlayOtherSound", PhotonTargets.All, (int)CarSound.RevUp);
		}

		torque = newTorque;
	}

	/// <summary>
	/// Pitch is 0.75 + 0.5 × speed/max, so 1.0 at half speed and 1.25 at max; forward torque while
	/// airborne forces 1.25. Speeds above the cap give higher values.
	/// </summary>
	private float GetPitch(float forwardVel)
	{
		var pctOfMax = Math.Abs(forwardVel) / currentMaxSpeed;
		if (torque > 0 && !isGrounded)
		{
			pctOfMax = 1;
		}

		var myAddValue = .5f * pctOfMax;
		return .75f + myAddValue;
	}

	/// <summary>
	/// Runs on all clients. An unknown index logs a message and plays a null clip.
	/// </summary>
	[PunRPC]
	public void PlayOtherSound(int clipIndex)
	{
		AudioClip clip;
		CarSound carSound = (CarSound) clipIndex;
		switch (carSound)
		{
			case CarSound.Off:
				clip = offSound;
				break;
			case CarSound.On:
				clip = onSound;
				break;
			case CarSound.RevDown:
				clip = revDownSound;
				break;
			case CarSound.RevUp:
				clip = revUpSound;
				break;
			default:
				clip = null;
				Debug.Log("Missing case for car sound " + carSound);
				break;
		}
		
		otherSounds.clip = clip;
		otherSounds.Play();
	}

	/// <summary>
	/// The loop flag and pitch are set when the clip changes, and the pitch is updated every call.
	/// </summary>
	private void PlayEngineSound(AudioClip clip, float pitch)
	{
		if (engineLoopSound.clip != clip)
		{
			engineLoopSound.clip = clip;
			engineLoopSound.loop = true;
			engineLoopSound.pitch = pitch;
		}

		engineLoopSound.pitch = pitch;
		
		if(!engineLoopSound.isPlaying)
		{
			engineLoopSound.Play();
		}
	}
	
	public Vector3 GetTargetPoint()
	{
		return targetPoint;
	}

	public void SetTarget(Vector3 point)
	{
		targetReached = false;
		targetPoint = point;
		autoPilot = true;
	}

	#endregion

	#region Collision Management

	/// <summary>
	/// On the master, a moving vehicle knocks down any living, non-ragdoll unit that enters the
	/// trigger, using the local velocity.
	/// </summary>
	private void OnTriggerEnter(Collider other)
	{
		if (PhotonNetwork.isMasterClient)
		{
			var localVelocity = transform.InverseTransformDirection(rbody.velocity);
			if (IsMoving())
			{
				var entity = OcclusionData.GetRoot(other.gameObject).GetComponent<Entity>();
				if (entity != null && entity.entityType == EntityType.Unit)
				{
					var unit = (UnitController) entity;

					if (!unit.isRagdoll && unit.IsAlive())
					{
						var referenceSpeed = 1;
						unit.KnockedDown(false, localVelocity, referenceSpeed);
						unit.SynchCharData();
					}
				}
			}
		}
	}

	private bool hadSceneryCollisionThisFixedUpdate;

	/// <summary>
	/// Maps each entity to the child objects currently touching the vehicle. An entity is damaged
	/// only on the contact that creates its entry, and the entry is removed FADE_OUT_TIME seconds
	/// after its last part leaves.
	/// </summary>
	private Dictionary<Entity, List<GameObject>> collisionHits = new Dictionary<Entity, List<GameObject>>();

	private void OnCollisionEnter(Collision collision)
	{
		if (PhotonNetwork.isMasterClient)
		{
			// Scenery and destructible checks are independent, so one contact can do both.
			if ((1 << collision.gameObject.layer & collisionEnvMask) > 0)
			{
				//if it's environment layer, crashes into the scenery
				if (!hadSceneryCollisionThisFixedUpdate)
				{
					hadSceneryCollisionThisFixedUpdate = true;
					// Impact speed along the contact normal divided by max speed: a head-on hit at
					// 10 with a max of 20 gives 0.5, and at a 60-degree angle gives 0.25.
					var speedPercent = collision.relativeVelocity.magnitude *
					                   Mathf.Abs(Vector3.Dot(collision.relativeVelocity.normalized,
						                   collision.contacts[0].normal)) / currentMaxSpeed;
					// Hits below the inherited FADE_OUT_TIME value do no scenery damage.
					if (speedPercent < FADE_OUT_TIME) //cap min hit speed
					{
						return;
					}

					// The vehicle's own resistance, clamped to -90..90, scales the damage;
					// collisionDamage 100, speed 0.5 and DR 30 give 100 × 0.5 × 70 / 100 = 35.
					var dmg = vehicleData.collisionDamage * speedPercent *
					          (100 - Mathf.Clamp(vehicleData.mechanicalDR, -90, 90)) / 100;
					var result = new ShotResult();
					result.damage = dmg;
					ApplyShotResult(result, this);
				}
			}

			//hit timing BEGIN
			//hit logic handling 
			var entityHit = OcclusionData.GetRoot(collision.gameObject).GetComponent<Entity>();
			if (entityHit != null && entityHit is DestructibleEntity)
			{
				var registerHit = collisionHits.ContainsKey(entityHit);
				if (registerHit)
				{
					//another body part of the same entity collides with
					collisionHits[entityHit].Add(collision.gameObject);
				}

				if (!registerHit)
				{
					collisionHits.Add(entityHit, new List<GameObject>(new[] {collision.gameObject}));
					
					var destructible = (DestructibleEntity) entityHit;
					if (destructible.IsAlive())
					{
						var speedPercent = collision.relativeVelocity.magnitude *
						                   Mathf.Abs(Vector3.Dot(collision.relativeVelocity.normalized,
							                   collision.contacts[0].normal)) / currentMaxSpeed;
						AttackData attackData;
						attackData = new AttackData();
						attackData.fireMode = new FireMode();
						attackData.fireMode.baseDamageType = GameDamageType.Mechanical;
						attackData.fireMode.usedSkill = Skill.Repair;
						attackData.weaponProps = new WeaponProperties();
						var dmg = GameManager.GetInstance().gameMechanics.CalculateDamage(this, destructible, attackData, vehicleData.collisionDamage * speedPercent, false);
						var result = new ShotResult();
						result.damage = dmg;
						result.damageType = GameDamageType.Mechanical;
						result.visualDamageType = VisualDamageType.Blunt;
						result.pushForce = rbody.velocity * 100;
						result.target = destructible;
						destructible.ApplyShotResult(result, this);
						
						//inflict some damage when the vehicle is hit as well
						dmg = vehicleData.collisionDamage * 0.1f * speedPercent *
						      (100 - Mathf.Clamp(vehicleData.mechanicalDR, -90, 90)) / 100;
						result.damage = dmg;
						ApplyShotResult(result, null);
					}
				}
			}
			//hit timing END
		}
	}

	/// <summary>
	/// Runs on every client, but only the master fills collisionHits.
	/// </summary>
	private void OnCollisionExit(Collision collision)
	{
		var entityHit = OcclusionData.GetRoot(collision.gameObject).GetComponent<Entity>();
		if (entityHit != null && collisionHits.ContainsKey(entityHit))
		{
			StartCoroutine(RemoveCollisionDelayed(entityHit, collision.gameObject)); // and add a delay for safety of network response for hit detection
		}
	}
	
	/// <summary>
	/// Remove takes out one occurrence of the object, and the entity is dropped once its list is
	/// empty.
	/// </summary>
	private IEnumerator RemoveCollisionDelayed(Entity entity, GameObject collisionObj)
	{
		yield return new WaitForSeconds(FADE_OUT_TIME);
		if (collisionHits.ContainsKey(entity))
		{
			collisionHits[entity].Remove(collisionObj);
			if (collisionHits[entity].Count == 0)
			{
				collisionHits.Remove(entity);
			}
		}
	}
	#endregion

	/// <summary>
	/// The write and read order must match. Serialize with ref writes when sending and fills the
	/// variable when receiving, so a receiving client stores the sender's local velocity. Both ends
	/// must agree on whether both track sources exist.
	/// </summary>
	protected override void StreamSerializeSubclass(PhotonStream stream, PhotonMessageInfo info)
	{
		stream.Serialize(ref torque);
		stream.Serialize(ref autoPilot);
		stream.Serialize(ref currentHP);
		stream.Serialize(ref isGrounded);
		var rv = GetRelativeVelocity();
		stream.Serialize(ref rv);
		synchedVelocity = rv;
		if (leftTrackSrc != null && rightTrackSrc != null)
		{
			stream.Serialize(ref leftRpm);
			stream.Serialize(ref rightRpm);
		}
	}

	#region Passenger Handling

	public int GetPassengerCount()
	{
		var count = 0;
		for (var i = 0; i < vehicleData.seats.Count; ++i)
		{
			if (vehicleData.seats[i].passenger != null)
			{
				count++;
			}
		}

		return count;
	}

	/// <summary>
	/// Returns the first free seat, or -1 when all seats are full.
	/// </summary>
	public int FindEmptySeat()
	{
		for (var i = 0; i < vehicleData.seats.Count; ++i)
		{
			if (vehicleData.seats[i].passenger == null)
			{
				return i;
			}
		}

		return -1;
	}

	public int SeatsLeft()
	{
		return vehicleData.seats.Count - GetPassengerCount();
	}

	public int FindUsedSeat()
	{
		for (var i = 0; i < vehicleData.seats.Count; ++i)
		{
			if (vehicleData.seats[i].passenger != null)
			{
				return i;
			}
		}

		return -1;
	}

	/// <summary>
	/// Checks for a full vehicle first; the enemy check compares only with the passenger in the
	/// first occupied seat.
	/// </summary>
	public VehicleEnterValidation ValidateEnter(UnitController unit)
	{
		if (SeatsLeft() == 0)
		{
			return VehicleEnterValidation.VehicleFull;
		}
		var gameManager = GameManager.GetInstance();

		if (GetPassengerCount() > 0 && gameManager.IsEnemy(vehicleData.seats[FindUsedSeat()].passenger, unit))
		{
			return VehicleEnterValidation.EnemyVehicle;
		}

		return VehicleEnterValidation.Valid;
	}

	/// <summary>
	/// The first passenger plays the start sound and gives the vehicle their team. A free seat must
	/// exist, which ValidateEnter checks.
	/// </summary>
	public int UnitEnter(UnitController unit)
	{
		Debug.Log("Entering vehicle " + unit);

		if (GetPassengerCount() == 0)
		{
			photonView.RPC("PlayOtherSound", PhotonTargets.All, (int)CarSound.On);
			photonView.RPC("SetTeam", PhotonTargets.All, unit.team);
		}

		var seat = FindEmptySeat();

		vehicleData.seats[seat].passenger = unit;
			
		photonView.RPC("SetPassenger", PhotonTargets.All, unit.photonView.viewID, seat);
			
		return seat;
	}

	/// <summary>
	/// When the last passenger leaves, the controls reset and the vehicle returns to team -1 and
	/// autopilot; the torque is cleared directly, so no rev-down sound plays.
	/// </summary>
	public void UnitExit(UnitController unit, int currentSeat)
	{
		if (GetPassengerCount() == 1)
		{
			torque = 0;
			inputSteer = 0;
			photonView.RPC("SetTeam", PhotonTargets.All, -1);
			photonView.RPC("PlayOtherSound", PhotonTargets.All, (int)CarSound.Off);
			autoPilot = true;
			targetReached = true;
			forward = false;
			backward = false;
			left = false;
			right = false;
			handBreak = false;
		}

		vehicleData.seats[currentSeat].passenger = null;

		photonView.RPC("SetPassenger", PhotonTargets.All, 0, currentSeat);
	}

	/// <summary>
	/// View ID 0 empties the seat. Filling the driver seat resets the speed cap and raises it 25%
	/// for the perk, so a max of 20 becomes 25.
	/// </summary>
	[PunRPC]
	public void SetPassenger(int unitID, int seatIndex)
	{
		if (unitID.Equals(0))
		{
			vehicleData.seats[seatIndex].passenger = null;
			if (vehicleData.seats[seatIndex].type == SeatType.Driver)
			{
				currentMaxSpeed = vehicleData.maxSpeed;
			}
		}
		else
		{
			var unit = PhotonView.Find(unitID).GetComponent<UnitController>();
			vehicleData.seats[seatIndex].passenger = unit;
			if (vehicleData.seats[seatIndex].type == SeatType.Driver)
			{
				currentMaxSpeed = vehicleData.maxSpeed;
				if (unit.charInfo.HasPerk(PerkID.Pedal_to_the_Metal))
				{
					currentMaxSpeed *= 1.25f;
				}
			}
		}
		
		UpdateIndicatorColor();
	}

	#endregion

	[PunRPC]
	public void SetTeam(int team)
	{
		this.team = team;
		UpdateIndicatorColor();
	}

	/// <summary>
	/// True if any passenger belongs to the given player.
	/// </summary>
	public override bool IsOwnedBy(PhotonPlayer networkPlayer)
	{
		for (var i = 0; i < vehicleData.seats.Count; ++i)
		{
			if (vehicleData.seats[i].passenger != null && vehicleData.seats[i].passenger.ownerPlayer.Equals(networkPlayer))
			{
				return true;
			}
		}

		return false;
	}
	
	public override bool IsOwnedBy(int playerID)
	{
		for (var i = 0; i < vehicleData.seats.Count; ++i)
		{
			if (vehicleData.seats[i].passenger != null && vehicleData.seats[i].passenger.ownerPlayerID == playerID)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Only an occupied driver seat gives an owner; passengers in other seats give null.
	/// </summary>
	public override PhotonPlayer GetOwner()
	{
		for (var i = 0; i < vehicleData.seats.Count; ++i)
		{
			if (vehicleData.seats[i].passenger != null && vehicleData.seats[i].type == SeatType.Driver)
			{
				return vehicleData.seats[i].passenger.GetOwner();
			}
		}

		return null;
	}
	public override int GetOwnerPlayerID()
	{
		for (var i = 0; i < vehicleData.seats.Count; ++i)
		{
			if (vehicleData.seats[i].passenger != null && vehicleData.seats[i].type == SeatType.Driver)
			{
				return vehicleData.seats[i].passenger.GetOwnerPlayerID();
			}
		}

		return -1;
	}

	public void Stop()
	{
		targetReached = true;
		SetTorque(0);
		breaking = true;
		inputSteer = 0;
	}

	public bool TargetReached()
	{
		return targetReached;
	}

	public bool IsOnAutoPilot()
	{
		return autoPilot;
	}

	/// <summary>
	/// Uses the streamed velocity on non-master clients, with a 0.2 threshold.
	/// </summary>
	public override bool IsMoving()
	{
		return GetRelativeVelocity().magnitude > 0.2f;
	}

	/// <summary>
	/// The vehicle has vision only while occupied.
	/// </summary>
	public override bool CanSee()
	{
		return GetPassengerCount() > 0;
	}

	/// <summary>
	/// With custom data, each seat's itemID is refreshed from its current item (0 if empty) before
	/// vehicleData is stored whole; the inventory refs are always stored.
	/// </summary>
	public override void SerializeEntity(Dictionary<string, object> serializedState)
	{
		base.SerializeEntity(serializedState);
		serializedState.Add("customVehicleData", customVehicleData);
		if (customVehicleData)
		{
			//get the vehicle's weapons
			foreach (var seat in vehicleData.seats)
			{
				if (seat.item != null)
				{
					seat.itemID = ItemRef.FromItem(seat.item).itemID;
				}
				else
				{
					seat.itemID = 0;
				}
			}

			serializedState.Add("VehicleData", vehicleData);
		}

		serializedState.Add("currentHP", currentHP);

		var itemRefs = new List<ItemRef>();

		foreach (var veInventory in inventory.items)
		{
			itemRefs.Add(ItemRef.FromItem(veInventory));
		}

		serializedState.Add("VehicleInventory", itemRefs);
	}

	public override void DeserializeEntity(Dictionary<string, object> serializedState, MapData mapData, bool isLiveGame)
	{
		base.DeserializeEntity(serializedState, mapData, isLiveGame);
		if (serializedState.ContainsKey("customVehicleData"))
		{
			customVehicleData = (bool) serializedState["customVehicleData"];
		}

		if (customVehicleData)
		{
			// vehicleData may arrive as a serialized string or as the object itself.
			if (serializedState.ContainsKey("VehicleData") && serializedState["VehicleData"] is string)
			{
				vehicleData = Utilities.StringDeSerializeObject<VehicleData>((string)serializedState["VehicleData"]);
			}
			else
			{
				vehicleData = (VehicleData) serializedState["VehicleData"];
			}
		}

		if (serializedState.ContainsKey("currentHP"))
		{
			currentHP = (float) serializedState["currentHP"];
		}

		// Set even without a stored HP, so CleanUpEntity restores the current value.
		savedHP = currentHP;

		if (serializedState.ContainsKey("VehicleInventory"))
		{
			vehicleInventoryRefs = (List<ItemRef>) serializedState["VehicleInventory"];

		}
	}

	public override void LoadSavedState(EntitySaveData data)
	{
		base.LoadSavedState(data);
		currentHP = data.currentHP;
		inventory.Reset();
		inventory.LoadInventory(data.itemRefs, null, null, null, null, null, 0, 0, 0,true);

		// A saved vehicle with no HP is shown destroyed locally, without effects.
		if (data.currentHP <= 0)
		{
			//sets us the destroyed vehicle model
			Die(-transform.forward * 3000f, false, 0, false, 1);
		}

		// Ammo is matched to seats by index and applied only to seats whose item has a weapon
		// controller.
		for (int i = 0; i < data.loadedVehicleAmmo.Count && i < vehicleData.seats.Count; i++)
		{
			if (data.loadedVehicleAmmo[i] != null && vehicleData.seats[i].item != null && vehicleData.seats[i].item.weaponController != null)
			{
				vehicleData.seats[i].item.weaponController.ammo = Item.LoadItemRef(data.loadedVehicleAmmo[i]);
			}
		}
	}


	public override void SaveState(EntitySaveData data)
	{
		base.SaveState(data);
		data.currentHP = currentHP;
		for (int i = 0; i < inventory.items.Count; i++)
		{
			data.itemRefs.Add(ItemRef.FromItem(inventory.items[i]));
		}

		// Adds one entry per seat, with a placeholder ref when there is no ammo, so indices line
		// up with the seats in LoadSavedState.
		for (int i = 0; i < vehicleData.seats.Count && i < vehicleData.seats.Count; i++)
		{
			if (vehicleData.seats[i].item != null && vehicleData.seats[i].item.weaponController != null && vehicleData.seats[i].item.weaponController.ammo != null)
			{
				data.loadedVehicleAmmo.Add(ItemRef.FromItem(vehicleData.seats[i].item.weaponController.ammo));
			}
			else
			{
				data.loadedVehicleAmmo.Add(new ItemRef(0, 0));
			}			
		}
	}

	#region destructible functions

	public override bool IsDestructible()
	{
		return currentHP > 0;
	}

	public override float GetCurrentHP()
	{
		return currentHP;
	}

	public override float GetMaxHP()
	{
		return vehicleData.maxHP;
	}

	/// <summary>
	/// Clamps to 0..max HP; 80 + 50 with a max of 100 gives 100.
	/// </summary>
	public override void Heal(float healedHP)
	{
		currentHP = Mathf.Clamp(currentHP + healedHP, 0, GetMaxHP());
	}

	public override float GetResistance(GameDamageType damageType)
	{
		switch (damageType)
		{
			case GameDamageType.Mechanical:
				return vehicleData.mechanicalDR;
			case GameDamageType.Fire:
				return vehicleData.fireDR;
			case GameDamageType.Explosion:
				return vehicleData.explosionDR;
			case GameDamageType.Energy:
				return vehicleData.energyDR;
			default:
				Debug.LogError("Invalid damage type:" + damageType);
				return 0;
		}
	}

	/// <summary>
	/// The wasDead check runs the death steps only once: passengers are ejected before the Die RPC,
	/// and the script engine is notified.
	/// </summary>
	public override void ApplyShotResult(ShotResult result, DestructibleEntity shooter)
	{
		var wasDead = currentHP <= 0;

		currentHP -= result.damage;

		if (currentHP <= 0 && !wasDead)
		{
			currentHP = 0;
			//kick out passengers
			for (int i = 0; i < vehicleData.seats.Count; i++)
			{
				if (vehicleData.seats[i].passenger != null)
				{
					vehicleData.seats[i].passenger.ExitVehicle();
				}
			}

			photonView.RPC("Die", PhotonTargets.All, Vector3.zero, true, 0, result.Critical, (int)result.visualDamageType);

			ScriptEngine.GetInstance().OnObjectDestroyed(this, shooter);
		}
	}

	[PunRPC]
	public override void Die(Vector3 force, bool playEffects, int limbMask, bool critical, int visualDamageType)
	{
		currentHP = 0;
		torque = 0;
		inputSteer = 0;
		breaking = true;
		LOSManager.GetInstance().UnitDiedRemoveLOS(photonView.viewID);
		
		deadFX.Play();
		
		if (indicator != null)
		{
			indicator.gameObject.SetActive(false);
		}
		if (minimapIndicator != null)
		{
			minimapIndicator.gameObject.SetActive(false);
		}

		if (targetIndicator != null)
		{
			targetIndicator.gameObject.SetActive(false);
		}
	}

	public override ImpactFX GetEffectSequenceForDamageType(VisualDamageType damageType, Limb limb, HitType hitType)
	{
		// Always looks up Metal in this vehicle's impactEffects list.
		return Utilities.FindImpactFXInArray(damageType, SurfaceType.Metal, hitType,
			impactEffects.impactEffects);
	}
	#endregion

	public override Vector3 GetRandomLimbSurfacePoint(Limb targetLimb, Vector3 source)
	{
		// Ignores the limb and picks a point on the body collider facing the source.
		var boundingCollider = bodyCollider;
		return Utilities.GetRandomSurfacePointOnCollider(boundingCollider, source);
	}

	public override Transform GetLimbBone(Limb targetLimb)
	{
		return visibility_source[0];
	}

	public override string GetDisplayName()
	{
		return vehicleData.name;
	}

	public bool IsVehicleItem(Item item)
	{
		for (var i = 0; i < vehicleData.seats.Count; ++i)
		{
			if (vehicleData.seats[i].item == item)
			{
				return true;
			}
		}

		return false;
	}

	public override void Teleport(Vector3 targetPos, Quaternion targetRot)
	{
		base.Teleport(targetPos, targetRot);

		// Sets the rigidbody pose both directly and through the move calls.
		if (rbody != null)
		{
			rbody.position = targetPos;
			rbody.MovePosition(targetPos);
			rbody.rotation = targetRot;
			rbody.MoveRotation(targetRot);
		}
	}
	
}

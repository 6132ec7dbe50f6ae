/// <summary>
/// Holds constants used by encryption.
/// </summary>
public static class EncryptionDataParameters
{
    /// <summary>
    /// These are byte keys for the encryption parameters, numbered 0 to 2. Changing a key means
    /// every reader of the data must change too.
    /// </summary>
    public const byte Mode = 0;
    public const byte Secret1 = 1;
    public const byte Secret2 = 2;
}

/// <summary>Defines the possible ways of securing the traffic.</summary>
public enum EncryptionMode
{
    /// <summary>
    /// PayloadEncryption is 0 and DatagramEncryption is explicitly 10, so the values are not
    /// consecutive.
    /// </summary>
    PayloadEncryption,
    DatagramEncryption = 10,
}
/// <summary>
/// Kind of entity placed on a map.
/// </summary>
public enum EntityType
{
    /// <summary>
    /// Stored by integer value. Barricade and Turret here have different values than in
    /// ConstructibleType.
    /// </summary>
    Unit,
    Container,
    Door,
    Item,
    Vehicle,
    Non_Interactive_Misc,
    Trap,
    Ladder,
    Barricade,
    Turret,
    Light,
    CTF_Flag,
    Switch,
    Zone,
    Spawn,
    Marker,
    Script_Event,
    Timer,
}

/// <summary>
/// Both means fading by alpha and by scale together.
/// </summary>
public enum FadeMethod
{
    None,
    Alpha,
    Scale,
    Both
}

/// <summary>
/// GUI visual appearance.
/// </summary>
[System.Serializable]
    public enum GameCursor { Normal, Move, CantMove, AttackEnemy, AttackFriendly, AttackSquad,
                             /// <summary>
                             /// Cursors for interactions are listed in Inactive/Active pairs, but
                             /// the trap cursors put Active first. Look each cursor up by name, not
                             /// by its offset within a pair.
                             /// </summary>
                             KickInactive, KickActive, 
                             UseRepairInactive, UseRepairActive, UseMedicineInactive, UseMedicineActive,
                             UseLockpickInactive, UseLockpickActive,
                             UseBoobyTrapActive, UseBoobyTrapInactive, UseMineActive, UseMineInactive, UseRemoteTrapActive, UseRemoteTrapInactive,
                             UseNadeActive, UseNadeCollision, UseNadeInactive,
                             GetInCar, GetOutOfCar, Loot, Barter, Dialogue
    }

/// <summary>
/// Kind of damage dealt to a unit.
/// </summary>
[System.Serializable]
public enum GameDamageType
{
    /// <summary>
    /// Serialized by integer value, so append new damage types at the end.
    /// </summary>
    Mechanical,
    Fire,
    Explosion,
    Energy
}

/// <summary>
/// Status of play in relation to network state.
/// </summary>
    public enum GameState { InLobby, Starting, Running, RoundOver, GameOver, ConnectionLost }

/// <summary>
/// Game mode.
/// </summary>
public enum GameStyleID
{
    /// <summary>
    /// Custom_maps is 0, so a default-initialized field means custom maps.
    /// </summary>
    Custom_maps,
    FreeForAll,
    TeamDeathMatch,
    CaptureTheGas,
    Cooperative,
    SoloMission,
    Territory,
    LastTeamStanding,
    CampaignMission,
    Quickmatch
}
/// <summary>
/// Only two shading workflows are listed.
/// </summary>
public enum GlossType                {  Metallic,   Specular }
/// <summary>
/// Result of a hit.
/// </summary>
[System.Serializable]
public enum HitType
{
	/// <summary>
	/// Deflected is 0, so an unset hit result reads as Deflected.
	/// </summary>
	Deflected, Normal, Hard
}

[System.Serializable]
public enum HolidaySeasons
{
    /// <summary>
    /// None is 0, so an unset season means no holiday.
    /// </summary>
    None,
    Halloween,
    XMas
}

/// <summary>
/// Preferred distance at which a unit fights.
/// </summary>
    [System.Serializable]
    public enum IdealRange
    {
        Short, Medium, Long
    }

/// <summary>
/// What happens to a thrown object on impact.
/// </summary>
[System.Serializable]
public enum ImpactAtion
{
    /// <summary>
    /// The name is ImpactAtion as written. Serialized references use this name.
    /// </summary>
    Destroy, AttachReclaimable, DropTrap
}
/// <summary>
/// None is last here, at value 5, not 0. A default-initialized slot is Armor.
/// </summary>
public enum InventorySlot { Armor, Hand1, Hand2, VehicleItem, Special, None }

public enum ItemType
{
    /// <summary>
    /// Weapon is 0, so an unset item type reads as Weapon.
    /// </summary>
    Weapon,
    Grenade,
    Armor,
    Ammo,
    SkillItem,
    Consumable,
    Trap,
    Generic,
    DefaultBody,
    MeleeAttack,
    Buildable
}

/// <summary>
/// Whether a unit can use an item, and if not, why.
/// </summary>
public enum ItemUseValidation
{
    /// <summary>
    /// CanUse is 0. Every other value names one reason the item can't be used.
    /// </summary>
    CanUse,
    CantUse_NoHands,
    CantUse_MassiveChest,
    CantUse_RaceRestricted
}

/// <summary>
/// The byte base type and the explicit values keep each mode within one byte, 0 to 3.
/// </summary>
public enum JoinMode : byte
{
    Default = 0,
    CreateIfNotExists = 1,
    JoinOrRejoin = 2,
    RejoinOnly = 3
}

/// <summary>
/// This enum is internal and has no explicit values, so it cannot be referenced from outside this
/// assembly.
/// </summary>
internal enum JoinType
{
    CreateRoom,
    JoinRoom,
    JoinRandomRoom,
    JoinOrCreateRoom
}

public enum LightingModel
{
    /// <summary>
    /// Unlit is 0.
    /// </summary>
    Unlit,
    PBR
}

/// <summary>
/// Body parts, as bit flags.
/// </summary>
[System.Serializable]
[System.Flags] public enum Limb
		{ none=(1<<0), eyes=(1<<1), head=(1<<2), leftArm=(1<<3), rightArm=(1<<4), leftLeg=(1<<5), rightLeg=(1<<6), torso=(1<<7), groin=(1<<8),
			/// <summary>
			/// none is 1&lt;&lt;0, which is 1, not 0. A value of 0 has no name, so testing the none
			/// flag does not detect an empty mask. The highest flag is rightFoot, 1&lt;&lt;12 =
			/// 4096.
			/// </summary>
			leftHand=(1<<9), rightHand=(1<<10), leftFoot=(1<<11), rightFoot=(1<<12)}

/// <summary>
/// The byte values are explicit and 1 is skipped. Casting 1 gives an unnamed value.
/// </summary>
public enum LobbyType : byte
{
    Default = 0,
    SqlLobby = 2,
    AsyncRandomLobby = 3
}

/// <summary>
/// Where map data is stored or taken from.
/// </summary>
public enum MapDataLocation
{
    /// <summary>
    /// Templates is 0. The user sources come before the official ones.
    /// </summary>
    Templates,
    MyMaps,
    MyCampaigns,
    UGC,
    UGCCampaign,
    OfficialMaps,
    OfficialCampaigns
}

[System.Serializable]
public enum MapDifficulty
{
    /// <summary>
    /// Ordered from easiest to hardest, so numeric comparisons follow difficulty.
    /// </summary>
    Easy,
    Normal,
    Hard,
    Insane
}

[System.Serializable]
public enum MapLocationSize
{
    /// <summary>
    /// Foot and Car come after the three size values.
    /// </summary>
    Small,
    Medium,
    Large,
    Foot,
    Car
}

/// <summary>
/// Problems found when validating a map.
/// </summary>
public enum MapWarningType
{
    /// <summary>
    /// The integer value of each warning depends on its position. Append new warnings at the end.
    /// </summary>
    NoPreviewImage,
    MissingTeams,
    MissingDescription,
    MissingRequiredRoles,
    MissingAIOnEmptyTeam,
    NoSlotForPlayers,
    MissingNavmesh,
    MissingTeamOnSpawn,
    NoSpawnForTeam,
    NoSpawnForWaveSystem,
    EmptyAIBehavior,
    MissingTeamOnUnit,
    BrokenAILink,
    AIHasNoUnits,
    EmptyWaveSystem,
    EmptyWave,
    TooHighWaveSpawnRate,
    MissingWaveSystemTeam,
    TooManyDecals,
    FFATooManyTeams,
    MissingTerritory,
    DuplicateMarkerTagname,
    SpawnOffNavMesh,
    UnitOffNavMesh,
    ObjectiveMarkerNoTarget,
    CampaignNoLocations,
    CampaignInvalidLocationMapName,
    CampaignAssetMissing,
    ScriptMapLoadNameInvalid,
    DoubleDoors
}

public enum MaskMethod
{
    /// <summary>
    /// DrawOnEverythingExcept is 0, so the default mask method excludes the masked objects.
    /// </summary>
    DrawOnEverythingExcept,
    OnlyDrawOn
}

public enum MaskType
{
    Standard,
    Compound
}

public enum MatchmakingMode : byte
{
    /// <summary>
    /// The byte values are explicit, 0 to 2.
    /// </summary>
    FillRoom = 0,
    SerialMatching = 1,
    RandomMatching = 2
}

public enum MissionType
{
    /// <summary>
    /// The arguments are two floats followed by four integers. In every entry the integers never
    /// decrease.
    /// </summary>
    [Mission(0.25f, 0.3f, 5, 10, 30, 50)]
    Weapon_kills_melee,
    [Mission(0.25f, 0.3f, 5, 10, 30, 50)]
    Weapon_kills_light,
    [Mission(0.25f, 0.3f, 5, 10, 30, 50)]
    Weapon_kills_heavy,
    [Mission(0.25f, 0.3f, 5, 10, 20, 30)]
    Weapon_kills_grenade,
    [Mission(0.25f, 0.3f, 5, 10, 20, 30)]
    Weapon_kills_traps,
    [Mission(0.25f, 0.3f, 2, 5, 10, 15)]
    Win_matches,
    [Mission(0.25f, 0.3f, 2, 5, 10, 15)]
    Play_matches,
    [Mission(0.25f, 0.3f, 3, 5, 10, 12)]
    Heal_self,
    [Mission(0.25f, 0.3f, 3, 5, 10, 12)]
    Heal_others,
    [Mission(0.25f, 0.3f, 3, 5, 10, 12)]
    Repair,
    [Mission(0.25f, 0.3f, 3, 5, 10, 15)]
    Use_healing_item,
    [Mission(0.25f, 0.3f, 3, 5, 8, 12)]
    Revive_teammates,
    [Mission(0.25f, 0.3f, 3, 5, 10, 15)]
    HeadShots,
    [Mission(0.25f, 0.3f, 3, 5, 10, 15)]
    GroinShots,
    [Mission(0.25f, 0.3f, 3, 5, 10, 15)]
    Cripples,
    [Mission(0.25f, 0.3f, 3, 5, 10, 15)]
    Vehicle_kills,
    [Mission(0.25f, 0.3f, 5, 10, 20, 30)]
    Kills_as_race_Dog,
    [Mission(0.25f, 0.3f, 5, 10, 20, 30)]
    Kills_as_race_Valkyrie,
    [Mission(0.25f, 0.3f, 5, 10, 20, 30)]
    Kills_as_race_Robot,
    /// <summary>
    /// This entry uses the smallest integers in the list, and its first two integers are both 1.
    /// </summary>
    [Mission(0.25f, 0.3f, 1, 1, 3, 5)]
    Die_less_than,
    [Mission(0.25f, 0.3f, 3, 5, 10, 15)]
    Capture_gas,
    [Mission(0.25f, 0.3f, 3, 5, 10, 15)]
    Recover_gas,
    [Mission(0.25f, 0.3f, 3, 5, 10, 15)]
    Capture_territory,
    [Mission(0.25f, 0.3f, 3, 5, 10, 15)]
    Disarm_traps,
    [Mission(0.25f, 0.3f, 3, 5, 10, 15)]
    Build_turrets,
    [Mission(0.25f, 0.3f, 3, 5, 10, 15)]
    Build_Barricades
}

/// <summary>
/// CrouchHole is 0.
/// </summary>
public enum NavLinkTypeEnum
{
    CrouchHole,
    GenericMoveLink,
    Entity
}

/// <summary>
/// Kept obsolete but still serializable, so that values already stored still map to a member.
/// </summary>
[System.Serializable]
[System.Obsolete]
public enum ObjectiveIcon
{
    None,
    CircleSmall,
    CircleMedium,
    CircleLarge
}

[System.Serializable]
public enum ObjectiveState
{
    /// <summary>
    /// Any and None come after the four real states, so they are not states an objective itself is
    /// ever set to.
    /// </summary>
    Disabled,
    Enabled,
    Completed,
    Failed,
    Any,
    None
}

public enum OnSerializeRigidBody
{
    /// <summary>
    /// All covers both velocity and angular velocity.
    /// </summary>
    OnlyVelocity,
    OnlyAngularVelocity,
    All
}

public enum OnSerializeTransform
{
    /// <summary>
    /// PositionAndRotation and All combine the single-property options.
    /// </summary>
    OnlyPosition,
    OnlyRotation,
    OnlyScale,
    PositionAndRotation,
    All
}

public enum OpenDialogType
{
    /// <summary>
    /// MyMaps is 0.
    /// </summary>
    MyMaps,
    Campaigns,
    Templates
}

public enum OverHeadMessageType
{
    /// <summary>
    /// MessageText sits between the color options.
    /// </summary>
    RedText,
    WhiteText,
    MessageText,
    OrangeText
}

public enum OwnershipOption
{
    /// <summary>
    /// Fixed is 0.
    /// </summary>
    Fixed,
    Takeover,
    Request
}

[System.Serializable]
public enum PathFindingSize
{
    /// <summary>
    /// Ordered from smallest to largest footprint.
    /// </summary>
    Small_Crouch,
    Small_Stand,
    Medium,
    Large
}

/// <summary>
/// How a unit walks through its patrol points.
/// </summary>
[System.Serializable] //Needed for saving and loading over the network
public enum PatrolLoopMode {    Loop,          //from one end of the list to the last, then begin at the first
                                /// <summary>
                                /// The inline comments describe the two ways of walking the list.
                                /// </summary>
                                Ping_pong,     //from one end of the list to the last, then reverse direction
                            }

/// <summary>
/// Identifiers of perks.
/// </summary>
public enum PerkID
{
        /// <summary>
        /// The numbers are explicit and have gaps. They are fixed identifiers: never renumber them
        /// or fill the gaps.
        /// </summary>
        FastReload = 2,
        bomb_whisperer = 3,
        BoomBug = 5,
        Chameleon_Skin = 8,
        Deadly_snake = 10,
        Devastating_Critical_Hits = 14,
        Grounded = 24,
        Hard_to_Kill = 28,
        Mine_Kicker = 41,
        On_Your_Feet = 48,
        Pedal_to_the_Metal = 49,
        Roadkiller = 60,
        Safe_bet = 61,
        Set_the_world_on_fire = 62,
        Sixth_Sense = 65,
        Silent_Running = 66,
        Thickheaded = 67,
        Up_and_Down = 68,
        Aim_and_Maim = 70,
        /// <summary>
        /// From here on the identifiers are in the 200s.
        /// </summary>
        Massive_Chest = 203,
        Paranoid = 205,
        Stinky = 210,
        Clumsy = 212
}
/// <summary>
/// LogLevel to use for the Dashboard, so you can choose the coverage of the output.
/// </summary>
public enum PhotonLogLevel
    {
        /// <summary>Errors only. Minimal output. Note: Some serious errors are still logged via Debug.LogError.</summary>
        ErrorsOnly,
        /// <summary>Informational messages. Typical for production builds.</summary>
        Informational,
        /// <summary>Full output. Some verbose debug-info that is useful while developing only.</summary>
        Full
    }
/// <summary>
/// How printed decals are placed.
/// </summary>
[System.Serializable]
public enum PlacementMode
{
	/// <summary>
	/// Consider the scene near the origin to be a planar surface at 3D Y==0, and place printed decals where they intersect with this hypothetical plane.
	/// </summary>
	YPlane,
	/// <summary>
	/// Cast a ray in the -Y direction from above the origin, in an attempt to determine the height of printed geometry by comparing colliders.
	/// </summary>
	RayCast,
	/// <summary>
	/// As per its enum-sibling <see cref="RayCast"/>, but adopt the new ray's normal vector as the print direction for printed decals.
	/// </summary>
	RayCastNormalUp,
	/// <summary>
	/// As per its enum-sibling <see cref="RayCastNormalUp"/>, but use the new ray's normal for the printed decal's forward vector, not its up.
	/// </summary>
	RayCastNormalForward
}
/// <summary>
/// Progress of a player through joining and playing a match.
/// </summary>
[System.Serializable] //Needed for saving and loading over the network
public enum PlayerStatus {InLobby, PickingSquad, LoadingMap, Ready, Spawning, Playing, LateJoining}
/// <summary>
/// Default is 0.
/// </summary>
public enum PrintParent { Default, Surface}
/// <summary>Controls which decals are selected.</summary>
public enum PrintSelection
{
	/// <summary>
	/// All is 0, so by default every decal is selected.
	/// </summary>
	All,
	Random,
	Layer,
	Tag
}
/// <summary>
/// A struct containing a pool index and the strength of an intersection.
/// </summary>
[System.Serializable]
public struct PrinterOverlap
{
	/// <summary>
	/// poolId is an index into a pool, not an entity ID.
	/// </summary>
	public int poolId;
	/// <summary>
	/// The strength value has no fixed range here.
	/// </summary>
	public float intersectionStrength;
}
/// <summary>
/// Defines the kind of projection.
/// </summary>
public enum ProjectionType
{
	/// <summary>
	/// Decal is 0.
	/// </summary>
	Decal,
	Eraser,
	OmniDecal
}

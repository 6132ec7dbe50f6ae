/*
 * Turns the local player's mouse and key input into unit orders, selection changes, skill and
 * build modes, roof popping and on-screen hover overlays. Update does nothing outside the in-game
 * screen or outside the Running and RoundOver states; otherwise it refreshes key-release tracking,
 * picks a cursor, runs HandleMouseInput (drag selection, RayCast, clicks), then the spectator,
 * dead-unit, keyboard and roof-popping handlers in that order. RayCast writes entityUnderMouse,
 * unitUnderMouse and hitPoint, which the click handlers, UpdateCursor and OnGUI all read.
 * selectedUnits, isInUseMode, isInBuildMode, usedSkill and usedItem form the shared mode state
 * that StartSkillUseMode, StartBuildMode and the Stop methods switch. Key queries go through the
 * GetButton methods, which need ApplyControlSettings to have filled the binding arrays.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
       
[System.Serializable]
public class InputHandler : Photon.MonoBehaviour {
    //Selection
    private List<UnitController>    selectedUnits; //Can contain multiple selected units (multi-select).
    /// <summary>
    /// Bit mask of the layers the first RayCast pass tests, built once in Awake from layer names.
    /// </summary>
    private int                     inputLayerMask;    
    /// <summary>
    /// Last object accepted by the first RayCast pass. RayCast does not clear it at its start, so
    /// when a frame produces no hits at all it keeps the object from an earlier frame; filter
    /// rejections set it to null.
    /// </summary>
    public  GameObject              objectUnderMouse;
    /// <summary>
    /// Entity RayCast found under the cursor, or null. Code that runs before HandleMouseInput in
    /// Update, such as UpdateCursor, sees the previous frame's value; clicks, the hover highlight
    /// and OnGUI see the current one.
    /// </summary>
    private Entity                  entityUnderMouse;    
    /// <summary>
    /// The same object as entityUnderMouse when that entity is a UnitController, otherwise null.
    /// </summary>
    private UnitController          unitUnderMouse;
    /// <summary>
    /// Skin that supplies every GUIStyle drawn here. CalculateFontSizes in Awake temporarily
    /// changes and measures its label style, so it must be assigned before Awake runs.
    /// </summary>
    public  GUISkin                 skin;                 
    /// <summary>
    /// Entity that Update gave the hover highlight to; it is replaced whenever entityUnderMouse
    /// changes.
    /// </summary>
    private Entity                  highlightedEntity;

    /// <summary>
    /// World point under the cursor from the first RayCast pass, or Utilities.INVALID_POSITON when
    /// no hit passed the filters. Move, trap, throw and build orders are issued only while it is
    /// valid.
    /// </summary>
    private Vector3                 hitPoint;
    /// <summary>
    /// True while a skill or item waits for a target click; usedSkill and usedItem say which.
    /// </summary>
    private bool                    isInUseMode;

    /// <summary>
    /// True while a buildable item's preview follows the cursor; set by StartBuildMode and cleared
    /// by StopBuildMode.
    /// </summary>
    private bool                    isInBuildMode;

    /// <summary>
    /// Skill of the current use mode. StopUseMode leaves it unchanged, so code that reads it also
    /// checks isInUseMode.
    /// </summary>
    private Skill                   usedSkill;
    /// <summary>
    /// Item that the current use or build mode consumes or places; null for melee and after either
    /// Stop method.
    /// </summary>
    private Item                    usedItem;

    /// <summary>
    /// Local preview instance of the entity being built; its transform supplies the position and
    /// rotation sent with ConstructItem.
    /// </summary>
    private Entity                  entityPreview;
    /// <summary>
    /// Rotation arrow instance parented to entityPreview, so destroying the preview removes it too.
    /// </summary>
    private GameObject              rotateArrowInstance;
    /// <summary>
    /// Cursor position saved when ForceFire is pressed in build mode and restored on release,
    /// because the cursor is locked and hidden while the preview rotates.
    /// </summary>
    private Vector2                 startMousePos;    
    /// <summary>
    /// Centre offset of the placement collision box, copied from a Barricade or Turret preview.
    /// </summary>
    private Vector3                 buildCollisionOffset;
    /// <summary>
    /// Full size of the placement box; HandleMouseInput halves it before passing it to the
    /// collision check.
    /// </summary>
    private Vector3                 buildCollisionSize;
    /// <summary>
    /// Result of the latest build collision check; while it is true a click does not construct and
    /// build mode stays on.
    /// </summary>
    private bool                    blockBuild;

    /// <summary>
    /// Drag selection rectangle in GUI coordinates (origin at the top left), used both for the unit
    /// test and for the drawn frame.
    /// </summary>
    private Rect                    selectionRect;
    /// <summary>
    /// True while a drag has passed the 10 pixel margin; it blocks the F1 to F9 selection keys and
    /// makes OnGUI draw the frame.
    /// </summary>
    private bool                    isSelecting;


    /// <summary>
    /// Name reported by the last blocked build collision check, inserted into the blocked-build
    /// hover text.
    /// </summary>
    private string                  blockingObjectName              = string.Empty;
    /// <summary>
    /// Scene RoofPoppingManager found in Awake; RayCast and HandleRoofPopping call it without a
    /// null check, so the scene must contain one.
    /// </summary>
    private RoofPoppingManager      roofPoppingManager;

    /// <summary>
    /// Extra transforms above which roofs are popped on each roof-popping pass; inactive ones are
    /// skipped.
    /// </summary>
    public List<Transform>          extraRoofPopSources;

    /// <summary>
    /// Screen position where the Move button went down, or INVALID_POSITON after a drag selection
    /// ends; a drag can only start from a valid point.
    /// </summary>
    private Vector3                 rectSelectionStartPoint         = Utilities.INVALID_POSITON;    
    /// <summary>
    /// Entities currently carrying a highlight set through HighlighEntity; the list prevents
    /// duplicate highlights and lets ClearHighlights undo all of them.
    /// </summary>
    private List<Entity>            highlightedEntitites            = new List<Entity>();
    
    //Skill quick use hold timers
    private float                                healButtonPressedAt;
    /// <summary>
    /// Time.time of the latest press of each quick-use key; a release within 0.5 seconds of it uses
    /// the skill, while a longer hold opens the item picker.
    /// </summary>
    private float                                medicineButtonPressedAt;
    private float                                repairButtonPressedAt;
    private float                                trapsButtonPressedAt;
    private float                                lockpickButtonPressedAt;
    private float                                throwButtonPressedAt;
    /// <summary>
    /// Shared by all quick-use keys: set once the picker has opened during the current hold so it
    /// opens only once, and reset whenever any quick-use key is pressed.
    /// </summary>
    private bool                                 skillButtonHoldTriggered;

    //Grenade throw indicators
    public LineRenderer             grenadeArcLine;
    /// <summary>
    /// Short bounce segment drawn from where the arc stops, present only when the arc collision
    /// check returned a non-zero reflection vector.
    /// </summary>
    public LineRenderer             grenadeBounceLine;
    /// <summary>
    /// Result of the thrown weapon's range check for the aimed point; UpdateCursor chooses between
    /// the usable and unusable grenade cursors from it.
    /// </summary>
    private bool                    grenadeRangeValid; 
    /// <summary>
    /// Position along the throw line where the arc collision check stopped, as given by
    /// Utilities.InverseLerp, or 1 when nothing blocked it; UpdateCursor shows the collision cursor
    /// below 0.95.
    /// </summary>
    private float                   grenadeArcendT                  = 1f;
    /// <summary>
    /// Highlight colour for entities that are not owned, not in a free-for-all case, not enemy or
    /// friendly and have team -1; the last case in HighlighEntity.
    /// </summary>
    private Color                   entityHighlightColor            = Utilities.HexToColor("00FF4BFF");


    /// <summary>
    /// Primary key for each Controls value, indexed by the enum's integer value and filled by
    /// ApplyControlSettings.
    /// </summary>
    private KeyCode[]               primaryBindings;
    /// <summary>
    /// Second key for each control; either binding triggers the GetButton methods.
    /// </summary>
    private KeyCode[]               secondaryBindings;

    /// <summary>
    /// Keys held at the previous UpdateAnyKeyUp call; the whole set is replaced on every call.
    /// </summary>
    protected HashSet<KeyCode>      m_activeInputs                  = new HashSet<KeyCode>();

    /// <summary>
    /// Static switch that stops world clicks and keyboard commands and, through Update, disables
    /// the in-game GraphicRaycaster.
    /// </summary>
    public static bool              ignoreInput                     = false;

    /// <summary>
    /// Sets anyKeyUp when a key held at the previous call is no longer held. It builds the set of
    /// keys held now, compares m_activeInputs against it and then stores it. Example: if A was held
    /// last frame and only B is held now, A is missing from the new set, so anyKeyUp becomes true.
    /// If nothing is held, the new set stays empty and every key from last frame counts as
    /// released.
    /// </summary>
    public void UpdateAnyKeyUp()
    {
        anyKeyUp = false;
        HashSet<KeyCode> currentActiveInputs = new HashSet<KeyCode>();

        // Input.anyKey is false when nothing is held, so the scan over every KeyCode value is
        // skipped on idle frames.
        if (Input.anyKeyDown || Input.anyKey)
        {
            foreach (KeyCode keyCode in Enum.GetValues(typeof(KeyCode)))
            {
                if (!Input.GetKey(keyCode)) continue;

                m_activeInputs.Remove(keyCode);
                m_activeInputs.Add(keyCode);
                currentActiveInputs.Add(keyCode);
            }
        }

        foreach (KeyCode keyCode in m_activeInputs)
        {
            if (!currentActiveInputs.Contains(keyCode))
                anyKeyUp = true;
        }

        // The set is replaced rather than edited so the next call compares against exactly this
        // frame's keys.
        m_activeInputs = currentActiveInputs;
    }

    /// <summary>
    /// Builds the raycast layer mask, finds the roof popping manager, creates the selection list
    /// and measures font heights; Awake runs before any OnGUI, so the font table is ready when
    /// overlays are drawn.
    /// </summary>
    private void Awake() {  
        // Each named layer becomes one bit of the mask; the first RayCast pass only sees colliders
        // on these layers.
        inputLayerMask          = 1 << LayerMask.NameToLayer("EnvironmentOpaque") |
                                  1 << LayerMask.NameToLayer("EnvironmentTransparent") |
                                  1 << LayerMask.NameToLayer("MiniMap") |
                                  1 << LayerMask.NameToLayer("Player") |
                                  1 << LayerMask.NameToLayer("Vehicle") |
                                  1 << LayerMask.NameToLayer("Entity") |
                                  1 << LayerMask.NameToLayer("EntityTransparent") |   
                                  1 << LayerMask.NameToLayer("Item") |
                                  1 << LayerMask.NameToLayer("DeadPlayer");

        roofPoppingManager      = FindObjectOfType<RoofPoppingManager>();               
        selectedUnits           = new List<UnitController>();

        // Fills the static fontSizes table that GetScaledTextStyle reads.
        CalculateFontSizes();
    }

    /// <summary>
    /// Loads the key bindings; the GetButton methods index primaryBindings and secondaryBindings,
    /// which stay null until this runs.
    /// </summary>
    private void Start()
    {        
        ApplyControlSettings();
    }

    /// <summary>
    /// Finds what lies under the cursor in two passes. The first, over inputLayerMask, walks the
    /// sorted hits and keeps the first one that survives the filters, setting objectUnderMouse,
    /// entityUnderMouse, unitUnderMouse and hitPoint. If it found no entity, a second pass over
    /// only the MiniMap, Player and Vehicle layers looks for an entity again, adding a detection
    /// test for units; it never sets hitPoint, so the ground point from the first pass remains.
    /// </summary>
    private void RayCast() {
        // While the cursor is locked, as during build-preview rotation, the previous frame's
        // results are kept untouched.
        if (Cursor.lockState == CursorLockMode.Locked) return;

        // Reset first so that a frame without an accepted hit reports no entity and an invalid
        // point.
        entityUnderMouse    = null;
        unitUnderMouse      = null;
        hitPoint            = Utilities.INVALID_POSITON;

        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        // Hits are written into a shared buffer; only the first numHits entries are valid for this
        // query.
        int numHits = Physics.RaycastNonAlloc(ray, Utilities.rayCastHitBuffer, 9999f, inputLayerMask);
        // The sorter orders hits relative to the camera position set here, and the loop accepts
        // the first hit in that order that passes every filter.
        Utilities.hitSorter.rayCasrSource = Camera.main.transform.position;
        Array.Sort(Utilities.rayCastHitBuffer, 0, numHits, Utilities.hitSorter);

        for (int i = 0; i < numHits; i++) {
            RaycastHit hit = Utilities.rayCastHitBuffer[i];

            // Popping checks are asked about the root object returned by OcclusionData.GetRoot,
            // not the collider that was hit.
            GameObject objRoot = OcclusionData.GetRoot(hit.collider.gameObject);

            // Terrain hits are skipped where the surface is transparent or the terrain is popped
            // at that point, so the ray can reach what lies beneath.
            if(hit.collider.gameObject.layer == LayerMask.NameToLayer("MiniMap")) {
                if(TerrainSurface.GetInstance() != null && TerrainSurface.GetInstance().IsTransparentAt(hit.point)) {
                    continue;
                }

                if(roofPoppingManager.IsTerrainPoppedAtPosition(hit.point)) {
                    continue;
                }
            } else {
                // Other hits are skipped on popped objects and on the flat top or bottom faces of
                // tile walls, so the cursor passes through popped roofs and wall caps.
                if(roofPoppingManager.IsObjectPopped(objRoot)) {
                    continue;
                }

                if(IsWallTopHit(objRoot, hit)) {
                    continue;
                }
            }

            objectUnderMouse = hit.transform.gameObject;
            entityUnderMouse = hit.transform.GetComponentInParent<Entity>();
            unitUnderMouse = entityUnderMouse as UnitController;
            
            if(entityUnderMouse != null) {
                // In build mode or while aiming a throw every entity is rejected, so the first
                // pass settles on a ground point for placement and throws; entity types such as
                // lights, spawns, zones and markers are rejected in every mode.
                if(isInBuildMode || (isInUseMode && usedSkill == Skill.ThrownWeapons) ||
                        ((entityUnderMouse.entityType == EntityType.Light ||
                        entityUnderMouse.entityType == EntityType.Spawn ||
                        entityUnderMouse.entityType == EntityType.Script_Event ||
                        entityUnderMouse.entityType == EntityType.Timer ||
                        entityUnderMouse.entityType == EntityType.Zone ||
                        entityUnderMouse.entityType == EntityType.Marker ||
                        entityUnderMouse.entityType == EntityType.Non_Interactive_Misc))) {

                    entityUnderMouse    = null;
                    unitUnderMouse      = null;
                    objectUnderMouse    = null;
                    continue;
                }
            }

            // A hit that is not an entity counts as ground only when its normal is within 45
            // degrees of straight up; steeper faces are skipped and the ray continues.
            if(entityUnderMouse == null && Vector3.Angle(hit.normal, Vector3.up) > 45f) {
                continue;
            }

            // Visible entities that are currently hidden are treated as absent so they cannot be
            // hovered or targeted.
            if(entityUnderMouse is VisibleEntity && !((VisibleEntity)entityUnderMouse).IsVisible()) {
                entityUnderMouse    = null;
                unitUnderMouse      = null;
                objectUnderMouse    = null;
                continue;
            }

            // The first hit that passes every filter wins; for an entity hit, hitPoint is the
            // point on that entity.
            hitPoint = hit.point;
            break;
        }

        // Because this pass leaves out the environment, entity and item layers, an object there
        // that stopped the first pass does not hide a unit or vehicle behind it.
        if (entityUnderMouse == null)
        {

            int layerMask = 1 << LayerMask.NameToLayer("MiniMap") |
                1 << LayerMask.NameToLayer("Player") |
                1 << LayerMask.NameToLayer("Vehicle");

            // Reuses the shared buffer, overwriting the first pass's hits; the sorter still uses
            // the camera position set above.
            numHits = Physics.RaycastNonAlloc(ray, Utilities.rayCastHitBuffer, 9999f, layerMask);
            Array.Sort(Utilities.rayCastHitBuffer, 0, numHits, Utilities.hitSorter);

            for (int i = 0; i < numHits; i++)
            {
                RaycastHit hit = Utilities.rayCastHitBuffer[i];
                GameObject objRoot = OcclusionData.GetRoot(hit.collider.gameObject);

                if (hit.collider.gameObject.layer == LayerMask.NameToLayer("MiniMap"))
                {
                    if (TerrainSurface.GetInstance() != null && TerrainSurface.GetInstance().IsTransparentAt(hit.point))
                    {
                        continue;
                    }

                    if (roofPoppingManager.IsTerrainPoppedAtPosition(hit.point))
                    {
                        continue;
                    }
                }
                else
                {
                    // Only popped objects are skipped here; the wall-top and 45 degree slope tests
                    // of the first pass are not applied in this pass.
                    if (roofPoppingManager.IsObjectPopped(objRoot))
                    {
                        continue;
                    }                    
                }


                entityUnderMouse = hit.transform.GetComponentInParent<Entity>();
                unitUnderMouse = entityUnderMouse as UnitController;

                if (entityUnderMouse != null)
                {
                    // The same entity type exclusion as the first pass, without its build-mode and
                    // throw-mode condition.
                    if (entityUnderMouse.entityType == EntityType.Light ||
                        entityUnderMouse.entityType == EntityType.Spawn ||
                        entityUnderMouse.entityType == EntityType.Script_Event ||
                        entityUnderMouse.entityType == EntityType.Timer ||
                        entityUnderMouse.entityType == EntityType.Zone ||
                        entityUnderMouse.entityType == EntityType.Marker ||
                        entityUnderMouse.entityType == EntityType.Non_Interactive_Misc)
                    {

                        entityUnderMouse = null;
                        unitUnderMouse = null;
                        objectUnderMouse = null;
                        continue;
                    }
                }

                if (entityUnderMouse is VisibleEntity && !((VisibleEntity)entityUnderMouse).IsVisible())
                {
                    entityUnderMouse = null;
                    unitUnderMouse = null;
                    objectUnderMouse = null;
                    continue;
                }

                if (unitUnderMouse != null)
                {
                    // Units the local player's team cannot detect, and enemy units that are
                    // sneaking, are dropped so hovering cannot reveal them.
                    if (!LOSManager.GetInstance().CanTeamDetectUnit(
                        GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).team,
                        unitUnderMouse.photonView.viewID)
                        || (unitUnderMouse.IsSneaking() && GameManager.GetInstance().IsEnemy(PhotonNetwork.player, unitUnderMouse)))
                    {

                        entityUnderMouse = null;
                        unitUnderMouse = null;
                        objectUnderMouse = null;
                        continue;
                    }
                }

                // Terrain and other non-entity hits leave entityUnderMouse null, and the loop
                // moves on to the next hit.
                if (entityUnderMouse != null) break;
            }

        }  



   
    }

    /// <summary>
    /// True when the hit lands on a roughly horizontal face of a tile object, meaning the local
    /// normal is within about 25 degrees of the tile's up or down axis. Non-tile objects and tiles
    /// of type Tile_Other and above always return false.
    /// </summary>
    public static bool IsWallTopHit(GameObject obj, RaycastHit hit) {
        TileMetadata tLink = Utilities.GetCachedComponent<TileMetadata>(obj);
        // Relies on TileType ordering: only values declared before Tile_Other count as tiles.
        if(tLink != null && tLink.tileType < TileType.Tile_Other) {
            // The world normal is converted into the tile's local space so a rotated tile is
            // measured against its own up axis; normalizing removes the effect of scale in the
            // transform.
            Vector3 localDirection = hit.transform.InverseTransformDirection(hit.normal).normalized;
            // The absolute value lets both top and bottom faces count. Example: a local normal of
            // (0.3, 0.95, 0) passes, while (0.5, 0.866, 0), which is 30 degrees off the axis, does
            // not.
            if(Mathf.Abs(localDirection.y) > 0.9f) {
                return true;
            }
            return false;
        }
        return false;
    }
    
    /// <summary>
    /// UpdateCursor runs before HandleMouseInput, so the cursor reflects the previous frame's
    /// RayCast, while the hover highlight at the end of this method uses the fresh results.
    /// </summary>
    private void Update() {
        if (GUIManager.GetInstance().GetCurrentScreen() != GUIManager.GUIScreen.ingame ||
                (GameManager.GetInstance().currentState != GameState.Running && GameManager.GetInstance().currentState != GameState.RoundOver)) {
            return;
        }

        UpdateAnyKeyUp();
        UpdateCursor();

        GraphicRaycaster gr = GUIManager.GetInstance().gameGUI.GetComponent<GraphicRaycaster>();

        // Keeps the in-game GraphicRaycaster enabled exactly when input is not ignored, but leaves
        // it alone while a dialogue is shown; the equality test only writes when the two disagree.
        if(!GameUI.showDialogue && gr.enabled == ignoreInput) {
            gr.enabled = !ignoreInput;
        }

        // Drops destroyed units; the index steps back after RemoveAt so the element that slid into
        // the slot is also checked. Code below indexes selectedUnits[0] and calls members on every
        // entry.
        for(int i = 0; i < selectedUnits.Count; i++) {
            if(selectedUnits[i] == null) {
                selectedUnits.RemoveAt(i--);
            }
        }

        HandleMouseInput();

        // Build and use modes act through selectedUnits[0], so they are cancelled once the
        // selection is empty or its first unit is dead.
        if(isInBuildMode) {
            if(selectedUnits.Count == 0 || !selectedUnits[0].IsAlive()) {
                StopBuildMode();
            }
        }

        if(isInUseMode) {
            if(selectedUnits.Count == 0 || !selectedUnits[0].IsAlive()) {
                StopUseMode();
            }
        }

        HandleSpactatorModeSwitching();
        HandleDeadUnitSelection();
        HandleKeyboardEvents();
        HandleRoofPopping();

        // Removes the hover highlight once the cursor leaves that entity or moves onto another
        // one; RemoveHighlight itself does nothing while Highlight_Entities is held.
        if(highlightedEntity != null) {
            if(entityUnderMouse == null || highlightedEntity != entityUnderMouse) {
                RemoveHighlight(highlightedEntity);
                highlightedEntity = null;
            }
        }

        // Highlights the newly hovered entity, except in build mode where the preview carries its
        // own colour.
        if(highlightedEntity == null && entityUnderMouse != null && !isInBuildMode) {
            highlightedEntity = entityUnderMouse;
            HighlighEntity(highlightedEntity);
        }
    }

    /// <summary>
    /// Handles world mouse input while the pointer is not over GUI and no GUI drag is running: drag
    /// selection, RayCast, the grenade arc preview, Move-click orders, ForceFire, and build preview
    /// placement and rotation. Over GUI only the cursor is shown and unlocked.
    /// </summary>
    private void HandleMouseInput() {
        if (!GUIManager.GetInstance().IsMouseOverGUI() && !GUIManager.GetInstance().IsDragging()) {
            // HandleRectSelection returns true on the frame a drag selection ends; RayCast and
            // every order below are then skipped for that release.
            if(HandleRectSelection()) {
                return;
            }

            RayCast();

            // The throw arc is drawn only while aiming a thrown weapon at a valid point; in every
            // other state both lines are emptied.
            if (isInUseMode && usedSkill == Skill.ThrownWeapons && !hitPoint.IsInvalid())
            {
                // The arc runs from the first unit's first visibility source to 0.1 above the
                // ground point, the same raised point sent by the throw order below.
                Vector3 arcStart = selectedUnits[0].visibility_source[0].position;
                Vector3 arcEnd = hitPoint + Vector3.up * 0.1f;
                Vector3 direction = arcEnd - arcStart;
                // About three nodes per unit of distance, with at least five. Example: a 4 unit
                // throw gives 12 nodes; a 1 unit throw gives 5.
                int nodeCount = Mathf.Max(5, Mathf.RoundToInt(direction.magnitude*3f));
                Vector3 reflection;
                // The check returns arcEnd itself when nothing blocks the path, otherwise the
                // blocking point, and writes the vector later passed to Vector3.Reflect into
                // reflection.
                Vector3 returnedEnd = Utilities.CheckGrenadeArcCollision(arcStart, arcEnd, selectedUnits[0], out reflection);

                grenadeArcendT = 1f;
                if (!returnedEnd.Equals(arcEnd))
                {
                    // The blocking point is converted into a position along the start-to-end line
                    // with Utilities.InverseLerp; UpdateCursor and the truncation below read it.
                    grenadeArcendT = Utilities.InverseLerp(arcStart, arcEnd, returnedEnd);
                }

                float dist = direction.magnitude;
                
                // Assignment inside the condition: the range check result is stored for
                // UpdateCursor and also decides whether the arc is drawn at all.
                if (grenadeRangeValid = usedItem.weaponController.ValidateRange(selectedUnits[0], arcEnd))
                {
                    grenadeArcLine.positionCount = nodeCount;
                    for (int i = 0; i < nodeCount; i++)
                    {
                        // t runs from 0 to 1 across the nodes and is capped at grenadeArcendT, so
                        // the first node where the cap applies becomes the last visible node.
                        float t = i / (nodeCount - 1f);
                        if (t > grenadeArcendT)
                        {
                            t = grenadeArcendT;
                        }

                        // The peak height is half the throw distance, capped at 3: a 4 unit throw
                        // peaks 2 units up, a 10 unit throw 3 units up. The sine keeps both ends
                        // at height 0 and the peak at t = 0.5.
                        float arcHeight = Mathf.Clamp(direction.magnitude / 2f, 0f, 3f);
                        grenadeArcLine.SetPosition(i, Vector3.Lerp(arcStart, arcEnd, t) + Vector3.up * Mathf.Sin(t * Mathf.PI) * arcHeight);

                        // At the capped node the arc is cut to i + 1 points; with a non-zero
                        // reflection a two-point bounce line leaves that point along the last
                        // segment's direction mirrored by Vector3.Reflect.
                        if (t == grenadeArcendT && i < nodeCount)
                        {
                            if (reflection != Vector3.zero)
                            {
                                grenadeBounceLine.positionCount = 2;
                                grenadeBounceLine.SetPosition(0, grenadeArcLine.GetPosition(i));
                                grenadeBounceLine.SetPosition(1, grenadeArcLine.GetPosition(i) + Vector3.Reflect((grenadeArcLine.GetPosition(i) - grenadeArcLine.GetPosition(i - 1)).normalized, reflection));
                                grenadeArcLine.positionCount = i + 1;
                            }
                            else
                            {
                                grenadeArcLine.positionCount = i + 1;
                                grenadeBounceLine.positionCount = 0;
                            }

                            break;
                        }
                    }
                }
                else
                {
                    grenadeArcLine.positionCount = 0;
                    grenadeBounceLine.positionCount = 0;
                }
            }
            else
            {
                grenadeArcLine.positionCount          = 0;
                grenadeBounceLine.positionCount       = 0;
            }

            // Orders need a valid hitPoint even when the cursor is over an entity, and ignoreInput
            // suppresses all of them.
            if(!ignoreInput && !hitPoint.IsInvalid()) {
                // Orders fire on release of Move, so a press that turns into a drag is taken over
                // by HandleRectSelection instead.
                if (GetButtonUp(Controls.Move)) {
                    // Ground click, in priority order: plant a trap at a reachable point, throw at
                    // the raised point, construct the unblocked build preview, or move the
                    // selection when not in use mode.
                    if (entityUnderMouse == null) {                      
                        if (isInUseMode && usedSkill == Skill.Traps && usedItem != null && selectedUnits.Count > 0 && Utilities.IsPositionReachable(selectedUnits[0], hitPoint)) {
                            selectedUnits[0].UseSkill((int)usedSkill, usedItem == null ? 0 : usedItem.photonView.viewID, 0, hitPoint);
                            StopUseMode();
                        } else if (isInUseMode && usedSkill == Skill.ThrownWeapons && usedItem != null && selectedUnits.Count > 0) {
                            selectedUnits[0].UseSkill((int)usedSkill, usedItem == null ? 0 : usedItem.photonView.viewID, 0, hitPoint + Vector3.up*0.1f);
                            StopUseMode();
                        } else if (isInBuildMode && usedItem != null && usedItem.itemData.itemType == ItemType.Buildable && selectedUnits.Count > 0) {                     
                            if(!blockBuild) {
                                // Sends the preview's current position and rotation plus the stand
                                // position from Utilities.GetReachPosition; build mode ends only
                                // when the placement was not blocked, so a blocked click keeps the
                                // preview.
                                selectedUnits[0].ConstructItem(usedItem.photonView.viewID, entityPreview.transform.position, entityPreview.transform.rotation, Utilities.GetReachPosition(entityPreview, selectedUnits[0]));
                                StopBuildMode();
                            }
                        } else if (!isInUseMode && !hitPoint.IsInvalid() && selectedUnits.Count > 0) {
                            // Units in a vehicle skip the reachability test, which is checked for
                            // the first selected unit only.
                            if(selectedUnits[0].currentVehicle != null) {
                                MoveSelectedUnits(hitPoint, selectedUnits, GetButtonHold(Controls.WalkModifier));
                            } else if(Utilities.IsPositionReachable(selectedUnits[0], hitPoint)) {                            
                                MoveSelectedUnits(hitPoint, selectedUnits, GetButtonHold(Controls.WalkModifier));
                            }
                        }
                    } else {                                                
                        // Entity click in use mode: a skill whose value is not 0 is used on the
                        // entity, otherwise the item is used on it; use mode ends either way, even
                        // when nothing was sent.
                        if (isInUseMode) {
                            if ((int)usedSkill != 0 && selectedUnits.Count > 0) {
                                selectedUnits[0].UseSkill((int)usedSkill, usedItem == null ? 0 : usedItem.photonView.viewID, entityUnderMouse.photonView.viewID, Vector3.zero);
                            } else if (usedItem != null && selectedUnits.Count > 0) {
                                selectedUnits[0].UseInventoryItem(usedItem.photonView.viewID, entityUnderMouse.photonView.viewID, Vector3.zero);
                            }
                            StopUseMode();
                        } else if (isInBuildMode && usedItem != null && usedItem.itemData.itemType == ItemType.Buildable && selectedUnits.Count > 0) {
                            if(!blockBuild) {                                
                                selectedUnits[0].ConstructItem(usedItem.photonView.viewID, entityPreview.transform.position, entityPreview.transform.rotation, Utilities.GetReachPosition(entityPreview, selectedUnits[0]));
                                StopBuildMode();
                            }
                        } else if(unitUnderMouse != null && unitUnderMouse.IsOwnedBy(PhotonNetwork.player) && unitUnderMouse.IsAlive()) {
                            // Clicking an own, living unit selects it (Shift adds or toggles, see
                            // SelectUnit) instead of ordering the current selection.
                            SelectUnit(unitUnderMouse);
                        } else if (selectedUnits.Count > 0){
                            // Ladders and vehicles are entered by every selected unit; other
                            // entities are handled by the first selected unit alone.
                            if(entityUnderMouse is Ladder || entityUnderMouse is VehicleEntity) {

                                // This return leaves HandleMouseInput entirely, so ForceFire and
                                // the build preview are not handled this frame.
                                if(Tutorial.blockMove) {
                                    Tutorial.CantDoThat();
                                    return;
                                }


                                foreach(UnitController unitController in selectedUnits){
                                    unitController.InteractWithEntity(entityUnderMouse.photonView.viewID, GetButtonHold(Controls.WalkModifier));
                                }
                            } else {
                                selectedUnits[0].InteractWithEntity(entityUnderMouse.photonView.viewID, GetButtonHold(Controls.WalkModifier));
                            }
                        }
                    }
                }
                // ForceFire release orders every selected unit to shoot, at the hovered entity by
                // view ID or at the ground point. Build mode skips this block because ForceFire
                // rotates the preview there.
                if (GetButtonUp(Controls.ForceFire) && !isInBuildMode) {
                    
                    if (entityUnderMouse != null) {
                        if(!Tutorial.blockForceFire) {
                            foreach (UnitController unitController in selectedUnits) {
                                unitController.ShootEntity(entityUnderMouse.photonView.viewID);
                            }
                        }
                    } else {
                        if(!Tutorial.blockForceFire) {
                            foreach(UnitController unitController in selectedUnits) {
                                Vector3 shootTarget = hitPoint;
                                // Radial-spread weapons aim 0.1 above the ground point, the same
                                // offset used for throws.
                                if(unitController.activeWeaponController != null && unitController.activeWeaponController.GetCurrentMode().spread == SpreadType.radial) {
                                    shootTarget += Vector3.up * 0.1f;
                                }

                                unitController.ForceFire(shootTarget);
                            }
                        }
                    }
                }

                // ForceFire press hides and locks the cursor and saves its position; holding turns
                // the preview; release restores the cursor. Without ForceFire the preview follows
                // hitPoint.
                if(isInBuildMode && entityPreview != null) {
                    if (GetButtonDown(Controls.ForceFire)) {
                        startMousePos = GUIManager.GetCursorPos();
                        Cursor.visible = false;
                        Cursor.lockState = CursorLockMode.Locked;
                    }

                    if(GetButtonUp(Controls.ForceFire)) {
                        Cursor.visible = true;
                        Cursor.lockState = Application.isEditor ? CursorLockMode.None : CursorLockMode.Confined;
                        GUIManager.SetCursorPos(startMousePos);
                        // RayCast returned early while the cursor was still locked, so hitPoint is
                        // set to the preview's own position instead of a stale point.
                        hitPoint = entityPreview.transform.position;
                    } else if (GetButtonHold(Controls.ForceFire)) {
                        // Turns the preview about world up by the negated horizontal mouse axis;
                        // RayCast leaves hitPoint alone while the cursor is locked.
                        entityPreview.transform.Rotate(Vector3.up, -Input.GetAxis("Mouse X"));
                    } else if(!hitPoint.IsInvalid()) {
                        entityPreview.transform.position = hitPoint;
                    }

                    // Checked every build-mode frame at the preview's current pose; the stored
                    // size is halved before it is passed in.
                    blockBuild = Utilities.CheckBuildCollision(entityPreview.transform.position + buildCollisionOffset, buildCollisionSize / 2f, entityPreview.transform.rotation, out blockingObjectName);

                    ((VisibleEntity)entityPreview).SetHightlight(Utilities.HexToColor(blockBuild ? "D80606FF" : "3FA3F7FF"));
                }
            }

        } else if(GUIManager.GetInstance().IsMouseOverGUI()) {
            // Over GUI the cursor is shown and unlocked (confined outside the editor), which also
            // undoes a lock from build rotation.
            Cursor.visible      = true;
            Cursor.lockState    = Application.isEditor ? CursorLockMode.None : CursorLockMode.Confined;
        }
    }

    /// <summary>
    /// Deselects dead units and, when the selection holds no living unit, selects one. Removals
    /// wait on the DeselectDeadUnit timer key and the fallback on SelectNextAliveUnit, both with a
    /// 3 second unscaled interval.
    /// </summary>
    private void HandleDeadUnitSelection() {
        bool hasDeadUnits   = false;
        bool hasAliveUnits  = false;

        for (int i = 0; i < selectedUnits.Count; i++) {
            if (!selectedUnits[i].IsAlive()) {
                hasDeadUnits    = true;

                // After a removal the same timer key is called again with the extra true argument.
                if(Utilities.EveryUnscaledXSeconds("DeselectDeadUnit", 3f)) {
                    Utilities.EveryUnscaledXSeconds("DeselectDeadUnit", 3f, true);
                    selectedUnits[i].SetSelection(false);
                    selectedUnits.RemoveAt(i);
                    // Stepping the index back keeps the element that shifted into this slot from
                    // being skipped.
                    i--;
                }
            } else {
                hasAliveUnits   = true;
            }
        }

        // Also taken for an empty selection, since hasAliveUnits starts false; the player's first
        // living unit is selected and the camera moves to it.
        if (!hasAliveUnits && Utilities.EveryUnscaledXSeconds("SelectNextAliveUnit", 3f)) {
            foreach(UnitController unitController in GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).units) {
                if(unitController.IsAlive()) {
                    SelectUnit(unitController);                    
                    IsoCameraMovement.GetInstance().SetPosition(unitController.transform.position, false, 0.5f);
                    break;
                }
            }
        }

        // With no dead unit selected, the DeselectDeadUnit key is called with the extra true
        // argument, the same call made after each removal.
        if(!hasDeadUnits)
            Utilities.EveryUnscaledXSeconds("DeselectDeadUnit", 3f, true);
    }

    /// <summary>
    /// Processes the bound keyboard commands for the selection while chat input is closed and input
    /// is not ignored. Most commands act on release; Stop, push-kick, scoreboard, highlight, aim
    /// and pause act on press. A tutorial block returns from the whole method, so later keys are
    /// not read that frame.
    /// </summary>
    private void HandleKeyboardEvents() {   
        if(!GUIManager.GetInstance().gameGUI.showChatInput && !ignoreInput) {

            if (GetButtonHold(Controls.Reset_Camera)) {
                // Resetting the camera also clears the manual roof pop offset; the camera goes to
                // yaw 135 at default zoom, over the first selected unit or at its current spot.
                roofPopOffset = 0;

                if(selectedUnits.Count > 0) {
                    IsoCameraMovement.GetInstance().PositionCamera(
                        selectedUnits[0].transform.position, 
                        Quaternion.Euler(0f, 135f, 0f),
                        IsoCameraMovement.GetInstance().defaultZoom, true, 0.5f);
                } else {
                    IsoCameraMovement.GetInstance().PositionCamera(
                        IsoCameraMovement.GetInstance().transform.position,
                        Quaternion.Euler(0f, 135f, 0f),
                        IsoCameraMovement.GetInstance().defaultZoom, true, 0.5f);
                }
            }

            if (GetButtonUp(Controls.Switch_Stance)) {
                if(Tutorial.blockCrouch) {
                    Tutorial.CantDoThat();
                    return;
                }

                // Only races that can crouch vote. Example: one crouched and one standing capable
                // unit give false, so all crouch; if every capable unit is crouched, or none can
                // crouch, all stand.
                bool allCrouched = true;
                foreach (UnitController unitController in selectedUnits) {
                    if(AssetDB.GetInstance().balanceData.GetRaceData(unitController.charInfo.race).canCrouch) {
                        allCrouched   = allCrouched && unitController.currentStance == Stance.Crouch;
                    }
                }


                Stance newStance = allCrouched ? Stance.Stand : Stance.Crouch;
                foreach (UnitController unitController in selectedUnits) {
                    unitController.SetStance((int)newStance);
                }
            }
            if (GetButtonUp(Controls.Reload)) {
                foreach (UnitController unitController in selectedUnits) {
                    unitController.ReloadWeapon(0);
                }
            }

            // Stop press halts actions and leaves build and use mode; the matching release resumes
            // actions.
            if (GetButtonDown(Controls.Stop)) {
                foreach (UnitController unitController in selectedUnits) {
                    unitController.StopActions();
                }

                StopBuildMode();
                StopUseMode();
            }
            if (GetButtonUp(Controls.Stop)) {
                foreach (UnitController unitController in selectedUnits) {
                    unitController.ResumeActions();
                }
            }
            if (GetButtonUp(Controls.Switch_Hands)) {
                foreach (UnitController unitController in selectedUnits) {
                    unitController.SwitchHands();
                }
            }

            if(GetButtonDown(Controls.PushKick) && selectedUnits.Count > 0) {
                selectedUnits[0].StartPushKick();
            }
            if (GetButtonUp(Controls.PushKick) && selectedUnits.Count > 0) {
                selectedUnits[0].StopPushKick();
            }

            // The scoreboard opens on press unless an Alt key is held, and closes on release.
            if (GetButtonDown(Controls.Show_scoreboard) && !Input.GetKey(KeyCode.LeftAlt) && !Input.GetKey(KeyCode.RightAlt)) {
                GUIManager.GetInstance().gameGUI.SetScoreBoxVisible(true);

               

                if (GameManager.GetInstance() != null)
                {

                    // In campaign and solo missions the same press also toggles the PDA.
                    if (GameManager.GetInstance().serverConfig.gameStyle == GameStyleID.CampaignMission ||
                        GameManager.GetInstance().serverConfig.gameStyle == GameStyleID.SoloMission)
                    {
                        GUIManager.GetInstance().gameGUI.TogglePDA();
                    }
                }
            }
            if (GetButtonUp(Controls.Show_scoreboard)) {
                GUIManager.GetInstance().gameGUI.SetScoreBoxVisible(false);
            }
            if (GetButtonUp(Controls.Open_Inventory) && selectedUnits.Count > 0) {
                GUIManager.GetInstance().gameGUI.ToggleInventory(selectedUnits[0]);
            }
            // Loot all only acts while the inventory is shown with a container open.
            if (GetButtonUp(Controls.Loot_All) && selectedUnits.Count > 0) {
                if(GUIManager.GetInstance().gameGUI.showInventory && GUIManager.GetInstance().gameGUI.container != null) {
                    GUIManager.GetInstance().gameGUI.LootAll();
                }
            }
            if(GetButtonUp(Controls.Toggle_Hold_Fire)) {
                // If every selected unit is Passive all become Defensive, otherwise all become
                // Passive; an empty selection leaves allPassive true but has no unit to change.
                bool allPassive = true;
                foreach (UnitController unitController in selectedUnits) {
                    allPassive   = allPassive && unitController.currentBehavior == Behavior.Passive;
                }

                Behavior newBehavior = allPassive ? Behavior.Defensive : Behavior.Passive;
                foreach (UnitController unitController in selectedUnits) {
                    if(unitController.currentBehavior != newBehavior) {
                        unitController.SetBehavior((int)newBehavior);
                    }
                }
            }
            
            if (GetButtonUp(Controls.Open_CharacterSheet) && selectedUnits.Count > 0) {
                GUIManager.GetInstance().gameGUI.ToggleCharEditor(selectedUnits[0]);
            }
            if (GetButtonUp(Controls.Switch_FireMode)) {
                foreach (UnitController unitController in selectedUnits) {
                    unitController.SwitchFireMode((int)unitController.activeHand);
                }            
            }

            if(GetButtonUp(Controls.Toggle_Sneak)) {
                // All sneaking means stop sneaking, otherwise start; the Stealth skill is sent
                // only to units whose state differs from the chosen one.
                bool allSneaking = true;
                foreach (UnitController unitController in selectedUnits) {
                    allSneaking   = allSneaking && unitController.IsSneaking();
                }

                bool shouldSneak = allSneaking ? false : true;
                foreach (UnitController unitController in selectedUnits) {
                    if(unitController.IsSneaking() != shouldSneak) {
                        unitController.UseSkill((int)Skill.Stealth, 0, 0, Vector3.zero);
                    }
                }
            }

            // Quick-use keys share a 0.5 second threshold. Example: pressed at 10.0 and released
            // at 10.3 uses the skill at once; held past 10.5 the hold branch opens the picker
            // once, and the later release does nothing because the elapsed time is over the
            // threshold and skillButtonHoldTriggered is set.
            float holdStart = 0.5f;

            if(selectedUnits.Count > 0) {
                if(GetButtonDown(Controls.Quick_Heal)) {
                    healButtonPressedAt = Time.time;
                    skillButtonHoldTriggered = false;
                }
                if (GetButtonUp(Controls.Quick_Heal) || (GetButtonHold(Controls.Quick_Heal) && Time.time - healButtonPressedAt > holdStart))
                {

                    // The heal key's skill comes from the first unit's race data and is used on
                    // that unit itself, with the last item remembered for that skill.
                    Skill skill = AssetDB.GetInstance().balanceData.GetRaceData(selectedUnits[0].charInfo.race).healSkill;
                    GUIManager.GetInstance().gameGUI.ResetSkillItemRefs();
                    if(Time.time - healButtonPressedAt < holdStart) {
                        Item item = null;
                        if (skill == Skill.Medicine)
                        {
                            item = selectedUnits[0].lastUsedMedicineItem;

                        }
                        else if (skill == Skill.Repair) {
                            item =selectedUnits[0].lastUsedRepairItem;
                            // For Repair with no remembered repair item, a remembered medicine
                            // item is used instead when it is a consumable.
                            if( item == null && selectedUnits[0].lastUsedMedicineItem != null && selectedUnits[0].lastUsedMedicineItem.itemData.itemType == ItemType.Consumable) {
                                item = selectedUnits[0].lastUsedMedicineItem;
                            }
                        }

                        selectedUnits[0].UseSkill((int)skill, item == null ? 0 : item.photonView.viewID, selectedUnits[0].photonView.viewID, Vector3.zero);
                    } else if(!skillButtonHoldTriggered){
                        skillButtonHoldTriggered = true;
                        GUIManager.GetInstance().gameGUI.OpenSkillItemPicker(skill, true);
                    }
                }


                if (GetButtonDown(Controls.Use_Skill_Medicine))
                {
                    skillButtonHoldTriggered = false;
                    medicineButtonPressedAt = Time.time;
                }
                if (GetButtonUp(Controls.Use_Skill_Medicine) || (GetButtonHold(Controls.Use_Skill_Medicine) && Time.time - medicineButtonPressedAt > holdStart))
                {
                    GUIManager.GetInstance().gameGUI.ResetSkillItemRefs();
                    if (Time.time - medicineButtonPressedAt < holdStart)
                    {
                        // The other quick keys enter use mode with the last item for that skill;
                        // StartSkillUseMode sends a RequiresItem event when that item is null.
                        StartSkillUseMode(Skill.Medicine, selectedUnits[0].lastUsedMedicineItem);
                    }
                    else if (!skillButtonHoldTriggered)
                    {
                        skillButtonHoldTriggered = true;
                        GUIManager.GetInstance().gameGUI.OpenSkillItemPicker(Skill.Medicine, false);
                    }
                }
                

                if(GetButtonDown(Controls.Use_Skill_Repair)) {
                    repairButtonPressedAt = Time.time;
                    skillButtonHoldTriggered = false;
                }
                if (GetButtonUp(Controls.Use_Skill_Repair) || (GetButtonHold(Controls.Use_Skill_Repair) && Time.time - repairButtonPressedAt > holdStart))
                {
                    GUIManager.GetInstance().gameGUI.ResetSkillItemRefs();
                    if(Time.time - repairButtonPressedAt < holdStart) {
                        StartSkillUseMode(Skill.Repair, selectedUnits[0].lastUsedRepairItem);
                    } else if (!skillButtonHoldTriggered) {
                        skillButtonHoldTriggered = true;
                        GUIManager.GetInstance().gameGUI.OpenSkillItemPicker(Skill.Repair, false);
                    }
                }

                if (GetButtonDown(Controls.Use_Skill_Traps)) {
                    trapsButtonPressedAt = Time.time;
                    skillButtonHoldTriggered = false;
                }
                if (GetButtonUp(Controls.Use_Skill_Traps) || (GetButtonHold(Controls.Use_Skill_Traps) && Time.time - trapsButtonPressedAt > holdStart))
                {
                    GUIManager.GetInstance().gameGUI.ResetSkillItemRefs();
                    if (Time.time - trapsButtonPressedAt < holdStart)
                    {
                        StartSkillUseMode(Skill.Traps, selectedUnits[0].lastUsedTrapItem);
                    } else if (!skillButtonHoldTriggered) {
                        skillButtonHoldTriggered = true;
                        GUIManager.GetInstance().gameGUI.OpenSkillItemPicker(Skill.Traps, false);
                    }
                }

                if (GetButtonDown(Controls.Use_Skill_Lockpick)) {
                    lockpickButtonPressedAt = Time.time;
                    skillButtonHoldTriggered = false;
                }
                if (GetButtonUp(Controls.Use_Skill_Lockpick) || (GetButtonHold(Controls.Use_Skill_Lockpick) && Time.time - lockpickButtonPressedAt > holdStart))
                {
                    GUIManager.GetInstance().gameGUI.ResetSkillItemRefs();
                    if (Time.time - lockpickButtonPressedAt < holdStart)
                    {
                        StartSkillUseMode(Skill.Lockpick, selectedUnits[0].lastUsedLockpickItem);
                    } else if (!skillButtonHoldTriggered) {
                        skillButtonHoldTriggered = true;
                        GUIManager.GetInstance().gameGUI.OpenSkillItemPicker(Skill.Lockpick, false);
                    }
                }

                if (GetButtonDown(Controls.Use_Skill_Thrown)) {
                    throwButtonPressedAt = Time.time;
                    skillButtonHoldTriggered = false;
                }
                if (GetButtonUp(Controls.Use_Skill_Thrown) || (GetButtonHold(Controls.Use_Skill_Thrown) && Time.time - throwButtonPressedAt > holdStart))
                {
                    GUIManager.GetInstance().gameGUI.ResetSkillItemRefs();
                    if (Time.time - throwButtonPressedAt < holdStart)
                    {
                        StartSkillUseMode(Skill.ThrownWeapons, selectedUnits[0].lastUsedThrownItem);
                    } else if (!skillButtonHoldTriggered) {
                        skillButtonHoldTriggered = true;
                        GUIManager.GetInstance().gameGUI.OpenSkillItemPicker(Skill.ThrownWeapons, false);
                    }
                }
            }

            if (GetButtonUp(Controls.Change_AmmoType) && selectedUnits.Count > 0) {
                GUIManager.GetInstance().gameGUI.ToggleAmmoPicker(selectedUnits[0].activeHand);
            }
            if(GetButtonUp(Controls.Toggle_Help_Overlay)) {
                GUIManager.GetInstance().gameGUI.showHelpImage = !GUIManager.GetInstance().gameGUI.showHelpImage;
            }
            // Highlights every entity of an interactive type, with items only when dropped;
            // release clears all highlights, hover ones included.
            if(GetButtonDown(Controls.Highlight_Entities)) {
                List<Entity> all = ScriptEngine.GetInstance().FindAllEntities();
                foreach(Entity e in all) {
                    if(e.entityType != EntityType.Light &&
                        e.entityType != EntityType.Spawn &&
                        e.entityType != EntityType.Script_Event &&
                        e.entityType != EntityType.Timer &&
                        e.entityType != EntityType.Zone &&
                        e.entityType != EntityType.Marker &&
                        e.entityType != EntityType.Non_Interactive_Misc) {

                        if(!(e is Item) || ((Item)e).IsDropped())
                            HighlighEntity(e);
                    }
                }
            }
            if(GetButtonUp(Controls.Highlight_Entities)) {
                ClearHighlights();
            }
            // The aim keys send limb flag masks to the GUI; Aim_Torso sends Limb.none.
            if(GetButtonDown(Controls.Aim_Torso)) {
                GUIManager.GetInstance().gameGUI.SetAimTarget(Limb.none);
            }
            if(GetButtonDown(Controls.Aim_Head)) {
                GUIManager.GetInstance().gameGUI.SetAimTarget(Limb.eyes | Limb.head);
            }
            if(GetButtonDown(Controls.Aim_Arms)) {
                GUIManager.GetInstance().gameGUI.SetAimTarget(Limb.leftArm
                    | Limb.rightArm
                    | Limb.leftHand
                    | Limb.rightHand);
            }
            if (GetButtonDown(Controls.Aim_Legs)) {
                GUIManager.GetInstance().gameGUI.SetAimTarget(Limb.leftLeg
                    | Limb.rightLeg
                    | Limb.groin
                    | Limb.leftFoot
                    | Limb.rightFoot);
            }

            // Tactical pause works only in solo and campaign missions and not while a tutorial
            // exists; 1 - timeScale flips the scale between 1 and 0.
            if (GameManager.GetInstance() != null && Tutorial.GetInstance() == null)
            {

                if (GameManager.GetInstance().serverConfig.gameStyle == GameStyleID.SoloMission ||
                    GameManager.GetInstance().serverConfig.gameStyle == GameStyleID.CampaignMission)
                {
                    if (GetButtonDown(Controls.Tactical_Pause))
                    {
                        Time.timeScale = 1f - Time.timeScale;
                    }
                }

            }

            // F1 to F8 select the player's units 0 to 7 and F9 selects all living units; these
            // keys are read directly rather than through the bindings, and are ignored during a
            // drag.
            if (!isSelecting) {
                if (Input.GetKeyUp(KeyCode.F1))
                {
                    SelectUnit(0);
                }
                if (Input.GetKeyUp(KeyCode.F2)) {
                    SelectUnit(1);
                }
                if (Input.GetKeyUp(KeyCode.F3))
                {
                    SelectUnit(2);
                }
                if (Input.GetKeyUp(KeyCode.F4))
                {
                    SelectUnit(3);
                }
                if (Input.GetKeyUp(KeyCode.F5))
                {
                    SelectUnit(4);
                }
                if (Input.GetKeyUp(KeyCode.F6))
                {
                    SelectUnit(5);
                }
                if (Input.GetKeyUp(KeyCode.F7))
                {
                    SelectUnit(6);
                }
                if (Input.GetKeyUp(KeyCode.F8))
                {
                    SelectUnit(7);
                }
                if (Input.GetKeyUp(KeyCode.F9))
                {
                    ClearSelection();
                    SetSelectedUnits(GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).units);
                }
            }
        }
    }

    /// <summary>
    /// Chooses the cursor from hover and mode state. Over the world it considers the hovered entity
    /// first, then use mode with nothing hovered, build mode, vehicle exit with WalkModifier held,
    /// and move reachability. Over GUI or during a drag only the use-mode cursor is kept, otherwise
    /// Normal.
    /// </summary>
    private void UpdateCursor() {
        if (GUIManager.GetInstance() != null && !GUIManager.GetInstance().IsMouseOverGUI() && !GUIManager.GetInstance().IsDragging()) {

            if(entityUnderMouse != null) {
                // A hovered entity that is currently hidden matches no branch, so the cursor is
                // left as it was this frame.
                if(!(entityUnderMouse is VisibleEntity) || (entityUnderMouse is VisibleEntity && ((VisibleEntity)entityUnderMouse).IsVisible())) {
                    if (isInUseMode) {
                        switch(usedSkill) {
                            case Skill.Repair:      GUIManager.GetInstance().SetCursor(GameCursor.UseRepairActive);        break;
                            case Skill.Medicine:    GUIManager.GetInstance().SetCursor(GameCursor.UseMedicineActive);        break;
                            case Skill.Lockpick:    GUIManager.GetInstance().SetCursor(GameCursor.UseLockpickActive);           break;
                            case Skill.ThrownWeapons:
                                if (grenadeRangeValid)
                                {
                                    // Below 0.95 of the throw line the arc is blocked, so the
                                    // collision cursor is shown instead of the clear one.
                                    if (grenadeArcendT < .95f)
                                        GUIManager.GetInstance().SetCursor(GameCursor.UseNadeCollision);
                                    else
                                        GUIManager.GetInstance().SetCursor(GameCursor.UseNadeActive);
                                }
                                else
                                {
                                    GUIManager.GetInstance().SetCursor(GameCursor.UseNadeInactive);
                                }
                                break;
                            case Skill.Traps:
                                // Proximity traps can be set on dead units, inactive trap items,
                                // doors, containers and switches; remote traps show the inactive
                                // cursor over any entity.
                                if (usedItem.itemData.trapProperties.activation == TrapActivation.Proximity) {
                                    if ((entityUnderMouse is UnitController && !((UnitController)entityUnderMouse).IsAlive()) ||
                                        (entityUnderMouse is Item && !((Item)entityUnderMouse).IsTrapActive()) ||
                                        entityUnderMouse is DoorEntity || entityUnderMouse is Container || entityUnderMouse is Switch) {
                                        GUIManager.GetInstance().SetCursor(GameCursor.UseBoobyTrapActive);
                                    } else {
                                        GUIManager.GetInstance().SetCursor(GameCursor.UseBoobyTrapInactive);
                                    }
                                } else if(usedItem.itemData.trapProperties.activation == TrapActivation.Detonator) {
                                    GUIManager.GetInstance().SetCursor(GameCursor.UseRemoteTrapInactive);
                                }
                                break;
                            case Skill.Melee:
                                if (entityUnderMouse != null && entityUnderMouse is UnitController)
                                {
                                    GUIManager.GetInstance().SetCursor(GameCursor.KickActive);
                                }
                                else
                                {
                                    GUIManager.GetInstance().SetCursor(GameCursor.KickInactive);
                                }

                                break;
                        }
                    } else if (isInBuildMode) {
                        GUIManager.GetInstance().SetCursor(GameCursor.UseRepairActive);
                    } else if(entityUnderMouse is VehicleEntity && !GameManager.GetInstance().IsEnemy(PhotonNetwork.player, entityUnderMouse)) {
                        // Own current vehicle shows AttackSquad, friendly or empty ones show the
                        // get-in cursor, occupied ones that are not friendly show attack, and a
                        // destroyed vehicle shows loot.
                        if(((VehicleEntity)entityUnderMouse).IsAlive()) {
                            if(selectedUnits.Count > 0 && selectedUnits[0].currentVehicle == entityUnderMouse) {
                                GUIManager.GetInstance().SetCursor(GameCursor.AttackSquad);
                            } else if(GameManager.GetInstance().IsFriendly(PhotonNetwork.player, entityUnderMouse)
                                || ((VehicleEntity)entityUnderMouse).GetPassengerCount() == 0) {

                                GUIManager.GetInstance().SetCursor(GameCursor.GetInCar);
                            }
                            else {
                                GUIManager.GetInstance().SetCursor(GameCursor.AttackEnemy);
                            }
                        } else {
                            GUIManager.GetInstance().SetCursor(GameCursor.Loot);
                        }
                    } else if (entityUnderMouse.GetDialogue() != null && entityUnderMouse.GetDialogue().GetActiveTopics(GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).units).Count > 0 || (entityUnderMouse is UnitController && ((UnitController)entityUnderMouse).isRecruitMaster)) {
                        // Because && binds tighter than ||, a recruit master shows the dialogue
                        // cursor even without active dialogue topics.
                        GUIManager.GetInstance().SetCursor(GameCursor.Dialogue);
                    } else if (entityUnderMouse.GetComponent<Inventory>() != null && entityUnderMouse.GetComponent<Inventory>().isTrader) {
                        GUIManager.GetInstance().SetCursor(GameCursor.Barter);

                    } else if (!(entityUnderMouse is DestructibleEntity)) {
                        // Entities that are not destructible fall back to Normal here, before the
                        // container and destructible checks below.
                        GUIManager.GetInstance().SetCursor(GameCursor.Normal);                    
                    } else if (entityUnderMouse.entityType == EntityType.Container) {
                        GUIManager.GetInstance().SetCursor(GameCursor.Loot);
                    } else if (entityUnderMouse is DestructibleEntity) {
                        // Dead destructibles other than barricades and doors can be looted; living
                        // ones are coloured by ownership, then enemy, then friendly.
                        if (!((DestructibleEntity)entityUnderMouse).IsAlive() && entityUnderMouse.entityType != EntityType.Barricade && entityUnderMouse.entityType != EntityType.Door) {
                            GUIManager.GetInstance().SetCursor(GameCursor.Loot);
                        } else if (((DestructibleEntity)entityUnderMouse).IsOwnedBy(PhotonNetwork.player)) {
                            GUIManager.GetInstance().SetCursor(GameCursor.AttackSquad);
                        } else if(GameManager.GetInstance().IsEnemy(PhotonNetwork.player, entityUnderMouse)) {
                            GUIManager.GetInstance().SetCursor(GameCursor.AttackEnemy);
                        } else {
                            GUIManager.GetInstance().SetCursor(GameCursor.AttackFriendly);
                        }
                    }
                }
            } else if (isInUseMode) {
                switch (usedSkill) {
                    case Skill.Repair:                  GUIManager.GetInstance().SetCursor(GameCursor.UseRepairInactive);           break;
                    case Skill.Medicine:                GUIManager.GetInstance().SetCursor(GameCursor.UseMedicineInactive);          break;
                    case Skill.Lockpick:                GUIManager.GetInstance().SetCursor(GameCursor.UseLockpickInactive);         break;
                    case Skill.ThrownWeapons:
                        if (grenadeRangeValid)
                        {
                            if (grenadeArcendT < .95f)
                                GUIManager.GetInstance().SetCursor(GameCursor.UseNadeCollision);
                            else
                                GUIManager.GetInstance().SetCursor(GameCursor.UseNadeActive);
                        }
                        else
                        {
                            GUIManager.GetInstance().SetCursor(GameCursor.UseNadeInactive);
                        }
                        break;
                    case Skill.Traps:
                        // With nothing hovered, trap cursors depend on whether the first selected
                        // unit can reach hitPoint.
                        if(usedItem.itemData.trapProperties.activation == TrapActivation.Detonator) {
                            if(Utilities.IsPositionReachable(selectedUnits[0], hitPoint)) {
                                GUIManager.GetInstance().SetCursor(GameCursor.UseRemoteTrapActive);
                            } else {
                                GUIManager.GetInstance().SetCursor(GameCursor.UseRemoteTrapInactive);
                            }
                        } else if(usedItem.itemData.trapProperties.activation == TrapActivation.Proximity) {                           
                            if(Utilities.IsPositionReachable(selectedUnits[0], hitPoint)) {
                                GUIManager.GetInstance().SetCursor(GameCursor.UseMineActive);
                            } else {
                                GUIManager.GetInstance().SetCursor(GameCursor.UseMineInactive);
                            }
                        }
                        break;
                    case Skill.Melee:
                        GUIManager.GetInstance().SetCursor(GameCursor.KickInactive);
                        break;
                }
            } else if (isInBuildMode) {
                GUIManager.GetInstance().SetCursor(GameCursor.UseRepairActive);
            } else if(selectedUnits.Count > 0 && selectedUnits[0].currentVehicle != null && GetButtonHold(Controls.WalkModifier)) {
                // Holding WalkModifier while the first unit is in a vehicle shows the get-out
                // cursor, matching the move order that passes WalkModifier.
                GUIManager.GetInstance().SetCursor(GameCursor.GetOutOfCar);
            } else if (selectedUnits.Count > 0 && selectedUnits[0].currentVehicle == null) {
                // The move cursor reflects whether the first selected unit can reach hitPoint; an
                // invalid point shows CantMove.
                if(hitPoint.IsInvalid()) {
                    GUIManager.GetInstance().SetCursor(GameCursor.CantMove);
                } else if(selectedUnits.Count > 0 && selectedUnits[0] != null) {
                    if(Utilities.IsPositionReachable(selectedUnits[0], hitPoint)) {
                        GUIManager.GetInstance().SetCursor(GameCursor.Move);
                    } else {
                        GUIManager.GetInstance().SetCursor(GameCursor.CantMove);
                    }
                } else {
                    GUIManager.GetInstance().SetCursor(GameCursor.Normal);
                }
            } else {
                // Reached when the first unit is in a vehicle without WalkModifier held, or when
                // nothing is selected.
                GUIManager.GetInstance().SetCursor(GameCursor.Move);
            }

        } else if(GUIManager.GetInstance() != null){
            // Over GUI the use-mode cursor stays so the mode remains visible; a proximity trap
            // shows its active cursor while an entity is still recorded as hovered.
            if(isInUseMode) {
                switch(usedSkill) {
                    case Skill.Repair:      GUIManager.GetInstance().SetCursor(GameCursor.UseRepairActive);        break;
                    case Skill.Medicine:    GUIManager.GetInstance().SetCursor(GameCursor.UseMedicineActive);        break;
                    case Skill.Lockpick:    GUIManager.GetInstance().SetCursor(GameCursor.UseLockpickActive);           break;             
                    case Skill.ThrownWeapons:

                        if (grenadeRangeValid)
                        {
                            if (grenadeArcendT < .95f)
                                GUIManager.GetInstance().SetCursor(GameCursor.UseNadeCollision);
                            else
                                GUIManager.GetInstance().SetCursor(GameCursor.UseNadeActive);
                        }
                        else
                        {
                            GUIManager.GetInstance().SetCursor(GameCursor.UseNadeInactive);
                        }
                        break;
                    case Skill.Traps:
                        if(usedItem.itemData.trapProperties.activation == TrapActivation.Proximity && entityUnderMouse != null) {
                            GUIManager.GetInstance().SetCursor(GameCursor.UseBoobyTrapActive);
                        } else if(usedItem.itemData.trapProperties.activation == TrapActivation.Detonator) {
                            GUIManager.GetInstance().SetCursor(GameCursor.UseRemoteTrapInactive);
                        } else if(usedItem.itemData.trapProperties.activation == TrapActivation.Proximity) {
                            GUIManager.GetInstance().SetCursor(GameCursor.UseMineInactive);
                        }
                        break;
                    case Skill.Melee:
                        GUIManager.GetInstance().SetCursor(GameCursor.KickInactive);
                        break;
                }
            } else {
                GUIManager.GetInstance().SetCursor(GameCursor.Normal);
            }
        }        
    }
    
    /// <summary>
    /// Switches local spectator mode when the player's alive state and LOSManager's flag disagree,
    /// only on servers with a zero respawn timer. On death with units selected, roofPopOffset
    /// becomes the first unit's height above the terrain rounded to a multiple of 3: a unit at 10
    /// over terrain at 2 gives round(8 / 3) * 3 = 9.
    /// </summary>
    private void HandleSpactatorModeSwitching() {
        bool alive = GameManager.GetInstance().IsPlayerAlive(GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player), true);

        if(LOSManager.isLocalSpectator != !alive) {
            if(GameManager.GetInstance().serverConfig.respawnTimer == 0) {
                LOSManager.GetInstance().SetLocalSpectator(!alive, !GameManager.GetInstance().serverConfig.competitiveObservers);
                if(!alive && selectedUnits.Count > 0) {
                    Vector3 spectatorCenter = selectedUnits[0].transform.position;
                    float minHeight = TerrainSurface.GetInstance().GetHeightAtLocation(spectatorCenter);
                    roofPopOffset = Mathf.RoundToInt((spectatorCenter.y - minHeight) / 3f) * 3;
                } else {
                    roofPopOffset = 0;
                }
            }
        }
    }

    /// <summary>
    /// Orders each unit toward targetPoint; with more than one unit each is sent to a slot on rings
    /// around the target. The angle and ring radius carry over from one unit to the next, so units
    /// take successive slots. Each unit tries up to 21 slots until one is a valid nav position for
    /// it and LOSManager.RayCast between target and slot, both raised by 1, returns false;
    /// otherwise the last slot tried is used.
    /// </summary>
    public static void MoveSelectedUnits(Vector3 targetPoint, List<UnitController> units, bool walkModifier) {

        if(Tutorial.blockMove) {
            Tutorial.CantDoThat();
            return;
        }

        // Slot spacing starts from 0.4 with the first ring at 0.8; its step is 360 / round(0.8 *
        // 2π / 0.8) = 360 / 6 = 60, giving six slots on the first ring.
        float radius        = 0.4f;
        float angle         = 0f;
        float nextRadius    = 2f * radius;
        float angleOffset   = 360f / Mathf.RoundToInt(nextRadius * 2f * Mathf.PI / (radius * 2f));

        for (int i = 0; i < units.Count; i++) {
            UnitController unit = units[i];

            Vector3 derivedPoint = targetPoint;
            if (units.Count > 1) {
                int iterator = 0;                
                do {
                    Vector3 dir                 = new Vector3(Mathf.Sin(angle), 0, Mathf.Cos(angle));
                    // Each candidate is projected onto the ground with Utilities.RayCastGround
                    // before it is tested.
                    derivedPoint                = Utilities.RayCastGround(targetPoint + dir * nextRadius);                

                    // When the next step would reach 360 the ring grows by 0.8 and the step is
                    // recomputed without rounding: at radius 1.6 it is 360 / (1.6 * 2π / 0.8),
                    // about 28.6.
                    if (angle + angleOffset >= 360f) {
                        angle                   = 0f;
                        nextRadius              += radius * 2f;
                        angleOffset             = 360f / (nextRadius * 2f * Mathf.PI / (radius * 2f));
                    } else {
                        angle                   += angleOffset;
                    }
                } while (iterator++ < 20 && ( !(Utilities.IsValidNavGraphPos(derivedPoint, 0.1f, unit.GetNavMask()) && !LOSManager.GetInstance().RayCast(targetPoint + Vector3.up, derivedPoint + Vector3.up))) );
            }

            // A walk-modified move of a unit in a vehicle is refused while the tutorial blocks
            // leaving cars; the other units still move.
            if(Tutorial.blockExitCar && unit.currentVehicle != null && walkModifier) {
                Tutorial.CantDoThat();
            } else {
                unit.MoveToPoint(derivedPoint, walkModifier);
            }
        }
    }

    /// <summary>
    /// Vertical shift, in world units, applied to every roof-popping ray and cut height; changed in
    /// steps of 3 by the scroll wheel and reset by Reset_Camera, the manual roof-pop release,
    /// spectator switching and Reset.
    /// </summary>
    public int                                              roofPopOffset                   = 0;
        
    /// <summary>
    /// Scroll amount gathered while Manual_Roofpopping is held; HandleRoofPopping only uses its
    /// sign.
    /// </summary>
    private float                                           scrollCount                     = 0;

    /// <summary>
    /// Draws the overlays: detonator buttons, overhead messages and name or HP bars first, then
    /// hover text, use-mode labels, the hover HP bar, hit chance and the selection frame. It
    /// returns early while a build preview is being rotated, and after the overlay lists when the
    /// pointer is over GUI.
    /// </summary>
    private void OnGUI() {
        if (GUIManager.GetInstance().GetCurrentScreen() != GUIManager.GUIScreen.ingame ||
                (GameManager.GetInstance().currentState != GameState.Running && GameManager.GetInstance().currentState != GameState.RoundOver)) {
            return;
        }

        if(isInBuildMode && GetButtonHold(Controls.ForceFire)) {
            return;
        }

        // Detonator buttons are skipped on the tutorial's megaboom page and while a game window is
        // open.
        if(Tutorial.GetInstance() == null || Tutorial.GetInstance().currentpageId != TutorialPageID.megaboom) {
            if(!GUIManager.GetInstance().gameGUI.HasWindowOpen())
                DrawDetonatorOverlay();
        }
        
        if(GameManager.GetInstance() != null) {
            if(!GUIManager.GetInstance().gameGUI.HasWindowOpen())
                DrawOverheadMessages();
        }

        // Holding Highlight_Entities shows names and HP bars for highlighted entities; otherwise
        // the alwaysShowHPBars setting shows bars for units on foot, turrets and vehicles.
        if(GetButtonHold(Controls.Highlight_Entities) && !GUIManager.GetInstance().gameGUI.HasWindowOpen()) {
            DrawNamesAndHealthBars();
        } else if(SettingsHolder.currentSettings.alwaysShowHPBars && !GUIManager.GetInstance().gameGUI.HasWindowOpen()) {
            DrawHPBars();
        }

        // -1 means nothing to show: hitChance stays -1 when no percentage applies, and a
        // destructibleHP of -1 keeps the HP bar hidden and moves labels left.
        int hitChance                               = -1;
        float destructibleHP                        = -1f;
        float destructilbeMaxHP                     = -1f;
        string hoverInfo                            = string.Empty;

        // The hover info below is skipped while the pointer is over GUI or a GUI drag runs.
        if(GUIManager.GetInstance().gameGUI != null && (GUIManager.GetInstance().IsMouseOverGUI() || GUIManager.GetInstance().IsDragging())) {
            return;
        }

        if (GameManager.GetInstance() == null) return;

        if (entityUnderMouse != null) {
            UnitController targetUnit                       = (selectedUnits.Count > 0) ? selectedUnits[0] : null;
            hoverInfo                                       += entityUnderMouse.GetDisplayName();

            // Owner names are appended only in game styles other than campaign and solo missions.
            if (entityUnderMouse is UnitController && ((UnitController)entityUnderMouse).GetOwner() != null &&
                GameManager.GetInstance().FindPlayerInfo(((UnitController)entityUnderMouse).GetOwner()) != null &&
                GameManager.GetInstance().serverConfig.gameStyle != GameStyleID.CampaignMission &&
                GameManager.GetInstance().serverConfig.gameStyle != GameStyleID.SoloMission) {
                hoverInfo += "(" + GameManager.GetInstance().FindPlayerInfo(((UnitController)entityUnderMouse).GetOwner()).Name + ")";
            }

            if(entityUnderMouse is UnitController && !((UnitController)entityUnderMouse).IsAlive() && ((UnitController)entityUnderMouse).incapacitationTimer > 0) {
                hoverInfo                                   += "\n" + Texts.GetText("UI.InGame.HoverInfo.Incapacitated");
            }

            // An inventory is reported empty only for entities that are not units and for dead
            // units.
            if(Utilities.GetCachedComponent<Inventory>(entityUnderMouse.gameObject) != null) {
                if(!(entityUnderMouse is UnitController) || !((UnitController)entityUnderMouse).IsAlive()) {
                    if(Utilities.GetCachedComponent<Inventory>(entityUnderMouse.gameObject).IsEmpty()) {
                        hoverInfo                                   += "\n" + Texts.GetText("UI.InGame.HoverInfo.EmptyContainer");
                    }
                }
            }

            // Doors and containers are both cast to DoorEntity to read the locked flag.
            if(entityUnderMouse.entityType == EntityType.Door || entityUnderMouse.entityType == EntityType.Container) {
                DoorEntity d = (DoorEntity)entityUnderMouse;

                if(d.locked) {
                    hoverInfo   += "\n" + Texts.GetText("UI.InGame.HoverInfo.LockedContainer");
                }
            }

            if (entityUnderMouse is DestructibleEntity && entityUnderMouse.entityType != EntityType.Item) {
                DestructibleEntity destructibleEntity           = (DestructibleEntity)entityUnderMouse;

                if (destructibleEntity.IsAlive()) {
                    // Hit chance is computed only when the first selected unit's active weapon
                    // passes its range check against the target; otherwise it stays -1 and no
                    // percentage is drawn.
                    hitChance                           = (GameManager.GetInstance() != null && targetUnit != null && targetUnit.activeWeaponController != null && targetUnit.activeWeaponController.ValidateRange(targetUnit, destructibleEntity)) ? GameManager.GetInstance().gameMechanics.GetHitChance(targetUnit, destructibleEntity, targetUnit.activeWeaponController.GetAttackData(), targetUnit.activeWeaponController.GetAimTarget()) : -1;
                    destructibleHP                      = destructibleEntity.GetCurrentHP();
                    destructilbeMaxHP                   = destructibleEntity.GetMaxHP();

                    if(destructibleEntity.indestructible) {
                        hoverInfo                       += "\n" + Texts.GetText("UI.InGame.HoverInfo.Indestructible");
                    }

                    // The disarm chance is cast to int, so 57.8 is shown as 57%.
                    if (targetUnit != null && destructibleEntity.entityType == EntityType.Trap) {
                        hoverInfo                       += "\n" + Texts.GetText("UI.InGame.HoverInfo.DisarmTrap");
                        hoverInfo                       += " (" + (int)GameManager.GetInstance().gameMechanics.GetDisarmChance((Item)destructibleEntity, targetUnit) + "%)";
                    }

                    if(targetUnit != null && destructibleEntity is VehicleEntity) {
                        VehicleEntity target = (VehicleEntity)destructibleEntity;

                        // Passengers are listed for vehicles friendly to the first unit's owner;
                        // mission modes show the passenger's name, other modes the owning player's
                        // name.
                        if (GameManager.GetInstance().IsFriendly(targetUnit.GetOwnerPlayerID(), target))
                        {
                            foreach (Seat seat in target.vehicleData.seats) {
                                if(seat.passenger != null) {
                                    if(GameManager.GetInstance().serverConfig.gameStyle == GameStyleID.SoloMission || GameManager.GetInstance().serverConfig.gameStyle == GameStyleID.CampaignMission ) {
                                        hoverInfo += ":\n -" + seat.passenger.GetDisplayName() + " (" + seat.name + ")";
                                    } else {
                                        hoverInfo += ":\n -" + GameManager.GetInstance().FindPlayerInfo(seat.passenger.GetOwner()).Name + " (" + seat.name + ")";
                                    }
                                }
                            }
                        }
                        // No hit chance is shown against vehicles friendly to the local player.
                        if (GameManager.GetInstance().IsFriendly(PhotonNetwork.player, target)) {
                            hitChance = -1;
                        }
                    }
                } else if (destructibleEntity.entityType == EntityType.Trap) {
                    hoverInfo                 += "\n" + Texts.GetText("UI.InGame.HoverInfo.InactiveTrap");
                }
            }

            // A booby trap that is not hidden adds the trapped notice and its disarm chance,
            // computed for targetUnit.
            if(entityUnderMouse.GetBoobyTrap() != null && !entityUnderMouse.GetBoobyTrapHidden()) {
                hoverInfo                                   += "\n" + Texts.GetText("UI.InGame.HoverInfo.TrappedContainer");
                hoverInfo                                   += "\n" + Texts.GetText("UI.InGame.HoverInfo.DisarmTrap");
                hoverInfo                                   += " (" + (int)GameManager.GetInstance().gameMechanics.GetDisarmChance(entityUnderMouse.GetBoobyTrap(), targetUnit) + "%)";
            }
        }

        if(isInUseMode && selectedUnits.Count > 0) {            

            // Shows a too-far warning beside the cursor when the raised aim point fails the thrown
            // weapon's range check.
            if(usedSkill == Skill.ThrownWeapons) {
                Vector3 arcStart    = selectedUnits[0].visibility_source[0].position;
                Vector3 arcEnd      = hitPoint + Vector3.up * 0.1f;

                if(!hitPoint.IsInvalid() && !usedItem.weaponController.ValidateRange(selectedUnits[0], arcEnd)) {
                    GUIStyle skillLabelStyle            = skin.GetStyle("IngameMouseHoverSkillText2Red");
                    Rect skillLabelViewportRect         = new Rect(Input.mousePosition.x + 20, Screen.height - Input.mousePosition.y - 16, 300, 30);

                    AbstractGUIScreen.DrawTextWithOutline(skillLabelViewportRect, Texts.GetText("UI.InGame.Skilldex.ThrownWeapons_TooFar"), skillLabelStyle, Color.black, 2);
                }
            } else if(usedSkill == Skill.Traps) {
                GUIStyle skillLabelStyle                = skin.GetStyle("IngameMouseHoverSkillText");
                // Labels start 65 pixels right of the cursor when an HP bar is shown and 40
                // otherwise, then shift by the current cursor's hot spot so they line up with the
                // drawn cursor image.
                Rect skillLabelViewportRect             = new Rect(Input.mousePosition.x + (destructibleHP > -1 ? 65 : 40), Screen.height - Input.mousePosition.y - 16, 300, 50);
                skillLabelViewportRect.x                -= GUIManager.GetInstance().cursorHotSpots[(int)GUIManager.GetInstance().currentCursor].x;
                skillLabelViewportRect.y                -= GUIManager.GetInstance().cursorHotSpots[(int)GUIManager.GetInstance().currentCursor].y;

                // Ground targets and remote traps get the plant label; proximity traps over an
                // entity are labelled valid or invalid using the same target types as
                // UpdateCursor.
                if(entityUnderMouse == null || usedItem.itemData.trapProperties.activation == TrapActivation.Detonator) {
                    AbstractGUIScreen.DrawTextWithOutline(skillLabelViewportRect, Texts.GetText("UI.InGame.Skilldex.Traps_UseModeLabel_Plant").Replace("{ITEMNAME}", usedItem.GetDisplayName()).Replace("{CHANCE}", "" + GameManager.GetInstance().gameMechanics.GetDisarmChance(usedItem, selectedUnits[0])), skillLabelStyle,  Color.black, 2);
                } else if(entityUnderMouse != null && usedItem.itemData.trapProperties.activation == TrapActivation.Proximity) {
                    
                    if ((entityUnderMouse is UnitController && !((UnitController)entityUnderMouse).IsAlive()) ||
                        (entityUnderMouse is Item && !((Item)entityUnderMouse).IsTrapActive()) ||
                        entityUnderMouse is DoorEntity || entityUnderMouse is Container || entityUnderMouse is Switch) {
                        AbstractGUIScreen.DrawTextWithOutline(skillLabelViewportRect, Texts.GetText("UI.InGame.Skilldex.Traps_UseModeLabel_Boobytrap").Replace("{CHANCE}", "" + GameManager.GetInstance().gameMechanics.GetDisarmChance(usedItem, selectedUnits[0])), skillLabelStyle, Color.black, 2);
                        GUIStyle targetNameStyle                = skin.GetStyle("IngameMouseHoverSkillText2");
                        Rect targetNameViewportRect             = new Rect(Input.mousePosition.x + (destructibleHP > -1 ? 65 : 40), Screen.height - Input.mousePosition.y + 13, 300, 30);
                        targetNameViewportRect.x                -= GUIManager.GetInstance().cursorHotSpots[(int)GUIManager.GetInstance().currentCursor].x;
                        targetNameViewportRect.y                -= GUIManager.GetInstance().cursorHotSpots[(int)GUIManager.GetInstance().currentCursor].y;

                        AbstractGUIScreen.DrawTextWithOutline(targetNameViewportRect, entityUnderMouse.GetDisplayName(), targetNameStyle, Color.black, 2);
                    } else {
                        AbstractGUIScreen.DrawTextWithOutline(skillLabelViewportRect, Texts.GetText("UI.InGame.Skilldex.Traps_UseModeLabel_Boobytrap_Invalid"), skillLabelStyle, Color.black, 2);
                    }
                }
            } else if(usedSkill == Skill.Lockpick) {
                UnitController unitController = (selectedUnits.Count > 0) ? selectedUnits[0] : null;                
                if(entityUnderMouse != null && entityUnderMouse is DoorEntity && unitController != null) {
                    // Lockpick chance is skill level minus the door's required skill, clamped to
                    // 0..95. Example: skill 60 against 40 shows 20%; skill 150 against 40 shows
                    // 95%.
                    int chanceToOpen = Mathf.Clamp((int)unitController.charInfo.GetCurrentProperties().GetSkillLevel(Skill.Lockpick) - ((DoorEntity)entityUnderMouse).currentProperties.requiredLockPickSkill, 0, 95);

                    GUIStyle skillLabelStyle                = skin.GetStyle("IngameMouseHoverSkillText");
                    Rect skillLabelViewportRect             = new Rect(Input.mousePosition.x + (destructibleHP > -1 ? 65 : 40), Screen.height - Input.mousePosition.y - 16, 300, 50);
                    skillLabelViewportRect.x                -= GUIManager.GetInstance().cursorHotSpots[(int)GUIManager.GetInstance().currentCursor].x;
                    skillLabelViewportRect.y                -= GUIManager.GetInstance().cursorHotSpots[(int)GUIManager.GetInstance().currentCursor].y;

                    AbstractGUIScreen.DrawTextWithOutline(skillLabelViewportRect, Texts.GetText("UI.InGame.Skilldex." + usedSkill + "_UseModeLabel") + chanceToOpen + "%", skillLabelStyle, Color.black, 2);
                    GUIStyle targetNameStyle                = skin.GetStyle("IngameMouseHoverSkillText2");
                    Rect targetNameViewportRect             = new Rect(Input.mousePosition.x + (destructibleHP > -1 ? 65 : 40), Screen.height - Input.mousePosition.y + 13, 300, 30);
                    targetNameViewportRect.x                -= GUIManager.GetInstance().cursorHotSpots[(int)GUIManager.GetInstance().currentCursor].x;
                    targetNameViewportRect.y                -= GUIManager.GetInstance().cursorHotSpots[(int)GUIManager.GetInstance().currentCursor].y;

                    AbstractGUIScreen.DrawTextWithOutline(targetNameViewportRect, entityUnderMouse.GetDisplayName(), targetNameStyle, Color.black, 2);
                } else {
                    GUIStyle skillLabelStyle                = skin.GetStyle("IngameMouseHoverSkillTextDark");
                    Rect skillLabelViewportRect             = new Rect(Input.mousePosition.x + (destructibleHP > -1 ? 65 : 40), Screen.height - Input.mousePosition.y - 16, 300, 50);
                    skillLabelViewportRect.x                -= GUIManager.GetInstance().cursorHotSpots[(int)GUIManager.GetInstance().currentCursor].x;
                    skillLabelViewportRect.y                -= GUIManager.GetInstance().cursorHotSpots[(int)GUIManager.GetInstance().currentCursor].y;

                    AbstractGUIScreen.DrawTextWithOutline(skillLabelViewportRect, Texts.GetText("UI.InGame.Skilldex." + usedSkill + "_UseModeLabel"), skillLabelStyle, Color.black, 2);
                    GUIStyle targetNameStyle                = skin.GetStyle("IngameMouseHoverSkillText2Dark");
                    Rect targetNameViewportRect             = new Rect(Input.mousePosition.x + (destructibleHP > -1 ? 65 : 40), Screen.height - Input.mousePosition.y + 13, 300, 30);
                    targetNameViewportRect.x                -= GUIManager.GetInstance().cursorHotSpots[(int)GUIManager.GetInstance().currentCursor].x;
                    targetNameViewportRect.y                -= GUIManager.GetInstance().cursorHotSpots[(int)GUIManager.GetInstance().currentCursor].y;

                    AbstractGUIScreen.DrawTextWithOutline(targetNameViewportRect, Texts.GetText("UI.InGame.HoverInfo.SkillUseInvalidTarget"), targetNameStyle, Color.black, 2);
                }
            } else {
                // Other skills show the skill's use-mode label and the target name, or a
                // pick-target prompt in the dark styles when nothing is hovered.
                GUIStyle skillLabelStyle                = skin.GetStyle("IngameMouseHoverSkillText");
                GUIStyle targetNameStyle                = skin.GetStyle("IngameMouseHoverSkillText2");

                string targetName                       = string.Empty;

                if(entityUnderMouse != null) {
                    targetName                          = entityUnderMouse.GetDisplayName();

                    if(entityUnderMouse is UnitController && ((UnitController)entityUnderMouse).GetOwner() != null &&
                        GameManager.GetInstance().FindPlayerInfo(((UnitController)entityUnderMouse).GetOwner()) != null) {
                        targetName                      += "(" + GameManager.GetInstance().FindPlayerInfo(((UnitController)entityUnderMouse).GetOwner()).Name + ")";
                    }
                } else {
                    targetName                          = Texts.GetText("UI.InGame.HoverInfo.SkillUsePickTarget");
                    skillLabelStyle                     = skin.GetStyle("IngameMouseHoverSkillTextDark");
                    targetNameStyle                     = skin.GetStyle("IngameMouseHoverSkillText2Dark");
                }


                Rect skillLabelViewportRect             = new Rect(Input.mousePosition.x + (destructibleHP > -1 ? 65 : 40), Screen.height - Input.mousePosition.y - 16, 300, 50);
                skillLabelViewportRect.x                -= GUIManager.GetInstance().cursorHotSpots[(int)GUIManager.GetInstance().currentCursor].x;
                skillLabelViewportRect.y                -= GUIManager.GetInstance().cursorHotSpots[(int)GUIManager.GetInstance().currentCursor].y;
                Rect targetNameViewportRect             = new Rect(Input.mousePosition.x + (destructibleHP > -1 ? 65 : 40), Screen.height - Input.mousePosition.y + 13, 300, 30);
                targetNameViewportRect.x                -= GUIManager.GetInstance().cursorHotSpots[(int)GUIManager.GetInstance().currentCursor].x;
                targetNameViewportRect.y                -= GUIManager.GetInstance().cursorHotSpots[(int)GUIManager.GetInstance().currentCursor].y;

                AbstractGUIScreen.DrawTextWithOutline(skillLabelViewportRect, Texts.GetText("UI.InGame.Skilldex." + usedSkill + "_UseModeLabel"), skillLabelStyle, Color.black, 2);
                AbstractGUIScreen.DrawTextWithOutline(targetNameViewportRect, targetName, targetNameStyle, Color.black, 2);
            }
        } else if(isInBuildMode && selectedUnits.Count > 0) {
            // Build status text is left out while ForceFire is held or released this frame.
            if(!GetButtonHold(Controls.ForceFire) && !GetButtonUp(Controls.ForceFire)) {
                if(blockBuild) {                
                    hoverInfo   += Texts.GetText("UI.InGame.HoverInfo.BuildModeBlocked");
                    hoverInfo   += "\n" + Texts.GetText("UI.InGame.HoverInfo.BuildModeBlockedReason").Replace("{NAME}", blockingObjectName);
                } else {
                    hoverInfo   += Texts.GetText("UI.InGame.HoverInfo.BuildModePickTarget");
                }
            }

            GUIStyle hoverTextStyle                     = skin.GetStyle("IngameMouseHoverText");
            Vector2 hoverTextSize                       = hoverTextStyle.CalcSize(new GUIContent(hoverInfo));
            Rect hoverTextViewportRect                  = new Rect(Input.mousePosition.x + 46, Screen.height - Input.mousePosition.y, hoverTextSize.x, hoverTextSize.y);
            AbstractGUIScreen.DrawTextWithOutline(hoverTextViewportRect, hoverInfo, hoverTextStyle, Color.black, 2);
        } else {
            GUIStyle hoverTextStyle                     = skin.GetStyle("IngameMouseHoverText");
            Vector2 hoverTextSize                       = hoverTextStyle.CalcSize(new GUIContent(hoverInfo));
            // Hover text sits farther right when an HP bar is shown and in use mode, and is raised
            // 16 pixels outside use mode.
            Rect hoverTextViewportRect                  = new Rect(Input.mousePosition.x + (destructibleHP > -1 ? 46 : 26) + (isInUseMode ? 26 : 0), Screen.height - Input.mousePosition.y - (isInUseMode ? 0 : 16), hoverTextSize.x, hoverTextSize.y);
            AbstractGUIScreen.DrawTextWithOutline(hoverTextViewportRect, hoverInfo, hoverTextStyle , Color.black, 2);
        }
        // Vertical HP bar: a 12 by 45 frame with a 39 pixel fill area. hpPercentage is the missing
        // fraction, so 30 of 100 HP gives 0.7, a fill starting 27.3 pixels down and 11.7 pixels
        // tall.
        if(destructibleHP > 0) {
            Rect hpFrameViewportRect                    = new Rect(Input.mousePosition.x + 26f + (isInUseMode ? 20f : 0f), Screen.height - Input.mousePosition.y - (isInUseMode ? 0 : 16), 12f, 45f);

            if(isInUseMode) {
                hpFrameViewportRect.x                       -= GUIManager.GetInstance().cursorHotSpots[(int)GUIManager.GetInstance().currentCursor].x;
                hpFrameViewportRect.y                       -= GUIManager.GetInstance().cursorHotSpots[(int)GUIManager.GetInstance().currentCursor].y;
            }

            GUI.Label(hpFrameViewportRect, GUIContent.none, skin.GetStyle("IngameMouseHoverHPFrame"));

            float hpPercentage                          = (destructilbeMaxHP - destructibleHP) / destructilbeMaxHP;

            GUIStyle hpBarStyle                         = new GUIStyle();
            hpBarStyle.normal.background                = AbstractGUIScreen.GetColoredTexture(GameUI.GetHPColor(destructibleHP, destructilbeMaxHP));
            GUI.Label(new Rect(hpFrameViewportRect.x + 3f, hpFrameViewportRect.y + 3f + (hpPercentage * 39), 6f, (1f - hpPercentage)* 39f), GUIContent.none, hpBarStyle);
        }

        // The hit chance percentage is drawn under the cursor only outside use mode.
        if(!isInUseMode && hitChance > -1) {            
            AbstractGUIScreen.DrawTextWithOutline(new Rect(Input.mousePosition.x - 17, Screen.height - Input.mousePosition.y +15, 40, 20), hitChance + "%", skin.GetStyle("IngameMouseHoverPercentText"), Color.black, 2);
        }

        // selectionRect is already in GUI coordinates, so it is drawn as it is.
        if(isSelecting) {
            GUI.Box(selectionRect, GUIContent.none, skin.GetStyle("InGameCharSelectionFrame"));
        }
    }

    /// <summary>
    /// Draws a clickable button over each active detonator trap the local player owns that is not
    /// popped and not hidden underground; clicking one detonates it. Nothing is drawn while the
    /// local player is not alive.
    /// </summary>
    private void DrawDetonatorOverlay() {      
        if(GUIManager.GetInstance().GetCurrentScreen() != GUIManager.GUIScreen.ingame) {
            return;
        }
        if(GameManager.GetInstance() == null || !GameManager.GetInstance().IsPlayerAlive(GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player), false)) {
            return;
        }

        List<Entity> visibleObjects                 = LOSManager.GetInstance().GetAllEntities();
        foreach(Entity e in visibleObjects) {
            if(e is Item && ((Item)e).IsTrapActive() && ((Item)e).itemData.trapProperties.activation == TrapActivation.Detonator && ((Item)e).IsOwnedBy(PhotonNetwork.player) && !e.IsPopped() && !IsTrapUnderGroundAndShouldbeHidden((Item)e)) {
                Item item                           = (Item)e;
                Vector3 targetPos                   = item.visibility_source[0].position;
                Vector3 viewPortPos                 = Camera.main.WorldToScreenPoint(targetPos);

                float maxPoppingDist                = 50f;

                // Anchors a little past the right, top or bottom edge still get a button, clamped
                // onto the screen by GetClampedOverlayPos; anchors at or left of x = 0 do not.
                if(viewPortPos.x > 0 && viewPortPos.x < Screen.width + maxPoppingDist && viewPortPos.y > -maxPoppingDist && viewPortPos.y < Screen.height + maxPoppingDist) {
                    Vector2 frameBoundsVector       = new Vector2(ScaledSize(114), ScaledSize(156));
                    Rect buttonViewportRect         = GetClampedOverlayPos(viewPortPos, ref frameBoundsVector);

                    // GUI.Button returns true on the click; input axes are reset so the same click
                    // does not also act as a world order, and the loop stops after one detonation.
                    if(GUI.Button(buttonViewportRect, GUIContent.none, skin.GetStyle("DetonatorButton"))) {
                        if(!GUIManager.GetInstance().IsMouseOverGUI() && !GUIManager.GetInstance().IsDragging()) {
                            Input.ResetInputAxes();
                            item.TrapExplosion();
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reports a trap buried more than 1 unit below the terrain surface while the viewer is above
    /// that surface. Example: ground at 5 and trap at 3.5 is buried; with a viewer at 4.8 and
    /// offset 0, 4.8 + 0 + 0.5 = 5.3 &gt; 5, so it is hidden. The viewer is the camera when
    /// spectating or nothing is selected, otherwise the first selected unit.
    /// </summary>
    private bool IsTrapUnderGroundAndShouldbeHidden(Item item) {
        Vector3 itemPosition            = item.GetActiveInstance().transform.position;
        float groundHeightAtItem        = TerrainSurface.GetInstance().GetHeightAtLocation(itemPosition);

        if(groundHeightAtItem > itemPosition.y + 1f) {
            Vector3 spectatorCenter     = (LOSManager.isLocalSpectator || selectedUnits.Count == 0) ? IsoCameraMovement.GetInstance().transform.position : selectedUnits[0].transform.position;

            if(spectatorCenter.y + roofPopOffset + 0.5f > groundHeightAtItem) {
                return true;
            }
        }
        

        return false;
    }

    /// <summary>
    /// Draws two groups: shared messages stored in GameManager per entity ID, and status messages
    /// built each frame for the player's own units. The status list is allocated once and cleared
    /// after each unit is drawn.
    /// </summary>
    private void DrawOverheadMessages() {
        #region Serialized (shared) overhead messages

        foreach(int serializedKey in GameManager.GetInstance().GetOverHeadMessageKeys()) {
            Entity e                                = Utilities.FindEntityById(serializedKey);

            if(e == null) {
                continue;
            }

            // Shared messages are skipped for destroyed non-unit entities and for dead units whose
            // incapacitation timer is zero.
            if(!(e is UnitController) && e is DestructibleEntity && !((DestructibleEntity)e).IsAlive()) {
                continue;
            }

            if(e is UnitController && !((UnitController)e).IsAlive() && ((UnitController)e).incapacitationTimer == 0) {
                continue;
            }

            Vector3 pos                             = Vector3.zero;
            // Units anchor 0.5 above their first visibility source, other visible entities at the
            // source itself, and everything else 0.5 above its transform.
            if(e is UnitController) {
                pos                                 = ((VisibleEntity)e).visibility_source[0].position + Vector3.up * 0.5f;
            } else if(e is VisibleEntity) {
                pos                                 = ((VisibleEntity)e).visibility_source[0].position;
            } else {
                pos                                 = e.transform.position + Vector3.up * 0.5f;
            }

            List<ChatMessage> chatMessages          = GameManager.GetInstance().GetOverHeadMessagesForEntity(serializedKey);
            DrawOverheadMessage(e, pos, chatMessages);            
        }
        #endregion

        #region Local status messages

        bool showVehicleHealthLow                           = false;
        List<ChatMessage> statusMessages                    = new List<ChatMessage>(Utilities.GetEnumValues<StatusMask>().Length);
        List<UnitController> unitControllers                = GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).units;
        
        foreach(UnitController unitController in unitControllers) {
            if(unitController == null) continue;

            if(unitController.visibility_source == null) continue;
            if(unitController.visibility_source[0] == null) continue;

            Vector3 pos                                     = unitController.visibility_source[0].position + Vector3.up * 0.5f;

            // statusMask is a byte of StatusMask flags; each set flag adds one red message.
            if(unitController.statusMask != 0) {
                if((unitController.statusMask & (byte)StatusMask.TargetTooClose) > 0) {
                    statusMessages.Add(new ChatMessage(Texts.GetText("UI.InGame.SystemEvent." + SystemEvent.TargetTooClose), 0f, OverHeadMessageType.RedText, false));
                }
                if((unitController.statusMask & (byte)StatusMask.NotEnoughHitChance) > 0) {
                    statusMessages.Add(new ChatMessage(Texts.GetText("UI.InGame.SystemEvent." + SystemEvent.NoHitChance), 0f, OverHeadMessageType.RedText, false));
                }
                if((unitController.statusMask & (byte)StatusMask.OutOfAmmo) > 0) {
                    statusMessages.Add(new ChatMessage(Texts.GetText("UI.InGame.SystemEvent." + SystemEvent.OutOfAmmo), 0f, OverHeadMessageType.RedText, false));
                }                
            }

            if(unitController.IsActionActive(Action.Use_Skill) && unitController.lastUsedSkill == Skill.Medicine) {
                statusMessages.Add(new ChatMessage(Texts.GetText("UI.InGame.SystemEvent." + SystemEvent.Healing), 0f, OverHeadMessageType.WhiteText, true));                
            }

            if(unitController.IsActionActive(Action.Use_Skill) && unitController.lastUsedSkill == Skill.Repair) {
                statusMessages.Add(new ChatMessage(Texts.GetText("UI.InGame.SystemEvent." + SystemEvent.Repairing), 0f, OverHeadMessageType.WhiteText, true));                
            }

            if(unitController.IsActionActive(Action.BuildItem)) {
                statusMessages.Add(new ChatMessage(Texts.GetText("UI.InGame.SystemEvent." + SystemEvent.Building), 0f, OverHeadMessageType.WhiteText, true));
            }

            // The low vehicle health warning appears at most once per call, over the first unit
            // found in a vehicle at or below 30% HP; 29 or 30 of 100 HP qualifies.
            if (!showVehicleHealthLow) {
                if(unitController.currentVehicle != null && unitController.currentVehicle.GetCurrentHP() <= unitController.currentVehicle.GetMaxHP() * 0.3f) {
                    showVehicleHealthLow = true;                    
                    statusMessages.Add(new ChatMessage(Texts.GetText("UI.InGame.SystemEvent.VehicleHealthLow"), 0f, OverHeadMessageType.RedText, false));
                } 
            }

            if(statusMessages.Count > 0) {
                DrawOverheadMessage(unitController, pos, statusMessages);
                statusMessages.Clear();
            }
        }
        #endregion
    }

    /// <summary>
    /// For each highlighted entity that is active and visible, draws its name and, for living
    /// destructibles, an HP bar below it. Only units on foot, inactive-trap items, vehicles,
    /// barricades and turrets are drawn; the try block skips entities whose visibility source
    /// cannot be read.
    /// </summary>
    private void DrawNamesAndHealthBars() {
        foreach(Entity e in highlightedEntitites) {
            if(e == null || e.gameObject == null || !e.gameObject.activeInHierarchy) continue;
            if(e is VisibleEntity && !((VisibleEntity)e).IsVisible()) continue;

            Vector3 pos                                     = Utilities.INVALID_POSITON;
            if((e is UnitController && ((UnitController)e).currentVehicle == null) || 
               (e is Item && !((Item)e).IsTrapActive()) || 
                (e is VehicleEntity || e is Barricade || e is Turret)) {
                try {
                    if(((VisibleEntity)e).visibility_source != null && ((VisibleEntity)e).visibility_source.Length > 0 && ((VisibleEntity)e).visibility_source[0] != null) {
                        pos                                 = ((VisibleEntity)e).visibility_source[0].position + Vector3.up * 0.5f;
                    }
                } catch(Exception) {
                    
                }
            } else {
                continue;
            }
            
            if(pos.IsInvalid()) continue;

            Vector3 viewPortPos                             = Camera.main.WorldToScreenPoint(pos);
            viewPortPos.y                                   = Screen.height - viewPortPos.y;
            
            // Anchors must be on screen and above the bottom ScaledSize(310) band, the same band
            // GetClampedOverlayPos keeps clear.
            if(viewPortPos.x > 0 && viewPortPos.x < Screen.width && viewPortPos.y > 0f && viewPortPos.y < Screen.height - ScaledSize(310f)) {
                string entityString                         = e.GetDisplayName();

                if(e is UnitController && ((UnitController)e).GetOwner() != null &&
                    GameManager.GetInstance().FindPlayerInfo(((UnitController)e).GetOwner()) != null &&
                        GameManager.GetInstance().serverConfig.gameStyle != GameStyleID.CampaignMission &&
                        GameManager.GetInstance().serverConfig.gameStyle != GameStyleID.SoloMission) {

                    entityString                            += "(" + GameManager.GetInstance().FindPlayerInfo(((UnitController)e).GetOwner()).Name + ")";
                }

                // Name colour: blue for own entities, then friendly, enemy, and white for the rest
                // or when there is no GameManager.
                GUIStyle nameStyle                          = e.IsOwnedBy(PhotonNetwork.player) ? 
                                                              GetScaledTextStyle("LabelBlue", 40, TextAnchor.UpperCenter, true, true) :
                                                              (GameManager.GetInstance() == null) ? GetScaledTextStyle("LabelWhite", 40, TextAnchor.UpperCenter, true, true) :
                                                                GameManager.GetInstance().IsFriendly(PhotonNetwork.player, e) ? GetScaledTextStyle("LabelBrightCenter", 40, TextAnchor.UpperCenter, true, true) :
                                                                GameManager.GetInstance().IsEnemy(PhotonNetwork.player, e) ? GetScaledTextStyle("LabelBrightRedCenter", 40, TextAnchor.UpperCenter, true, true) : GetScaledTextStyle("LabelWhite", 40, TextAnchor.UpperCenter, true, true);

                // Names wrap at a quarter of the screen width and sit with their bottom edge on
                // the anchor.
                float height                                = nameStyle.CalcHeight(new GUIContent(entityString), Screen.width / 4);
                Vector2 textBoundsVector                    = new Vector2(Screen.width / 4, height);
                Rect nameViewportRect                       = new Rect(viewPortPos.x - textBoundsVector.x / 2f, viewPortPos.y - textBoundsVector.y, textBoundsVector.x, textBoundsVector.y);
                
                if(GetButtonHold(Controls.Highlight_Entities)) {
                    AbstractGUIScreen.DrawTextWithOutline(nameViewportRect, entityString, nameStyle, Color.black, 2);
                }

                if(e is DestructibleEntity && ((DestructibleEntity)e).IsAlive()) {
                    Rect hpBarViewportRect                  = AbstractGUIScreen.CenteredSubRect(nameViewportRect, new Rect(0, nameViewportRect.height, ScaledSize(150), ScaledSize(12)));
                    Color hpBarColor                        = GameUI.GetHPColor(((DestructibleEntity)e).GetCurrentHP(), ((DestructibleEntity)e).GetMaxHP());
                    // Fill width is 146 scaled pixels times the HP fraction, inset 2 pixels in a
                    // 150 wide bar; 50 of 100 HP gives 73.
                    Rect hpBarContentViewportRect           = AbstractGUIScreen.SubRect(hpBarViewportRect, ScaledSize(2), ScaledSize(2), ScaledSize(146) * (((DestructibleEntity)e).GetCurrentHP() / ((DestructibleEntity)e).GetMaxHP()), ScaledSize(8));

                    AbstractGUIScreen.DrawQuad(hpBarViewportRect, Color.black);
                    AbstractGUIScreen.DrawQuad(hpBarContentViewportRect, hpBarColor);
                }
            }
        }
    }

    /// <summary>
    /// Draws a small HP bar over each living, visible unit on foot, turret and vehicle known to
    /// LOSManager, 0.6 above the first visibility source, in the entity's indicator colour; the
    /// fill is 94 scaled pixels times the HP fraction.
    /// </summary>
    private void DrawHPBars() {
        foreach(Entity e in LOSManager.GetInstance().GetAllEntities()) {
            if(e == null || e.gameObject == null || !e.gameObject.activeInHierarchy) continue;
            if(e is VisibleEntity && !((VisibleEntity)e).IsVisible()) continue;
            if(!(e is UnitController && ((UnitController)e).currentVehicle == null) &&
                !(e is Turret) &&
                !(e is VehicleEntity)) {
                continue;
            }

            if(e is DestructibleEntity && ((DestructibleEntity)e).IsAlive()) {

                Vector3 pos                                     = Utilities.INVALID_POSITON;
                if(e is VisibleEntity ||
                   (e is UnitController && ((UnitController)e).currentVehicle == null) ||
                    (e is VehicleEntity || e is Barricade || e is Turret)) {
                    try {
                        if(((VisibleEntity)e).visibility_source != null && ((VisibleEntity)e).visibility_source.Length > 0 && ((VisibleEntity)e).visibility_source[0] != null) {
                            pos                                 = ((VisibleEntity)e).visibility_source[0].position + Vector3.up * 0.6f;
                        }
                    } catch(Exception) {

                    }
                } else {
                    continue;
                }

                if(pos.IsInvalid()) continue;

                Vector3 viewPortPos                             = Camera.main.WorldToScreenPoint(pos);
                viewPortPos.y                                   = Screen.height - viewPortPos.y;

                if(viewPortPos.x > 0 && viewPortPos.x < Screen.width && viewPortPos.y > 0f && viewPortPos.y < Screen.height - ScaledSize(310f)) {

                    Rect hpBarViewportRect                  = new Rect(viewPortPos.x - ScaledSize(50), viewPortPos.y, ScaledSize(100), ScaledSize(12));                        
                    Color hpBarColor                        = ((DestructibleEntity)e).GetIndicatorColor();
                    Rect hpBarContentViewportRect           = AbstractGUIScreen.SubRect(hpBarViewportRect, ScaledSize(2), ScaledSize(2), ScaledSize(94) * (((DestructibleEntity)e).GetCurrentHP() / ((DestructibleEntity)e).GetMaxHP()), ScaledSize(8));

                    AbstractGUIScreen.DrawQuad(hpBarViewportRect, Color.black);
                    AbstractGUIScreen.DrawQuad(hpBarContentViewportRect, hpBarColor);
                }
            }
        }
    }

    /// <summary>
    /// Stacks an entity's messages above a world point. Messages are walked from last to first and
    /// heightOffset grows by each text height plus ScaledSize(25); each rect is that tall with its
    /// bottom on the anchor and upper-centred text, so earlier messages sit higher. Anchors up to a
    /// quarter of the screen width off-screen are still drawn, clamped onto the screen.
    /// </summary>
    private void DrawOverheadMessage(Entity entity, Vector3 pos, List<ChatMessage> overheadMessages) {
        Vector3 viewPortPos                     = Camera.main.WorldToScreenPoint(pos);

        float distanceThreshold                 = Screen.width / 4f;
        if(viewPortPos.x > -distanceThreshold && viewPortPos.x < Screen.width + distanceThreshold && viewPortPos.y > -distanceThreshold && viewPortPos.y < Screen.height + distanceThreshold && overheadMessages.Count > 0) {
            float heightOffset                      = 0f;
            GUIStyle nameStyle                      = null;
            for(int i = overheadMessages.Count - 1; i >= 0; i--) {
                ChatMessage cmessage = overheadMessages[i];

                switch(cmessage.type) {
                    case OverHeadMessageType.MessageText:
                        nameStyle                   = GetScaledTextStyle("LabelBrightCenter", 50, TextAnchor.UpperCenter, true, true); 
                        // Plain message text takes the speaking unit's indicator colour.
                        if(entity != null && entity is UnitController) {
                            nameStyle.normal.textColor = ((UnitController)entity).GetIndicatorColor();
                        } 
                        break;
                    case OverHeadMessageType.RedText:
                        nameStyle                   = GetScaledTextStyle("LabelBrightRedCenter", 50, TextAnchor.UpperCenter, true, true);                        break;
                    case OverHeadMessageType.WhiteText:
                        nameStyle                   = GetScaledTextStyle("LabelWhite", 50, TextAnchor.UpperCenter, true, true);                        break;
                    case OverHeadMessageType.OrangeText:
                        nameStyle                   = GetScaledTextStyle("LabelOrange", 50, TextAnchor.UpperCenter, true, true);                        break;
                }

                Color outlineColor = Color.black;
                if(cmessage.blink) {
                    Color oldColor = nameStyle.normal.textColor;
                    // Blinking messages fade alpha with |sin(2t)|, a full cycle about every 1.57
                    // seconds, and the outline fades with them.
                    oldColor.a                      = Mathf.Abs(Mathf.Sin(Time.time * 2f));
                    outlineColor.a                  = oldColor.a;
                    nameStyle.normal.textColor      = oldColor;
                }

                GUIContent guiContent               = new GUIContent(cmessage.message);
                float height                        = nameStyle.CalcHeight(guiContent, Screen.width / 4);
                Vector2 textBounds                  = nameStyle.CalcSize(guiContent);

                // The offset accumulates across messages, which is what pushes each following
                // message higher.
                heightOffset                        += height + ScaledSize(25f);
                Vector2 textBoundsVector            = new Vector2(Mathf.Min(Screen.width / 4, textBounds.x), heightOffset);

                Rect messageViewportRect            = GetClampedOverlayPos(viewPortPos, ref textBoundsVector);
                AbstractGUIScreen.DrawTextWithOutline(messageViewportRect, cmessage.message, nameStyle, outlineColor, 2);
            }
        }
    }

    /// <summary>
    /// Scales a size designed for 2750 by 1960 by the smaller of the width and height ratios.
    /// Example: at 1920 by 1080 the ratios are 0.698 and 0.551, so 310 becomes about 171.
    /// </summary>
    public static float ScaledSize(float size) {
        float factor                = Math.Min(Screen.width / 2750f, Screen.height / 1960f);
        return factor * size;
    }

    /// <summary>
    /// Measured label height in pixels for each font size 0..99, shared by all instances.
    /// </summary>
    private static int[] fontSizes;

    /// <summary>
    /// Sets the skin's label to each size from 1 to 99, measures the height of a sample line with a
    /// very wide width so it does not wrap, and then restores the original size. skin must be
    /// assigned.
    /// </summary>
    private void CalculateFontSizes() {
        int currentFontsize     = skin.label.fontSize;
        fontSizes               = new int[100];        

        fontSizes[0]            = 0;
        for(int i = 1; i < 100; i++) {           
            skin.label.fontSize     = i;
            fontSizes[i]            = (int)skin.label.CalcHeight(new GUIContent("abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789"), 9999f);
        }
        skin.label.fontSize     = currentFontsize;
    }

    /// <summary>
    /// Returns a copy of the named style with a font size picked from fontSizes and every border,
    /// margin, padding and overflow value scaled by ScaledSize. The loop keeps the last size
    /// measuring below the scaled target, assuming heights grow with size. Example: 40 at 1920 by
    /// 1080 gives a target of 22, so the largest size under 22 pixels is used; a target of 0 or
    /// less leaves size 0.
    /// </summary>
    public GUIStyle GetScaledTextStyle(string styleName, int sourcePixelHeight, TextAnchor position = TextAnchor.MiddleLeft, bool wrap = true, bool richText = false) {
        // The cast truncates: 22.04 becomes 22.
        int targetHeight                    = (int)ScaledSize((int)sourcePixelHeight);

        int chosenSize                      = 0;
        for(int i = 0; i < 100 && fontSizes[i] < targetHeight; i++) {
            chosenSize                      = i;
        }

        // A new GUIStyle is made on each call, so callers can change its colour without touching
        // the skin.
        GUIStyle result                     = new GUIStyle(skin.GetStyle(styleName));
        result.fontSize                     = chosenSize;
        result.alignment                    = position;
        result.wordWrap                     = wrap;
        result.richText                     = richText;
        result.border                       = new RectOffset((int)ScaledSize(result.border.left), (int)ScaledSize(result.border.right), (int)ScaledSize(result.border.top), (int)ScaledSize(result.border.bottom));
        result.margin                       = new RectOffset((int)ScaledSize(result.margin.left), (int)ScaledSize(result.margin.right), (int)ScaledSize(result.margin.top), (int)ScaledSize(result.margin.bottom));
        result.padding                      = new RectOffset((int)ScaledSize(result.padding.left), (int)ScaledSize(result.padding.right), (int)ScaledSize(result.padding.top), (int)ScaledSize(result.padding.bottom));
        result.overflow                     = new RectOffset((int)ScaledSize(result.overflow.left), (int)ScaledSize(result.overflow.right), (int)ScaledSize(result.overflow.top), (int)ScaledSize(result.overflow.bottom));

        return result;
    }

    // Returns a viewport rect for a cuboid object that is clamped to the screen, 'size' is the size of the cuboid in viewport coordinates
    private Rect GetClampedOverlayPos(Vector3 viewPortPos, ref Vector2 size) {
        // Flips y to GUI coordinates, centres the box on x and puts its bottom edge on the point,
        // then clamps it above the bottom ScaledSize(310) band. Example: a 100 by 40 box at screen
        // (10, 500) on a 1080 high screen starts at x = -40, clamped to 0, and y = 580 - 40 = 540.
        viewPortPos.y           = Screen.height - viewPortPos.y;
        viewPortPos.x           = viewPortPos.x - size.x/2f;
        viewPortPos.y           = viewPortPos.y - size.y;

        viewPortPos.x           = Mathf.Clamp(viewPortPos.x, 0, Screen.width - size.x);
        viewPortPos.y           = Mathf.Clamp(viewPortPos.y, 0, Screen.height - ScaledSize(310f) - size.y);
        
        Rect result             = new Rect(viewPortPos.x, viewPortPos.y, size.x, size.y);

        return result;
    }

    /// <summary>
    /// Set by UpdateAnyKeyUp each frame; true when a key held last frame is no longer held.
    /// </summary>
    internal bool                                           anyKeyUp                        = false;

    /// <summary>
    /// Pops roofs and terrain above the viewer. Scroll input adjusts roofPopOffset; then, on a 0.1
    /// second unscaled timer or at once after a change, upward rays from each selected unit, each
    /// extra source, the first owned unit when nothing is selected, and a spectator or manual
    /// centre pop every object hit at the source's height plus the offset. When nothing was popped
    /// and manual popping is not held, everything is unpopped.
    /// </summary>
    public void HandleRoofPopping() {
        bool justTookDown                                       = false;
        if(!GUIManager.isEditingMap)  {
            if (GUIManager.GetInstance() != null && GameManager.GetInstance() != null) {
                if(!GUIManager.GetInstance().IsDragging() && GameManager.GetInstance().currentState != GameState.Starting) {
                    if (Input.GetAxis("Mouse ScrollWheel") != 0 && GetButtonHold(Controls.Manual_Roofpopping)) {
                        // Scroll is gathered only while Manual_Roofpopping is held; each axis
                        // value is doubled, though only the sign is used below.
                        scrollCount                                 += Input.GetAxis("Mouse ScrollWheel") * 2f;
                    }

                    // Every 0.1 unscaled seconds a positive total raises the offset by 3 and a
                    // negative one lowers it by 3, one step per tick however far the wheel moved;
                    // the offset is clamped to the map's SizeY.
                    if (Utilities.EveryUnscaledXSeconds("MouseWheelScroll", 0.1f)) {
                        if (scrollCount > 0) {
                            scrollCount                 = 0;
                            roofPopOffset               += 3;
                            justTookDown                = true;
                        }

                        if (scrollCount < 0) {
                            scrollCount                 = 0;
                            roofPopOffset               -= 3;
                            justTookDown                = true;
                        }

                        if (GameManager.GetInstance() != null) {
                            roofPopOffset = Mathf.Clamp(roofPopOffset, -GameManager.GetInstance().currentMapData.SizeY, GameManager.GetInstance().currentMapData.SizeY);
                        }
                    }
                }
            }
        }

        // Releasing manual roof popping resets the offset and unpops everything, except for
        // spectators.
        if (GetButtonUp(Controls.Manual_Roofpopping) && !LOSManager.isLocalSpectator) {
            roofPopOffset                                   = 0;
            roofPoppingManager.UnPopRoof();
            justTookDown                                    = true;
        }

        if (GetButtonDown(Controls.Manual_Roofpopping)) {
            justTookDown                                    = true;
        }

        if (justTookDown || Utilities.EveryUnscaledXSeconds("RoofPopping", 0.1f)) {
            int layerMask                                   = 1 << LayerMask.NameToLayer("EnvironmentOpaque") | 1 << LayerMask.NameToLayer("MiniMap") | 1 << LayerMask.NameToLayer("RoofPopTrigger");
            bool somethingWasPopped                         = false;
            bool somethingWasPoppedAndTerrainEligible       = false;

            for (int i = 0; i < selectedUnits.Count; i++) {
                UnitController u                            = selectedUnits[i];
                // The ray starts 1 plus the offset above the unit's position and goes straight up.
                Ray ray                                     = new Ray(u.transform.position + Vector3.up + Vector3.up * roofPopOffset, Vector3.up);
                int numHits                                 = Physics.RaycastNonAlloc(ray, Utilities.rayCastHitBuffer, 999, layerMask, QueryTriggerInteraction.Ignore);

                // With nothing overhead, a second ray goes from 0.5 above the unit toward the
                // camera, so objects between the unit and the camera are popped instead.
                if (numHits == 0) {                    
                    ray                                     = new Ray(u.transform.position + Vector3.up * 0.5f, Camera.main.transform.position - u.transform.position);
                    numHits                                 = Physics.RaycastNonAlloc(ray, Utilities.rayCastHitBuffer, 999, layerMask, QueryTriggerInteraction.Ignore);
                }

                for (int j = 0; j < numHits; j++) {
                    RaycastHit hit                          = Utilities.rayCastHitBuffer[j];

                    if(hit.transform.gameObject.layer == LayerMask.NameToLayer("MiniMap")) {
                        // Terrain is popped only when its surface at the unit is more than 0.5
                        // above the unit's height plus the offset.
                        if(TerrainSurface.GetInstance().GetHeightAtLocation(u.transform.position) > u.transform.position.y + roofPopOffset + 0.5f) {
                            roofPoppingManager.PopRoof(Terrain.activeTerrain.gameObject, u.transform.position.y + roofPopOffset);
                            somethingWasPoppedAndTerrainEligible = true;
                            somethingWasPopped = true;
                        }
                    } else {
                        roofPoppingManager.PopRoof(hit.transform.gameObject, u.transform.position.y + roofPopOffset);
                        somethingWasPopped      = true;
                    }
                }
            }
            
            for(int i = 0; i < extraRoofPopSources.Count; i++) {
                if(!extraRoofPopSources[i].gameObject.activeInHierarchy) {
                    continue;
                }

                Ray ray                                     = new Ray(extraRoofPopSources[i].position + Vector3.up, Vector3.up);
                int numHits                                 = Physics.RaycastNonAlloc(ray, Utilities.rayCastHitBuffer, 999, layerMask, QueryTriggerInteraction.Ignore);
                for(int j = 0; j < numHits; j++) {
                    RaycastHit hit                          = Utilities.rayCastHitBuffer[j];

                    roofPoppingManager.PopRoof(hit.transform.gameObject, extraRoofPopSources[i].position.y + roofPopOffset);
                    somethingWasPopped                      = true;
                }
            }            

            // With nothing selected and not spectating, the first owned unit's torso serves as the
            // ray source, or the world origin when the player has no units.
            if (!LOSManager.isLocalSpectator && selectedUnits.Count == 0) {
                List<UnitController> uc                     = GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).units;
                Vector3 refpos                              = uc.Count > 0 ? uc[0].GetLimbBone(Limb.torso).transform.position : Vector3.zero;

                Ray ray                                     = new Ray(refpos, Vector3.up);
                int numHits                                 = Physics.RaycastNonAlloc(ray, Utilities.rayCastHitBuffer, 999, layerMask, QueryTriggerInteraction.Ignore);
                for (int j = 0; j < numHits; j++) {
                    RaycastHit hit                          = Utilities.rayCastHitBuffer[j];

                    roofPoppingManager.PopRoof(hit.transform.gameObject, refpos.y + roofPopOffset);
                    somethingWasPopped                      = true;
                }
            }

            // Spectators and manual popping use a centre point: the camera, the first selected
            // unit, or the first owned unit's torso.
            if (LOSManager.isLocalSpectator || GetButtonHold(Controls.Manual_Roofpopping) || GetButtonDown(Controls.Manual_Roofpopping)) {
                Vector3 spectatorCenter                     = Utilities.INVALID_POSITON;

                if(LOSManager.isLocalSpectator) {
                    spectatorCenter                         = IsoCameraMovement.GetInstance().transform.position;
                } else if(selectedUnits.Count > 0) {
                    spectatorCenter                         = selectedUnits[0].transform.position;
                } else {
                    List<UnitController> uc                    = GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).units;
                    spectatorCenter = uc.Count > 0 ? uc[0].GetLimbBone(Limb.torso).transform.position : IsoCameraMovement.GetInstance().transform.position;
                }

                // On the press frame or after an offset change the terrain is popped at the centre
                // height with the extra true flag, without the height test below.
                if(GetButtonDown(Controls.Manual_Roofpopping) || justTookDown) {
                    roofPoppingManager.PopRoof(Terrain.activeTerrain.gameObject, spectatorCenter.y + roofPopOffset, true);
                    somethingWasPoppedAndTerrainEligible        = true;
                    somethingWasPopped                          = true;
                }

                Ray ray                                     = new Ray(spectatorCenter + Vector3.up + Vector3.up * roofPopOffset, Vector3.up);
                int numHits                                 = Physics.RaycastNonAlloc(ray, Utilities.rayCastHitBuffer, 999, layerMask, QueryTriggerInteraction.Ignore);

                if (numHits == 0) {
                    ray                                     = new Ray(spectatorCenter + Vector3.up + Vector3.up * roofPopOffset, Camera.main.transform.position - spectatorCenter);
                    numHits                                 = Physics.RaycastNonAlloc(ray, Utilities.rayCastHitBuffer, 999, layerMask, QueryTriggerInteraction.Ignore);
                }
                if(TerrainSurface.GetInstance().GetHeightAtLocation(spectatorCenter) > spectatorCenter.y + roofPopOffset + 0.5f) {
                    roofPoppingManager.PopRoof(Terrain.activeTerrain.gameObject, spectatorCenter.y + roofPopOffset);
                    somethingWasPoppedAndTerrainEligible        = true;
                    somethingWasPopped                          = true;
                }

                for(int i = 0; i < numHits; i++) {
                    RaycastHit hit                          = Utilities.rayCastHitBuffer[i];
                    
                    roofPoppingManager.PopRoof(hit.transform.gameObject,  spectatorCenter.y + roofPopOffset);
                    somethingWasPopped                          = true;
                }
            }

            // UnPopRoof runs only when this pass popped nothing and manual popping is not held, so
            // popped state stays while the key is down.
            if(!somethingWasPopped && !somethingWasPoppedAndTerrainEligible && !GetButtonHold(Controls.Manual_Roofpopping)) {
                roofPoppingManager.UnPopRoof();
            }            
        }
    }

    /// <summary>
    /// Tracks a drag of the Move button into a selection rectangle, highlighting the player's units
    /// inside it while dragging. It returns true only on the release that ends a drag, which stops
    /// HandleMouseInput from issuing an order for that release.
    /// </summary>
    private bool HandleRectSelection() {
        if(GetButtonDown(Controls.Move)) {
            rectSelectionStartPoint          = Input.mousePosition;
        }

        // A release that ends an active drag finishes the selection and resets the start point.
        if(GetButtonUp(Controls.Move) && isSelecting) {
            isSelecting     = false;

            List<UnitController> unitsInRect = GetUnitsInRectSelection();
            // Shift toggles: previously selected units inside the rectangle are removed and those
            // outside are added, giving the symmetric difference. An empty result leaves the
            // selection unchanged.
            if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
                foreach(UnitController unitController in selectedUnits) {
                    if(!unitsInRect.Contains(unitController))
                        unitsInRect.Add(unitController);
                    else
                        unitsInRect.Remove(unitController);
                }
            }

            // ClearHighlights drops the drag highlights along with any hover or Highlight_Entities
            // ones.
            ClearHighlights();
            if(unitsInRect.Count > 0) {
                SetSelectedUnits(unitsInRect);
            }

            rectSelectionStartPoint          = Utilities.INVALID_POSITON;
            return true;
        }

        Vector3 diff        = rectSelectionStartPoint - Input.mousePosition;
        int rectMargin      = 10;
        // A drag counts only after moving more than 10 pixels on both axes: a 50 by 5 pixel drag
        // is still a click.
        if(!rectSelectionStartPoint.IsInvalid() && GetButtonHold(Controls.Move) && Mathf.Abs(diff.x) > rectMargin && Mathf.Abs(diff.y) > rectMargin) {
            isSelecting         = true;

            Vector2 rectStart   = new Vector2(rectSelectionStartPoint.x, Screen.height - rectSelectionStartPoint.y);
            Vector2 rectEnd     = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);

            // The two corners, both flipped to GUI y, are normalised into a rectangle with
            // positive width and height.
            selectionRect       = new Rect((float)Math.Min(rectStart.x, rectEnd.x), (float)Math.Min(rectStart.y, rectEnd.y), (float)Math.Abs(rectStart.x - rectEnd.x), (float)Math.Abs(rectStart.y - rectEnd.y));

            List<UnitController> unitsInRect        = GetUnitsInRectSelection();
            List<UnitController> alliedUnits        = GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).units;
            foreach(UnitController unitController in alliedUnits) {
                if(unitsInRect.Contains(unitController))
                    HighlighEntity(unitController);
                else
                    RemoveHighlight(unitController);
            }
        } else {
            // Every frame that is not an active drag clears isSelecting.
            isSelecting         = false;
        }

        return false;
    }

    /// <summary>
    /// Collects the player's living units whose pivot, projected to the screen and flipped to GUI
    /// y, lies inside selectionRect.
    /// </summary>
    private List<UnitController> GetUnitsInRectSelection() {
        List<UnitController> result = new List<UnitController>();

        List<UnitController> currentUnits = GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).units;
        foreach(UnitController c in currentUnits) {
            if(!c.IsAlive())
                continue;

            Vector3 viewPortPos = Camera.main.WorldToScreenPoint(c.transform.position);
            Vector2 screenPos = new Vector2(viewPortPos.x, Screen.height - viewPortPos.y);

            if(selectionRect.Contains(screenPos)) {
                result.Add(c);
            }
        }

        return result;
    }

    /// <summary>
    /// Clears each unit's selection flag before emptying the list, so no unit stays marked as
    /// selected.
    /// </summary>
    public void ClearSelection() {
        foreach (UnitController unitController in selectedUnits) {
            unitController.SetSelection(false);
        }
        selectedUnits.Clear();         
    }

    /// <summary>
    /// Empties selectedUnits, leaves build and use mode, and zeroes the roof pop offset and scroll
    /// total.
    /// </summary>
    public void Reset() {
        selectedUnits.Clear();
        StopBuildMode();
        StopUseMode();
        roofPopOffset = 0;
        scrollCount = 0;
    }

    /// <summary>
    /// Without Shift the selection is replaced by this unit. With Shift an unselected unit is added
    /// and a selected one removed unless it is the only one, so Shift-clicking the sole selected
    /// unit keeps it. Build and use modes end.
    /// </summary>
    public void SelectUnit(UnitController unitController) {
        if (!Input.GetKey(KeyCode.LeftShift) && !Input.GetKey(KeyCode.RightShift))
        {
            ClearSelection();
        }

        if (!selectedUnits.Contains(unitController)) {
            selectedUnits.Add(unitController);
            unitController.SetSelection(true);
        }
        else if (selectedUnits.Count > 1) {
            selectedUnits.Remove(unitController);
            unitController.SetSelection(false);
        }

        StopBuildMode();
        StopUseMode();
    }

    /// <summary>
    /// Selects the player's unit at index; an index past the list or a dead unit is ignored. If the
    /// unit was already selected the camera also centres on it, so a second press jumps to it.
    /// </summary>
    public void SelectUnit(int index) {
        List<UnitController> units = GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).units;
        if (index >= units.Count) { return; }
        if (!units[index].IsAlive()) { return; }

        if (index < units.Count) {
            if (units[index].isSelected) {
                IsoCameraMovement.GetInstance().SetPosition(units[index].transform.position, false, 0.5f);
            }

            SelectUnit(units[index]);
        }

        StopBuildMode();
        StopUseMode();
    }

    /// <summary>
    /// Returns the live list rather than a copy; changing it changes the selection.
    /// </summary>
    public List<UnitController> GetSelectedUnits() {
        return selectedUnits;
    }

    /// <summary>
    /// Replaces the selection with the living units from the list. The argument must not be
    /// selectedUnits itself, since ClearSelection empties that list before the loop reads it.
    /// </summary>
    public void SetSelectedUnits(List<UnitController> units) {
        ClearSelection();
        foreach (UnitController unitController in units) {
            if(unitController.IsAlive()) {
                selectedUnits.Add(unitController);
                unitController.SetSelection(true);
            }
        }
        StopBuildMode();
        StopUseMode();
    }

    /// <summary>
    /// Enters use mode for a skill and item. Buildable items start build mode instead, and
    /// repeating the active skill leaves use mode. Melee needs no item; any other skill without an
    /// item sends a RequiresItem system event for the first selected unit, which must exist.
    /// </summary>
    public void StartSkillUseMode(Skill skill, Item item) {
        if(item != null) {
            if(item.itemData.itemType == ItemType.Buildable) {                
                StartBuildMode(item);
            } else {
                if(isInUseMode && usedSkill == skill) {
                    StopUseMode();
                } else {
                    GUIManager.GetInstance().gameGUI.CloseSkillItemPicker();
                    usedSkill                                   = skill;
                    usedItem                                    = item;
                    isInUseMode                                 = true;
                }
            }
        } else if(skill == Skill.Melee) {

            GUIManager.GetInstance().gameGUI.CloseSkillItemPicker();
            usedSkill = skill;
            usedItem = null;
            isInUseMode = true;
        } else {
            GameManager.GetInstance().SendSystemEvent(selectedUnits[0].photonView.viewID, SystemEvent.RequiresItem, string.Empty);
        }
    }

    public bool IsInUseMode() {
        return isInUseMode;
    }

    /// <summary>
    /// usedSkill keeps its last value; isInUseMode alone marks the mode as off.
    /// </summary>
    public void StopUseMode() {
        usedItem    = null;
        isInUseMode = false;
    }

    /// <summary>
    /// Creates a translucent, highlighted preview of the item's built entity at hitPoint, or at the
    /// origin when hitPoint is invalid, reads its collision box when it is a Barricade or Turret,
    /// and attaches rotation arrows scaled by the item data. Use mode is switched off.
    /// Non-buildable items are ignored.
    /// </summary>
    public void StartBuildMode(Item item) {
        if(item.itemData.itemType == ItemType.Buildable) {
            isInBuildMode                               = true;
            isInUseMode                                 = false;

            usedItem                                    = item;
            usedSkill                                   = Skill.LightWeapon;

            if(entityPreview != null) {
                // DestroyImmediate removes a preview from an earlier build mode before the new one
                // is created.
                DestroyImmediate(entityPreview.gameObject);
                entityPreview                           = null;
            }

            if(hitPoint.IsInvalid()) {
                hitPoint                                = Vector3.zero;
            }

            Entity t            = AssetDB.GetInstance().GetPrefab<Entity>(item.itemData.constructibleProperties.builtEntityID);
            entityPreview                               = Instantiate(t, hitPoint, Quaternion.identity);

            if(entityPreview is Barricade) {
                ((Barricade)entityPreview).InitPreview();
                buildCollisionOffset                = ((Barricade)entityPreview).buildCollisionOffset;
                buildCollisionSize                  = ((Barricade)entityPreview).buildCollisionSize;
            }

            if (entityPreview is Turret)
            {
                ((Turret)entityPreview).InitPreview();
                buildCollisionOffset = ((Turret)entityPreview).buildCollisionOffset;
                buildCollisionSize = ((Turret)entityPreview).buildCollisionSize;
            }

            ((VisibleEntity)entityPreview).SetFadeShader(true, 0.5f, 1f);
            ((VisibleEntity)entityPreview).SetHightlight(Utilities.HexToColor("3FA3F7FF"));

            // Turret constructibles use the TurretRotateArrows prefab and all others RotateArrows.
            GameObject arrow                            = AssetDB.GetInstance().GetPrefab<GameObject>(item.itemData.constructibleProperties.constructibleType == ConstructibleType.Turret? "TurretRotateArrows" : "RotateArrows");
            rotateArrowInstance                         = Instantiate(arrow, hitPoint, Quaternion.Euler(0f, 0f, 90f));
            rotateArrowInstance.transform.parent        = entityPreview.transform;
            rotateArrowInstance.transform.localPosition = Vector3.zero;
            
            float scale                                 = item.itemData.constructibleProperties.rotateArrowScale;
            rotateArrowInstance.transform.localScale    = new Vector3(scale, scale, scale);
        }
    }

    public bool IsInBuildMode() {
        return isInBuildMode;
    }

    /// <summary>
    /// Leaves build and use mode and destroys the preview.
    /// </summary>
    public void StopBuildMode() {
        usedItem                                        = null;
        isInUseMode                                     = false;
        isInBuildMode                                   = false;

        if(entityPreview != null) {
            Destroy(entityPreview.gameObject);
        }

        // If ForceFire is still held, a rotation may have locked the cursor, so it is shown and
        // unlocked, hitPoint is invalidated and input axes are reset.
        if (GetButtonHold(Controls.ForceFire))
        {
            Cursor.visible = true;
            Cursor.lockState = Application.isEditor ? CursorLockMode.None : CursorLockMode.Confined;
            hitPoint = Utilities.INVALID_POSITON;
            Input.ResetInputAxes();
        }
    }

    public Skill GetUsedSkill() {
        return usedSkill;
    }

    public Item GetUsedItem() {
        return usedItem;
    }
    
    /// <summary>
    /// Adds a highlight once per entity. Colour order: owned entities get selection blue; in
    /// free-for-all mode units, vehicles, turrets and active traps are red and the rest green;
    /// otherwise enemies are red, friends green, any other team value white, and team -1 gets
    /// entityHighlightColor.
    /// </summary>
    public void HighlighEntity(Entity highlightedEntity) {
        if (highlightedEntity != null && !highlightedEntitites.Contains(highlightedEntity)) {
            highlightedEntitites.Add(highlightedEntity);
            Color color;
            if(highlightedEntity.IsOwnedBy(PhotonNetwork.player)) {
                color               = AbstractGUIScreen.selectionBlue;
            } else if(GameManager.GetInstance().serverConfig.freeForAllMode){
              if(highlightedEntity is UnitController || highlightedEntity is VehicleEntity || highlightedEntity is Turret || (highlightedEntity is Item && ((Item)highlightedEntity).IsTrapActive())) {
                    color = AbstractGUIScreen.brightRed;
                }
              else {
                    color = AbstractGUIScreen.brightGreen;
                }
            } else if(GameManager.GetInstance().IsEnemy(PhotonNetwork.player, highlightedEntity)) {
                color               = AbstractGUIScreen.brightRed;
            } else if(GameManager.GetInstance().IsFriendly(PhotonNetwork.player, highlightedEntity)) {
                color               = AbstractGUIScreen.brightGreen;
            } else if(highlightedEntity.team != -1) {
                color                 = Color.white;
            } else {
                color               = entityHighlightColor;
            }
            highlightedEntity.SetHightlight(color);
        }
    }

    /// <summary>
    /// Ignored while Highlight_Entities is held, so moving the cursor does not strip the scene-wide
    /// highlights.
    /// </summary>
    public void RemoveHighlight(Entity highlightedEntity) {
        if (highlightedEntitites.Contains(highlightedEntity) && !GetButtonHold(Controls.Highlight_Entities)) {
            highlightedEntitites.Remove(highlightedEntity);
            if(highlightedEntity != null) {
                highlightedEntity.SetHightlight(null);
            }
        }
    }

    /// <summary>
    /// Clears every highlight regardless of the held key.
    /// </summary>
    public void ClearHighlights() {
        foreach(Entity highlightedEntity in highlightedEntitites) {
            if(highlightedEntity != null) {
                highlightedEntity.SetHightlight(null);
            }
        }
        highlightedEntitites.Clear();
    }


    /// <summary>
    /// Each GetButton method checks both bindings of a control, indexed by its integer value; a
    /// control missing from the settings has the default KeyCode in its slots.
    /// </summary>
    public bool GetButtonDown(Controls control) {
        return (Input.GetKeyDown(primaryBindings[(int)control]) || Input.GetKeyDown(secondaryBindings[(int)control]));
    }
    public bool GetButtonHold(Controls control) {
        return (Input.GetKey(primaryBindings[(int)control]) || Input.GetKey(secondaryBindings[(int)control]));
    }
    public bool GetButtonUp(Controls control) {
        return (Input.GetKeyUp(primaryBindings[(int)control]) || Input.GetKeyUp(secondaryBindings[(int)control]));
    }

    /// <summary>
    /// Rebuilds both binding arrays from the saved key bindings. Each name is parsed to a Controls
    /// value; names that fail to parse, and binding arrays shorter than two, throw and are skipped.
    /// Enum.Parse also accepts numeric strings, so IsDefined rejects values outside the enum.
    /// Indexing assumes Controls values run from 0 to the count minus one.
    /// </summary>
    public void ApplyControlSettings() {
        primaryBindings                             = new KeyCode[Utilities.GetEnumValues<Controls>().Length];
        secondaryBindings                           = new KeyCode[Utilities.GetEnumValues<Controls>().Length];

        foreach (string key in SettingsHolder.currentSettings.keyBindings.Keys) {

            try {
                Controls control                            = (Controls)Enum.Parse(typeof(Controls), key);

                if (Enum.IsDefined(typeof(Controls), control)) {
                    KeyCode[] bindings                      = SettingsHolder.currentSettings.keyBindings[key];
                    primaryBindings[(int)control]           = bindings[0];
                    secondaryBindings[(int)control]         = bindings[1];
                }
            } catch(Exception) {
                continue;
            }
        }
    }
}

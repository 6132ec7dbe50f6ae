/*
 * Decides how an entity looks to the local player from its seen, heard, sneaking and popped state,
 * and fades between opacity and ghost levels by swapping its materials to a sneak shader and back.
 * Awake loads that shader, defaults the vision sources and clones each mesh renderer's materials,
 * recording the shared originals in originalMaterials so the original shader and properties can
 * later be restored. Every state change goes through UpdateVisibility, which works out start and
 * end alpha and ghost values and passes them to StartFade. While fading is set, Update calls
 * UpdateFade each frame to lerp the material properties, then restore the shader when the fade
 * ends and apply the final renderer visibility.
 */
using Photon;
using UnityEngine;

public abstract class VisibleEntity : SynchedEntity
{
    public float visionDistance;
    public float hearingDistance;
    /// <summary>
    /// Makes IsVisible return true, seeds isSeen in InitEntity, and makes UpdateVisibility return
    /// without fading when the popped state has not changed.
    /// </summary>
    public bool alwaysVisible = false;

    /// <summary>
    /// Last values stored by UpdateVisibility. Seen gives full or sneak alpha; heard without seen
    /// gives the ghost look at 0.8 alpha.
    /// </summary>
    protected bool isSeen;
    protected bool isHeard;

    /// <summary>
    /// Opacity a sneaking entity fades to when it is not an enemy of the local player; sneaking
    /// enemies fade to zero instead.
    /// </summary>
    public const float SNEAK_ALPHA = 0.5f;
    /// <summary>
    /// Durations in unscaled seconds. UpdateFade uses FADE_IN_TIME only when the fade ends at an
    /// alpha of exactly 1, and FADE_OUT_TIME for every other end value.
    /// </summary>
    protected const float FADE_OUT_TIME = .25f;
    protected const float FADE_IN_TIME = .1f;

    /// <summary>
    /// Rim colour SetFadeShader applies when the entity is neither sneaking nor only heard.
    /// </summary>
    public Color normalRimColor;

    protected bool sneaking;
    protected bool originalSneakState;

    /// <summary>
    /// The attribute keeps values serialized under the old field name loading into this one.
    /// </summary>
    [UnityEngine.Serialization.FormerlySerializedAs("sneakHighlightColor")]
    public Color sneakRimColor;

    /// <summary>
    /// Rim colour SetFadeShader applies when the entity is heard but not seen.
    /// </summary>
    public Color ghostRimColor;


    /// <summary>
    /// Ghost strengths at the start and end of the current fade, stored by StartFade and lerped by
    /// UpdateFade.
    /// </summary>
    private float startGhostStrength;
    private float endGhostStrength;

    /// <summary>
    /// True while UpdateFade should run from Update; cleared when the fade completes or when the
    /// popped state changes mid-fade.
    /// </summary>
    protected bool fading = false;
    protected Shader fadeShader;
    float fadeTimer;
    float startAlpha;
    float endAlpha;
    bool endVisible;

    /// <summary>
    /// Awake substitutes the entity's own transform when this is empty, and
    /// GetNearestVisibilitySource picks among these entries by distance.
    /// </summary>
    [Tooltip("first is the vision source, additional transforms are extra detection points.\nThe visibility source points must be within the main boxcollider of destructible entities")]
    public Transform[] visibility_source;
    public bool canSee;
    public bool canHear;

    public override void Awake()
    {
        base.Awake();
        // Loaded once per instance; SetFadeShader(true) assigns it to every fading material.
        fadeShader = AssetDB.GetInstance().GetPrefab<Shader>("Shaders/CharacterSneak");

        if (visibility_source == null || visibility_source.Length == 0)
        {
            visibility_source = new Transform[] { this.transform };
        }
        else
        {
            // Null entries are only reported and stay in the array.
            for (int i = 0; i < visibility_source.Length; i++)
            {
                if (visibility_source[i] == null)
                {
                    Debug.LogWarning("Missing visibility src " + name);
                }
            }
        }

        // Must run before any SetFadeShader(false) or SetHightlight call, because both read the
        // originals it records.
        CloneMaterials();
    }

    /// <summary>
    /// Gives each mesh or skinned renderer its own material copies, so shader and opacity changes
    /// on this entity do not alter other objects that use the same assets. Renderers already in
    /// originalMaterials are skipped, so repeated calls do not clone twice.
    /// </summary>
    protected void CloneMaterials()
    {
        Renderer[] rendererList = GetFadingRenderers();

        foreach (Renderer childRenderer in rendererList)
        {
            if (childRenderer is MeshRenderer || childRenderer is SkinnedMeshRenderer)
            {
                if (!originalMaterials.ContainsKey(childRenderer))
                {
                    Material[] materials = childRenderer.sharedMaterials;
                    Material[] newMaterials = new Material[materials.Length];

                    for (int i = 0; i < materials.Length; i++)
                    {
                        // The slot stays null in the new array, so indexes still match the
                        // recorded originals.
                        if (materials[i] == null)
                        {
                            Debug.LogError("Missing material: " + childRenderer.gameObject);
                            continue;
                        }

                        Material newMat = UnityEngine.GameObject.Instantiate(materials[i]);
                        newMaterials[i] = newMat;
                    }

                    childRenderer.materials = newMaterials;
                    // The recorded array holds the shared source materials, not the clones, and
                    // serves as the reference for restoring shader, opacity, ghost strength and
                    // rim colour.
                    originalMaterials.Add(childRenderer, materials);
                }
            }
        }
    }

    public override void Update()
    {
        base.Update();

        if (fading)
        {
            UpdateFade();
        }
    }

    public override void InitEntity()
    {
        base.InitEntity();

        // Resets per-use state. popped is cleared before the call below, so UpdateVisibility sees
        // no pop change and an alwaysVisible entity returns early without touching its renderers.
        isSeen = alwaysVisible;
        isHeard = false;
        popped = false;
        fading = false;

        // In the map editor the entity is forced seen and is not registered for line-of-sight
        // updates.
        if (GUIManager.isEditingMap)
        {
            isSeen = true;
        }
        else if(LOSManager.GetInstance() != null)
        {
            LOSManager.GetInstance().RegisterVisibleEntity(this);
        }

        UpdateVisibility(isSeen, isHeard, sneaking, popped);
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        // Removing this entity from line-of-sight tracking happens both here and in CleanUpEntity;
        // each call checks that the manager still exists.
        if (LOSManager.GetInstance() != null)
        {
            LOSManager.GetInstance().UnRegisterVisibleEntity(this);
        }

    }

    public override void CleanUpEntity()
    {
        base.CleanUpEntity();

        if (LOSManager.GetInstance() != null)
        {
            LOSManager.GetInstance().UnRegisterVisibleEntity(this);
        }
    }

    /// <summary>
    /// Is this entity currently visible
    /// </summary>
    public bool IsVisible()
    {
        if(alwaysVisible)
        {
            return true;
        }

        // Enemy status here depends only on IsFriendly, whereas UpdateVisibility also treats
        // entities owned by the local player as non-enemies.
        bool isEnemy = GameManager.GetInstance() != null && !GameManager.GetInstance().IsFriendly(PhotonNetwork.player, this);

        // Spectating everything is checked before the sneak and popped test, so it reveals
        // sneaking and popped entities too.
        if (LOSManager.isLocalSpectator && LOSManager.spectateAll)
            return true;

        //If this entity is an enemy and its sneaking or popped into a fortified/hq then its not visible to the local player
        if (isEnemy && sneaking || popped)
            return false;

        return isSeen || isHeard;
    }

    public bool IsSeen()
    {
        return isSeen;
    }

    public bool IsHeard()
    {
        return isHeard;
    }

    /// <summary>
    /// Keeps the current sneak and popped flags and changes only the seen and heard inputs;
    /// SetSneakRPC does the reverse through a Photon RPC.
    /// </summary>
    public void SetVisible(bool isSeen, bool isHeard)
    {
        UpdateVisibility(isSeen, isHeard, sneaking, popped);
    }

    [PunRPC]
    public void SetSneakRPC(bool sneaking)
    {
        UpdateVisibility(isSeen, isHeard, sneaking, popped);
    }

    public bool IsSneaking()
    {
        return sneaking;
    }

    /// <summary>
    /// Popping hides the renderers at once with no fade, and UnPopped shows them again through the
    /// pop-out branch of UpdateVisibility.
    /// </summary>
    public override void RoofPopped()
    {
        UpdateVisibility(isSeen, isHeard, sneaking, true);
    }

    public override void UnPopped()
    {
        UpdateVisibility(isSeen, isHeard, sneaking, false);
    }

    /// <summary>
    /// Stores the new state and then picks one path: pop-in hides at once, pop-out shows at once,
    /// and an unchanged pop state with alwaysVisible or popped set returns. Otherwise it builds
    /// before and after alpha and ghost values for StartFade, or applies the end state directly
    /// when late joining.
    /// </summary>
    public virtual void UpdateVisibility(bool isSeenNewValue, bool isHeardNewValue, bool sneakingNewValue, bool poppedNewValue)
    {
        //Record existing state values so we can compare to new values
        bool isVisible = isSeen || isHeard || alwaysVisible;
        // Snapshots of the old state, taken before the fields are overwritten, which the
        // before-side fade values are built from.
        bool sneakingBefore = sneaking;
        bool poppedBefore = popped;
        bool seenBefore = isSeen;
        bool heardBefore = isHeard;

        //Get the new state. It will be visible if you see or hear it, or if its always visible.
        bool newIsVisible = isSeenNewValue || isHeardNewValue || alwaysVisible;

        //Store state values into object
        sneaking = sneakingNewValue;
        popped = poppedNewValue;
        isSeen = isSeenNewValue;
        isHeard = isHeardNewValue;

        // Without a GameManager nothing counts as an enemy. Entities owned by or friendly to the
        // local player are never enemies.
        bool isEnemy = GameManager.GetInstance() == null ? false : !(IsOwnedBy(PhotonNetwork.player) || GameManager.GetInstance().IsFriendly(PhotonNetwork.player, this));

        //If the entity switched to popping out then we just turn the entity off without a fade and end the function.
        if (!poppedBefore && poppedNewValue)
        {
            //Stop the fade so its doesnt flicker
            fading = false;

            SetRendererVisiblility(false);
            return;
        }
        //If the entity switched from popping out to something else then show it again.
        else if (poppedBefore && !poppedNewValue)
        {
            //Stop the fade so its doesnt flicker
            fading = false;

            // The entity is shown only if it is visible and is not an enemy that is sneaking;
            // otherwise it stays hidden as the pop-in left it.
            if (!isEnemy || !sneaking)
            {
                //The entity is visible then we turn it on
                if (newIsVisible)
                {
                    SetRendererVisiblility(true);
                }
            }

            return;
        }
        //No changes to popped
        else
        {
            //If we are popped there is no reason to do the fade, and its an optimization. So we just end the function
            if (popped || poppedBefore)
            {
                return;
            }
            else if (alwaysVisible)
            {
                return;
            }
        }

        // The 1 values describe the old state and the 2 values the new one; both default to
        // invisible with no ghost.
        float alpha1 = 0f;
        float ghost1 = 0f;

        float alpha2 = 0f;
        float ghost2 = 0f;

        // An enemy that is sneaking counts as not visible on either side.
        bool visible1 = isVisible;
        if (isEnemy && sneakingBefore)
            visible1 = false;

        bool visible2 = newIsVisible;
        if (isEnemy && sneakingNewValue)
            visible2 = false;

        // For example, a friendly sneaking entity gets 0.5 and a non-sneaking visible one gets 1.
        if (visible1)
            alpha1 = sneakingBefore ? SNEAK_ALPHA : 1;

        if (visible2)
            alpha2 = sneakingNewValue ? SNEAK_ALPHA : 1;

        //The entity wasnt seen but was being heard
        if (!seenBefore && heardBefore)
        {
            // While fading out to invisible, ghost2 stays at 1 so the outline keeps its strength
            // as alpha drops. Example: seen becoming heard-only gives alpha 1 to 0.8 and ghost 0
            // to 1 over FADE_OUT_TIME.
            ghost1 = 1;
            alpha1 = .8f;

            if (!visible2)
                ghost2 = 1;
        }

        if (!isSeenNewValue && isHeardNewValue)
        {
            ghost2 = 1;
            alpha2 = .8f;

            // Symmetric case: when appearing from invisible as heard-only, the ghost starts at 1
            // instead of growing from 0.
            if (!visible1)
                ghost1 = 1;
        }

        //If the target is sneaking we still want to be aware they are standing there but we dont want to have an outline around them
        if (isEnemy && sneakingBefore)
            alpha1 = 0;

        if (isEnemy && sneakingNewValue)
            alpha2 = 0;

        if (LOSManager.isLocalSpectator)
        {
            // Friendly entities, or every entity when spectating all, are forced visible with
            // alpha based only on sneaking; the ghost values computed above are kept.
            if (!isEnemy || (isEnemy && LOSManager.spectateAll))
            {
                visible1 = visible2 = true;

                alpha1 = sneakingBefore ? SNEAK_ALPHA : 1;
                alpha2 = sneakingNewValue ? SNEAK_ALPHA : 1;
            }
        }

        // Late joiners skip the fade and get the end state at once. Non-sneaking entities get
        // their original shader back, and that restore copies the original values and ignores
        // alpha2 and ghost2.
        if (!GameManager.lateJoining)
        {
            StartFade(alpha1, alpha2, visible1, visible2, ghost1, ghost2);
        }
        else
        {
            if (sneakingNewValue)
            {
                SetFadeShader(true, alpha2, ghost2);
            }
            else
            {
                SetFadeShader(false, alpha2, ghost2);
            }
            SetRendererVisiblility(visible2);
        }
    }

    /// <summary>
    /// Subclasses can override this to limit which objects are toggled; the base version toggles
    /// the whole game object through Utilities.
    /// </summary>
    protected virtual void SetRendererVisiblility(bool visible)
    {
        Utilities.SetObjectVisibility(this.gameObject, visible);
    }


    /// <summary>
    /// Stores the fade targets that UpdateFade reads. A fade starts only if one side is visible,
    /// one alpha is above zero and the two alphas differ. With equal alphas the renderers are just
    /// switched on and the material state is left as it is.
    /// </summary>
    public void StartFade(float startAlpha, float endAlpha, bool startVisible, bool endVisible, float startGhostStrength, float endGhostStrength)
    {
        this.startAlpha = startAlpha;
        this.endAlpha = endAlpha;
        this.endVisible = endVisible;
        this.startGhostStrength = startGhostStrength;
        this.endGhostStrength = endGhostStrength;

        if (startVisible || endVisible)
        {
            //Turn the entity on so we can see the fade, it will auto turn off at the end if its not meant to be on
            SetRendererVisiblility(true);

            //If one of the states is visible then we want to do a fade
            if (startAlpha > 0 || endAlpha > 0)
            {
                if (startAlpha != endAlpha)
                {
                    //Set fading shader
                    SetFadeShader(true, startAlpha, startGhostStrength);

                    //Start the fade
                    fading = true;
                    fadeTimer = 0;
                }
            }

        }
        else
        {
            // Invisible at both ends, so the entity is hidden at once with no fade.
            SetRendererVisiblility(false);
        }
    }

    /// <summary>
    /// This updates the fade effect
    /// </summary>
    void UpdateFade()
    {
        // Unscaled time keeps fades running while the game's time scale is zero.
        fadeTimer += Time.unscaledDeltaTime;

        // Example: fading 1 to 0.5 takes 0.25 s, so after 0.05 s progress is 0.2 and alpha is
        // Lerp(1, 0.5, 0.2) = 0.9. Fading 0.5 to 1 takes 0.1 s instead.
        float progress = fadeTimer / (endAlpha == 1 ? FADE_IN_TIME : FADE_OUT_TIME);

        if (progress > 1)
            progress = 1;

        if (startAlpha > 0 || endAlpha > 0)
        {
            float newAlpha = Mathf.Lerp(startAlpha, endAlpha, progress);
            float newGhost = Mathf.Lerp(startGhostStrength, endGhostStrength, progress);

            UpdateTransparentShaderOpacity(newAlpha, newGhost);
        }

        if (progress >= 1)
        {
            fading = false;

            // The original shader is restored only after a full fade-in while seen, or a fade to
            // zero. Partial end values such as 0.5 for sneaking or 0.8 for heard keep the fade
            // shader so that opacity stays visible.
            if ((endAlpha == 1 && isSeen) || endAlpha == 0)
            {
                SetFadeShader(false, endAlpha, endGhostStrength);
            }

            // Switching the renderers on in StartFade for the fade itself is undone here when the
            // end state is invisible.
            SetRendererVisiblility(endVisible);
        }
    }

    /// <summary>
    /// This method can be overridden when you want to get the list from specific spots within the entity.
    /// This is currently used for isolating the terrain model so we dont fade extra per-item options
    /// </summary>
    protected virtual Renderer[] GetFadingRenderers()
    {
        // The true argument includes inactive children, so renderers on disabled objects are also
        // cloned and faded.
        return GetComponentsInChildren<Renderer>(true);
    }

    /// <summary>
    /// This will toggle and set the shader on the object. This will cause perf issues since its not doing a proper transparent shader
    /// but since we only want to see models and not shadows it will improve performance.
    /// </summary>
    public virtual void SetFadeShader(bool fade, float alpha, float ghostStrength)
    {
        // With fade set, switches every eligible material to the sneak shader and sets opacity,
        // ghost strength and a rim colour chosen in priority order: sneak, then ghost, then
        // normal. Without fade, copies the shader and those three properties back from the
        // recorded original at the same index.
        if (fade)
        {
            Renderer[] rendererList = GetFadingRenderers();
            foreach (Renderer childRenderer in rendererList)
            {
                // Renderers tagged "Not Fading" keep their own shader and values in both branches.
                if (childRenderer.tag == "Not Fading") continue;

                if (childRenderer is MeshRenderer || childRenderer is SkinnedMeshRenderer)
                {
                    Material[] materials = childRenderer.materials;

                    for (int i = 0; i < materials.Length; i++)
                    {
                        // Property writes are guarded by HasProperty because only shaders that
                        // declare these names accept them.
                        if (materials[i] != null && materials[i].shader != fadeShader)
                        {
                            materials[i].shader = fadeShader;
                        }

                        if (materials[i] != null && materials[i].HasProperty("_Opacity"))
                        {
                            materials[i].SetFloat("_Opacity", alpha);
                        }

                        if (materials[i] != null && materials[i].HasProperty("_GhostStrength"))
                        {
                            materials[i].SetFloat("_GhostStrength", ghostStrength);
                        }

                        if (materials[i] != null && materials[i].HasProperty("_RimColor"))
                        {
                            if (sneaking)
                            {
                                materials[i].SetColor("_RimColor", sneakRimColor);
                            }
                            else if (!isSeen && isHeard)
                            {
                                materials[i].SetColor("_RimColor", ghostRimColor);
                            }
                            else
                            {
                                materials[i].SetColor("_RimColor", normalRimColor);
                            }
                        }
                    }
                }
            }
        }
        else
        {
            Renderer[] rendererList = GetFadingRenderers();
            foreach (Renderer childRenderer in rendererList)
            {
                if (childRenderer.tag == "Not Fading") continue;

                if (childRenderer is MeshRenderer || childRenderer is SkinnedMeshRenderer)
                {
                    Material[] materials = childRenderer.materials;

                    Material[] originalShaderMats = null;
                    // Renderers added after CloneMaterials ran have no record and are only
                    // reported, so their materials keep whatever shader they have.
                    if (originalMaterials.ContainsKey(childRenderer))
                    {
                        originalShaderMats = originalMaterials[childRenderer];

                        for (int i = 0; i < materials.Length; i++)
                        {
                            if (materials[i] != null && originalShaderMats[i] != null && materials[i].shader != originalShaderMats[i].shader)
                            {
                                materials[i].shader = originalShaderMats[i].shader;
                            }

                            //Only set the opacity when the shader is set, otherwise the shader might not have that property anymore
                            if (materials[i] != null && materials[i].HasProperty("_Opacity"))
                            {
                                materials[i].SetFloat("_Opacity", originalShaderMats[i].GetFloat("_Opacity"));
                            }

                            if (materials[i] != null && materials[i].HasProperty("_GhostStrength"))
                            {
                                materials[i].SetFloat("_GhostStrength", originalShaderMats[i].GetFloat("_GhostStrength"));
                            }

                            //Set rim color
                            if (materials[i] != null && materials[i].HasProperty("_RimColor"))
                            {
                                materials[i].SetColor("_RimColor", originalShaderMats[i].GetColor("_RimColor"));
                            }
                        }
                    }
                    else
                    {
                        Debug.LogError("Missing original material on " + childRenderer.gameObject.name);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Passing a colour overrides the rim on every material that has one. Passing null restores the
    /// recorded original rim colour, and renderers with no record are left unchanged.
    /// </summary>
    public override void SetHightlight(Color? highlightColor = null)
    {
        Renderer[] rendererList = GetFadingRenderers();
        foreach (Renderer childRenderer in rendererList)
        {
            if (childRenderer.tag == "Not Fading") continue;

            if (childRenderer is MeshRenderer || childRenderer is SkinnedMeshRenderer)
            {
                // After CloneMaterials, sharedMaterials returns the per-renderer clones, so these
                // writes affect only this entity's renderers.
                Material[] materials = childRenderer.sharedMaterials;

                Material[] originalShaderMats = null;
                if (originalMaterials.ContainsKey(childRenderer))
                {
                    originalShaderMats = originalMaterials[childRenderer];
                }

                for (int i = 0; i < materials.Length; i++)
                {
                    //Set rim color
                    if (materials[i] != null && materials[i].HasProperty("_RimColor"))
                    {
                        if (highlightColor.HasValue)
                        {
                            materials[i].SetColor("_RimColor", highlightColor.Value);
                        }
                        else
                        {
                            if (originalShaderMats != null && originalShaderMats[i].HasProperty("_RimColor"))
                            {
                                materials[i].SetColor("_RimColor", originalShaderMats[i].GetColor("_RimColor"));
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Writes only opacity and ghost strength each frame. The shader swap and rim colour were
    /// already applied by SetFadeShader(true) when the fade started.
    /// </summary>
    void UpdateTransparentShaderOpacity(float alpha, float ghostStrength)
    {
        Renderer[] rendererList = GetFadingRenderers();
        foreach (Renderer childRenderer in rendererList)
        {
            if (childRenderer != null && childRenderer is MeshRenderer || childRenderer is SkinnedMeshRenderer)
            {
                Material[] materials = childRenderer.materials;

                for (int i = 0; i < materials.Length; i++)
                {
                    if (materials[i] != null && materials[i].HasProperty("_Opacity"))
                    {
                        materials[i].SetFloat("_Opacity", alpha);
                    }

                    if (materials[i] != null && materials[i].HasProperty("_GhostStrength"))
                    {
                        materials[i].SetFloat("_GhostStrength", ghostStrength);
                    }
                }
            }
        }
    }


    public virtual bool CanSee()
    {
        return canSee;
    }

    public virtual bool CanHear()
    {
        return canHear;
    }

    /// <summary>
    /// Base defaults that subclasses override: no movement, no attack, and zero stealth and
    /// detection stats.
    /// </summary>
    public virtual bool IsMoving()
    {
        return false;
    }

    public virtual bool IsAttacking()
    {
        return false;
    }

    public virtual float GetStealthStat()
    {
        return 0;
    }

    public virtual float GetDetectionStat(EntityType targetType)
    {
        return 0;
    }

    /// <summary>
    /// Returns the source closest to the given point, using squared distances because they rank
    /// points in the same order without a square root. The strict comparison keeps the earliest
    /// entry on ties.
    /// </summary>
    public virtual Vector3 GetNearestVisibilitySource(Vector3 otherPoint)
    {
        if (visibility_source != null && visibility_source.Length > 0)
        {
            Transform closestPoint = visibility_source[0];

            float closestDistance = Vector3.SqrMagnitude(otherPoint - closestPoint.position);

            for (int i = 0; i < visibility_source.Length; i++)
            {
                Transform currPoint = visibility_source[i];
                float currDistance = Vector3.SqrMagnitude(otherPoint - currPoint.position);

                if (closestDistance > currDistance)
                {
                    closestPoint = currPoint;
                    closestDistance = currDistance;
                }
            }

            return closestPoint.position;
        }

        // Only reached before Awake fills the array, since Awake guarantees at least one entry.
        return transform.position;
    }

    public override void LoadSavedState(EntitySaveData data)
    {
        base.LoadSavedState(data);

        // A save that marks the entity disabled removes it from line-of-sight tracking; an enabled
        // save does not register it again here.
        if (data.isEnabled == false)
        {
            LOSManager.GetInstance().UnRegisterVisibleEntity(this);
        }
    }
}

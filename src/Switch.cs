/*
 * Two-state map entity whose state drives a blended animation and a pair of on/off effect
 * instances. SetState acts only on a real change. It broadcasts the SwitchOn or SwitchOff RPC to
 * all clients for the visuals and informs the ScriptEngine outside the editor. InitEntity restores
 * the state loaded from map data. LoadSavedState restores a saved one. Both of these apply the
 * visuals locally.
 */
using UnityEngine;
using System.Collections.Generic;

public class Switch : Entity
{
	public bool currentState;
	/// <summary>
	/// Initial state read from map data; InitEntity copies it into currentState.
	/// </summary>
	bool originalState;

	public bool singleUse;
	public bool wasUsed;
	public bool territoryKillSwitch;
	public int territoryIndex;

	public string OnAnimationClipName;
	public string OffAnimationClipName;

	[AssetRef(AssetRefType.SpecialFX)]
	public int onStateFxID;
	SpecialEffect onStateFxInstance;
	[AssetRef(AssetRefType.SpecialFX)]
	public int offStateFxID;
	SpecialEffect offStateFxInstance;
	public Transform effectPosition;

	Animation anim;
	string currentClip;

	public override void Awake()
	{
		base.Awake();
		anim = base.GetComponentInChildren<Animation>();

		// Keeps the animation running while the switch is off screen.
		if(anim != null)
			anim.cullingType = AnimationCullingType.AlwaysAnimate;
	}

	public override void InitEntity()
	{
		base.InitEntity();
		currentState = originalState;
		team = originalTeam;
		wasUsed = false;

		// Each effect instance is created once and kept across re-initialisation, parented to
		// effectPosition and started hidden.
		if(onStateFxID != AssetDB.ASSET_ID_NONE && onStateFxInstance == null)
		{
			GameObject fxObj = AssetDB.GetInstance().CreateInstance<SpecialEffect>(onStateFxID, effectPosition.position, effectPosition.rotation);
			fxObj.transform.parent = effectPosition;
			onStateFxInstance = fxObj.GetComponent<SpecialEffect>();
			onStateFxInstance.gameObject.SetActive(false);
		}

		if(offStateFxID != AssetDB.ASSET_ID_NONE && offStateFxInstance == null)
		{
			GameObject fxObj = AssetDB.GetInstance().CreateInstance<SpecialEffect>(offStateFxID, effectPosition.position, effectPosition.rotation);
			fxObj.transform.parent = effectPosition;
			offStateFxInstance = fxObj.GetComponent<SpecialEffect>();
			offStateFxInstance.gameObject.SetActive(false);
		}

		// The visuals are applied locally here, not through the RPC.
		if(GetState())
			SwitchOn();
		else
			SwitchOff();
	}

	public void ToggleState(UnitController unit)
	{
		if(currentState == true)
			SetState(false, unit);
		else
			SetState(true, unit);
	}

	public bool GetState()
	{
		return currentState;
	}

	public void SetState(bool newState, UnitController unit)
	{
        if (currentState != newState)
        {
            currentState = newState;
            // The RPC targets all clients, this one included, so the local visuals also update
            // through it.
            photonView.RPC(newState ? "SwitchOn" : "SwitchOff", PhotonTargets.All);

            // Script events fire only on an actual change and never while the map is being edited.
            if (!GUIManager.isEditingMap && ScriptEngine.GetInstance() != null)
                ScriptEngine.GetInstance().OnSwitchStateChanged(unit, this);
        }
	}

	[PunRPC]
	public void SwitchOn()
	{
		if(anim != null)
			PlayBlendedAnimation(OnAnimationClipName);

		// Each state stops and hides the other state's effect before showing its own.
		if(offStateFxInstance != null)
		{
			offStateFxInstance.Stop();
			offStateFxInstance.gameObject.SetActive(false);
		}
		if(onStateFxInstance != null)
		{
			onStateFxInstance.gameObject.SetActive(true);
			onStateFxInstance.Play(false);
		}
	}

	[PunRPC]
	public void SwitchOff()
	{
		if(anim != null)
			PlayBlendedAnimation(OffAnimationClipName);

		if(onStateFxInstance != null)
		{
			onStateFxInstance.Stop();
			onStateFxInstance.gameObject.SetActive(false);
		}
		if(offStateFxInstance != null)
		{
			offStateFxInstance.gameObject.SetActive(true);
			offStateFxInstance.Play(false);
		}
	}

	public override void DeserializeEntity (Dictionary<string, object> serializedState, MapData mapData, bool isLiveGame)
	{
		base.DeserializeEntity (serializedState, mapData, isLiveGame);

		// Stored as the initial state, not the current one; InitEntity applies it.
		if(serializedState.ContainsKey("SwitchState"))
			originalState = (bool)serializedState["SwitchState"];

		if(serializedState.ContainsKey("SwitchSingleUse"))
			singleUse = (bool)serializedState["SwitchSingleUse"];

		if(serializedState.ContainsKey("territoryKillSwitch"))
			territoryKillSwitch = (bool)serializedState["territoryKillSwitch"];

		if(serializedState.ContainsKey("territoryIndex"))
			territoryIndex = (int)serializedState["territoryIndex"];
	}

	public override void SerializeEntity(Dictionary<string, object> serializedState)
	{
		base.SerializeEntity (serializedState);
		// The current state is written out and becomes the initial state on the next load.
		serializedState.Add("SwitchState", currentState);
		serializedState.Add("SwitchSingleUse", singleUse);
		// Territory keys are written only for kill switches; when they are absent on load the
		// fields keep their values.
		if(territoryKillSwitch)
		{
			serializedState.Add("territoryKillSwitch", territoryKillSwitch);
			serializedState.Add("territoryIndex", territoryIndex);
		}
	}

	public override void LoadSavedState(EntitySaveData data)
	{
		base.LoadSavedState(data);
		currentState = data.state;
		if(currentState == true)
			SwitchOn();
		else
			SwitchOff();
	}

	public override void SaveState(EntitySaveData data)
	{
		base.SaveState(data);
		data.state = currentState;
	}

	private void PlayBlendedAnimation(string clipName)
	{
		// The new clip starts mirrored from where the previous one stood: a previous clip at 0.3
		// makes the new one start at 0.7, so an interrupted motion turns back without a jump.
		AnimationState prevState = anim[currentClip];
		float prevNT = (prevState != null) ? prevState.normalizedTime : 0f;
		// This local currentState is the clip's AnimationState, not the switch's bool field.
		AnimationState currentState = anim[clipName];

		if(prevNT > 0f)
			currentState.normalizedTime = Mathf.Clamp(1f - prevNT, 0f, 1f);

		// The cross-fade lasts a tenth of the previous clip's length, or is instant when there is
		// no previous clip.
		anim.CrossFade(clipName, (prevState != null) ? prevState.length / 10f : 0f);
		currentClip = clipName;
	}

	private void PlayAnimationEnd(string clipName)
	{
		// Jumps straight to the clip's last frame: sampling at normalized time 1 and then stopping
		// leaves the end pose applied without playing the clip.
		AnimationState clip = anim[clipName];
		clip.normalizedTime = 1f;
		anim.Play(clipName);
		anim.Sample();
		anim.Stop();
		currentClip = clipName;
	}
}

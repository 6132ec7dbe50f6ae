/*
 * Countdown entity driven by Update. While active and the game is running, it subtracts frame
 * time. At zero it notifies the ScriptEngine, then restarts from startValue if repeat is set or
 * stops otherwise. Saved state keeps the active flag and the remaining seconds.
 */
using UnityEngine;
using System.Collections.Generic;

public class Timer : Entity
{
	public bool displayIngame;
	public string displayedLabel;
	public int startValue;
	public bool autoStart;
	public bool repeat;

	public bool isActive = false;
	internal float counter;

	public Transform body;

	public override void InitEntity()
	{
		base.InitEntity();
		// Without autoStart, the counter and active flag keep their earlier values until Activate
		// is called.
		if(autoStart)
		{
			counter = startValue;
			isActive = true;
		}
	}

	private void Update()
	{
		// A zero counter never counts down, so an active timer with startValue 0 never fires
		// OnTimerEnded.
		if(isActive && counter > 0f && GameManager.GetInstance()!= null && GameManager.GetInstance().currentState == GameState.Running)	
		{
			counter -= Time.deltaTime;

			if(counter <= 0f)
			{
				// Overshoot below zero is dropped: with startValue 5 every repeat cycle again
				// lasts 5 seconds of running time.
				if(repeat)
					counter = startValue;
				else
				{
					counter = 0f;
					isActive = false;
				}

				ScriptEngine.GetInstance().OnTimerEnded(this);
			}
		}
	}

	public void Activate()
	{
		// Calling this on a running timer does not restart it.
		if(!isActive)
		{
			counter = startValue;
			isActive = true;
		}
	}

	public void DeActivate()
	{
		counter = 0f;
		isActive = false;
	}

	public bool IsActive()
	{
		return isActive;
	}

	public override void SerializeEntity(Dictionary<string, object> serializedState)
	{
		base.SerializeEntity (serializedState);
		serializedState.Add("team", team);
		serializedState.Add("displayIngame", displayIngame);
		serializedState.Add("displayedLabel", displayedLabel);
		serializedState.Add("startValue", startValue);
		serializedState.Add("autoStart", autoStart);
		serializedState.Add("repeat", repeat);
	}

	public override void DeserializeEntity (Dictionary<string, object> serializedState, MapData mapData, bool isLiveGame)
	{
		base.DeserializeEntity (serializedState, mapData, isLiveGame);

		// Team defaults to -1 when the key is absent.
		if(serializedState.ContainsKey("team"))
			team = (int)serializedState["team"];
		else
			team = -1;

		if(serializedState.ContainsKey("displayIngame"))
			displayIngame = (bool)serializedState["displayIngame"];

		if(serializedState.ContainsKey("displayedLabel"))
			displayedLabel = (string)serializedState["displayedLabel"];

		if(serializedState.ContainsKey("startValue"))
			startValue = (int)serializedState["startValue"];

		if(serializedState.ContainsKey("autoStart"))
			autoStart = (bool)serializedState["autoStart"];

		if(serializedState.ContainsKey("repeat"))
			repeat = (bool)serializedState["repeat"];
	}

	public override void LoadSavedState(EntitySaveData data)
	{
		base.LoadSavedState(data);
		isActive = data.state;
		// The remaining seconds are carried in the save data's currentHP field.
		counter = data.currentHP;
	}

	public override void SaveState(EntitySaveData data)
	{
		base.SaveState(data);
		data.state = isActive;
		data.currentHP = counter;
	}
}

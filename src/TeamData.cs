/*
 * Serializable team setup: index and name, role and AI flags, relation values, player limit, win
 * count and roles.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class TeamData
{
	public int teamIndex = -1;

	public string teamName = "Team Name";

	public bool roleRequired;

	public bool addAIWhenEmpty;

	public int[] teamRelations = new int[1];

	public int playerLimit = -1;

	public int wins;

	public List<Role> roles = new List<Role>();
}

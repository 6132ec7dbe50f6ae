/*
 * Serializable role with a name and a playerLimit defaulting to -1.
 */
using System;

[Serializable]
public class Role
{
	public string roleName = "Role Name";

	public int playerLimit = -1;
}

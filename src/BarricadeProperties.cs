/*
 * Holds a barricade's HP and resistance values; Clone returns a shallow field copy, keeping live
 * and original sets apart.
 */
using UnityEngine;

[System.Serializable]
public class BarricadeProperties : System.ICloneable
{
    public float currentHP = 0;
    public float maxHP = 0;
    public int mechanicalDR = 0;
    public int fireDR = 0;
    public int explosionDR = 0;
    public int energyDR = 0;

	public object Clone() 
    {
		return this.MemberwiseClone() as BarricadeProperties;
	}
}

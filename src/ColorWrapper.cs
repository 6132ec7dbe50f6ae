/*
 * Stores a Unity Color as three serializable floats without alpha, so ToColor rebuilds a Color
 * with alpha 1. FillColor overwrites an existing wrapper in place.
 */
using System;
using UnityEngine;

[System.Serializable]
public class ColorWrapper : ICloneable{
	public float r, g, b;
	
	public ColorWrapper (float r, float g, float b) {
		this.r = r;
		this.g = g;
		this.b = b;
	}
	
	public ColorWrapper(Color c) {
		r = c.r;
		g = c.g;
		b = c.b;
	}
	
	public Color ToColor() {
		return new Color(r, g, b);
	}
	
	public void FillColor(Color color) {
		r = color.r;
		g = color.g;
		b = color.b;
	}
	
	public static ColorWrapper FromColor (Color color) {
		return new ColorWrapper(color.r, color.g, color.b);
	}

    public object Clone() {
        return this.MemberwiseClone();
    }
}

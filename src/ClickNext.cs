/*
 * Empty marker attribute: tutorial pages that carry it stop game time and keep input blocked until
 * the player confirms.
 */
using System;

public class ClickNext : Attribute
{
}

/*
 * Empty marker attribute: the tutorial checks for it on page enum values to find where each
 * chapter starts.
 */
using System;

public class ChapterStart : Attribute
{
}

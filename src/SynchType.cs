/*
 * Whether something syncs globally or only locally; Global is 0.
 */
using System;

[Serializable]
public enum SynchType
{
	Global,
	Local
}

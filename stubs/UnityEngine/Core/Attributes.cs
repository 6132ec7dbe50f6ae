// Stand-in for the Unity engine's script attributes and UnityEvent. They mark fields for the editor,
// which does not run here; a stand-in.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed partial class RequireComponent : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public abstract class PropertyAttribute : Attribute { }
	public sealed partial class RangeAttribute : PropertyAttribute { }
	public partial class TooltipAttribute : PropertyAttribute { }
}

namespace UnityEngine.Serialization
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public partial class FormerlySerializedAsAttribute : Attribute { }
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
	public partial class UnityEvent { }
	public partial class UnityEvent<T0> { }
	public partial class UnityEvent<T0, T1> { }
}

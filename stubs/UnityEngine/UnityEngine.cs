// Stand-in for the Unity engine: placeholder until the engine issue fills this folder.
namespace UnityEngine { }

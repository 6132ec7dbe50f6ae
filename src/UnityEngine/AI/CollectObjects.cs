/*
 * Says which objects to collect: all of them, those in a volume, or children.
 */
namespace UnityEngine.AI
{
	public enum CollectObjects
	{
		All,
		Volume,
		Children
	}
}

/*
 * Names three orders for sorting tags: class, path hierarchy, object hierarchy.
 */
namespace H3UtilityToolkit.Essentials
{
	public enum SortTagsBy
	{
		TagClass,
		PathHierarchy,
		ObjectHierarchy,
	}
}

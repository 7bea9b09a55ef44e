/*
 * Names four asset locations: Internal, MainMenu, MPShared and SPShared.
 */
namespace H3UtilityToolkit.Misc
{
	public enum AssetLocation
	{
		Internal,
		MainMenu,
		MPShared,
		SPShared,
	}
}

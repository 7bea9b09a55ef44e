/*
 * Names three analysis kinds: Other, Meta and Reflexive.
 */
namespace H3UtilityToolkit.Misc
{
	public enum AnalyzeType
	{
		Other,
		Meta,
		Reflexive,
	}
}

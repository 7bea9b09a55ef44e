/*
 * Bit flags for plugin node kinds, one bit each, so kinds can be combined; BoxUsers is a fixed
 * mix.
 */
using System;

namespace H3UtilityToolkit.PluginStuffs
{
	[Flags]
	public enum NodeType
	{
		VisibleFalse =	1,
		Unknown =		2,
		Reflexive =		4,
		TagRef =		8,
		StringID =		16,
		Byte =			32,
		Short =			64,
		UShort =		128,
		Long =			256,
		ULong =			512,
		Quad =			1024,
		UQuad =			2048,
		Float =			4096,
		Double =		8192,
		Bitmask =		16384,
		Enum =			32768,
		String = 		65536,
		Void =			131072,
		/// <summary>
		/// None is its own bit, not 0, so All, which sets every lower bit, leaves it out.
		/// </summary>
		None = 			262144,
		All = 			262143,
		BoxUsers = 		212986,
	}
}

namespace UniSeks.Commons
{
	// MainGame imports this namespace but uses none of its types; the marker keeps the namespace present.
	internal static class UniSeksCommons
	{
	}
}

// Stand-in for the iOS native plug-in NativeToolkitBinding; it answers defaults, as there is no iOS device here.
public static class NativeToolkitBinding
{
	public static bool IsInternetAvailable()
	{
		return false;
	}

	public static void CacheBookThumbnail(string bookID, byte[] image)
	{
	}

	public static void Generate3DCover(string bookID, byte[] front, int frontSize, byte[] side, int sideSize, byte[] spine, int spineSize, int version)
	{
	}
}

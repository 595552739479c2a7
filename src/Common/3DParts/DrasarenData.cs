// Constants shared by the 3D parts.
public static class DrasarenData
{
	public const int STANDARD_GUITAR_STRING_COUNT = 6;
}

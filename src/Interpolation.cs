/// <summary>
/// Linear and trilinear interpolation helpers. Lerp15 assumes a 15-step span, so x = 0 gives q00
/// and x = 15 gives about q01; for example, x = 5, q00 = 0, q01 = 3 gives 1.
/// </summary>
public static class Interpolation
{
	/// <summary>
	/// About 1/15.
	/// </summary>
	public const float OneFifteenth = 0.06666667f;

	public static float Lerp15(int x, float q00, float q01)
	{
		return q00 - x * (q00 - q01) * OneFifteenth; // 1/15.0f
	}

	public static float Lerp(int x, int x1, int x2, float q00, float q01)
	{
		return ((x2 - (float) x) * q00 + (x - (float) x1) * q01) / (x2 - x1);
	}

	/// <summary>
	/// Blends along x, then z with Lerp15, then along y between y1 and y2.
	/// </summary>
	public static float TriLerp(int x, int y, int z, float q000, float q001, float q010, float q011, float q100, float q101, float q110, float q111, int y1, int y2)
	{
		float tempX00 = Lerp15(x, q000, q100);
		float tempX01 = Lerp15(x, q010, q110);
		float tempX11 = Lerp15(x, q001, q101);
		float tempX10 = Lerp15(x, q011, q111);
		float tempY11 = Lerp15(z, tempX00, tempX11);
		float tempY10 = Lerp15(z, tempX01, tempX10);
		return Lerp(y, y1, y2, tempY11, tempY10);
	}
}

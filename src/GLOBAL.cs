/// <summary>
/// Process-wide switches. GAMESCRIPT and METRIC are set by the first GameScript and Metrics, so a
/// copy that a later scene brings in destroys itself.
/// </summary>
public static class GLOBAL
{
	public static bool DEBUGMODE = false;
	public static bool GAMESCRIPT = false;
	public static bool METRIC = false;
}

using UnityEngine;

/// <summary>
/// A GUI layout: the controls GameUtil.DrawControl draws, indexed by each menu's own enum.
/// </summary>
public class GUIPositions : MonoBehaviour
{
	public GUIPosition[] m_Positions = new GUIPosition[0];
	// The screen size the layout was made for; zero means the current screen.
	public Vector2 m_NativeResolution;
	public Vector2 m_Scale = Vector2.one;
	// When set, GameUtil.m_LastRect is given in screen space after scaling.
	public bool m_KeepTrackOfScaledRects;
}

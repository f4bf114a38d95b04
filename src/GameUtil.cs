/*
 * Static helpers for an immediate-mode GUI built on Unity's GUI calls, plus small scene, geometry,
 * logging and text utilities. Drawing goes through DrawControl. A caller first passes a prefab to
 * SetControlPrefab, which stores its GUIPositions component in shared static state, and then calls
 * DrawControl with an index into that component's position list. DrawControl computes the rect,
 * applies resolution and per-control scaling through GUI.matrix, picks fonts from GameScript,
 * draws the control and restores the matrix, leaving the final rect and matrix in m_LastRect and
 * m_LastMatrix. A Frame control opens a GUI group that is closed by the last of the next
 * m_FrameControlCount non-frame draws.
 */
using UnityEngine;
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

public sealed class GameUtil{
	/// <summary>
	/// Shared scratch content reused by Label draws that need both an image and text, so its fields
	/// are overwritten on every such draw and must not be held across calls.
	/// </summary>
	public static GUIContent 			m_TempContent 						= new GUIContent();

	/// <summary>
	/// Set by SetControlPrefab and read by every DrawControl call; it stays until the next
	/// SetControlPrefab, so controls are looked up in whichever prefab was set last.
	/// </summary>
	public static GUIPositions			m_CurrentPositionsPrefabComponent;
	public static GUIPosition[]			m_AllPositions;
	public static Rect					m_LastRect;
	public static Matrix4x4				m_LastMatrix;

	/// <summary>
	/// Defaults to true, so the larger fonts are used until something sets m_MobilePhoneBig to
	/// false.
	/// </summary>
	static bool _m_MobilePhoneBig	= true;
	
	public static GameScript			m_GameScript 						= null;
	/// <summary>
	/// Controls still to be drawn inside the currently open Frame group; DrawControl counts it down
	/// and ends the group when it reaches zero.
	/// </summary>
	public static int					GroupMemberCount					= 0;
	/// <summary>
	/// When true, DrawControl skips both the resolution and the per-control scaling, so rects are
	/// drawn in raw screen units.
	/// </summary>
	public static bool					NoMatrix							= false;
	public static int					ForceTextSize						= 0;
	
	/* Functions for passing around money objects */
	public static string FormatMoney(int money) {
		// Whole-dollar text with no separators, e.g. 1500 gives "$1500" and -20 gives "$-20".
		return string.Format("${0}", money.ToString("0"));
	}
	
	/* Useful for finding a particular child of a transform. */
	public static Transform FindChildTransform(Transform tr, string name) {
		// Direct children are checked before any recursion, so a match one level down wins over a
		// deeper one; deeper levels are searched child by child, depth first. The transform itself
		// is never compared, and null means no descendant matched.
		foreach (Transform child in tr) {
			if (child.name == name) {
				return child; 
			}	
		}
	    foreach (Transform child in tr)
	    {
			Transform ret = FindChildTransform(child, name);
			if (ret)
				return ret;
	    }
		return null;
	}
	
	public static List<GameObject> FindObjects(string name) {
		var searchName = name.ToLower();
		// FindObjectsOfType returns only active objects; names are compared case-insensitively,
		// and an empty list comes back when none match.
		var objs = UnityEngine.Object.FindObjectsOfType(typeof(GameObject));
		List<GameObject> gameObjs = new List<GameObject>();
		foreach (var item in objs) {
			if (item.name.ToLower() == searchName)
				gameObjs.Add(item as GameObject);
		}
		return gameObjs;
	}
	
	
	// Collision Detection
	public static float DistPointToLineSegment(Vector3 P, Vector3 start, Vector3 end )
	{
		Vector3 pos;
		return DistPointToLineSegment(P, start, end, out pos);
	}
	
	public static float DistPointToLineSegment( Vector3 P, Vector3 start, Vector3 end, out Vector3 outPoint )
	{
		// Projects P onto the segment: c1 is the projection of w onto v and c2 the squared length,
		// so b = c1/c2 is the fraction along the segment. Example: start (0,0,0), end (10,0,0) and
		// P (4,3,0) give c1 40, c2 100, b 0.4, nearest point (4,0,0) and distance 3.
		Vector3 v = end - start;
	    Vector3 w = P - start;
		
		float c1 = Vector3.Dot(w, v);
		// P projects at or before start, so start is the nearest point; P (-2,1,0) with the
		// segment above gives c1 -20 and a distance of about 2.24.
		if (c1 <= 0) {
			outPoint = start;
			return Vector3.Distance(P, start);
		}
			
		float c2 = Vector3.Dot(v, v);
	    // The projection is at or past end, so end is the nearest point.
	    if ( c2 <= c1 ) {
			outPoint = end;
			return Vector3.Distance(P, end);
	    }
		
		var b = c1 / c2;
		outPoint = start + b * v;
		return Vector3.Distance(P, outPoint);
		
	}

	public static float DistPointToLine( Vector3 P, Vector3 start, Vector3 end )
	{
		Vector3 pos;
		return DistPointToLine(P, start, end, out pos);
	}

	public static float DistPointToLine( Vector3 P, Vector3 start, Vector3 end, out Vector3 outPoint )
	{
		// Uses the same projection as the segment version but without clamping, so the nearest
		// point may lie outside start to end; P (15,2,0) with the segment above gives b 1.5, point
		// (15,0,0) and distance 2.
		Vector3 v = end - start;
	    Vector3 w = P - start;
		
		float c1 = Vector3.Dot(w, v);
		float c2 = Vector3.Dot(v, v);
		float b = c1 / c2;
		outPoint = start + b * v;
		return Vector3.Distance(P, outPoint);
	}
	
	public static T GetSingleInstanceOfClass<T>(ref T pointer) where T : UnityEngine.Object{
		try{
			// Searches the scene only while the caller's field is null and writes the result back
			// through ref, so later calls return the cached object without searching. Failures are
			// appended to the log file rather than thrown.
			if( pointer == null ){
				pointer = UnityEngine.Object.FindObjectOfType(typeof(T)) as T;
				if( pointer == null ){
					GameUtil.WriteFile("Failed to get pointer to static: " + typeof(T).ToString());
				}
			}
		}
		catch( Exception e ){
			GameUtil.WriteFile("Failed to get pointer to static: " + typeof(T).ToString() + "\r\nStack Trace: " + e.StackTrace );
		}
		
		return pointer;
	}	
	
	//SLOW!!! only use when you need to cache the reference
	public static object GetSingleInstanceOfClassByClassName(string className){
		object o = null;
		try{
			// Any exception from resolving the name or searching is logged, and null is returned.
			o = UnityEngine.Object.FindObjectOfType(Type.GetType(className));
		}
		catch( Exception e){
			Debug.Log(e);
		}
		return o;
	}
	
	public static void WriteFile(string text){
		// Appends to a fixed path on the C: drive; where that path can't be written the failure is
		// only logged.
		try{
			StreamWriter writer = new StreamWriter("c:\\fatal_error_debug.txt", true);
			writer.WriteLine(DateTime.Now.ToShortTimeString() + ": " + text);
			writer.Flush();
			writer.Close();
		}
		catch( Exception e ){
			Debug.Log(e);
		}
	}
	
	public static bool ContainsNoCase(string baseString, string innerValue){
		return baseString.ToLower().Contains(innerValue.ToLower());
	}
	
	public static void PrintVars(params object[] vars){
		string retStr = string.Empty;
		// Joins the values with " | " and writes null as "null"; the trailing separator is cut
		// below, so (3, null) becomes "3 | null".
		foreach( object o in vars ){
			if( o == null ){
				retStr += "null";
			}
			else{
				retStr += o;
			}
			retStr += " | ";
		}
		if( retStr.Length > 0 ) retStr = retStr.Substring(0, retStr.Length-3);
		
		// Frame 0 of the trace is the trace getter and frame 1 is this method, so index 2 is the
		// caller. Its text is cut before the parameter list so the method name prefixes the logged
		// values.
		var stackLines = Environment.StackTrace.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
		var caller = stackLines[2];
		caller = caller.Substring(6);
		caller = caller.Remove(caller.IndexOf("("));
		
		Debug.LogWarning(caller + ": " + retStr);
	}
	
	/// <summary>
	/// Rect of the given size centred on the screen, e.g. 200 by 100 on a 1024 by 768 screen gives
	/// x 412 and y 334.
	/// </summary>
	public static Rect Centered( float width,  float height){
		return new Rect(Screen.width * 0.5f - width * 0.5f,
							Screen.height * 0.5f - height * 0.5f,
							width, height);
	}
	
	public static bool m_MobilePhoneBig{ // True if it's a certain size according to screen res
		get{ return _m_MobilePhoneBig; }
		set{ _m_MobilePhoneBig = value; }
	}
	
	/// <summary>
	/// Values follow declaration order from 0 and select the drawing call in DrawControl's final
	/// switch.
	/// </summary>
	public enum ControlType : int{
		Label = 0,
		Button,
		Image,
		Texture,
		Frame,
		TextField,
		PasswordTextField,
	}
	
	/// <summary>
	/// Must run before DrawControl draws from this prefab. It also clears ForceTextSize so that a
	/// forced font choice does not carry over to another prefab's controls.
	/// </summary>
	public static void SetControlPrefab( GameObject positionsPrefab) {
		m_CurrentPositionsPrefabComponent = positionsPrefab.GetComponent<GUIPositions>();
		ForceTextSize = 0;
	}
	
	
	public static GUIPosition[] getCurrentGUIPositions(){
		return m_CurrentPositionsPrefabComponent.m_Positions;
	}
	
	//Version with typed buttonIdx
	public static bool DrawControl(object buttonIdx){
		return DrawControl(buttonIdx,null,null, Vector2.zero, Vector2.one);
	}
	public static bool DrawControl(object buttonIdx, Vector2 offset){
		return DrawControl(buttonIdx,null,null, offset, Vector2.one);
	}
	public static bool DrawControl(object buttonIdx, Vector2 offset, Vector2 scale){
		return DrawControl(buttonIdx,null,null, offset, scale);
	}
	
	public static bool DrawControl(object buttonIdx, string text){
		return DrawControl(buttonIdx, text, null, Vector2.zero, Vector2.one);
	}
	public static bool DrawControl(object buttonIdx, Texture2D image){
		return DrawControl(buttonIdx,null, image, Vector2.zero, Vector2.one);
	}
	
	public static bool DrawControl(object buttonIdx, string text, Vector2 offset){
		return DrawControl(buttonIdx, text, null, offset, Vector2.one);
	}
	public static bool DrawControl(object buttonIdx, string text, Vector2 offset, Vector2 scale){
		return DrawControl(buttonIdx, text, null, offset, scale);
	}
	
    public static bool DrawControl(object buttonIdxObj, string text, Texture2D image, Vector2 offset, Vector2 scale){
    	
    	// The boxed index is unboxed to int, so callers pass an int or cast an enum value, as
    	// HowToPlayMenu does.
    	var buttonIdx = (int)buttonIdxObj;
		
		// In the editor, GameScript is looked up if missing and its scalars are refreshed on every
		// draw. Elsewhere this method does not assign m_GameScript, so the font code below relies
		// on it being set beforehand.
		if (Application.isEditor){
			if ( !m_GameScript )
				m_GameScript = UnityEngine.Object.FindObjectOfType(typeof(GameScript)) as GameScript;
			m_GameScript.SetScalars();
		}
		
		var controlPrefabComponent = m_CurrentPositionsPrefabComponent;
		if( controlPrefabComponent == null ){
			Debug.LogError("Use GameUtil.SetControlPrefab() before using DrawControl!");
			return false;
		}
		
		m_AllPositions = controlPrefabComponent.m_Positions;
		var globalScale = controlPrefabComponent.m_Scale;
		// Only the upper bound is checked; an index past the end logs the valid maximum and draws
		// nothing.
		if( buttonIdx >= m_AllPositions.Length ){
			Debug.LogError("Trying to access control index " + buttonIdx + ".  Max index is " + (m_AllPositions.Length-1) );
			return false;
		}
		
		var pos = m_AllPositions[buttonIdx];
		bool hit = false;
		// An empty style name draws with GUIStyle.none; otherwise the style comes from the active
		// GUI.skin, so GUI.skin must be set before drawing.
		GUIStyle tempStyle = string.IsNullOrEmpty(pos.style)? GUIStyle.none : GUI.skin.GetStyle(pos.style);

		// Global then overide with local scale
		globalScale *= pos.scale;
		globalScale.x *= scale.x;
		globalScale.y *= scale.y;
		
		// A zero native resolution means the layout was authored in screen units, so scaling to
		// resolution becomes a factor of one.
		var res = controlPrefabComponent.m_NativeResolution;
		if (res == Vector2.zero)
			res = new Vector2(Screen.width, Screen.height);

		// Stays zero when the position does not scale to resolution; it is only read in the
		// scaleToResolution branch below.
		var resScale = Vector2.zero;
		if (pos.scaleToResolution) {
			resScale.x = Screen.width / res.x;
			resScale.y = Screen.height / res.y;
		}
		
		// The scale falls back to one only when both axes are zero, so an unset scale draws at
		// natural size while a single zero axis still collapses the control.
		if(globalScale.x == 0 && globalScale.y == 0)
			globalScale = Vector2.one;
		
		var useStyle = !string.IsNullOrEmpty(pos.style);
		var rect = new Rect();
		
		
		// An image argument overrides the position's image, and that image's pixel size then gives
		// the rect size when no width or height is set.
		var textImage = image;
		if( !textImage )textImage = pos.image;
		
		#region width height pick
		if (pos.stretchWidth) {
			if (pos.scaleToResolution) {
				rect.width = res.x - rect.x;
			}
			else
				rect.width = Screen.width - rect.x;
		}
		else if (pos.width > 0) {
			rect.width = pos.width;
		} else {
			// With no explicit width, the size comes from the image, then from the style's normal
			// background, and otherwise is zero.
			rect.width = textImage ? textImage.width : useStyle ?
				(tempStyle.normal.background ? tempStyle.normal.background.width : 0) : 0;
		}
		
		if (pos.stretchHeight) {
			if (pos.scaleToResolution)
				rect.height = res.y - rect.y;
			else
				rect.height = Screen.height - rect.y;
		}
		else if (pos.height > 0)
			rect.height = pos.height;
		else {
			rect.height = textImage ? textImage.height : useStyle ?
			(tempStyle.normal.background ? tempStyle.normal.background.height : 0) : 0;
		}
		#endregion
		
		
		// Right and bottom alignment measure pos.x and pos.y inward from the far edge of the
		// native resolution, e.g. res.x 1024, width 200 and pos.x 20 give x 804.
		if (pos.alignRight) { // trying to float right
			rect.x = res.x - rect.width - pos.x;
		} else {
			rect.x = pos.x;
		}
		if (pos.alignBottom) {
			rect.y = res.y - rect.height -pos.y;
		} else {
			rect.y = pos.y;
		}
		// The offset is added after alignment, so it moves the control in the same units as pos.x
		// and pos.y, whichever edge the control is anchored to.
		rect.x += offset.x;
		rect.y += offset.y;

		// Center Options
		if (pos.alignXCentered){
			if (pos.scaleToResolution) {
				// Centering adds to the x already set above, so pos.x and the offset shift from
				// the centre.
				rect.x += res.x*0.5f - rect.width*0.5f;
			}
			else
				rect.x += Screen.width*0.5f - rect.width*0.5f;
		}
		if (pos.alignYCentered){
			if (pos.scaleToResolution) {
				rect.y += res.y*0.5f - rect.height*0.5f;
			}
			else
				rect.y += Screen.height*0.5f - rect.height*0.5f;
		}

		// Null text falls back to the position's text; an empty string passed in is kept.
		if (text == null)
			text = pos.text;
		
		// The scale pivot is the top-left corner by default. It moves to the rect's centre on each
		// axis that is centred, or when scaleCentered is set, so those controls grow around their
		// middle.
		Vector2 pivot = new Vector2(rect.x, rect.y);
		if (pos.alignXCentered || pos.scaleCentered) {
			pivot.x += rect.width * 0.5f;
		}
		if (pos.alignYCentered || pos.scaleCentered) {
			pivot.y += rect.height * 0.5f;
		}

		// Saved so that the scaling below affects only this control; it is restored after drawing.
		var oldMatrix = GUI.matrix;
		if (!NoMatrix) {
			if (pos.scaleToResolution) {
				// Here the resolution scale is applied to the numbers instead of the matrix. The
				// top-left corner goes through a temporary scale matrix, and size and pivot are
				// multiplied directly: native 1024 by 768 on a 2048 by 1536 screen doubles them
				// all, so only the per-control scale is added to the matrix.
				if (pos.onlyScalePositionToRes) {
					var posPts = new Vector3(rect.xMin, rect.yMin, 0);
					GUIUtility.ScaleAroundPivot(resScale, Vector2.zero);
					var newPos = GUI.matrix.MultiplyPoint(posPts);
					GUI.matrix = oldMatrix;

					rect.x = newPos.x; rect.y = newPos.y;
					rect.width *= resScale.x; rect.height *= resScale.y;
					pivot.x *= resScale.x; pivot.y *= resScale.y;
				} else {
					// Otherwise the matrix itself maps native-resolution coordinates to the
					// screen, so fonts and textures are scaled as well.
					GUIUtility.ScaleAroundPivot(resScale, Vector2.zero);
				}
			}
			
			// Applied after the resolution scale, so the pivot is in native-resolution
			// coordinates, or in screen coordinates when only the position was scaled.
			GUIUtility.ScaleAroundPivot(globalScale, pivot);
		}
		// Captured before drawing, with both scalings applied, for use by m_LastRect below.
		m_LastMatrix =  GUI.matrix;
		// useBigFace picks the larger font and size. ForceTextSize 2 forces it
		// on, 1 forces it off, 0 follows m_MobilePhoneBig; SetControlPrefab resets it to 0.
		var useBigFace = m_MobilePhoneBig;
		if (ForceTextSize > 0)
			useBigFace = ForceTextSize == 2;
		// Only Normal and Large change the font. tempStyle is the skin's own style object, so the
		// font and size set here remain on it; with butScale 1.5, a Normal control gets 42 with
		// the big face and 21 without.
		switch(pos.fontSize){
		case GUIPosition.font_sizes.Normal:
			tempStyle.font = useBigFace ? m_GameScript.m_MedFont : m_GameScript.m_SmallFont;
			tempStyle.fontSize = useBigFace ? (int)(28 * m_GameScript.butScale) : (int)(14 * m_GameScript.butScale);
			break;
		case GUIPosition.font_sizes.Large:
			tempStyle.font = useBigFace ? m_GameScript.m_BigFont : m_GameScript.m_MedFont;
			tempStyle.fontSize = useBigFace ? (int)(56 * m_GameScript.butScale) : (int)(28 * m_GameScript.butScale);
			break;
		}
		
		// Controls whose text contains this phrase get 90% of the computed size, e.g. 42 becomes
		// 37.
		if (text.Contains("Get Stars"))
			tempStyle.fontSize = (int)(tempStyle.fontSize*0.9f);
		
		// Only Button reports a click; every other type leaves hit false.
		switch( pos.type ){
		case ControlType.Button:
			if( textImage ){
				hit = GUI.Button(rect, textImage, tempStyle);
			}
			else{
				hit = GUI.Button(rect, text, tempStyle);
			}
		break;
		case ControlType.Label:
			if( pos.image ){
				m_TempContent.image = textImage;
				m_TempContent.text = text;
				m_TempContent.tooltip = string.Empty;
				GUI.Label(rect, m_TempContent, tempStyle);
			}
			else{
				GUI.Label(rect, text, tempStyle);
			}
		break;
		
		case ControlType.Image:
			if( textImage ){
				GUI.Box(rect, textImage, tempStyle);
			}
			else{
				GUI.Box(rect, text, tempStyle);
			}
		break;
		
		case ControlType.Texture:
			if( textImage ){
				GUI.DrawTexture(rect, textImage, ScaleMode.StretchToFill);
			}
			else{
				Debug.LogWarning("Missing image for control of type Texture");
			}
		break;
		
		// Opens a GUI group at the frame's rect, so the next m_FrameControlCount non-frame
		// controls are positioned relative to it. With a count of 3, the third control after the
		// frame ends the group below.
		case ControlType.Frame:
			GUI.BeginGroup(rect);
			GroupMemberCount = pos.m_FrameControlCount;
		break;
		
		case ControlType.TextField:
			// Edited text is stored back on the shared position, so the field keeps its value
			// across frames and can be read from pos.text.
			pos.text = GUI.TextField(rect, text, tempStyle);
		break;
		case ControlType.PasswordTextField:
			pos.text = GUI.PasswordField(rect, text, '*', tempStyle);
		break;
		}
		
		// Restored before m_LastRect is computed and before a group may be ended, so later
		// controls start from the caller's matrix.
		GUI.matrix = oldMatrix;

		// With tracking on, the rect is mapped to screen space: the corner goes through the full
		// transform, while the size is multiplied as a direction so translation is ignored.
		if (controlPrefabComponent.m_KeepTrackOfScaledRects) {
			var posPts = new Vector3(rect.xMin, rect.yMin, 0);
			var sizePts = new Vector3(rect.width, rect.height, 0);
			var newPos = m_LastMatrix.MultiplyPoint(posPts);
			var newSize = m_LastMatrix * sizePts;
			m_LastRect = new Rect(newPos.x, newPos.y, newSize.x, newSize.y);
		} else {
			m_LastRect = rect;
		}

		// A frame never counts against its own group. Each other control drawn while a group is
		// open counts down, and the one that reaches zero ends the group after being drawn inside
		// it.
		if( pos.type != ControlType.Frame ){
			if( GroupMemberCount > 0 ){
				--GroupMemberCount;
				if( GroupMemberCount <= 0 ){
					GUI.EndGroup();
				}
			}
		}

		return hit;
	}
	
	/// <summary>
	/// Looks up the Group_Text entry whose Name property equals identifier and returns its Text. A
	/// missing entry or empty text returns identifier itself, so untranslated keys show as their
	/// names.
	/// </summary>
	public static string GetString(string identifier){
		var str = GenericEditor.GetItemProperty("Group_Text:Name:"+identifier, "Text");
		return string.IsNullOrEmpty(str)? identifier : str;
	}
}

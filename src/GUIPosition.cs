/*
 * Holds serializable layout settings for one on-screen GUI element (image, text, style, position,
 * size, scaling and alignment flags) and builds a display label for it from whichever content is
 * set.
 */
using UnityEngine;
using System.Xml.Serialization;

[System.Serializable]
	public class GUIPosition
	{
		public enum font_sizes
		{
			Normal, Large
		}
		[HideInInspector]
		public string Name;
		public Texture2D image = null;
		public Texture2D[] images = null;
		public float scale = 1.0f;
		public bool scaleCentered = true;
		public bool scaleToResolution = true;
		public bool onlyScalePositionToRes = false;
		public float x = 0;
		public float y = 0;
		public float width = 0;
		public float height = 0;
		public float textXo = 0;
		public float textYo = 0;
		public bool alignXCentered = false;
		public bool alignYCentered = false;
		public bool alignRight = false;
		public bool alignBottom = false;
		public bool stretchWidth = false;
		public bool stretchHeight = false;
		public string text = null;
		public string style = null;
		font_sizes _fontSize = font_sizes.Normal;
		public font_sizes fontSize{
		get{
			return _fontSize;
		}
		set{
			_fontSize= value;
		}
		}
		public GameUtil.ControlType type = GameUtil.ControlType.Image;
		public int m_FrameControlCount = 1;
		public GUIPosition()
		{
			scale=1;m_FrameControlCount=1;type=GameUtil.ControlType.Image;
			scaleCentered = true;
			scaleToResolution = true;
		}
		/// <summary>
		/// The image name takes priority over text, and text over style; the control type is then
		/// appended in parentheses, so text "Play" with type Image gives "Play (Image)".
		/// </summary>
		public void SetName()
		{
			string separator=" ";
			Name=string.Empty;
			if (image != null) 
			{
				Name =image.name ;
			}
			else if(!string.IsNullOrEmpty (text))
			{
				Name=text;
			}
			else if(!string.IsNullOrEmpty(style))
			{
				Name=style;
			}
			else {
				// With no content the space is dropped, giving just "(Image)".
				separator=string.Empty;
			}
			Name+= separator+"("+type.ToString()+")";
		}
	}

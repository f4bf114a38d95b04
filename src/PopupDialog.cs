using UnityEngine;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// A message box in the middle of the screen. Open shows the text with the buttons of its type;
/// a tapped button closes it and calls PopupResult(Result) on the listener. Only one is shown at
/// a time: Open closes the one before.
/// </summary>
public class PopupDialog : MonoBehaviour
{
	public enum Types
	{
		OK,
		YesNo,
		NowLater,
	}

	// Now answers Yes and Later answers No.
	public enum Result
	{
		OK,
		Yes,
		No,
	}

	// Free for the listener: what to do once the answer comes.
	public static Dictionary<string, object> data = new Dictionary<string, object>();

	static PopupDialog current;

	public static bool PopupActive
	{
		get
		{
			return current;
		}
	}

	string m_Text;
	Types m_Type;
	MonoBehaviour m_Listener;

	public static void Open(string text, Types type, MonoBehaviour listener)
	{
		Close();
		current = new GameObject("PopupDialog").AddComponent<PopupDialog>();
		current.m_Text = text;
		current.m_Type = type;
		current.m_Listener = listener;
	}

	public static void Close()
	{
		if (current)
		{
			Destroy(current.gameObject);
		}
		current = null;
	}

	void OnGUI()
	{
		// A closed dialog lives until the end of the frame; it must not draw or answer again.
		if (current != this)
		{
			return;
		}
		GUI.depth = -10;

		float width = Screen.width * 0.6f;
		float height = Screen.height * 0.5f;
		Rect box = new Rect((Screen.width - width) * 0.5f, (Screen.height - height) * 0.5f, width, height);
		float margin = height * 0.08f;
		float buttonHeight = height * 0.2f;
		GUI.Box(box, string.Empty, "box");
		GUI.Label(new Rect(box.x + margin, box.y + margin, width - margin * 2, height - buttonHeight - margin * 3), m_Text);

		string[] buttons;
		switch (m_Type)
		{
			case Types.YesNo:
				buttons = new string[] { "Yes", "No" };
				break;
			case Types.NowLater:
				buttons = new string[] { "Now", "Later" };
				break;
			default:
				buttons = new string[] { "OK" };
				break;
		}
		float buttonWidth = (width - margin * (buttons.Length + 1)) / buttons.Length;
		for (int i = 0; i < buttons.Length; i++)
		{
			Rect button = new Rect(box.x + margin + i * (buttonWidth + margin), box.yMax - margin - buttonHeight, buttonWidth, buttonHeight);
			if (GUI.Button(button, buttons[i], "button"))
			{
				Answer(m_Type == Types.OK ? Result.OK : (i == 0 ? Result.Yes : Result.No));
				return;
			}
		}
	}

	/// <summary>
	/// Closes first, so the listener may open the next dialog from PopupResult. PopupResult is
	/// private in the listeners; a listener without one just sees the dialog close.
	/// </summary>
	void Answer(Result result)
	{
		MonoBehaviour listener = m_Listener;
		Close();
		if (!listener)
		{
			return;
		}
		MethodInfo method = listener.GetType().GetMethod("PopupResult", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		if (method != null)
		{
			method.Invoke(listener, new object[] { result });
		}
	}
}

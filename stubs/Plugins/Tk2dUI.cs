// Stand-in for the 2D Toolkit (tk2d) plug-in's UI: buttons (tk2dUIItem), the UI manager, scroll
// areas, scroll bars, text input and the UI sound volume. Nothing is drawn and there is no touch
// input: a press comes from the host through tk2dUIItem.SimulateClick, which sends the button's
// messages to its target as the real plug-in does.
using UnityEngine;

public class tk2dUIManager : MonoBehaviour
{
	private static tk2dUIManager instance;
	private bool inputEnabled = true;

	public bool InputEnabled { get { return inputEnabled; } set { inputEnabled = value; } }

	// The scene's manager; one is made when the scene has none.
	public static tk2dUIManager Instance
	{
		get
		{
			if (Current == null) instance = new GameObject("tk2dUIManager").AddComponent<tk2dUIManager>();
			return instance;
		}
	}

	// The scene's manager without making one, or null.
	internal static tk2dUIManager Current
	{
		get
		{
			if (instance == null) instance = FindObjectOfType(typeof(tk2dUIManager)) as tk2dUIManager;
			return instance;
		}
	}

	void Awake()
	{
		if (instance == null) instance = this;
	}
}

public class tk2dUIItem : MonoBehaviour
{
	public GameObject sendMessageTarget { get; set; }
	public string SendMessageOnDownMethodName = string.Empty;
	public string SendMessageOnUpMethodName = string.Empty;
	public string SendMessageOnClickMethodName = string.Empty;

	// A press and release on the button: down, up, then click, each sent to the target with this
	// item as the argument. Nothing happens while the UI manager has input turned off.
	public void SimulateClick()
	{
		tk2dUIManager manager = tk2dUIManager.Current;
		if (manager != null && !manager.InputEnabled) return;
		DoSendMessage(SendMessageOnDownMethodName);
		DoSendMessage(SendMessageOnUpMethodName);
		DoSendMessage(SendMessageOnClickMethodName);
	}

	private void DoSendMessage(string methodName)
	{
		if (sendMessageTarget != null && !string.IsNullOrEmpty(methodName)) sendMessageTarget.SendMessage(methodName, this);
	}
}

public class tk2dUIBaseItemControl : MonoBehaviour
{
	public tk2dUIItem uiItem { get; set; }
}

public class tk2dUITweenItem : tk2dUIBaseItemControl { }

public class tk2dUISoundItem : tk2dUIBaseItemControl { }

public class tk2dUIUpDownButton : tk2dUIBaseItemControl { }

public class tk2dUIScrollbar : MonoBehaviour
{
	private float value;

	public float scrollBarLength = 1f;

	// The scroll position, from 0 to 1.
	public float Value { get { return value; } set { this.value = Mathf.Clamp01(value); } }
}

public class tk2dUIScrollableArea : MonoBehaviour
{
	public tk2dUIScrollbar scrollBar;
	public GameObject contentContainer;
	public float VisibleAreaLength = 1f;
	public float ContentLength;

	// The length the content spans: from the top of the container down to its lowest child.
	public float MeasureContentLength()
	{
		float length = 0f;
		if (contentContainer == null) return length;
		foreach (Transform child in contentContainer.transform)
		{
			if (child.gameObject.activeSelf) length = Mathf.Max(length, -child.localPosition.y);
		}
		return length;
	}
}

public class tk2dUITextInput : MonoBehaviour
{
	public string Text = string.Empty;
}

public class tk2dUIAudioManager : MonoBehaviour
{
	private static tk2dUIAudioManager instance;
	private float volume = 1f;

	public static tk2dUIAudioManager Instance
	{
		get
		{
			if (instance == null) instance = FindObjectOfType(typeof(tk2dUIAudioManager)) as tk2dUIAudioManager;
			if (instance == null) instance = new GameObject("tk2dUIAudioManager").AddComponent<tk2dUIAudioManager>();
			return instance;
		}
	}

	// The volume of the UI sounds.
	public void Volume(float value) { volume = value; }
}

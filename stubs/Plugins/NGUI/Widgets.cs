// Stand-in for NGUI's widgets (the NGUI plug-in is not available here): components holding their values; changing a value runs the widget's onChange list.
using System.Collections.Generic;
using UnityEngine;

public class UILabel : MonoBehaviour
{
	public string text = "";
}

public class UI2DSprite : MonoBehaviour
{
	public Sprite sprite2D;
}

public class UIPlaySound : MonoBehaviour
{
	public float volume = 1f;
}

public class UICamera : MonoBehaviour { }

public class UITooltip : MonoBehaviour
{
	/// <summary>The tooltip shown on screen; null or empty when hidden.</summary>
	public static string text;

	public static void ShowText(string tooltipText) { text = tooltipText; }
}

public class UIProgressBar : MonoBehaviour
{
	public static UIProgressBar current;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	[SerializeField] float mValue = 1f;

	/// <summary>0 to 1; a change runs onChange.</summary>
	public float value
	{
		get { return mValue; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (mValue == v) return;
			mValue = v;
			UIProgressBar previous = current;
			current = this;
			EventDelegate.Execute(onChange);
			current = previous;
		}
	}
}

public class UISlider : UIProgressBar { }

public class UIToggle : MonoBehaviour
{
	public static UIToggle current;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	/// <summary>Toggles of the same non-zero group under one parent are radio buttons.</summary>
	public int group;
	[SerializeField] bool mIsActive;

	void OnClick() { if (group == 0 || !value) value = !value; }

	/// <summary>Checked or not; a change runs onChange.</summary>
	public bool value
	{
		get { return mIsActive; }
		set
		{
			if (mIsActive == value) return;
			mIsActive = value;
			if (value && group != 0 && transform.parent != null)
				foreach (UIToggle other in transform.parent.GetComponentsInChildren<UIToggle>())
					if (other != this && other.group == group) other.value = false;
			UIToggle previous = current;
			current = this;
			EventDelegate.Execute(onChange);
			current = previous;
		}
	}
}

public class UIPopupList : MonoBehaviour
{
	public static UIPopupList current;
	public List<string> items = new List<string>();
	public List<EventDelegate> onChange = new List<EventDelegate>();
	[SerializeField] string mSelectedItem;

	/// <summary>The selected item; a change runs onChange.</summary>
	public string value
	{
		get { return mSelectedItem; }
		set
		{
			if (mSelectedItem == value) return;
			mSelectedItem = value;
			UIPopupList previous = current;
			current = this;
			EventDelegate.Execute(onChange);
			current = previous;
		}
	}
}

public class UIInput : MonoBehaviour
{
	public static UIInput current;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	[SerializeField] string mValue = "";

	/// <summary>The typed text; a change runs onChange.</summary>
	public string value
	{
		get { return mValue; }
		set
		{
			if (mValue == value) return;
			mValue = value;
			Run(onChange);
		}
	}

	/// <summary>Runs onSubmit (the player pressed Return in the field).</summary>
	public void Submit() { Run(onSubmit); }

	void Run(List<EventDelegate> list)
	{
		UIInput previous = current;
		current = this;
		EventDelegate.Execute(list);
		current = previous;
	}
}

public class UIButton : MonoBehaviour
{
	public List<EventDelegate> onClick = new List<EventDelegate>();
	[SerializeField] bool mIsEnabled = true;

	public bool isEnabled { get { return mIsEnabled; } set { mIsEnabled = value; } }

	/// <summary>The click message (sent by the host as UICamera would): runs onClick while enabled.</summary>
	void OnClick()
	{
		if (enabled && isEnabled) EventDelegate.Execute(onClick);
	}
}

// Stand-in for NGUI 3.x: the widgets hold their state (texts, sprite names, input values, toggle
// groups, progress values, tweens moving their value over their duration, sprite animation frames).
// There is no renderer: what only redraws does nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BetterList<T> : List<T>
{
	public int size { get { return Count; } }
}

public class UISpriteData { public string name; }

public class UIAtlas : MonoBehaviour
{
	public UIAtlas replacement;
	public List<string> spriteNames = new List<string>();
	public BetterList<string> GetListOfSprites()
	{
		var list = new BetterList<string>();
		list.AddRange((replacement != null ? replacement : this).spriteNames);
		return list;
	}
}

public class UIPanel : MonoBehaviour
{
	public float alpha = 1f;
	/// <summary>
	/// Does nothing in this stub, unlike NGUI, where it makes the panel rebuild its draw calls.
	/// </summary>
	public void SetDirty() { }
	/// <summary>
	/// Only the widget's active state counts in this stub, unlike NGUI, which also tests the widget
	/// against the panel's clipping.
	/// </summary>
	public bool IsVisible(UIWidget w) { return w != null && w.gameObject.activeInHierarchy; }
}

public class UIWidget : MonoBehaviour
{
	public Color color = Color.white;
	public int width = 100, height = 100, depth;
	public UIPanel panel { get { return GetComponentInParent(); } }
	public void MakePixelPerfect() { }
	public void MarkAsChanged() { }
	public void SetDimensions(int w, int h) { width = w; height = h; }
	UIPanel GetComponentInParent()
	{
		for (Transform t = transform; t != null; t = t.parent)
			foreach (UIPanel p in t.gameObject.GetComponents<UIPanel>()) return p;
		return null;
	}
}

public class UILabel : UIWidget
{
	public enum Crispness { Never, OnDesktop, Always }
	public string text = string.Empty;
	public FontStyle fontStyle;
	public int fontSize = 16;
	public Crispness keepCrispWhenShrunk;
	public void UpdateNGUIText() { }
}

public class UIBasicSprite : UIWidget
{
	public float fillAmount = 1f;
}

public class UISprite : UIBasicSprite
{
	public string spriteName = string.Empty;
	public UIAtlas atlas;
	// The sprite of that name in the atlas, null when the atlas lacks it.
	public UISpriteData GetAtlasSprite()
	{
		// Builds a fresh entry holding only the name, unlike NGUI, which returns the atlas's own
		// sprite data.
		if (atlas == null || !atlas.GetListOfSprites().Contains(spriteName)) return null;
		return new UISpriteData { name = spriteName };
	}
}

public class UIToggle : MonoBehaviour
{
	internal static readonly List<UIToggle> all = new List<UIToggle>();
	public int group;
	public bool startsActive;
	bool _value;

	void OnEnable() { all.Add(this); }
	void OnDisable() { all.Remove(this); }
	void OnDestroy() { all.Remove(this); }
	void Start() { if (startsActive) value = true; }
	// A click switches it; the active toggle of a group stays on until another is chosen.
	void OnClick() { if (enabled && (group == 0 || !_value)) value = !_value; }

	public bool value
	{
		get { return _value; }
		set
		{
			_value = value;
			if (value && group != 0)
				foreach (UIToggle other in all.Where(t => t != this && t.group == group)) other._value = false;
		}
	}

	public static UIToggle GetActiveToggle(int group)
	{
		return all.FirstOrDefault(t => t.group == group && t._value && t != null);
	}
}

public class UIInput : MonoBehaviour
{
	public string value = string.Empty;
}

public class UIProgressBar : UIWidget
{
	public static UIProgressBar current;
	public int numberOfSteps;
	// A moved bar tells its receiver, with current set to the bar.
	public GameObject eventReceiver;
	public string functionName;
	[SerializeField] float _value;
	public float value
	{
		get { return _value; }
		set
		{
			float old = _value;
			_value = Mathf.Clamp01(value);
			if (numberOfSteps > 1) _value = Mathf.Round(_value * (numberOfSteps - 1)) / (numberOfSteps - 1);
			if (_value == old || eventReceiver == null) return;
			UIProgressBar previous = current;
			current = this;
			eventReceiver.SendMessage(functionName);
			current = previous;
		}
	}
	/// <summary>
	/// Does nothing in this stub, unlike NGUI, which redraws the bar's sprites to match the value.
	/// </summary>
	public void ForceUpdate() { }
}

public class UISlider : UIProgressBar { }
public class UIScrollBar : UIProgressBar { }

public class UIScrollView : MonoBehaviour { public void ResetPosition() { } }
public class UIDragScrollView : MonoBehaviour { public UIScrollView scrollView; }

public class UITable : UIWidget
{
	public bool repositionNow;
	/// <summary>
	/// Only clears the flag in this stub, unlike NGUI, which also lays out the children.
	/// </summary>
	public void Reposition() { repositionNow = false; }
}

public class UIButtonColor : MonoBehaviour
{
	public Color defaultColor = Color.white;
	public void UpdateColor(bool instant) { }
}

public class UIButton : UIButtonColor
{
	public static UIButton current;
	/// <summary>
	/// Stays set after the click and calls no onClick delegates, unlike NGUI, which sets current
	/// only while running them.
	/// </summary>
	void OnClick() { current = this; }
}

public class UIImageButton : MonoBehaviour
{
	public string normalSprite, hoverSprite, pressedSprite, disabledSprite;
	public bool pixelSnap;
}

public class UIButtonScale : MonoBehaviour { }

// A scene's forward of a tap to a message of its own or another object.
public class UIButtonMessage : MonoBehaviour
{
	public GameObject target;
	public string functionName;
	void OnClick() { (target != null ? target : gameObject).SendMessage(functionName); }
}

public class UIAnchor : MonoBehaviour { }
public class UIRoot : MonoBehaviour { }
public class UIPlaySound : MonoBehaviour { public AudioClip audioClip; }

public class UICamera : MonoBehaviour
{
	public static bool inputHasFocus;
	public static RaycastHit lastHit;
}

public class UITooltip : MonoBehaviour
{
	public static string text;
	public static void Show(string tooltipText) { text = tooltipText; }
}

public class UISpriteAnimation : MonoBehaviour
{
	public int framesPerSecond = 30;
	public string namePrefix = string.Empty;
	public bool loop = true;
	public int frameIndex;
	bool _active = true;
	float _delta;

	public bool isPlaying { get { return enabled && _active; } }
	// The frames of the sprite's atlas whose names begin with the prefix.
	public int frames { get { return Names().Count; } }

	List<string> Names()
	{
		UISprite sprite = GetComponent<UISprite>();
		return sprite == null || sprite.atlas == null ? new List<string>()
			: sprite.atlas.GetListOfSprites().Where(n => n.StartsWith(namePrefix)).OrderBy(n => n).ToList();
	}

	void Update()
	{
		List<string> names = Names();
		if (!_active || names.Count < 2 || framesPerSecond <= 0) return;
		_delta += Time.deltaTime;
		float rate = 1f / framesPerSecond;
		while (_delta >= rate)
		{
			_delta -= rate;
			if (++frameIndex >= names.Count) { frameIndex = loop ? 0 : names.Count - 1; _active = loop; }
		}
		GetComponent<UISprite>().spriteName = names[frameIndex];
	}

	public void ResetToBeginning() { ResetToFrame(0); }
	public void ResetToFrame(int frame)
	{
		_active = true;
		_delta = 0f;
		frameIndex = frame;
		List<string> names = Names();
		if (frame >= 0 && frame < names.Count) GetComponent<UISprite>().spriteName = names[frame];
	}
}

public abstract class UITweener : MonoBehaviour
{
	public float duration = 1f;
	public float tweenFactor;
	// The scene's receiver of the message that the tween has ended.
	public GameObject eventReceiver;
	public string callWhenFinished;
	int _direction = 1;

	protected abstract void OnUpdate(float factor);

	void Update()
	{
		// Moves linearly and plays once in this stub, without NGUI's animation curve or its Loop
		// and PingPong styles.
		tweenFactor = Mathf.Clamp01(tweenFactor + (duration > 0f ? Time.deltaTime / duration : 1f) * _direction);
		OnUpdate(tweenFactor);
		if (_direction > 0 ? tweenFactor < 1f : tweenFactor > 0f) return;
		enabled = false;
		if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished)) eventReceiver.SendMessage(callWhenFinished);
	}

	public void PlayForward() { _direction = 1; enabled = true; }
	public void PlayReverse() { _direction = -1; enabled = true; }
	public void ResetToBeginning() { tweenFactor = _direction > 0 ? 0f : 1f; OnUpdate(tweenFactor); }
}

public class TweenPosition : UITweener
{
	public Vector3 from, to;
	public Vector3 value { get { return transform.localPosition; } set { transform.localPosition = value; } }
	protected override void OnUpdate(float f) { value = from + (to - from) * f; }
}

public class TweenAlpha : UITweener
{
	public float from = 1f, to = 1f, value = 1f;
	protected override void OnUpdate(float f) { value = from + (to - from) * f; }
}

public static class NGUITools
{
	public static void SetActive(GameObject go, bool state) { if (go != null) go.SetActive(state); }
	public static void AdjustDepth(GameObject go, int adjustment)
	{
		foreach (UIWidget w in go.GetComponentsInChildren<UIWidget>(true)) w.depth += adjustment;
	}
	public static T AddChild<T>(GameObject parent) where T : Component
	{
		GameObject go = new GameObject(typeof(T).Name);
		go.transform.parent = parent.transform;
		return go.AddComponent<T>();
	}
	// Leaves its parent at once, so that it is gone from the hierarchy before the end of the frame.
	public static void Destroy(UnityEngine.Object obj)
	{
		GameObject go = obj is Transform t ? t.gameObject : obj as GameObject;
		if (go != null) go.transform.parent = null;
		UnityEngine.Object.Destroy(go != null ? go : obj);
	}
}

/*
 * Stores a tooltip key, optionally swapped for tutorial text, and shows its localized text through
 * UITooltip when OnTooltip is called.
 */
using UnityEngine;


public class Tooltip : RENROFENBehaviour
{
	public string tooltip_txt = string.Empty;
	public string tutorial_txt = string.Empty;
	private string _tooltipText = string.Empty;

	public string pTooltipText{
		get{ return _tooltipText;}
		set{_tooltipText = value;}
	}
	
	protected void Awake() 
	{
		_tooltipText = tooltip_txt;
	}	
	
	public void OnTooltip(bool show) 
	{		
		if(_tooltipText != string.Empty) 
		{		
			string tmpTooltip = _dontDestroy.pLocalizedText.GetLocalizedLabel(_tooltipText);
			// A found translation overwrites the stored key, so later calls look up the translated
			// text; show false passes null instead.
			if(tmpTooltip != string.Empty) {
				_tooltipText = tmpTooltip;
			}	
			UITooltip.Show(show ? _tooltipText : null);				
		}
	}

	/// <summary>
	/// "tutorial" shows the tutorial's text, any other type the normal tooltip.
	/// </summary>
	public void HandleTooltip(string type)
	{
		_tooltipText = type == "tutorial" ? tutorial_txt : tooltip_txt;
	}
}

using UnityEngine;

/// <summary>
/// A donation slider ("range_slider_credits", "range_slider_tp"): the player chooses an amount from
/// zero up to what the technology still needs, and no more than the player owns.
/// </summary>
public class DonationRange : RENROFENBehaviour
{
	private int _maxValue;

	public float pCurrent_value {
		get { return Mathf.Round(GetComponent<UISlider>().value * _maxValue); }
	}

	public void InitSlider(int range, int userValue) {
		_maxValue = Mathf.Max(0, Mathf.Min(range, userValue));
		UISlider slider = GetComponent<UISlider>();
		slider.numberOfSteps = _maxValue + 1;
		slider.value = 0f;
	}
}

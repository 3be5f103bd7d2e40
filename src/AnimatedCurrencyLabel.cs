/*
 * Shows a currency amount on a child UILabel and, when the amount changes, counts it linearly from
 * the old value to the new one over half a second in Update. Until the first amount is set,
 * currentAmount is NaN, so that first set shows at once. Setters return the instance for chaining,
 * and an optional reward popup is created once, then reused.
 */
using System;
using UnityEngine;

public class AnimatedCurrencyLabel : RENROFENBehaviour
{
	public GameObject rewardPopup;

	private string colorPrefix;

	private UILabel label;

	private float animationTimeRemaining;

	private float animationTargetAmount;

	private float animationFactor;

	/// <summary>
	/// NaN marks that no amount has been shown yet, which makes the first animated setAmount jump
	/// straight to its value.
	/// </summary>
	private float currentAmount = float.NaN;

	private GameObject rewardPopupObject;

	protected void Start()
	{
		this.label = base.GetComponentInChildren<UILabel>();
	}

	protected void Update()
	{
		if (this.animationTimeRemaining > 0f)
		{
			this.animationTimeRemaining = Mathf.Max(0f, this.animationTimeRemaining - Time.deltaTime);
			// The factor is (start - target) / 0.5, so going from 100 to 200 gives -200; with 0.25
			// seconds left the label shows 200 + 0.25 * -200 = 150.
			this.currentAmount = this.animationTargetAmount + this.animationTimeRemaining * this.animationFactor;
			this.label.text = this.getLabelText(true);
		}
	}

	public AnimatedCurrencyLabel showRewardPopup(string labelText)
	{
		if (this.rewardPopup != null)
		{
			if (this.rewardPopupObject == null)
			{
				this.rewardPopupObject = UnityEngine.Object.Instantiate<GameObject>(this.rewardPopup);
				this.rewardPopupObject.transform.SetParent(base.transform, false);
				if (RENROFENBehaviour._dontDestroy.pPlattform.pDevice.pSceneType == Scenes.SCENE_TABLET)
				{
					this.rewardPopupObject.transform.localPosition = new Vector3(-4f, -34f, 0f);
					UILabel popupLabel = this.rewardPopupObject.GetComponentInChildren<UILabel>();
					popupLabel.fontSize = 16;
					popupLabel.width = 100;
					popupLabel.height = 24;
					UISprite popupSprite = this.rewardPopupObject.GetComponentInChildren<UISprite>();
					popupSprite.width = 100;
					popupSprite.height = 32;
				}
			}
			this.rewardPopupObject.GetComponentInChildren<UILabel>().text = labelText;
			UITweener[] tweeners = this.rewardPopupObject.GetComponents<UITweener>();
			foreach (UITweener tweener in tweeners)
			{
				// Rewinding first lets a repeated reward restart the popup tweens from their
				// beginning instead of leaving them at their end.
				tweener.ResetToBeginning();
				tweener.PlayForward();
			}
		}
		return this;
	}

	public AnimatedCurrencyLabel setColorPrefix(string prefix)
	{
		this.colorPrefix = prefix;
		this.label.text = this.getLabelText(true);
		return this;
	}

	public AnimatedCurrencyLabel setAmount(float amount, bool animate = true)
	{
		if (animate && !float.IsNaN(this.currentAmount))
		{
			this.animationTimeRemaining = 0.5f;
			this.animationTargetAmount = amount;
			this.animationFactor = (this.currentAmount - amount) / this.animationTimeRemaining;
		}
		else
		{
			this.currentAmount = amount;
			this.animationTimeRemaining = 0f;
			this.label.text = this.getLabelText(false);
		}
		return this;
	}

	public AnimatedCurrencyLabel setAmount(string amount, bool animate = true)
	{
		this.setAmount(float.Parse(amount), animate);
		return this;
	}

	public string getLabelText(bool animated = false)
	{
		// Unanimated text reports the destination while a count is running, so callers read the
		// final value rather than an in-between one.
		float shownAmount = (!animated && this.animationTimeRemaining > 0f) ? this.animationTargetAmount : this.currentAmount;
		string text = RENROFENBehaviour._dontDestroy.number_format(shownAmount.ToString(), 0);
		if (this.colorPrefix != null)
		{
			// The trailing "[-]" is NGUI markup that ends the color opened by the prefix.
			return this.colorPrefix + text + "[-]";
		}
		return text;
	}
}

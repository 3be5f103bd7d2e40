/*
 * Shows load progress. Each UpdateLoaderBar call sets the label to the loading text plus the
 * loaded part and adds one step to the bar. When the fill reaches 0.99, loading is marked done and
 * the loader is removed.
 */
using UnityEngine;
using System;

public class LoaderBar : GUIDependent
{
    public UISprite loadingBar;
    public UILabel loadingLabel;
    /// <summary>
    /// Number of UpdateLoaderBar calls needed to fill the bar; 22 gives 1/22, about 0.045, per
    /// call.
    /// </summary>
    private float _loaderSteps = 22f;
    public bool pLoaded = false;

    public float pLoaderSteps
    {
        get { return _loaderSteps; }
        set { _loaderSteps = value; }
    }

    protected void Awake()
    {
        _dontDestroy.SetLoaderBar(this);

        // scale loader properly
        if (_dontDestroy.pPlattform.pDevice.pSceneType == Scenes.SCENE_TABLET && Screen.width >= 1280)
        {
            Vector3 factor = new Vector3(1.1f, 1.1f, 1.1f);
            if (_dontDestroy.pInitGame.LoaderInstance != null)
            {
                _dontDestroy.pInitGame.LoaderInstance.transform.localScale = factor;
            }
        }
    }

    public void ResetBar()
    {
        this.pLoaded = false;
        this.loadingBar.fillAmount = 0f;
    }

    public void DisableLoaderBar()
    {
        // We're hiding the loader immediately now
        if (_dontDestroy.pInitGame.LoaderInstance != null)
        {
            _dontDestroy.pInitGame.RemoveLoader();
        }
    }

    public void UpdateLoaderBar(string loadedPart)
    {
        string nowLoadingLabel = _dontDestroy.pLocalizedText.GetLocalizedLabel("main_loading_lbl");
        // A part with no localized label is shown as given, and in English the part is lowercased.
        if (_dontDestroy.pLocalizedText.GetLocalizedLabel(loadedPart) != string.Empty)
        {
            if (_dontDestroy.pLanguage == "en")
            {
                this.loadingLabel.text = nowLoadingLabel + " " + _dontDestroy.pLocalizedText.GetLocalizedLabel(loadedPart).ToLower();
            }
            else
            {
                this.loadingLabel.text = nowLoadingLabel + " " + _dontDestroy.pLocalizedText.GetLocalizedLabel(loadedPart);
            }
        }
        else
        {
            if (_dontDestroy.pLanguage == "en")
            {
                this.loadingLabel.text = nowLoadingLabel + " " + loadedPart.ToLower();
            }
            else
            {
                this.loadingLabel.text = nowLoadingLabel + " " + loadedPart;
            }
        }
        // Lerp with t = 1 returns its second argument, so this simply adds 1/_loaderSteps: after
        // 21 calls the fill is about 0.955, and after 22 about 1.0.
        this.loadingBar.fillAmount = Mathf.Lerp(this.loadingBar.fillAmount, (this.loadingBar.fillAmount + (1f / this._loaderSteps)), 1f);
        // The 0.99 threshold lets the rounded float sum of the steps still count as full.
        if (this.loadingBar.fillAmount >= 0.99f)
        {
            this.pLoaded = true;
            this.DisableLoaderBar();
        }
    }
}

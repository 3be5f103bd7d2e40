using UnityEngine;
using Aperture;

/// <summary>
/// General GUI class called for each gui element.
/// </summary>
public class RENROFENGui : RENROFENBehaviour {
#region vars

    /// <summary>
    /// Shared fields for GUI elements; _labelKey is exposed read-only.
    /// </summary>
    protected UILabel _renrofenLabel;

    protected LocalizedText _languagePool;

    protected GameObject _ddol;

    protected string _labelKey = string.Empty;

    public string pLabelKey
    {
        get { return _labelKey; }
    }

    protected string _methodName = string.Empty;

#endregion vars
}

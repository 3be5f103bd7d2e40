/*
 * Forces its UISprite to 180 by 180 on every frame.
 */
using UnityEngine;

public class BeachvolleyDimension : MonoBehaviour
{
    void Update()
    {
        var _bvSpr = this.GetComponent<UISprite>();
        _bvSpr.width = 180;
        _bvSpr.height = 180;
    }
}

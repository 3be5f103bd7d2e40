/*
 * Steps a displayed number up and down through a fixed list of allowed values. Start picks one of
 * three named lists from the shared DontDestroyOnLoad object by range_array and shows its first
 * entry. Plus and Minus move an index that is clamped to the list's ends, then redisplay.
 * HandleValue keeps the raw value in pValue and writes a formatted copy to the label.
 */
using UnityEngine; 
using System.Collections.Generic; 
 
public class PlusMinusInput : RENROFENBehaviour 
{ 

    public GameObject plus; 
    public GameObject minus; 
    public GameObject input; 
    public string range_array = string.Empty;
    private string _type = string.Empty;
    private string _value = string.Empty;
    private List<float> _range_list;
    private int _index = 0;
	private int _decimals = 0;

    public string pType 
    { 
        get { return _type; } 
        set { _type = value; } 
    } 
    public string pValue 
    { 
        get { return _value; } 
        set { _value = value; } 
    } 
 
	// Use this for initialization 
	protected void Start()   
    {
        if (range_array != string.Empty) 
        { 
            if (range_array.Trim() == "eu_trade_energy") 
			{
				_range_list = _dontDestroy.pEU_trade_energy; 
			}
            else if (range_array.Trim() == "eu_trade_price")
			{
				_range_list = _dontDestroy.pEU_trade_price;
				_decimals = 2;
			}
            else if (range_array.Trim() == "tech_trade_price") 
			{
				_range_list = _dontDestroy.pTech_trade_price; 
			}
        } 
        // range_array must name one of the three lists, because the chosen list is indexed here
        // without a check.
        HandleValue(_range_list[_index]); 
    } 
 
    public void Plus() 
    { 
        if (_index < (_range_list.Count - 1)) 
        { 
            _index++; 
        } 
 
        HandleValue(_range_list[_index]); 
    } 
 
    public void Minus() 
    { 
        if (_index > 0) 
        { 
            _index--; 
        } 
 
        HandleValue(_range_list[_index]); 
    } 
 
    private void HandleValue(float value) 
    { 
        _value = value.ToString(); 
        UILabel label = input.GetComponent<UILabel>(); 
        label.text = _dontDestroy.number_format(value.ToString(), _decimals);
        label.color = Color.white; 
        // The label turns red when pType contains "provide_credits" and the value exceeds the
        // user's credits. Example: 500 credits with value 750 gives red.
        if (pType.IndexOf("provide_credits") > -1 && float.Parse(_dontDestroy.pUser.pUserStats["credits"].ToString()) < value) 
        { 
            label.color = Color.red; 
        } 
    } 
} 

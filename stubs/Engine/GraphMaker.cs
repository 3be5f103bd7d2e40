// Stand-in for the Graph Maker asset (WMG_*): the graph's axes and series hold their values.
using System.Collections.Generic;
using UnityEngine;

public class WMG_Axis_Graph : MonoBehaviour
{
	public List<string> xAxisLabels = new List<string>();
	public int xAxisNumTicks, yAxisNumTicks;
	public float yAxisMinValue, yAxisMaxValue, yAxisLength;
}

public class WMG_Series : MonoBehaviour
{
	public List<Vector2> pointValues = new List<Vector2>();
}

public class WMG_Node : MonoBehaviour { }
public class WMG_Link : MonoBehaviour { }

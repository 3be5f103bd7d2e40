using System.Collections.Generic;

/// <summary>
/// This interface represets the contract for the path finding algorithm to be implemented
/// in the graph.
/// </summary>
public interface IWMG_Path_Finding
{
    /// <summary>
    /// Both lookups return the path as links; the weighted variant additionally takes includeRadii.
    /// </summary>
    List<WMG_Link> FindShortestPathBetweenNodes(WMG_Node fromNode, WMG_Node toNode);

    List<WMG_Link> FindShortestPathBetweenNodesWeighted(WMG_Node fromNode, WMG_Node toNode, bool includeRadii);
}

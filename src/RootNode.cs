/*
 * Holds the prefab parts of one tree node: its object, button, label, content and named children.
 */
using System.Collections.Generic;
using UnityEngine;

public class RootNode
{
    //Prefab setup
    public GameObject goOfCurNode;
    public RENROFENButton nodeBtn;
    public UILabel nodeLabel;
    public GameObject nodeContent;
    public Dictionary<string,GameObject> childNodes = new Dictionary<string,GameObject>();
}

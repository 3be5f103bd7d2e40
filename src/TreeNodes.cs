/*
 * Builds a collapsible help tree of Unity objects from a Newtonsoft JSON token by cloning one
 * prefab per entry. SetRootNode picks or creates a container and hands it to EvaluateChildNodes.
 * EvaluateChildNodes uses GetPathName to derive keys and labels for each child token. It then adds
 * branch items through AddItem, lists of leaves through AddPlainHierarchy, or nested objects by
 * calling SetRootNode again. Branches are recorded in allNodes and leaves in leafNodes, and
 * HandleState sets each toggler sprite. ExpandAtSpecificItem later uses both dictionaries to open
 * the ancestors of a key and reposition the table.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Aperture;

public class TreeNodes : RENROFENBehaviour
{
    /// <summary>
    /// Cloned for every item; the code looks up its children named "header" (UILabel), "toggler"
    /// (UISprite) and "inner_tree", and a RENROFENButton below it.
    /// </summary>
    public GameObject treeItemPrefab;

    /// <summary>
    /// Replaced on every SetRootNode call, including recursive ones, so it only holds the latest
    /// level; EvaluateChildNodes receives its node as a parameter instead.
    /// </summary>
    private RootNode _rootNode;

    /// <summary>
    /// Branch items keyed by plain key; AddItem uses Add, so a repeated plain key throws, and
    /// SetRootNode checks it to reuse an existing item's inner_tree.
    /// </summary>
    public Dictionary<string, GameObject> allNodes = new Dictionary<string, GameObject>();

    /// <summary>
    /// The leaves from AddPlainHierarchy by plain key, so a topic can be opened at a leaf.
    /// </summary>
    public Dictionary<string, GameObject> leafNodes = new Dictionary<string, GameObject>();


    /// <summary>
    /// Creates a new item under parent_go only for a later, non-"help" key not yet in allNodes;
    /// otherwise it reuses the known item's inner_tree, or this object, as the container for the
    /// children.
    /// </summary>
    public void SetRootNode(GameObject parent_go, JToken jToken, bool first = false)
    {
        Dictionary<string, string> pathInfo = GetPathName(jToken);

        _rootNode = new RootNode();

        if (!first && pathInfo["plain"] != "help" && !allNodes.ContainsKey(pathInfo["plain"]))
        {
            _rootNode.goOfCurNode = Instantiate(treeItemPrefab) as GameObject;
            _rootNode.goOfCurNode.transform.parent = parent_go.transform;
            _rootNode.goOfCurNode.transform.localScale = new Vector3(1, 1, 1);
            _rootNode.goOfCurNode.transform.localPosition = new Vector2(15, 0);
            _rootNode.nodeBtn = _rootNode.goOfCurNode.GetComponentInChildren<RENROFENButton>();
            _rootNode.nodeContent = _rootNode.goOfCurNode.transform.Find("inner_tree").gameObject;
            // Falls back to the plain key when GetPathName left no original key.
            _rootNode.goOfCurNode.name = pathInfo["original"] != string.Empty ? pathInfo["original"] : pathInfo["plain"];
            _rootNode.nodeBtn.pBtnOriginalKey = pathInfo["plain"];
            _rootNode.nodeLabel = _rootNode.goOfCurNode.transform.Find("header").GetComponent<UILabel>();
            _rootNode.nodeLabel.text = pathInfo["translation"];
        }
        else
        {
            // Reached for the first call, for "help", or for a key already added, so no second
            // item is made for that key.
            GameObject results = null;

            if (allNodes.ContainsKey(pathInfo["plain"]))
            {
                results = allNodes[pathInfo["plain"]].transform.Find("inner_tree").gameObject;
            }
            else
            {
                results = gameObject;
            }

            _rootNode.nodeContent = results;
        }

        EvaluateChildNodes(_rootNode, jToken);
    }

    /// <summary>
    /// Returns category_index, original, plain and translation; for a token path "02_help_intro",
    /// LastIndexOf gives 2, so plain is "help_intro", original is "02_help_intro" and category is
    /// "02".
    /// </summary>
    private Dictionary<string, string> GetPathName(JToken tmpTree)
    {
        Dictionary<string, string> pathInfo = new Dictionary<string, string>();

        string plain_path_key = string.Empty;
        string original_path_key = string.Empty;
        string category_path_index = string.Empty;

        if (tmpTree.GetType() == typeof(JArray))
        {
            // Expects at least two characters, and the -2 step below expects a two-character
            // prefix before "_help_".
            category_path_index = tmpTree.Path.Substring(0, 2);
            plain_path_key = tmpTree.Path.Substring(tmpTree.Path.LastIndexOf("_help_") + 1);
            if (tmpTree.Path.IndexOf("default.html") < 0 && plain_path_key != "help")
            {
                original_path_key = tmpTree.Path.Substring(tmpTree.Path.LastIndexOf("_help_") - 2);
            }
        }
        else if (tmpTree.GetType() == typeof(JObject) || tmpTree.GetType() == typeof(JProperty))
        {
            category_path_index = tmpTree.Path.Substring(0, 2);
            plain_path_key = tmpTree.Path.Substring(tmpTree.Path.LastIndexOf("_help_") + 1);
            if (tmpTree.Path.IndexOf("default.html") < 0 && plain_path_key != "help")
            {
                original_path_key = tmpTree.Path.Substring(tmpTree.Path.LastIndexOf("_help_") - 2);
            }
            
            // For a property, its value (a file name) or its name replaces the keys derived from
            // the path above.
            if (tmpTree.GetType() == typeof(JProperty))
            {
                JProperty tmpProp = (JProperty)tmpTree;
                if (tmpProp.Value.GetType() == typeof(JValue))
                {
                    category_path_index = tmpProp.Value.ToString().Substring(0, 2);
                    // A value "02_help_intro.html" loses its first three characters and the
                    // extension, giving "help_intro".
                    plain_path_key = tmpProp.Value.ToString().Substring(3).Replace(".html", string.Empty);
                    if (tmpProp.Value.ToString().IndexOf("default.html") < 0 && plain_path_key != "help")
                    {
                        original_path_key = tmpProp.Value.ToString().Replace(".html", string.Empty);
                    }
                }
                else if (tmpProp.Value.GetType() == typeof(JArray))
                {
                    category_path_index = tmpProp.Name.Substring(0, 2);
                    plain_path_key = tmpProp.Name.Substring(tmpProp.Name.LastIndexOf("_help_") + 1);
                    if (tmpProp.Name.IndexOf("default.html") < 0 && plain_path_key != "help")
                    {
                        original_path_key = tmpProp.Name.Substring(tmpProp.Name.LastIndexOf("_help_") - 2);
                    }
                }
            }
        }
        else if (tmpTree.GetType() == typeof(JValue))
        {
            category_path_index = tmpTree.ToString().Substring(0, 2);
            plain_path_key = tmpTree.ToString().Substring(3).Replace(".html", string.Empty);
        }

        // The "help" entry always gets this fixed original key, whatever branch ran.
        if (plain_path_key == "help") { original_path_key = "00_help"; }

        pathInfo["category_index"] = category_path_index;
        pathInfo["original"] = original_path_key;
        pathInfo["plain"] = plain_path_key;
        // An empty translation makes callers skip the entry.
        pathInfo["translation"] = _dontDestroy.pLocalizedText.GetLocalizedLabel(plain_path_key);

        return pathInfo;
    }

    /// <summary>
    /// Clones the prefab under the parent's content and names it by the original key. It registers
    /// the item in childNodes and allNodes only when a "header" child exists.
    /// </summary>
    private GameObject AddItem(RootNode parentNode, Dictionary<string, string> pathInfo, SIBBLINGS hasChilds = SIBBLINGS.NO_CHILDS)
    {
        GameObject go = null;

        go = Instantiate(treeItemPrefab) as GameObject;
        go.name = pathInfo["original"];
        go.transform.parent = parentNode.nodeContent.transform;
        go.transform.localScale = new Vector3(1,1,1);
        go.transform.localPosition = new Vector2(15,0);

        Transform label = go.transform.Find("header");

        if (label != null)
        {
            UILabel tmpLabel = label.GetComponent<UILabel>();
            tmpLabel.text = pathInfo["translation"];

            // This one key is marked as the Help window's active item and drawn bold and red.
            if (pathInfo["plain"] == "help_hdl_the_game")
            {
                Help tmpHelp = _dontDestroy.pInitGame.pGuis["GUIWindow_help"].GetComponent<Help>();
                tmpHelp.pActiveItem = tmpHelp.pPrevActiveItem = go.transform;
                tmpLabel.fontStyle = FontStyle.Bold;
                tmpLabel.color = Color.red;
            }

            go.GetComponentInChildren<RENROFENButton>().pBtnOriginalKey = pathInfo["plain"];

            HandleState(go, hasChilds);

            // Callers read childNodes.Values.Last() right after this, relying on the new item
            // being last.
            parentNode.childNodes.Add(pathInfo["plain"], go);
            allNodes.Add(pathInfo["plain"], go);
        }

        return go;
    }

    /// <summary>
    /// Runs the delegate for each token that AotSafe.ForEach yields from jToken. has_childs is
    /// captured across iterations and only set in some branches.
    /// </summary>
    private void EvaluateChildNodes(RootNode parentItem, JToken jToken)
    {
        string path_name = string.Empty;
        string path_key = string.Empty;
        bool has_childs = false;
        GameObject tmp_item = null;
        
        Dictionary<string, string> pathInfo = new Dictionary<string, string>();

        AotSafe.ForEach<JToken>(jToken, delegate(JToken tmpTree)
        {
            path_name = string.Empty;
            pathInfo = GetPathName(tmpTree);
            path_key = pathInfo["plain"];
            path_name = pathInfo["translation"];
            
            // An array becomes a collapsed branch whose values are added as leaves.
            if (tmpTree.GetType() == typeof(JArray))
            {
                if (path_name != string.Empty)
                {
                    AddItem(parentItem, pathInfo, SIBBLINGS.HAS_CHILDS_COLLAPSED);
                    tmp_item = parentItem.childNodes.Values.Last();
                    AddPlainHierarchy(tmp_item.transform.Find("inner_tree").gameObject, tmpTree as JArray);
                }
            }
            else if (tmpTree.GetType() == typeof(JObject) || tmpTree.GetType() == typeof(JProperty))
            {
                if (tmpTree.GetType() == typeof(JProperty) && path_key != "help")
                {
                    JProperty tmpProperty = (JProperty)tmpTree;
                    
                    // A named array with more than one entry becomes a collapsible branch; with
                    // one or none it becomes a single plain item.
                    if (tmpProperty.Value.GetType() == typeof(JArray))
                    {
                        path_name = tmpProperty.Name.Substring(tmpProperty.Name.LastIndexOf("_help_") + 1);
                        path_name = _dontDestroy.pLocalizedText.GetLocalizedLabel(path_name);
                        JArray tmpJArray = tmpProperty.Value as JArray;

                        if(path_name != string.Empty && tmpJArray.Count > 1)
                        {
                            AddItem(parentItem, pathInfo, SIBBLINGS.HAS_CHILDS_COLLAPSED);
                            tmp_item = parentItem.childNodes.Values.Last();
                            AddPlainHierarchy(tmp_item.transform.Find("inner_tree").gameObject, tmpProperty.Value as JArray);
                        }
                        else
                        {
                            if(path_name != string.Empty) {
                                AddItem(parentItem, pathInfo);
                            }

                            has_childs = false;
                        }

                        // Cleared so the shared AddItem below does not add this property a second
                        // time.
                        path_name = string.Empty;
                    }
                    else
                    {
                        // A property holding a single value keeps path_name and is added as a leaf
                        // below.
                        has_childs = false;
                    }

                }
                else
                {
                    // Objects and the "help" property are added as items and then descended into.
                    has_childs = true;
                }

                if (path_name != string.Empty)
                {
                    AddItem(parentItem, pathInfo);
                }

                // A path containing "_help_" nests under the item just added: that item's key is
                // already in allNodes, so SetRootNode reuses its inner_tree, which stays hidden
                // until expanded. Other objects recurse with the current container.
                if (has_childs)
                {
                    if (tmpTree.Path.LastIndexOf("_help_") > -1)
                    {
                        GameObject tmpGO = parentItem.childNodes.Values.Last();
                        GameObject innerTree = tmpGO.transform.Find("inner_tree").gameObject;
                        HandleState(tmpGO, SIBBLINGS.HAS_CHILDS_COLLAPSED);
                        SetRootNode(innerTree, tmpTree);
                        innerTree.SetActive(false);
                    }
                    else
                    {
                        SetRootNode(parentItem.nodeContent, tmpTree);
                    }
                }
            }
        });
    }

    /// <summary>
    /// Adds one leaf per value with a translation, each 15 units right and 15 lower than the
    /// previous one: y is 0, then -15, then -30. The leaves go into leafNodes rather than allNodes,
    /// and the container is hidden at the end.
    /// </summary>
    private void AddPlainHierarchy(GameObject parentGO, JArray jArray)
    {
        GameObject go = null;
        GameObject last_inserted = null;
        float offset_y = 0;
        Dictionary<string, string> pathInfo = new Dictionary<string, string>();
        // Duplicate names throw.
        SortedDictionary<string, GameObject> newItems = new SortedDictionary<string, GameObject>();

        AotSafe.ForEach<JValue>(jArray, delegate(JValue tmpTreeValue)
        {
            pathInfo = GetPathName(tmpTreeValue);

            if (pathInfo["translation"] != string.Empty)
            {
                go = Instantiate(treeItemPrefab) as GameObject;
                go.transform.parent = parentGO.transform;
                go.transform.localScale = new Vector3(1, 1, 1);
                go.transform.localPosition = new Vector2(15, offset_y);
                go.name = pathInfo["plain"];
                go.transform.Find("header").GetComponent<UILabel>().text = pathInfo["translation"];
                go.transform.GetComponentInChildren<RENROFENButton>().pBtnOriginalKey = pathInfo["plain"];

                newItems.Add(go.name, go);
                // Indexer assignment, so a repeated key here overwrites the earlier leaf instead
                // of throwing.
                leafNodes[go.name] = go;

                HandleState(go, SIBBLINGS.NO_CHILDS);

                offset_y -= 15;
            }
        });

        // go still holds the last leaf created, or null if every translation was empty.
        last_inserted = go;
        if (last_inserted != null)
        {
            HandleState(last_inserted, SIBBLINGS.LAST_NO_CHILDS);
        }

        parentGO.SetActive(false);
    }

    /// <summary>
    /// Maps position (last or middle sibling) and child state (expanded, collapsed or none) to a
    /// toggler sprite name; for example, HAS_CHILDS_COLLAPSED gives "middle_sibling_collapsed".
    /// </summary>
    private void HandleState(GameObject item, SIBBLINGS sibbling_type)
    {
        string current_state = string.Empty;

        if (sibbling_type == SIBBLINGS.LAST_NO_CHILDS || sibbling_type == SIBBLINGS.LAST_HAS_CHILDS || sibbling_type == SIBBLINGS.LAST_HAS_CHILDS_COLLAPSED)
        {
            if (sibbling_type == SIBBLINGS.LAST_HAS_CHILDS)
            {
                current_state = "last_sibling_expanded";
            }
            else if (sibbling_type == SIBBLINGS.LAST_HAS_CHILDS_COLLAPSED)
            {
                current_state = "last_sibling_collapsed";

            }
            else
            {
                current_state = "last_sibling_nochild";
            }
        }
        else if (sibbling_type == SIBBLINGS.HAS_CHILDS)
        {
            current_state = "middle_sibling_expanded";
        }
        else if (sibbling_type == SIBBLINGS.HAS_CHILDS_COLLAPSED)
        {
            current_state = "middle_sibling_collapsed";
        }
        else
        {
            current_state = "middle_sibling_nochild";
        }

        Transform toggle_item = item.transform.Find("toggler");
        toggle_item.GetComponentInChildren<UISprite>().spriteName = current_state;
    }

    /// <summary>
    /// Coroutine that opens every ancestor branch of the item with plainKey, looking in allNodes
    /// first and then leafNodes. It does nothing to the tree when the key is unknown, then
    /// repositions the table.
    /// </summary>
    public IEnumerator ExpandAtSpecificItem(string plainKey)
    {
        Transform inner_tree = null;
        GameObject go = null;

        GameObject item = allNodes.ContainsKey(plainKey) ? allNodes[plainKey] : leafNodes.ContainsKey(plainKey) ? leafNodes[plainKey] : null;
        if(item != null)
        {
            go = item.transform.parent.gameObject;
            
            // Walks up parents until an object with a Help component, which must exist above the
            // item.
            while (go.GetComponent<Help>() == null) 
            {
                // Item names carry a three-character prefix, so "02_help_intro" yields the key
                // "help_intro"; "inner_tree" yields "er_tree", which matches no key and is
                // skipped.
                string elementName = go.name.Substring(3);
                if (allNodes.ContainsKey(elementName))
                {
                    inner_tree = allNodes[elementName].transform.Find("inner_tree");
                    inner_tree.gameObject.SetActive(true);
                    HandleState(allNodes[elementName], SIBBLINGS.HAS_CHILDS);
                }
                
                go = go.transform.parent.gameObject;
            }
        }

        // Waits one frame so the newly activated subtrees exist before the UITable on this object
        // repositions its rows.
        yield return null;

        GetComponent<UITable>().repositionNow = true;
        GetComponent<UITable>().Reposition();
    }
}

/// <summary>
/// The LAST_ values mark a parent's final child; HAS_CHILDS means expanded and HAS_CHILDS_COLLAPSED
/// means collapsed.
/// </summary>
public enum SIBBLINGS
{
    NO_CHILDS,
    HAS_CHILDS,
    HAS_CHILDS_COLLAPSED,
    LAST_NO_CHILDS,
    LAST_HAS_CHILDS,
    LAST_HAS_CHILDS_COLLAPSED
}

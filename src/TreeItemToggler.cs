/*
 * Expands or collapses a tree branch on click by swapping the connector sprite, toggling the inner
 * tree, then repositioning its table and each ancestor table.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class TreeItemToggler : RENROFENBehaviour 
{
	public GameObject tree, inner_tree;
	
	void OnClick()
	{
		string spriteName = gameObject.GetComponentInChildren<UISprite>().spriteName;

		// The sprite flips only when it matches the current branch state; other names are written
		// back unchanged.
		if(spriteName == "last_sibling_expanded" && inner_tree.activeSelf)
		{
			spriteName = "last_sibling_collapsed";
		}else if(spriteName == "middle_sibling_expanded" && inner_tree.activeSelf){
			spriteName = "middle_sibling_collapsed";
		}else if(spriteName == "last_sibling_collapsed" && !inner_tree.activeSelf){
			spriteName = "last_sibling_expanded";
		}else if(spriteName == "middle_sibling_collapsed" && !inner_tree.activeSelf){
			spriteName = "middle_sibling_expanded";
		}
		
		gameObject.GetComponentInChildren<UISprite>().spriteName = spriteName;
		
		StartCoroutine(this.RepositionElements());
	}
	
	public IEnumerator RepositionElements() 
	{
		
		NGUITools.SetActive(inner_tree, !inner_tree.activeSelf);
		
		// Waits one frame after toggling before repositioning the inner table.
		yield return null;
		
		UITable innerTable =  inner_tree.GetComponent<UITable>();
		if(innerTable != null) 
		{
			innerTable.repositionNow = true;
			innerTable.Reposition();
		}

		yield return innerTable;

		RepositionReverseRecursive();
	}
	
	public void RepositionReverseRecursive()
	{
		GameObject parent = gameObject.transform.parent.gameObject;
		// Climbs through ancestors repositioning each UITable, stopping at the first object with a
		// Help component, which is skipped.
		while (parent.GetComponent<Help>() == null)
		{
			UITable parentTable =  parent.GetComponent<UITable>();
			if(parentTable != null) 
			{
				parentTable.repositionNow = true;
				parentTable.Reposition();
			}
			parent = parent.transform.parent.gameObject;
		}
	}
		
}

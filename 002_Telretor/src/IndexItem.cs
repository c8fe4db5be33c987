/*
 * An icon item whose texture name is its path followed by its index, so path "p/" and index 2 give
 * "p/2_selected"; selecting and unselecting fire no callbacks.
 */
using UnityEngine;


[System.Serializable]
public class IndexItem : IconItem{
	
	public int index;
	
	public IndexItem(string path, int index){
		this.path = path;
		this.index = index;
		textureName = path + index + unsel;
	}

	public override void Select() {
		UpdateIcon(path+index, true);
		selected = true;
	}

	public override void Unselect() {
		UpdateIcon(path+index, false);
		selected = false;
	}

}

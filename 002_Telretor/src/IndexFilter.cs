/*
 * A filter icon whose children are size numbered IndexItems, built once and cached. The child at
 * defaultSelected is selected as it is made.
 */
using UnityEngine;


[System.Serializable]
public class IndexFilter : IconItem{
	
	public string name;
	public int size;
	public int defaultSelected;
	
	public IndexFilter(string path, string name, int size, int defaultSelected){
		this.path = path;
		this.name = name;
		this.size = size;
		this.defaultSelected = defaultSelected;
		textureName = path + name + unsel;
	}
	
	public override DrawerItem[] GetSubItems()
	{
		if(subItems != null){
			return subItems;
		}
		subItems = new DrawerItem[size];
		for(int i=0; i<size; i++){
			// Children use path + name + "/" as their folder, so index 3 loads
			// "<path><name>/3_unselected".
			subItems[i] = new IndexItem(path+name+"/", i);
            if (i == defaultSelected)
            {
                subItems[i].Select();
            }
		}
		return subItems;
	}

	public override void Select() {
		UpdateIcon(path+name, true);
		selected = true;
	}

	public override void Unselect() {
		UpdateIcon(path+name, false);
		selected = false;
	}	
	

}

using UnityEngine;

public class TextWrapper : MonoBehaviour {

	[SerializeField] private GUIText text;
	[SerializeField] private int width;

	private string oldText;

	// Update is called once per frame
	void Update () {
		// The wrapped result is stored in oldText, so wrapping runs only when something else
		// changes the text, not again on its own output.
		if (text.text != oldText) {
			text.text = wrapString (text.text, width);
			oldText = text.text;
		}
	}
	
	/// <summary>
	/// Wraps at width characters. Words of width+2 or more are cut into width-sized chunks,
	/// starting on a new line. With width 5, "abcdefghijkl" becomes "\nabcde\nfghij\nkl".
	/// </summary>
	private string wrapString(string msg, int width) {
		string[] words = msg.Split (" " [0]);
		string newString = string.Empty;
		string lineString = string.Empty;

		for (int k = 0; k < words.Length; k ++) {
			string toTrim = words [k].Trim ();
			if (words [k].Length >= width + 2) {
				string[] moreStrings = new string[words [k].Length / width + 1];
				int i = 0;

				while (words [k].Length > width) {
					moreStrings[i] = words[k].Substring(0,width) + "\n";
					words[k] = words[k].Substring(width);
					i++;
					
					if (words[k].Length <= width){
						moreStrings[i] = words[k];
						lineString = moreStrings[i];
					}
				}

				newString += "\n"; 

				for (int j = 0; j < i+1; j++){
					newString+= moreStrings[j];
				} //for
			} 
			
			//this is added because it's slightly different when adding a word to a new line instead of the same line.
			else if (k == 0) {
				newString = words[0];
				lineString = newString;
			} else if (k > 0) {
				//if at the beginning of the line
				if (lineString.Length + words [k].Length <= width) {
					newString = newString + " " + words [k];
					lineString = lineString + " " + words [k];
				} else if (lineString.Length + words [k].Length > width) {
					newString = newString + "\n" + words [k];
					lineString = words [k];
				} // else if
			} // else if
		} // for

		return newString;
	}
} //class

/*
 * Generic keyframe cache keyed by file name. Add throws on a duplicate name and Get throws on an
 * unknown one, so callers check Contains first; Remove ignores unknown names.
 */
using System.Collections.Generic;
using UnityEngine;

public class KeyframeCache<T> {
	private Dictionary<string, T>  cachedKeyframes = new Dictionary<string, T>();

	public bool Contains(string filename) {
		return cachedKeyframes.ContainsKey(filename);
	}

	public T Get(string filename) {
		return cachedKeyframes[filename];
	}

	public void Add(string filename, T keyframe) {
		cachedKeyframes.Add(filename, keyframe);
	}
	
	public void Remove(string filename) {
		if(Contains(filename)) {
			cachedKeyframes.Remove(filename);
		}
	}
	
	public void Clear() {
		cachedKeyframes.Clear();
	}
}

/*
 * Routes incoming URL strings to handlers. URLInvoked compares the URL, ignoring case, against
 * each registered prefix in dispatch and passes the remainder to the first match. BrokerInvoked
 * forwards the whole URL to the single callback set through SetAuthBrokerCallback.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class URLInvoker : MonoBehaviour
{
	public Dictionary<string, Action<string>> dispatch = new Dictionary<string, Action<string>>();
	private System.Action<string> authBrokerCallback=null;

	public void URLInvoked(string url)
	{
		Debug.Log("Got url: " + url);
		var lurl = url.ToLower ();
		foreach (var prefix in dispatch.Keys) {
			Debug.Log ("Checking prefix " + prefix + " against " + lurl);
			if (lurl.StartsWith (prefix.ToLower ())) {
				Debug.Log ("Dispatching");
				var act = dispatch [prefix];
				// The remainder is cut from the original-case url, so a handler keyed "cmd:" given
				// "CMD:Open" receives "Open". Dictionary key order is unspecified, so when two
				// prefixes match, which one wins is not fixed.
				act.Invoke (url.Substring (prefix.Length));
				return;
			}
		}

		Debug.Log ("URLInvoker: no match for: " + url);
	}
	
	public void BrokerInvoked(string url)
	{
		if (authBrokerCallback != null) {
			authBrokerCallback(url);
		}
		else {
			Debug.Log("BrokerInvoked: authBrokerCallback == null");
		}
	}
	
	public void SetAuthBrokerCallback(Action<string> func)
	{
		authBrokerCallback = func;
	}

}

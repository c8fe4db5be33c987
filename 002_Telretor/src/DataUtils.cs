using System;
using System.Collections.Generic;

using UnityEngine;
using Random = UnityEngine.Random;
public static class DataUtils
{

	// Bits needed for p2, equivalent of log base 2, but an integer version
	public static byte LogCode(uint p2)
	{
		byte a = 0;
		p2 >>= 1;
		while (p2 != 0) {
			p2 >>= 1;
			a++;
		}
		return a;
	}

	// from https://en.wikipedia.org/wiki/RC4
	// NB It's an insecure stream cipher so known plaintext attacks would be still damaging
	// Decryption is the same operation as encryption
	public static void rc4 (byte[] key, byte[] data)
	{
		int x = 0;
		int y = 0;
		byte[] s = new byte[256];
		int i = 0;
		for (i = 0; i < 256; i++)
			s [i] = (byte)i;
     
		byte k = 0;
		for (i = 0; i < 256; i++) {
			k = key [i % key.Length];
			x = (x + s [i] + k) % 256;
			y = s [i];
			s [i] = s [x];
			s [x] = (byte)y; 
		}
     
		i = 0;
		x = 0;
		for (int n = 0; n < data.Length; n++) {
			i = (i + 1) % 256;
			x = (x + s [i]) % 256;
			y = s [i];
			s [i] = s [x];
			s [x] = (byte) y;
			k = data [n];
			byte b = (byte)(k ^ s [(s [i] + s [x]) % 256]);
			data [n] = b;
		}
	}

	// Utility functions for rc4
	public static string rc4Encrypt (string key, string s)
	{
		byte[] d = System.Text.Encoding.UTF8.GetBytes (s);
		rc4 (System.Text.Encoding.UTF8.GetBytes (key), d);
		return Convert.ToBase64String (d);
	}

	public static string rc4Decrypt (string key, string s)
	{
		byte[] d = Convert.FromBase64String (s);
		rc4 (System.Text.Encoding.UTF8.GetBytes (key), d);
		return System.Text.Encoding.UTF8.GetString (d);
	}

	// Run length coding is the simplest possible compression
	// encoded[0] is the max length of the coded sequence
	// encoded[i] = if (+) number of duplicates of next number, if (-) number of non-duplicates, then that number on its own
	// encoded with same codes as was decoded
	public static List<object> RLEEncode (List<object> src)
	{

		List<object> encoded = new List<object> (1 + src.Count * 2);
		encoded.Add (src.Count);
		if (src.Count > 0) {
			int dupCount = 0;
			int i = 0;
			
			for (i = 1; i < src.Count; i++) {
				// is this a duplicate?
				if (object.Equals (src [i], src [i - 1])) {
					// last was the same, are we currently counting a non-duplicate seq
					if (dupCount < 0) {
						encoded.Add (dupCount + 1);
						// we'll have already added i-2. 1 repetition of item i-1, so 2 need adding
						while (dupCount++ < 0)
							encoded.Add (src [i + dupCount - 2]);
					} else {
						dupCount++;
					}
				} else {
					if (dupCount > 0) {
						encoded.Add (dupCount);
						encoded.Add (src [i - 1]);
						dupCount = 0;
					} else {
						dupCount--;
					}
				}
			}
			// Handle last data item
			if (dupCount <= 0) {
				encoded.Add (dupCount);
				while (dupCount++ <= 0)
					encoded.Add (src [i + dupCount - 2]);
			} else {
				encoded.Add (dupCount);
				encoded.Add (src [i - 1]);
			}
		}
		encoded.TrimExcess ();
		return encoded;
	}

	// Decode an RLE coded sequence

	public static List<object> RLEDecode (List<object> encoded, int maxLen)
	{
		if (encoded.Count == 0)
			return null;
		int l = Convert.ToInt32 (encoded [0]);
		// Protect against DoS attacks using massive sequence lengths
		if (maxLen >= 0 && l > maxLen)
			return null;
		maxLen = l;
		List<object> decoded = new List<object> (maxLen);
		int i = 1;
		while (i < encoded.Count) {
			int rep = Convert.ToInt32 (encoded [i++]);
			if (rep > 0) {
				// Protect against DoS attacks by using massive seq. length
				if (decoded.Count + rep >= maxLen)
					return null;
				// indicates a duplicated item, one further occurence recorded after the code
				while (rep-- >= 0)
					decoded.Add (encoded [i]);
				i++;
			} else {
				// Protect against DoS attacks by using massive seq. length
				if (decoded.Count - rep >= maxLen)
					return null;
				while (rep++ <= 0)
					decoded.Add (encoded [i++]);
			}
		}
		return decoded;
	}

	public static List<object> RLEEncodeInts (int[] src)
	{
		return RLEEncode (BoxArrayInt (src));
	}

	public static int[] RLEDecodeInts (List<object> encoded, int maxLen)
	{
		return UnboxArrayInt (RLEDecode (encoded, maxLen));
	}

	public static List<object> RLEEncodeFloats (float[] src)
	{
		return RLEEncode (BoxArrayFloat (src));
	}

	public static float[] RLEDecodeFloats (List<object> encoded, int maxLen)
	{
		return UnboxArrayFloat (RLEDecode (encoded, maxLen));
	}

	public static List<object> BoxArrayInt (int[] array)
	{
		List<object> result = new List<object> (array.Length);
		for (int i = 0; i < array.Length; i++) {
			object o = array [i];
			result.Add (o);
		}
		return result;
	}

	public static List<object> BoxArrayFloat (float[] array)
	{
		List<object> result = new List<object> (array.Length);
		for (int i = 0; i < array.Length; i++) {
			object o = array [i];
			result.Add (o);
		}
		return result;
	}

	public static int[] UnboxArrayInt (List<object> objArray)
	{
		int[] result = new int[objArray.Count];
		for (int i = 0; i < result.Length; i++) {
			int o = (int)objArray [i];
			result [i] = o;
		}
		return result;
	}

	public static float[] UnboxArrayFloat (List<object> objArray)
	{
		float[] result = new float[objArray.Count];
		for (int i = 0; i < result.Length; i++) {
			float o = Convert.ToSingle (objArray [i]);
			result [i] = o;
		}
		return result;
	}

	public static bool TestRLE (int[] testSrc, int caseNum)
	{
		return TestRLE_ (BoxArrayInt (testSrc), caseNum);
	}

	public static bool TestRLEFloat (float[] testSrc, int caseNum)
	{
		return TestRLE_ (BoxArrayFloat (testSrc), caseNum);
	}

	public static bool TestRLE_ (List<object> test, int caseNum)
	{
		List<object> encd = RLEEncode (test);
		List<object> dec = RLEDecode (encd, test.Count);
		if (dec.Count != test.Count)
			Debug.Log ("Failed: case " + caseNum + ", len == " + test.Count + ", decoded == " + dec.Count);
		for (int i = 0; i < dec.Count; i++) {
			if (!object.Equals (test [i], dec [i])) {
				Debug.Log ("Failed: case " + caseNum + ", src item " + i + " is " + test [i] + " but decoded is " + dec [i]);
				return false;
			}
		}
		return true;
	}

	public static void RunRLETests ()
	{
		TestRLE (new int[]{}, 1);
		TestRLE (new int[]{23}, 2);
		TestRLE (new int[]{7,8}, 3);
		TestRLE (new int[]{13,13}, 4);
		TestRLE (new int[]{100,101,102}, 5);
		TestRLE (new int[]{100,102,102}, 6);
		TestRLE (new int[]{101,101,102}, 7);
		TestRLE (new int[]{66, 66, 66}, 8);
		TestRLE (new int[]{66, 66, 66, 11, 12}, 9);
		TestRLE (new int[]{66, 66, 66, 11, 11}, 10);
		TestRLE (new int[]{66, 66, 66, 11, 11}, 11);
		TestRLE (new int[]{11, 11, 22, 22, 33, 33}, 12);
		TestRLE (new int[]{11, 11, 22, 22, 33, 33, 44}, 13);
		TestRLE (new int[]{11, 11, 11, 11}, 14);
		TestRLEFloat (new float[]{}, 101);
		TestRLEFloat (new float[]{23}, 102);
		TestRLEFloat (new float[]{7.5f, 8.3f}, 103);
		TestRLEFloat (new float[]{13.3f, 13.3f}, 104);
		TestRLEFloat (new float[]{100.9f, 101.9f, 102.9f}, 105);
		TestRLEFloat (new float[]{100.5f, 102.77f, 102.77f}, 106);
		TestRLEFloat (new float[]{101.666f, 101.666f, 102.666f}, 107);
		TestRLEFloat (new float[]{66, 66, 66}, 108);
	}
}

/*
 * Folds a sequence of values into one integer in hashCode. Each Hash overload returns this so
 * calls chain, the result depends on call order, and Reset clears it for reuse.
 */
using UnityEngine;


public class Hasher
{

	public int hashCode = 0;
	public Hasher Reset ()
	{
		hashCode = 0;
		return this;
	}
	public Hasher Hash (int v)
	{
		hashCode = (hashCode + v) * (v + 3) % int.MaxValue;
		return this;
	}
	public Hasher Hash (short v)
	{
		hashCode = (hashCode + v) * (v + 3) % int.MaxValue;
		return this;
	}
	public Hasher Hash (float v)
	{
		hashCode = (int)((hashCode + v) * (hashCode + v * 100003) % 5.368586e+08f);
		return this;
	}
	public Hasher Hash (bool v)
	{
		hashCode = (hashCode + (v ? 123 : 321)) * (v ? 789 : 987);
		return this;
	}
	public Hasher Hash (Vector2 v)
	{
		// A vector is hashed as its components in order, so Hash(v) matches Hash(v.x).Hash(v.y).
		Hash (v.x).Hash (v.y);
		return this;
	}
	public Hasher Hash (Vector3 v)
	{
		Hash (v.x).Hash (v.y).Hash (v.z);
		return this;
	}
	public void Bump ()
	{
		hashCode++;
	}
}

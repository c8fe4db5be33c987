using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Posing a figure and a jewellery chain: dragging a limb, the rotation gizmo, the pose drawer's presets and saved poses.</summary>
public class PoseTests
{
	// The matcher pairs a figure's limbs with a pose's; for eight limbs (a spider) it takes more than fifty steps
	[Fact]
	public void TheLimbMatcherFindsTheCheapestPairingForManyLimbs()
	{
		const int n = 8;
		var cost = new float[n, n];
		for (int i = 0; i < n; i++)
			for (int j = 0; j < n; j++)
				cost[i, j] = (i + 26) * j % 29;
		int[] match = new MunkresMatcher((float[,])cost.Clone(), n, n).RunMatcher();
		Assert.Equal(n, match.Distinct().Count());
		Assert.Equal(45f, Enumerable.Range(0, n).Sum(i => cost[i, match[i]])); // the least total, found by trying every pairing
	}
}

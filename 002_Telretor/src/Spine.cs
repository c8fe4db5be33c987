/*
 * Holds a spine snapshot of spline control points, their orientations and head orientations. It is
 * taken either from a SpineChain or from given lists, and GetAsProtoBufObject converts it to the
 * TelretorData.Spine message.
 */
using System.Collections.Generic;
using UnityEngine;
using Telretor;
using Telretor.Extensions;

using SpineData = TelretorData.Spine;

public class Spine : GeneralizedChain {
	private List<Quaternion> headOrientations;


	public Spine (SpineChain chain) : base(chain.GetSpline().controlPoints, chain.ControlPointOrientations) {
		headOrientations = chain.GetHeadOrientations();
	}

	public Spine(List<Vector3> controlPoints, List<Quaternion> headOrientations, List<Vector3> newControlPointOrientations) : base(controlPoints, newControlPointOrientations) {
		this.headOrientations = headOrientations;
	}

	public List<Quaternion> GetHeadOrientations()
	{
		return headOrientations;
	}

	public SpineData GetAsProtoBufObject()
	{
		SpineData pb = new SpineData();
		// Both lists are read at the same index, so controlPointOrientations needs at least as
		// many entries as spline.controlPoints.
		for (int i = 0; i < spline.controlPoints.Count; i++)
		{
			pb.SpineControlPoints.Add( spline.controlPoints[i].GetAsPosition() );
			pb.SpineControlPointOrientations.Add (controlPointOrientations[i].GetAsPosition() );
		}
		for (int i = 0; i < headOrientations.Count; i++)
		{
			pb.HeadOrientations.Add( headOrientations[i].GetAsRotation() );
		}
		return pb;
	}
	
}

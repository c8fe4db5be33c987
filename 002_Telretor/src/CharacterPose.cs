/*
 * Holds a character pose as one spine plus a list of limbs, built from chain objects, a MiniJSON
 * string or a protobuf Pose message. The JSON constructor reads "spine" as a list of x/y/z
 * dictionaries and "limbs" as dictionaries, turning points into vectors through
 * ParseControlPointList and ParseVector3. SerializeToJSON writes the spine's spline control points
 * and each limb's parameter dictionary. GetAsProtoBufObjects builds a LEGACY-typed Pose from the
 * spine and limbs. A static helper builds a rotation that matches up vectors before directions.
 */
using System.Collections.Generic;
using UnityEngine;
using TelretorData;
using System;
using MiniJSON;
using ProtoBuf;

public class CharacterPose {
	Spine spine;
	List<Limb> limbs = new List<Limb>();

	public CharacterPose(SpineChain spine, List<LimbChain> limbs) {
		this.spine = new Spine(spine);
		for(int i = 0; i < limbs.Count; i++) { this.limbs.Add(new Limb(limbs[i])); }
	}

	public CharacterPose(string jsonString) {
		var poseData = Json.Deserialize(jsonString) as Dictionary<string, object>;

		var spineControlPointList = poseData["spine"] as List<object>;

		var controlPoints = ParseControlPointList(spineControlPointList);

		// The JSON form holds only spine control points, so head orientations and orientation
		// points are passed as null.
		spine = new Spine(controlPoints, null, null);

		var limbDataList = poseData["limbs"] as List<object>;
		for(int i = 0; i < limbDataList.Count; i++) {
			var limbData = limbDataList[i] as Dictionary<string, object>;

			var limbControlPoints = ParseControlPointList(limbData["spline"] as List<object>);
			// Enum.Parse throws if the stored string names no member, and a missing key throws on
			// the dictionary indexer, so each limb entry must carry all three position names.
			var forwardPosition = (LimbForwardPosition)Enum.Parse(typeof(LimbForwardPosition), limbData["forwardPosition"] as String);
			var spinePosition = (LimbSpinePosition)Enum.Parse(typeof(LimbSpinePosition), limbData["spinePosition"] as String);
			var sagitalPosition = (LimbSagitalPosition)Enum.Parse(typeof(LimbSagitalPosition), limbData["sagitalPosition"] as String);

			// endPartOrientation is optional and stays the zero vector when the key is absent.
			var orientation = Vector3.zero;
			if(limbData.ContainsKey("endPartOrientation")) {
				orientation = ParseVector3(limbData["endPartOrientation"] as Dictionary<string, object>);
			}
			
			// Convert accepts whichever boxed numeric type the parser produced for depth and
			// distanceDownSpine.
			limbs.Add(new Limb(limbControlPoints, System.Convert.ToInt32(limbData["depth"]), System.Convert.ToSingle(limbData["distanceDownSpine"]), forwardPosition, spinePosition, sagitalPosition, orientation));
		}
	}

	/// <summary>
	/// Copies protobuf Position and Rotation fields into Unity vectors and quaternions, keeping x,
	/// y, z, w order.
	/// </summary>
	public CharacterPose(Pose poseData) {
		var spinePoints = new List<Vector3>();
		var spineOrientationPoints = new List<Vector3>();
		var spineHeadOrientations = new List<Quaternion>();

		for(int spineIndex = 0; spineIndex < poseData.Spine.SpineControlPoints.Count; spineIndex++) {
			Position position = poseData.Spine.SpineControlPoints[spineIndex];
			spinePoints.Add(new Vector3(position.X, position.Y, position.Z));
		}

		for(int spineOri = 0; spineOri < poseData.Spine.SpineControlPointOrientations.Count; spineOri++) {
			Position position = poseData.Spine.SpineControlPointOrientations[spineOri];
			spineOrientationPoints.Add(new Vector3(position.X, position.Y, position.Z));
		}

		for(int rot = 0; rot < poseData.Spine.HeadOrientations.Count; rot++) {
			Rotation rotation = poseData.Spine.HeadOrientations[rot];
			spineHeadOrientations.Add(new Quaternion(rotation.X, rotation.Y, rotation.Z, rotation.W));
		}

		// Unlike the JSON path, all three lists are passed; each is empty if the message had no
		// entries.
		spine = new Spine(spinePoints, spineHeadOrientations, spineOrientationPoints);

		for(int limbIndex = 0; limbIndex < poseData.Limbs.Count; limbIndex++) {
			limbs.Add(new Limb(poseData.Limbs[limbIndex]));
		}
	}

	public Spine Spine {
		get {
			return spine;
		}

		set {
		}
	}

	public List<Limb> Limbs {
		get {
			return limbs;
		}

		set {
		}
	}

	/// <summary>
	/// Converts each x/y/z dictionary in order, so output index i matches input index i.
	/// </summary>
	List<Vector3> ParseControlPointList(List<object> controlPointList) {
		var ret = new List<Vector3>();
		for(int index = 0; index < controlPointList.Count; index++) {
			var controlPointData = controlPointList[index] as Dictionary<string, object>;

			ret.Add(ParseVector3(controlPointData));
		}

		return ret;
	}

	Vector3 ParseVector3(Dictionary<string, object> vectorData) {
		var x = Convert.ToSingle(vectorData["x"]);
		var y = Convert.ToSingle(vectorData["y"]);
		var z = Convert.ToSingle(vectorData["z"]);

		return new Vector3(x, y, z);
	}

	public string SerializeToJSON() {
		var limbDictionaries = new List<Dictionary<string, object>>();
		for(int limbIndex = 0; limbIndex < limbs.Count; limbIndex++) {
			limbDictionaries.Add(limbs[limbIndex].LimbParametersAsDict());
		}

		var poseData = new Dictionary<string, object>() {
			{ "spine", spine.Spline.controlPoints },
			{ "limbs", limbDictionaries }
		};

		return Json.Serialize(poseData);
	}

	public Pose GetAsProtoBufObjects() {
		var pose = new Pose();
		// Poses produced here are always tagged LEGACY.
		pose.Type = Pose.PoseType.LEGACY;
		pose.Spine = spine.GetAsProtoBufObject();

		for(int limbIndex = 0; limbIndex < limbs.Count; limbIndex++) {
			pose.Limbs.Add(limbs[limbIndex].LimbAsProtoBufObject());
		}

		return pose;
	}

	/// <summary>
	/// Take two normalized source necunit vectors/direction vectors and two normalized destination vectors and up
	/// rotate as much from direction to destination as possible, preserving first up then vector.
	/// </summary>
	/// <returns>Quaternion representing shortest path from Direct to Forward and Up to Left with bias for Direct over Left</returns>
	/// <param name="fromVector">From vector.</param>
	/// <param name="fromUp">From up.</param>
	/// <param name="toVector">To vector.</param>
	/// <param name="toUp">To up.</param>
	public static Quaternion FromToRotationPreserveUp(Vector3 fromVector, Vector3 fromUp, Vector3 toVector, Vector3 toUp) {
		var curVector = fromVector;

		// Align Up's
		var newUp = Vector3.ProjectOnPlane(toUp, fromVector);
		var newFromUp = Vector3.ProjectOnPlane(fromUp, fromVector);
		// Both ups lie in the plane perpendicular to fromVector, so this turns about fromVector's
		// axis and leaves curVector's direction unchanged; e.g. fromVector (0,0,1), fromUp
		// (0,1,0), toUp (1,0,0) gives a 90° turn about z.
		var upRot = Quaternion.FromToRotation(newFromUp, newUp);
		curVector = upRot * curVector;

		var newDir = Vector3.ProjectOnPlane(toVector, toUp);
		var newCurDir = Vector3.ProjectOnPlane(curVector, toUp);
		// Rotates curVector within the plane perpendicular to toUp, about the toUp axis, so its
		// heading in that plane matches toVector's.
		var dirRot = Quaternion.FromToRotation(newCurDir, newDir);
		curVector = dirRot * curVector;
		// perp is normal to the plane of toVector and toUp; rotating within that plane then lifts
		// curVector to toVector's elevation.
		var perp = Vector3.Cross(toVector, toUp);
		var newCurDir2 = Vector3.ProjectOnPlane(toVector, perp);
		var newCurDir3 = Vector3.ProjectOnPlane(curVector, perp);
		var dirRot2 = Quaternion.FromToRotation(newCurDir3, newCurDir2);

		// Quaternion products apply right to left: upRot first, then dirRot, then dirRot2.
		return dirRot2 * dirRot * upRot;
	}
}

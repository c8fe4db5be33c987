/*
 * Moves a chain of parts so an end-effector point reaches a target, by rotating each joint in turn
 * toward it. It climbs from the end part to find the chain's connectors and builds a TransformData
 * tree from the topmost one. Every joint rotation is limited by a spline constraint and applied to
 * that TransformData. Part transforms are written only after all iterations finish.
 */
using System;
using System.Collections.Generic;
using Telretor;
using UnityEngine;

public class IK {
	public static void ChainIK(Vector3 target, float accuracy, Vector3 endEffector, PartControl endPart, int maxIterations, int maxSteps) {
		Connector rootConnector = null;
		// The callback overwrites rootConnector on every visit, so it ends as the topmost
		// connector reached; null means the end part has no usable chain and nothing is posed.
		WalkUpChain(endPart, (Connector o) => { rootConnector = o; });
		if (rootConnector == null) {
			return;
		}
		TransformData rootTransformData = new TransformData(rootConnector, null);
		Dictionary<Connector, TransformData> transformDataDict = new Dictionary<Connector, TransformData>();
		rootTransformData.WalkDown((TransformData o) => { transformDataDict[o.Connector] = o; });
		List<TransformData> transformChain = new List<TransformData>();
		// The chain is ordered from the end part upward, so index 0 is the joint nearest the end
		// effector.
		WalkUpChain(endPart, (Connector o) => { transformChain.Add(transformDataDict[o]); });

		Func<bool> isWithinAccuracy = () => { return Vector3.Distance(endEffector, target) <= accuracy; };

		// Integer division spreads the step budget over the chain length, clamped to
		// 1..maxIterations; e.g. maxSteps 100, 4 links, maxIterations 10 gives min(25, 10) = 10
		// iterations.
		for (int iterationMax = Mathf.Clamp(Mathf.FloorToInt(maxSteps / Mathf.Max(transformChain.Count, 1)), 1, maxIterations), iteration = 0; iteration < iterationMax && !isWithinAccuracy(); iteration++) {
			for (int link = 0; link < transformChain.Count; link++) {
				if (isWithinAccuracy()) {
					break;
				}
				// Each pass re-adjusts joints 0..link, so joints nearer the end effector are
				// rotated more often.
				for (int stepAlongLinks = 0; stepAlongLinks <= link; stepAlongLinks++) {
					if (isWithinAccuracy()) {
						break;
					}
					TransformData transformData = transformChain[stepAlongLinks];
					Connector connector = transformData.Connector;
					Connector parentConnector = connector.Compliment;
					// Aims at the point at most accuracy from the target toward the effector, so
					// the rotation stops at the tolerance boundary.
					Vector3 virtualTarget = target + Vector3.ClampMagnitude(endEffector - target, accuracy);
					Quaternion rotation = Quaternion.FromToRotation(endEffector - transformData.ParentConnectorPosition, virtualTarget - transformData.ParentConnectorPosition);
					AnimationCurve curve = Spline(connector, parentConnector);
					Vector3 parentDirection = ParentConnectorDirection(transformData);
					// For a PARENT connector the limit is applied to the inverse rotation in the
					// connector's own frame, then inverted back.
					if (connector.Type == ConnectorType.PARENT) {
						rotation = Quaternion.Inverse(SplineLimit.LimitRotation(Quaternion.Inverse(rotation), -transformData.ConnectorDirection, transformData.ConnectorUp, parentDirection, curve));
					} else {
						rotation = SplineLimit.LimitRotation(rotation, -parentDirection, transformData.ParentConnectorUp, transformData.ConnectorDirection, curve);
					}

					// The end effector moves with the same rotation so later steps and accuracy
					// checks see its new position.
					endEffector = Util.RotateVectorAroundPoint(endEffector, transformData.ParentConnectorPosition, rotation);
					transformData.ApplyRotation(rotation, transformData.ParentConnectorPosition);
				}
			}
		}

		Action<TransformData> action = (transformData) => {
			Transform transform = transformData.Part.transform;
			transform.position = transformData.Position;
			transform.rotation = transformData.Rotation;
		};

		// Positions and rotations reach the actual transforms only here, top-down from the root.
		rootTransformData.WalkDown(action);
	}

	static Vector3 ParentConnectorDirection(TransformData td) {
		// Accessory connectors whose directions are within 1 degree of each other get the parent
		// direction flipped.
		if (td.Connector.IsAccessoryConnector && Vector3.Angle(td.ParentConnectorDirection, td.ConnectorDirection) < 1.0f) {
			return -td.ParentConnectorDirection;
		}
		return td.ParentConnectorDirection;
	}

	static AnimationCurve Spline(Connector connector, Connector parentConnector) {
		if (connector.IsAccessoryConnector) {
			return SplineLimit.GetDefaultSpline(SplineLimit.SocketType.Slot);
		}
		if (connector.Type == ConnectorType.PARENT) {
			return connector.Part.poser.SplineConstraint;
		}
		return parentConnector.Part.poser.SplineConstraint;
	}

	static void WalkUpChain(PartControl endPart, Action<Connector> forConnector) {
		Connector connector = endPart.ParentConnector;

		while (connector != null) {
			// Climbing stops at a part without IKParent, at an unconnected connector, or at a
			// parent part that is currently posing.
			if (connector.Part.IKParent != null) {
				forConnector(connector);

				if (connector.IsConnected &&
					!connector.Compliment.Part.poser.posing) {

					connector = connector.Compliment.Part.ParentConnector;
				} else {
					connector = null;
					break;
				}
			} else {
				connector = null;
				break;
			}
		}
	}
}

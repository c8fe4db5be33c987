/*
 * Snapshots a tree of connected parts, starting at one connector, as positions and rotations that
 * can be changed without touching the real transforms. The constructor recurses through every
 * other connected connector of each part. Each node records the part reached through Connector,
 * the connector on the parent side, and its children. ApplyRotation turns a whole subtree rigidly
 * about a point. The connector properties compute world-space connector data from the snapshot,
 * falling back to the live ParentConnector when there is no parent node.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Telretor;

namespace Telretor {
    class TransformData {
        public TransformData[] Children;
        public Connector Connector;
        public Connector ParentConnector;
        public TransformData Parent;
        public Vector3 Position;

        Quaternion rotation;

        public TransformData(Connector connector, TransformData parent) {
            Connector = connector;
            ParentConnector = Connector.Compliment;
            // Part reads Connector.Part, so Connector must be assigned before position and
            // rotation are copied.
            Position = Part.transform.position;
            Rotation = Part.transform.rotation;

            Parent = parent;



            List<TransformData> childData = new List<TransformData>();
            foreach(var childConnector in Part.Connectors) {
                // Skipping the incoming connector stops the walk from going back up to the parent.
                // Each child node starts from the connector on the far side of the link.
                if (childConnector == connector || !childConnector.IsConnected)
                    continue;

                childData.Add(new TransformData(childConnector.Compliment, this));
            }
            Children = childData.ToArray();
        }

        public Vector3 ConnectorDirection {
            get { return GetConnectorDirection(Connector); }
        }

        public Vector3 ConnectorPosition {
            get { return GetConnectorPosition(Connector); }
        }

        public Vector3 ConnectorUp {
            get { return GetConnectorUp(Connector); }
        }

        public Vector3 ParentConnectorDirection {
            get { return ParentConnectorVector((o) => o.GetConnectorDirection(ParentConnector), (o) => o.WorldDirection); }
        }

        public Vector3 ParentConnectorPosition {
            get { return ParentConnectorVector((o) => o.GetConnectorPosition(ParentConnector), (o) => o.WorldPosition); }
        }

        public Vector3 ParentConnectorUp {
            get { return ParentConnectorVector((o) => o.GetConnectorUp(ParentConnector), (o) => o.WorldUp); }
        }

        public AtomicPart Part {
            get {
                return Connector.Part;
            }
        }

        public Quaternion Rotation {
            get {
                return rotation;
            }
            set {
                // Do this to ensure correct behavior when multiplying quaternions out
                rotation = Quaternion.Lerp(value, Quaternion.identity, 0.0f);
            }
        }

        public void ApplyRotation(Quaternion rotation, Vector3 around) {
            // Rotates the position about around and pre-multiplies the rotation. The same rotation
            // and pivot are passed down unchanged, so the subtree turns as one rigid body.
            Vector3 position = Util.RotateVectorAroundPoint(Position, around, rotation);
            Quaternion newRotation = rotation * Rotation;
            Position = position;
            Rotation = newRotation;

            foreach(var child in Children) {
                child.ApplyRotation(rotation, around);
            }
        }

        public void WalkDown(Action<TransformData> action) {
            action(this);

            foreach(var child in Children) {
                child.WalkDown(action);
            }
        }

        private Matrix4x4 Matrix {
            get {
                return Matrix4x4.TRS(Position, Rotation, Vector3.one);
            }
        }

        private Matrix4x4 RotationMatrix {
            get {
                return Matrix4x4.TRS(Vector3.zero, Rotation, Vector3.one);
            }
        }

        private Vector3 GetConnectorDirection(Connector connector) {
            return RotationMatrix.MultiplyPoint3x4(connector.Direction);
        }

        private Vector3 GetConnectorPosition(Connector connector) {
            return Matrix.MultiplyPoint3x4(connector.Position);
        }

        private Vector3 GetConnectorUp(Connector connector) {
            return RotationMatrix.MultiplyPoint3x4(connector.Up);
        }

        /// <summary>
        /// With a parent node, the parent's snapshot is used. At the root the parent side lies
        /// outside the tree, so the live connector's world values are read instead.
        /// </summary>
        private Vector3 ParentConnectorVector(Func<TransformData, Vector3> hasParentData, Func<Connector, Vector3> noParentData) {
            if (Parent != null) {
                return hasParentData(Parent);
            }

            return noParentData(ParentConnector);
        }
    }
}

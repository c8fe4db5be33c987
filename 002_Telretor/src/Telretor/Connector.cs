/*
 * Describes one attachment point on an AtomicPart, either a joint or a socket, picked out by Type
 * and used as Index into the part's per-connector arrays of transforms, positions, directions, up
 * vectors and connections. Properties turn those part-local values into world, screen and
 * mesh-relative forms. LocalMatrix re-expresses the part's mesh in the connector's own frame, and
 * OrientedBounds and GenerateGameObject build on that same frame.
 */
using System;
using UnityEngine;
using Telretor.Extensions;

namespace Telretor
{
  public abstract class Connector
  {
    public int Index;
    public AtomicPart Part;
    public readonly ConnectorType Type;

    public abstract Connector Compliment {                get; }
    public abstract PartControl ConnectedTo {             get; set; }
    public abstract bool IsAccessoryConnector {           get; }
    public abstract bool IsInset {                        get; }
    public abstract bool IsSymmetric {                    get; }
    public abstract int RootIndex {                       get; }

    /// <summary>
    /// Leaves the connector unattached (Part null, Index -1); most properties dereference Part, so
    /// assign Part and Index before reading them.
    /// </summary>
    public Connector(ConnectorType type)
    {
      Part = null;
      Index = -1;
      Type = type;
    }

    public Connector(AtomicPart part, ConnectorType type, int index)
    {
      Part = part;
      Type = type;
      Index = index;
    }

    /// <summary>
    /// Only the upper bound is checked, against the joint transforms or the socket array; any
    /// exception from the lookup, such as a null part, yields false.
    /// </summary>
    public static bool IsValid(AtomicPart part, ConnectorType type, int index)
    {
      try
      {
        if (type == ConnectorType.Joint) return index < part.JointTransforms.Length;
        else if (type == ConnectorType.Socket) return index < part.Sockets.Length;

        return false;
      }
      catch (Exception)
      {
        return false;
      }
    }

    public Vector3 Direction
    {
      get
      {
        if (Type == ConnectorType.Joint)       return Part.JointDirections[Index];
        else if (Type == ConnectorType.Socket) return Part.SocketDirections[Index];

        return new Vector3();
      }
    }

    /// <summary>
    /// A missing part or an out-of-range index reports not connected instead of throwing.
    /// </summary>
    public bool IsConnected
    {
      get
      {
        try
        {
          if (Type == ConnectorType.Joint)       return Part.jointConnections[Index] != null;
          else if (Type == ConnectorType.Socket) return Part.socketConnections[Index] != null;

          return false;
        }
        catch
        {
          return false;
        }
      }
    }

    /// <summary>
    /// Applied right to left: the mesh is shifted so the connector sits at the origin and keeps its
    /// own local rotation, then the connector's orientation is undone. For example, mesh at
    /// (0,1,0), connector at (0,0.5,0) with identity orientation gives a translation of (0,0.5,0).
    /// </summary>
    public Matrix4x4 LocalMatrix
    {
      get
      {
        var meshChild = Util.GetMeshFilterChild(Part.gameObject);

        if (meshChild != null)
        {
          var position = meshChild.transform.localPosition - Position;

          return Matrix4x4.TRS(Vector3.zero, Quaternion.Inverse(Orientation), Vector3.one) *
                 Matrix4x4.TRS(position, meshChild.transform.localRotation, Vector3.one);
        }

        return Matrix4x4.identity;
      }
    }

    public Quaternion Orientation
    {
      get
      {
        // LookRotation points forward along the stored direction and uses the stored up vector as
        // the up hint.
        if (Type == ConnectorType.Joint)
        {
          var dir = Part.JointDirections     [Index];
          var up  = Part.JointDirectionsUp   [Index];

          return Quaternion.LookRotation(dir, up);
        }
        else if (Type == ConnectorType.Socket)
        {
          var dir = Part.SocketDirections    [Index];
          var up  = Part.SocketDirectionsUp  [Index];

          return Quaternion.LookRotation(dir, up);
        }

        return Quaternion.identity;
      }
    }

    public Bounds OrientedBounds
    {
      get
      {
        var meshChild = Util.GetMeshFilterChild(Part.gameObject);

        if (meshChild == null) return new Bounds();

        var transform = LocalMatrix;
        var verts     = Part.PrintableMesh().verts;
        var bounds    = new Bounds();
        var initted   = false;

        // The first vertex seeds a zero-size box, so the origin is not included unless a vertex
        // lies there; an empty vertex list returns a default Bounds.
        foreach (var vert in verts)
        {
          var newVert = transform.MultiplyPoint3x4(vert);

          if (initted)
          {
            bounds.Encapsulate                    (newVert);
          }
          else
          {
            bounds  = new Bounds                  (newVert, new Vector3());
            initted = true;
          }
        }

        return bounds;
      }
    }

    public Vector3 Position
    {
      get
      {
        if (Type == ConnectorType.Joint)       return Part.JointPositions[Index];
        else if (Type == ConnectorType.Socket) return Part.SocketPositions[Index];

        return new Vector3();
      }
    }

    public PartControl RootPart     { get { return Part.RootPart; }         }

    public Vector2 ScreenPosition
    {
      get
      {
        // The depth component from WorldToScreenPoint is dropped by the conversion to Vector2.
        return Part.botControl.editorCamera.WorldToScreenPoint(Transform.position);
      }
    }

    public Transform Transform
    {
      get
      {
        if (Type == ConnectorType.Joint)       return Part.JointTransforms[Index];
        else if (Type == ConnectorType.Socket) return Part.Sockets[Index];

        return null;
      }
    }

    public Vector3 Up
    {
      get
      {
        // Guarded like IsConnected: any failure returns a zero vector, whereas Direction and
        // Position let exceptions through.
        try
        {
          if (Type == ConnectorType.Joint)       return Part.JointDirectionsUp[Index];
          else if (Type == ConnectorType.Socket) return Part.SocketDirectionsUp[Index];

          return new Vector3();
        }
        catch (Exception)
        {
          return new Vector3();
        }
      }
    }

    /// <summary>
    /// Directions are only rotated, while positions get the part's full transform.
    /// </summary>
    public Vector3 WorldDirection   { get { return Part.transform.TransformDirection  (Direction);    } }
    public Vector3 WorldPosition    { get { return Part.transform.TransformPoint       (Position);     } }
    public Vector3 WorldUp          { get { return Part.transform.TransformDirection  (Up);           } }

    public virtual bool CanConnectTo(Connector connector)
    {
      // A joint can only pair with a socket, and a socket only with a joint, and never on the same
      // part.
      if (Type == ConnectorType.Joint)       return connector.Type == ConnectorType.Socket && Part != connector.Part;
      else if (Type == ConnectorType.Socket) return connector.Type == ConnectorType.Joint  && Part != connector.Part;

      return false;
    }

    /// <summary>
    /// Builds a three-level hierarchy that mirrors LocalMatrix: the outer object carries pos and
    /// rot, the inner one the inverse connector orientation, and the mesh clone the offset mesh.
    /// </summary>
    public GameObject GenerateGameObject(Vector3 pos, Quaternion rot)
    {
      var partMesh  = Util.GetMeshFilterChild(Part.gameObject);
      var resultGO  = GameObject.Instantiate(partMesh);

      // These world values become the clone's local ones, because the new parent sits at the
      // origin with no rotation.
      resultGO.transform.position = partMesh.transform.localPosition - Position;
      resultGO.transform.rotation = partMesh.transform.localRotation;

      var innerGO   = new GameObject();

      resultGO.transform.parent   = innerGO.transform;
      innerGO.transform.rotation  = Quaternion.Inverse(Orientation);

      var outerGO   = new GameObject();
      outerGO.transform.position  = pos;
      outerGO.transform.rotation  = rot;
      // Passing false keeps inner's rotation as its local rotation under outer.
      innerGO.transform.SetParent(outerGO.transform, false);

      return outerGO;
    }

    public override bool Equals(object obj)
    {
      // Objects are equal only when they have the same concrete type, the same Part reference, the
      // same Index and the same Type.
      if (obj == null || ! GetType().Equals(obj.GetType())) return false;

      var connector = (Connector) obj;

      return Part == connector.Part && Index == connector.Index && Type == connector.Type;
    }
  }
}

/*
 * Represents the joint side of a connection, backed by the part's jointConnections slot at Index.
 * Compliment goes to the connected part and asks for the socket that leads back to this part. Slot
 * joints count as accessory connectors, and inset joints are those listed in the part's
 * insetJoints.
 */
using System;

namespace Telretor
{
  public class Joint: Connector<Joint>
  {
    public Joint() : base(ConnectorType.Joint)
    {
    }

    public Joint(AtomicPart part, int index) : base(part, ConnectorType.Joint, index)
    {
    }

    public static bool IsValid(AtomicPart part, int index) { return IsValid(part, ConnectorType.Joint, index); }

    /// <summary>
    /// Returns null when nothing is attached; otherwise it returns the Socket on the other part
    /// that points back here.
    /// </summary>
    public override Connector     Compliment            { get { return ConnectedTo != null ? ConnectedTo.ConnectorToPart<Socket>(Part) : null; } }

    public override PartControl   ConnectedTo           { get { return Part.jointConnections[Index];   } set { Part.jointConnections[Index] = value; } }

    public override bool          IsAccessoryConnector  { get { return IsSlot; }                        }

    public override bool          IsInset               { get { return Array.IndexOf(Part.insetJoints, Index) != -1; }          }

    public bool                   IsSlot                { get { return Array.IndexOf(Part.slotJoints, Index) != -1; }           }

    public override bool          IsSymmetric           { get { return Part.IsSymmetricJoint(Index); } }

    public override bool          CanConnectTo(Connector connector)
    {
      // A connector qualifies as a socket by class or by its Type, so a base Connector typed
      // Socket is also accepted. A connector on the same part is always refused.
      return (connector is Socket || connector.Type == ConnectorType.Socket) && connector.Part != Part;
    }
  }
}

/*
 * Represents the socket side of a connection, backed by the part's socketConnections slot at
 * Index. It mirrors Joint, but pin sockets are the accessory connectors and a socket is never
 * inset. Compliment finds the Joint on the connected part that leads back here.
 */
using System;

namespace Telretor
{
  public class Socket: Connector<Socket>
  {
    public Socket() : base(ConnectorType.Socket)
    {
    }

    public Socket(AtomicPart part, int index) : base(part, ConnectorType.Socket, index)
    {
    }

    public static bool IsValid(AtomicPart part, int index) { return IsValid(part, ConnectorType.Socket, index); }

    public override Connector     Compliment            { get { return ConnectedTo != null ? ConnectedTo.ConnectorToPart<Joint>(Part) : null; } }

    public override PartControl   ConnectedTo           { get { return Part.socketConnections[Index];   } set { Part.socketConnections[Index] = value; } }

    public override bool          IsAccessoryConnector  { get { return IsPin; }                     }

    /// <summary>
    /// Inset applies only to joints, so sockets always report false.
    /// </summary>
    public override bool          IsInset               { get { return false; }                      }

    public bool                   IsPin                 { get { return Array.IndexOf(Part.pinSockets, Index) != -1; }         }

    public override bool          IsSymmetric           { get { return Part.IsSymmetricSocket(Index); } }

    public override bool          CanConnectTo(Connector connector)
    {
      // Accepts a joint by class or by Type, but never one on this socket's own part, so a part
      // cannot attach to itself.
      return (connector is Joint || connector.Type == ConnectorType.Joint) && connector.Part != Part;
    }
  }
}

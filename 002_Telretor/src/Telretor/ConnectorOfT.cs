/*
 * Gives typed connectors a RootIndex: where this connector sits in the root part's
 * ConnectorsOfType<T>() array, found by Array.IndexOf with the Equals override, or -1.
 */
using System;

namespace Telretor
{
  // A base class for Telretor specific Connectors

  public abstract class Connector<T>: Connector where T : Connector, new()
  {
    public Connector(ConnectorType type) : base(type)
    {
    }

    public Connector(AtomicPart part, ConnectorType type, int index) : base(part, type, index)
    {
    }

    public override int RootIndex         { get { return Array.IndexOf(RootPart.ConnectorsOfType<T>(), this); }                   }
  }
}

/*
 * Presents one property of every connector of type T on a part as an indexable, enumerable
 * sequence of P values. Reads go through the accessor delegate and writes through the mutator
 * delegate, so callers never handle the connectors directly. The connector array is fetched again
 * from the part on every access, so the view follows the part's current connectors. The enumerator
 * walks indices from 0 to Length - 1 through the indexer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Telretor
{
  public class ConnectorProperties<T, P> : IEnumerable, IConnectorProperties<P>, IEnumerable<P> where T : Connector, new()
  {
    private Func<Connector, P>    m_accessor;
    private Action<Connector, P>  m_mutator;
    private PartControl           m_part;

    public ConnectorProperties(PartControl part, Func<Connector, P> accessor, Action<Connector, P> mutator)
    {
      m_accessor  = accessor;
      m_mutator   = mutator;
      m_part      = part;
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return PrivateGetEnumerator();
    }

    /// <summary>
    /// Each Length or indexer access calls ConnectorsOfType again, so one get costs two queries:
    /// one for the bounds and one for the element.
    /// </summary>
    public T[]        Connectors  { get { return m_part.ConnectorsOfType<T>();  } }

    public int        Length      { get { return Connectors.Length;             } }

    public P this[int i]
    {
      get
      {
        // With a null accessor the getter logs a message and returns default(P) instead of
        // throwing.
        if (m_accessor != null) return m_accessor(Connectors[i]);

        Debug.Log("get called on ConnectorProperty with null accessor function");

        return default(P);
      }

      set
      {
        if (m_mutator != null)  m_mutator(Connectors[i], value);
        else                    Debug.Log("set called on ConnectorProperty with null mutator function");
      }
    }

    public IEnumerator<P> GetEnumerator()
    {
      return new ConnectorPropertiesEnumerator<T, P>(this);
    }

    public P PropertyAtIndex(int i)
    {
      return this[i];
    }

    // We need this as a duplicate when we inherit
    // from IEnumerable
    IEnumerator PrivateGetEnumerator()
    {
      return GetEnumerator();
    }
  }

  class ConnectorPropertiesEnumerator<T, P> : IEnumerator<P> where T : Connector, new()
  {
    private int m_current = -1;
    private ConnectorProperties<T, P> m_properties;

    public ConnectorPropertiesEnumerator(ConnectorProperties<T, P> properties)
    {
      m_properties  = properties;
    }

    object IEnumerator.Current    { get { return Current;             } }

    /// <summary>
    /// Reads index -1 before the first MoveNext, so it is valid only after MoveNext has returned
    /// true.
    /// </summary>
    public P        Current       { get { return m_properties[m_current];   } }

    public void     Dispose()     { }

    public bool     MoveNext()
    {
      m_current++;

      // Length is re-read on each step, so the number of connectors when a step runs decides when
      // enumeration ends.
      return m_current < m_properties.Length;
    }

    public void     Reset()
    {
      m_current = -1;
    }
  }
}

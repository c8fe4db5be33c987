/*
 * Pairs one Joint with one Socket and attaches their parts. Connect attaches the joint's part to
 * the socket's part using the two connector indices. ConnectRoots does the same through the root
 * parts and root indices. Both methods catch any exception and log it instead of throwing. Equals
 * compares the two connectors by reference.
 */
using System;
using UnityEngine;

namespace Telretor
{
  public struct Connection
  {
    public readonly Joint  Joint;
    public readonly Socket Socket;

    public Connection(Joint joint, Socket socket)
    {
      Joint  = joint;
      Socket = socket;
    }

    /// <summary>
    /// Both fields are null, so IsValid is false; calling Connect on it fails inside the try and is
    /// only logged.
    /// </summary>
    public static Connection Null = new Connection(null, null);

    public bool      IsValid       { get { return Joint != null && Socket != null; } }

    public void Connect()
    {
      try
      {
        Joint.Part.AttachJoint(Socket.Part, Joint.Index, Socket.Index);
      }
      catch (Exception)
      {
        Debug.Log("Connection failed");
      }
    }

    public void ConnectRoots()
    {
      try
      {
        Joint.RootPart.AttachJoint(Socket.RootPart, Joint.RootIndex, Socket.RootIndex);
      }
      catch (Exception e)
      {
        Debug.Log(e);
        Debug.Log("Connection failed");
      }
    }

    public override bool Equals(object obj)
    {
      if (obj is Connection)
      {
        var connection = (Connection) obj;

        return Joint == connection.Joint && Socket == connection.Socket;
      }

      return false;
    }

    public enum Direction { JointToSocket, SocketToJoint };
  }
}

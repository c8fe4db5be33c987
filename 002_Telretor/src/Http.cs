using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

using UnityEngine;
using MiniJSON;


// ============================================================================

/**A few simplified functions for making HTTP requests over TCP. Not an attempt
 * at a complete implementation.
 * */
public class Http
{
  /**TCP service connection.
   * */
  [System.NonSerialized]
  public TcpClient connection;

  /**Stream for reading from the TCP service connection.
   * */
  public Stream instream;

  /**Stream for writing to the TCP service connection.
   * */
  public Stream outstream;
  /**Amount of bytes sent in the request messages. Might include the empty
   * terminal chunk in the last chunk sent in SendDataChunk.
   * */
  public long requestBytes;
  /**Amount of bytes received in the response messages.
   * */
  public int responseBytes;
  /**Response data itself.
   * */
  public byte[] responseData;

  /**Response status code. Might not be the actual response code; could be
   * internal indicator of exception.
   * */
  public int statusCode;
  /**Status message. Depending on value of "verbose" static var, shows nothing
   * or the status message from the response headline.
   * */
  public string statusLine;
  /**Response header hashtable.
   * */
  public Dictionary<string, string> headers;
  /**If true, SendData/SendDataChunk will abort by throwing an exception (then
   * resetting itself).
   * */
  public bool cancel = false;
  /**The exception set during transmission. If set, should ignore progress
   * percents returned by SendData/Chunk.
   * */
  public System.Exception exception;
  /**Correctly formatted string to present to users in case of network issues.
   * */
  public string userMsg;

  /**Whether the connection should be closed if the "connection: close" header
   * is present. The default value is true.
   * */
  public bool autoClose = true;
  /**Size of the sent data message, including headers, so you can calculate the
   * progress of an upload operation.
   * */
  public int requestBytesGoal = -1;
  /**Size of the response message, including headers, so you can calculate the
   * progress of a download operation.
   * */
  public int responseBytesGoal = -1;
  /**If set (it is by default), displays dots in debug messages as a graphical
   * representation of message size.
   * */
  public bool doDots = true;
  /**Stored to asynchronously dump network log messages to the debug console.
   * */
  private string collector = String.Empty;


  public Http( )
  {
    ;
  }

  public Http( TcpClient s, int timeout )
  {
    this.connection = s;
    this.instream = this.outstream = connection.GetStream();
  }

  public Http( string host, int port, int timeout )
  {
    Connect( host, port, timeout );
  }

  public Http(
  string host, int port, int timeout,
  string head, byte[] data )
  {
    SendMessage( host, port, timeout, head, data, 16384 );
  }

  public Http(
  string host, int port, int timeout,
  string head, byte[] data, int maxLen )
  {
    Request( host, port, timeout, head, data, 16384, maxLen );
  }

  public void SendMessage( string head, byte[] data, int lumpSize )
  {
    // Authorization header values are masked in the log. The pattern is case-insensitive and
    // matches at the start of each line.
    Debug.Log( "Raw header:\r\n" + Regex.Replace(
      head ?? String.Empty, "(?im)^(Authorization:)[^\r\n]*", "$1 <hidden>" ) );
    // Zeroes the request byte count but keeps responseBytes; status, headers and response data are
    // cleared.
    ResetProtocol( true, false );
    byte[] headBytes = System.Text.Encoding.UTF8.GetBytes( head );
    SendData( headBytes );
    if( data != null )
    { SendData( data, lumpSize ); }
    outstream.Flush();
  }

  public void SendMessage( string head, byte[] data )
  {
    SendMessage( head, data, -1 );
  }

  public void SendMessage( string msg, int lumpSize )
  {
    SendMessage( msg, null, lumpSize );
  }

  public void SendMessage( string msg )
  {
    SendMessage( msg, null, -1 );
  }


  public void SendMessage(
  string host, int port, int timeout,
  string head, byte[] data, int lumpSize )
  {
    Connect( host, port, timeout );

    if( outstream != null )
    { SendMessage( head, data, lumpSize ); }
  }


  public void SendMessage(
  string host, int port, int timeout,
  string head )
  {
    SendMessage( host, port, timeout, head, null, 0x10000 );
  }


  public byte[] Request(
    string head, byte[] data, int lumpSize, int maxLen
    )
  {
    SendMessage( head, data, lumpSize );

    Receive( maxLen, 0x10000 );

    return responseData;
  }

  public byte[] Request( string head, int maxLen )
  {
    return Request( head, null, 0x10000, maxLen );
  }

  public byte[] Request(
    string host, int port, int timeout,
    string head, byte[] data, int lumpSize, int maxLen )
  {
    SendMessage( host, port, timeout, head, data, lumpSize );

    Receive( maxLen, 0x10000 );

    return responseData;
  }

  public byte[] Request(
    string host, int port, int timeout,
    string head, int maxLen )
  {
    return Request( host, port, timeout, head, null, 0x10000, maxLen );
  }


  public virtual Http Connect( string host, int port, int timeout )
  {
    // Drops any previous connection and counters before opening a new one.
    Reset( );

    try
    {
      Debug.Log( "Connecting to " + host + ":" + port );

      connection = new TcpClient();
      connection.ReceiveTimeout = timeout;
      connection.SendTimeout = timeout;

      connection.Connect(
          host,
          port
        );

      instream = outstream = connection.GetStream( );
    }
    catch ( Exception ex )
    {
      Debug.Log( "Exception connecting: " + ex ); // "SocketException"

      Close( );

      throw ex;
    }

    return this;
  }

  public Http SSLConnect( string host, int port, int timeout )
  {
    Reset( );

    try
    {
      Debug.Log( "SSLConnecting to " + host + ":" + port );
    
      connection = new TcpClient();
      connection.ReceiveTimeout = timeout;
      connection.SendTimeout = timeout;
      connection.Connect(
          host,
          port
        );

      // A null validation callback leaves certificate checking to SslStream's default, and
      // AuthenticateAsClient matches the certificate against host.
      SslStream sslStream = new SslStream(
          connection.GetStream(),
          true,
          null,
          null
        );
      sslStream.AuthenticateAsClient( host );
      instream = outstream = sslStream;
    }
    catch ( Exception ex )
    {
      Debug.Log( "Exception SSL connecting: " + ex ); // "SocketException"

      Close( );

      throw ex;
    }

    return this;
  }


  public Http SendData( byte[] data )
  {
    outstream.Write( data, 0, data.Length );

    requestBytes += data.Length;

    return this;
  }

  public Http SendData( byte[] data, int lumpSize )
  {
    if ( lumpSize <= 0 )
    {
      return SendData( data );
    }

    int offset = 0;
    
    // The lump is capped at the data length. For example, 10000 bytes with 4096-byte lumps go out
    // as 4096, 4096 and 1808. Empty data makes a single zero-length write.
    lumpSize = Mathf.Min( data.Length, lumpSize );

    do
    {
      int bytesToSend = Mathf.Min( lumpSize,
                                   data.Length - offset );

      outstream.Write( data, offset, bytesToSend );
      outstream.Flush();

      offset += bytesToSend;

      requestBytes += bytesToSend;

      // Cancel is checked after each lump, so at most one lump goes out after it is set.
      if( cancel )
      { throw new Exception( "Network operation cancelled by request" ); }
    } while( offset < data.Length );

    return this;
  }

  public Http SendDataChunk( byte[] data, int lumpSize )
  {
    if( data != null )
    {
      // The chunk size line is in hex followed by an empty extension, so 300 bytes gives
      // "12C;\r\n".
      byte[] lens = System.Text.Encoding.UTF8.GetBytes(
        string.Format( "{0:X}", data.Length ) + ";\r\n"
      );

      outstream.Write(
        lens,
        0,
        lens.Length
      );
      requestBytes += lens.Length;

      SendData( data, lumpSize );

      outstream.Write(
        System.Text.Encoding.UTF8.GetBytes( "\r\n" ),
        0,
        2
      );
      requestBytes += 2;
    }
    else
    {
      // Send terminal chunk
      byte[] terminalChunk = System.Text.Encoding.UTF8.GetBytes( "0\r\n\r\n" );
      outstream.Write(
        terminalChunk,
        0,
        terminalChunk.Length
      );
      requestBytes += terminalChunk.Length;
    }

    return this;
  }

  public Http SendDataChunk( byte[] data )
  {
    return SendDataChunk( data, -1 );
  }


  public void Dump( )
  {
    if( collector != String.Empty )
    { Debug.Log( collector ); }

    collector = String.Empty;
  }

  public void ClearDump( )
  {
    collector = String.Empty;
  }


  /**
   * Receives the HTTP headers followed by the response body, writing it to
   * the responseData member data byte array.
   * */
  public int Receive(
      int maxLen,
      int chunkSize
    )
  {
    ReceiveHeaders( );

    int declaredLen = 0; // To avoid allocating more memory than necessary
    if ( headers.ContainsKey( "content-length" ) )
    {
      if ( ! Int32.TryParse( headers[ "content-length" ], out declaredLen ) )
      { throw new Exception("Invalid HTTP content-length: " + headers["content-length"]); }
    }
    Debug.Log ("Received response, status: " + statusCode);
    if ( headers.ContainsKey( "transfer-encoding" ) )
    {
      if ( headers["transfer-encoding"] != "chunked" )
      { throw new Exception("Unsupported transfer-encoding: " + headers["transfer-encoding"]); }
      ReceiveChunked( maxLen, chunkSize );
    }
    else
    {
      if ( headers.ContainsKey( "content-length" ) )
      {
        // An oversized content-length is rejected before the buffer is allocated; otherwise the
        // buffer is exactly the declared size.
        if ( declaredLen > maxLen )
        { throw new Exception ( "content-length too large (max " + maxLen + ")" ); }
        maxLen = declaredLen;
      }

      // Without content-length and with maxLen 0, no body is read.
      if( maxLen > 0 ) // 0 if content-length is not sent, HTTP1.1+
      {
        responseData = new byte[ maxLen ];
        ReceiveData( maxLen, chunkSize );
        // Trims the buffer to the bytes actually read if the stream ended early.
        Array.Resize( ref responseData, responseBytes );
      }
      // else responseData == null
    }
    if ( responseBytes == 0 )
      { responseData = null; } // message has no body

    if ( autoClose
      && headers.ContainsKey ( "connection" )
      && headers["connection"].ToLower() == "close" )
      { Close(); }

    return responseBytes;
  }

  private void ReceiveChunked ( int maxLen, int chunkSize )
  {
    // The buffer is allocated at maxLen up front and trimmed once the last chunk is in.
    responseData = new byte[ maxLen ];
    while (true)
    {
      string line = ReadLine();
      if (line == String.Empty)
        break;
      string[] parts = line.Split( new char[] { ';' } );
      if ( parts.Length == 0 )
        throw new Exception ( "Invalid chunked length line: " + line);
      int length = 0;
      try
      {
        // The size is hex, so "1a" is 26. Any extension after ';' is ignored.
        length = Convert.ToInt32 ( parts[ 0 ], 16 );
      }
      catch (Exception)
      {
        throw new Exception ( "Invalid chunked length value: " + parts[0]);
      }
      if (length == 0)
      {
        // Trailer lines are read through ReadHeaders, which replaces headers. The response headers
        // are saved and put back, and the trailers are dropped.
        Dictionary<string, string> responseHeaders = headers;
        ReadHeaders ();
        headers = responseHeaders;
        break;
      }
      // Checked before reading, so a chunk that would pass maxLen is never written to the buffer.
      if ( length + responseBytes > maxLen )
        throw new Exception ( "Chunked response too large (max " + maxLen + ")" );
      int read = ReceiveData ( length, chunkSize );
      if (read != length)
        throw new Exception ( "Expected " + length + " chunk bytes, got " + read );
      // CRLF
      int read1 = instream.ReadByte ();
      int read2 = instream.ReadByte ();
      if (read1 != 13 || read2 != 10)
        throw new Exception ( "Chunk not terminated with a CRLF" );
    }
    Array.Resize ( ref responseData, responseBytes );
  }

  public int ReceiveHeaders()
  {
    // Keeps requestBytes so upload progress is still readable after the response starts.
    ResetProtocol( false, true ); // Reset response stuff, basically.

    /// Read status line and headers
    string statusLine = ReadLine();
    // "HTTP/1.1 404 Not Found" gives statusCode 404 and statusLine "Not Found".
    string[] parts = ParseHeadline(
      statusLine,
      new string[] {"HTTP/1.0","HTTP/1.1","HTTP/1.2"}
    );
    if ( ! int.TryParse(parts[1], out statusCode) )
      { throw new Exception ( "Invalid HTTP response code: " + parts[1] ); }
    this.statusLine = String.Empty;
    for (int i = 2; i < parts.Length; i ++)
      { this.statusLine += parts[i] + (i == parts.Length-1 ? String.Empty : " "); }
    ReadHeaders( );

    return statusCode;
  }


  // Checks for a valid HTTP headline, parses into tokens.
  public static string[] ParseHeadline(string line, string[] firstWords)
  {
    string[] parts = line.Split (' ');
    if (parts.Length < 2)
      { throw new Exception ( "Invalid HTTP headline: " + line); }
    int index;
    for (index = 0; index < firstWords.Length; index ++)
      { if (parts[0] == firstWords[index]) { break; } }
    if (index == firstWords.Length)
      { throw new Exception ( "Invalid headline start: " + line ); }
    return parts;
  }

  public string ReadLine()
  {
    string str = String.Empty;
    int byteRead = instream.ReadByte();
    int prevByte = 0;
    while (byteRead != -1)
    {
      if (byteRead == 0x0A && prevByte == 0x0D)
      { return str.Substring(0, str.Length-1); }
      // Each byte becomes one char, so multi-byte UTF-8 is not decoded. The line is returned
      // without its CRLF.
      str += Convert.ToChar(byteRead);
      prevByte = byteRead;
      byteRead = instream.ReadByte();
    }
    Debug.Log ( "Unexpected end of stream before line finished: " + str );
    return str;
  }

  public void ReadHeaders()
  {
    headers = new Dictionary<string, string>();
    string line = ReadLine();
    string lastHeader = String.Empty;

    while( ! String.IsNullOrEmpty( line ) )
    {
      if( line.StartsWith( " " ) || line.StartsWith( "\t" ) )
      {
        // A folded continuation line is appended to the previous header with no separator.
        headers[ lastHeader ] = headers[ lastHeader ] + line.Trim( );
      }
      else
      {
        int pos = line.IndexOf( ":" );
        if (pos == -1)
        { Debug.Log ( "Warning: invalid HTTP header line: " + line ); }
        else
        {
          // Names are lower-cased, so all header lookups use lower-case keys.
          lastHeader = line.Substring( 0, pos ).Trim( ).ToLower( );
          headers[ lastHeader ] = line.Substring( pos + 1 ).Trim( );
        }
      }

      line = ReadLine();
    }
  }

  public int ReceiveData( int maxLen, int chunkSize )
  {
    int count = 0;
    while( true )
    {
      int bytesToRead = Mathf.Min( chunkSize, maxLen - count );
      if( bytesToRead == 0 ) { break; }

      // Writes at responseBytes, so successive calls from ReceiveChunked append to the same
      // buffer.
      int bytesRead = instream.Read(
        responseData, responseBytes,
        bytesToRead
      );
      responseBytes += bytesRead;
      count += bytesRead;

      if( cancel )
      { throw new Exception( "Network operation cancelled by request" ); }

      // A zero-byte read means the stream ended, which stops the loop before maxLen is reached.
      if( bytesRead == 0 )
      { break; }
    }

    return count;
  }


  /**
   * Returns the status string from the last response received, formatted as
   * "pre" + code + statusLine + "post", or the "def" string (default value) if there
   * was an exception or the status message was empty.
   * */
  public string Status(
    string pre,
    string post,
    string def = ""
  )
  {
    // With pre " (" and post ")." this gives " (404 Not Found)." or, with status codes only, "
    // (404).". With no status yet (-1) it gives def.
    if( exception != null ) { return def; }

    // If empty show status code only.
    return this.statusLine != null && ! TPNetUtils.STATUSCODES_ONLY
      ? pre + this.statusCode + " " + this.statusLine + post
      : this.statusCode == -1
        ? def
        : pre + this.statusCode + post;
  }
  

  public void Flush()
  { outstream.Flush(); }

  public void Reset()
  {
    Close();
    ResetProtocol ( true, true );
  }

  public void Close()
  {
    if (instream != null)
    { instream.Close( ); }
    if (outstream != null)
    { outstream.Close( ); }
    // Fields are nulled so repeated Close or Reset calls do nothing further.
    instream = outstream = null;
    if (connection != null)
    { connection.Close( ); }
    connection = null;
  }

  public void ResetProtocol( bool req, bool resp )
  {
    // This is the only place cancel is cleared, so a cancel stays set until the next reset.
    cancel = false;
    if( req )
    { requestBytes = 0; }
    if( resp )
    { responseBytes = 0; }
    responseData = null;
    statusCode = -1;
    statusLine = null;
    headers = null;
    exception = null;
  }
}


// ============================================================================
/// <summary>
/// Class of convenience. Uses SSL by default for every connection it opens.
/// </summary>
public class Https : Http
{
  public Https( ) : base( ) { ; }

  public Https( string host, int port, int timeout )
    : base ( )
  {
    SSLConnect ( host, port, timeout );
  }

  public Https( string host, int port, int timeout,
                string head, byte[] data )
    : this ( )
  {
    SendMessage ( host, port, timeout, head, data, 0x4000 );
  }

  public Https( string host, int port, int timeout,
                string head, byte[] data, int maxLen )
    : this ( )
  {
    Request ( host, port, timeout, head, data, 0x4000, maxLen );
  }



  /// <summary>
  /// Every path that connects by host, including SendMessage and Request, goes through SSL.
  /// </summary>
  public override Http Connect( string host, int port, int timeout )
  {
    return SSLConnect ( host, port, timeout );
  }
}

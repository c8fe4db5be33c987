using System.Collections.Generic;
using System.Text;

/**Utility class to make it easy to generate multipart messages, as long as you
 * know the number and length of parts and can therefore present the data as an
 * array of byte arrays.
 * */
public class MultipartBuilder
{
  /**Multipart boundary marker, generated randomly for each builder.
   * */
  private string boundary;
  /**We need to maintain this ourselves, because Count for a List of arrays
   * only provides us with the number of byte arrays.
   * */
  private int totalBytes;
  /**Multipart parts that make up the message being constructed, as header and
   * content pairs.
   * */
  private List<KeyValuePair<byte[], byte[]>> parts =
    new List<KeyValuePair<byte[], byte[]>>();


  /**Constructor.
   * */
  public MultipartBuilder()
  {
    System.Random rand = new System.Random();
    boundary = "" + rand.Next() + rand.Next() + rand.Next();
  }


  /**Getter for the multipart message boundary marker.
   * */
  public string Boundary { get { return boundary; } }


  /**Adds a "form" part to the multipart body.
   * */
  public void AddForm(
      string name,
      string value
    )
  {
    AddPart(
      "Content-Disposition: form-data; name=\"" + name + "\"",
      Encoding.UTF8.GetBytes( value )
    );
  }


  /**Adds a file part to the multipart body.
   * */
  public void AddFile(
      string name,
      string fileName,
      string contentType,
      byte[] data
    )
  {
    AddPart(
      "Content-Disposition: form-data; name=\"" + name +
                   "\"; filename=\"" + fileName + "\""
      + "\r\nContent-Type: " + contentType,
      data
    );
  }



  /// <summary>
  /// Adds an "attachment" part to the multipart body.
  /// </summary>
  public void AddAttachment(
      string fileName,
      byte[] data
    )
  {
    AddPart(
      "Content-Disposition: attachment; filename=\"" + fileName + "\"",
      data
    );
  }

  /// <summary>
  /// Adds a "related" part to the multipart body.
  /// </summary>
  public void AddRelated(
      string contentType,
      byte[] data
    )
  {
    AddPart(
      "Content-Type: " + contentType,
      data
    );
  }


  /**Adds a bare part to the multipart body. You are sort of expected to know
   * what you are doing.
   * */
  public void AddPart( string headerStr, byte[] data )
  {
    string boundaryHeader = "--" + boundary + "\r\n";
    // All but the first puts a CRLF before the boundary marker, to terminate
    // the previous multipart message.
    if( parts.Count > 0 ) { boundaryHeader = "\r\n" + boundaryHeader; }
    
    byte[] header = Encoding.UTF8.GetBytes(
      boundaryHeader
      + headerStr + "\r\n\r\n"
    );


    parts.Add(
      new KeyValuePair<byte[], byte[]>(
        header,
        data
      )
    );


    totalBytes += header.Length;

    totalBytes += data.Length;
  }


  /**Generates and appends the final fields of the multipart body.
   * */
  public int End()
  {
    byte[] header = Encoding.UTF8.GetBytes( "\r\n--" + boundary + "--" );
    parts.Add( new KeyValuePair<byte[], byte[]>( header, null ) );
    totalBytes += header.Length;

    return totalBytes;
  }



  /**Returns the sum of the sizes of the byte arrays in the multipart body.
   * */
  public int TotalBytes( )
  { return( totalBytes ); }


  /**Sends the multipart request to a connection.
   * */
  public void Write( Http http )
  {
    for (int i = 0; i < parts.Count; i ++)
    {
      KeyValuePair<byte[], byte[]> thePart = parts[i];
      byte[] header = thePart.Key;
      byte[] content = thePart.Value;

      http.SendData( header );

      if (content != null)
      { http.SendData( content, 0x4000 ); }
    }
  }
}

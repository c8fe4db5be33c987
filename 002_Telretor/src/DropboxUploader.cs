/*
 * Uploads plate archives to Dropbox for the BaseUploader flow by supplying the PUT upload, the
 * remote path for each plate and the Dropbox status codes that end an upload. UploadFile reports
 * success through the status code left on httpConn, and IsTerminalError reads the status on the
 * inherited http field.
 */
using System;
using System.Collections.Generic;

using BestHTTP;
using UnityEngine;

// ============================================================================

public class DropboxUploader : BaseUploader
{
  public DropboxUploader(
    Http http,
    string creationName,
    List<ArchiveEntry[]> plates,
    string[] plateNames,
    float partSize,
    string token
    ) : base(
      http,
      creationName,
      plates, plateNames,
      partSize,
      token,
      "Dropbox"
    )
  {
  }

  /// <summary>
  /// Makes up to three attempts, stopping early on cancel or when retryFunc, given the zero-based
  /// attempt index, returns false; returns true only when an attempt leaves status 200.
  /// </summary>
  protected override bool UploadFile(
    Http httpConn,
    byte[] data,
    string fileName,
    Func<int, bool> retryFunc
    )
  {
    // Meh, just hard-code 3 tries.

    for ( int tries = 0; tries < 3 && ! this.IsCanceling( ); tries ++ )
    {
      Debug.Log( "Uploading " + fileName + " to Dropbox, attempt " + tries );

      try
      {
        if( retryFunc != null && ! retryFunc( tries ) )
        { break; }

        // A new connection is opened for every attempt because the request sends "Connection:
        // close".
        Http conn = ServiceAddress.Connect( httpConn,
              "api-content.dropbox.com",
              20000
            );

        conn.Request(
            "PUT /1/files_put/auto/" + fileName + " HTTP/1.1\r\n"
            + "User-Agent: EvvoNix Design App\r\n"
            + "Host: api-content.dropbox.com\r\n"
            + "Connection: close\r\n"
            + "Authorization: " +
                  "Bearer " + TPNetUtils.Muddle( token, false ) + "\r\n"
            + "Content-Type: application/zip\r\n"
            + "Content-Length: " + data.Length + "\r\n"
            + "\r\n",
        data, 16384, 0x10000 );
      }
      catch( System.Exception ex )
      {
        // Forcing a non-200 status here makes the check below treat the exception as a failed
        // attempt.
        httpConn.statusCode = -1;

        if( IsCanceling( ) )
        {
          httpConn.userMsg =
            TKPLocalizationManager.Instance.GetTranslationForKey( "PRINT_SETTINGS_OUTPUT_DROPBOX" )
            + " "
            + String.Format(
              TKPLocalizationManager.Instance.GetTranslationForKey( "REALIZER_UPLOAD_CANCELLED" ),
              String.Empty
            );

          // A cancel is reported as 499 with a localized cancellation message, and the loop
          // condition then ends further attempts.
          httpConn.statusCode = 499;
        }
        else
        {
          httpConn.exception = ex;

          Debug.Log(
            "Exception during Dropbox upload of " + fileName + ": " + ex
          );
        }
      }

      if( httpConn.statusCode != 200 )
      {
        Debug.Log( "Error uploading " + fileName + ", status: "
          + httpConn.Status( "", "", "" ) );
      }
      else
      {
        httpConn.Close( );

        return true;
      }      
    }

    // Reached after every attempt fails, after a cancel or after retryFunc refuses.
    httpConn.Close( );

    return false;
  }


  /// <summary>
  /// For creationName "Robot" and plateNames[0] "Base" this gives "Robot/Base.zip", which is
  /// appended to the files_put path.
  /// </summary>
  protected override string PlateFileName( int i )
  {
    return this.creationName + "/" + this.plateNames[i] + ".zip";
  }


  /// <summary>
  /// Status 401 and 507 stop the upload with a localized message naming Dropbox, and any other
  /// status is left to the base rule.
  /// </summary>
  protected override bool IsTerminalError( )
  {
    if( http.statusCode == 401 )
    {
      http.userMsg = String.Format(
        TKPLocalizationManager.Instance.GetTranslationForKey( "REALIZER_AUTH_FAIL" ),
        TKPLocalizationManager.Instance.GetTranslationForKey( "PRINT_SETTINGS_OUTPUT_DROPBOX" )
      );

      return true;
    }

    if( http.statusCode == 507 )
    {
      http.userMsg = String.Format(
        TKPLocalizationManager.Instance.GetTranslationForKey( "REALIZER_UPLOAD_STORAGEFAIL" ),
        TKPLocalizationManager.Instance.GetTranslationForKey( "PRINT_SETTINGS_OUTPUT_DROPBOX" )
      );

      return true;
    }

    return base.IsTerminalError( );
  }
}

/*
 * Uploads build plates to Google Drive through its v2 REST API, blocking the calling thread while
 * each BestHTTP request completes. SendBuildPlates first ensures an access token and an app root
 * folder exist, finding the folder with a title query or else creating it. It then creates a
 * subfolder named after the creation and hands off to the base class, whose overrides UploadFile,
 * PlateFileName and IsTerminalError supply the Drive-specific steps. GetToken exchanges the
 * refresh token over the raw Http class, and status codes and user messages flow back through the
 * shared `http` object.
 */
using System;
using System.Text;
using System.Threading;
using System.Collections.Generic;

using BestHTTP;
using UnityEngine;

using MiniJSON;

// ============================================================================

public class GoogleDriveUploader : BaseUploader
{
  public const string APPAGENT = "TelreTor App";

  /// <summary>
  /// CreateFolder swaps this to the Drive folder MIME type for its own request and restores the
  /// saved value once that request finishes, so UploadFile's metadata goes back to the zip type.
  /// </summary>
  private string contentType = "application/zip";
  private string refreshToken;
  private string rootFolderID;
  /// <summary>
  /// Set by SendBuildPlates to the new subfolder's id; UploadFile names it as the single parent of
  /// each uploaded file.
  /// </summary>
  private string fileParentID;
  /// <summary>
  /// Remembered by CreateFolder only so that callback can put the folder name in its progress
  /// message.
  /// </summary>
  private string folderName;

  public GoogleDriveUploader(
    Http http,
    string creationName,
    List<ArchiveEntry[]> plates,
    string[] plateNames,
    float partSize,
    string token,
    string refreshToken,
    string rootFolderID
    ) : base(
      http,
      creationName,
      plates, plateNames,
      partSize,
      token,
      "Google Drive"
    )
  {
    this.refreshToken = refreshToken;
    this.rootFolderID = rootFolderID;
  }


  /// <summary>
  /// If root setup fails, this returns without further messages because SetupRootFolder or GetToken
  /// already set http.userMsg. If CreateFolder returns null, its failure message stands and nothing
  /// is uploaded.
  /// </summary>
  public override void SendBuildPlates( )
  {
    // Check or create app's working root folder.
    if( ! SetupRootFolder( ) )
    { return ; }

    // Create our working subfolder.
    string folderID = this.CreateFolder(
      creationName,
      rootFolderID,
      GetDescription( )
    );

    if( folderID != null )
    {
      // Must be set before the base upload runs so every plate lands in the creation's subfolder
      // rather than the root folder.
      fileParentID= folderID;

      base.SendBuildPlates( );
    }
  }


  public string Token { get { return token; } }


  public string RootFolderID { get { return rootFolderID; } }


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
      // The loop allows at most three attempts. It ends early on cancel, on a false retryFunc or
      // on status 200, and a refreshed token after 401/404 still uses up one attempt.
      Debug.Log(
        "Uploading " + fileName + " type " + this.contentType
        + ", attempt " + tries
      );

      try
      {
          // retryFunc receives the zero-based attempt index (0, 1, 2); returning false ends the
          // loop and the method returns false.
          if( retryFunc != null && ! retryFunc( tries ) )
          { break; }

          bool done = false;

          // The completion callback only logs and flips done; the response itself is read
          // afterwards from req.Response.
          HTTPRequest req = new HTTPRequest(
            new Uri(
              ServiceAddress.Url( "www.googleapis.com" ) + "/upload/drive/v2/" +
              "files?uploadType=multipart"
            ),
            (
              HTTPRequest _request,
              HTTPResponse res
            ) =>
            {
              if( res != null )
              {
                Debug.Log( res.DataAsText );
              }

              done = true;
            }
          );

          req.MethodType = HTTPMethods.Post;
          req.AddHeader( "Authorization", "Bearer " + TPNetUtils.Muddle( this.token, false ) );


          // For a file "Base.zip" this serializes to
          // {"title":"Base.zip","mimeType":"application/zip","parents":[{"id":fileParentID}]},
          // sent as the "meta" part ahead of the zip bytes.
          Dictionary<string, object> parents =
            new Dictionary<string, object>{
              { "title", fileName },
              { "mimeType", this.contentType },
              { "parents", new List<Dictionary<string, string>>( ) }
            };
          ( ( List<Dictionary<string, string>> ) parents[ "parents" ] )
            .Add( new Dictionary<string, string>{
              { "id", fileParentID }
            } );


          req.AddBinaryData(
            "meta",
            Encoding.UTF8.GetBytes(
              MiniJSON.Json.Serialize( parents )
            ),
            "meta",
            "application/json; charset=UTF-8"
          );

          if( data != null )
          {
            req.AddBinaryData( "data", data, fileName, "application/zip" );
          }

          req.OnUploadProgress = delegate (
            HTTPRequest request, long uploaded, long length )
          {
            // Upload progress is written into the caller's connection object so anything polling
            // requestBytes sees bytes sent by BestHTTP.
            httpConn.requestBytes = uploaded;
          };

          req.AddHeader( "Content-Type", "application/json" );

          req.Send( );

          // Polls every 100 ms with no timeout, so this thread stays blocked for as long as the
          // request takes.
          while( ! done )
          { Thread.Sleep( 100 ); }

          HTTPResponse response = req.Response;

          httpConn.statusCode = response.StatusCode;

          if( response.StatusCode == 401 || response.StatusCode == 404 )
          {
            // 404 says the folder doesn't exist, even if we're not asking for
            // one.
            // Invalid or expired credentials, want a new one.
            Debug.Log(
              "Invalid token or folder not found, trying to fix, status: "
                + httpConn.Status( "", "", "" )
            );

            // When the refresh fails, control falls through to the non-200 branch and the next
            // attempt reuses the old token.
            if( this.GetToken( ) )
            {
              httpConn.statusCode = 0;

              continue;
            }
            // Error message set by GetToken.
          }
      }
      catch( System.Exception ex )
      {
        // On cancel the exception is replaced by a localized cancellation message and the internal
        // code 499; otherwise the exception is kept on httpConn for the caller to inspect.
        if( this.IsCanceling( ) )
        {
          httpConn.userMsg =
            TKPLocalizationManager.Instance.GetTranslationForKey( "PRINT_SETTINGS_OUTPUT_GOOGLEDRIVE" )
            + " "
            + String.Format(
              TKPLocalizationManager.Instance.GetTranslationForKey( "REALIZER_UPLOAD_CANCELLED" ),
              String.Empty
            );

          httpConn.statusCode = 499;
        }
        else
        {
          httpConn.exception = ex;

          Debug.Log(
            "Exception during GDrive upload of " + fileName + ": " + ex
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
        // The connection is closed on both the success and the give-up paths before returning.
        httpConn.Close( );
        
        return true;
      }
    }

    httpConn.Close( );

    return false;
  }


  protected override string PlateFileName( int i )
  {
    // Plate i's archive is named from plateNames, e.g. "Base" becomes "Base.zip".
    return this.plateNames[i] + ".zip";
  }


  protected override bool IsTerminalError( )
  {
    // 401 and 507 stop retries with their own localized messages; any other code is judged by the
    // base class.
    if( http.statusCode == 401 )
    {
      http.userMsg = String.Format(
        TKPLocalizationManager.Instance.GetTranslationForKey( "REALIZER_AUTH_FAIL" ),
        TKPLocalizationManager.Instance.GetTranslationForKey( "PRINT_SETTINGS_OUTPUT_GOOGLEDRIVE" )
      );

      return true;
    }

    if( http.statusCode == 507 )
    {
      http.userMsg = String.Format(
        TKPLocalizationManager.Instance.GetTranslationForKey( "REALIZER_UPLOAD_STORAGEFAIL" ),
        TKPLocalizationManager.Instance.GetTranslationForKey( "PRINT_SETTINGS_OUTPUT_GOOGLEDRIVE" )
      );

      return true;
    }

    return base.IsTerminalError( );
  }


  /// <summary>
  /// Used as an async. retry callback.
  /// </summary>
  /// <returns>True if should retry, false if should give up.</returns>
  private bool callback( int attempt )
  {
    // Each call refreshes the "creating folder" message, then allows a retry only while the
    // current http status is not terminal.
    http.userMsg = String.Format(
      TKPLocalizationManager.Instance.GetTranslationForKey( "REALIZER_UPLOAD_CREATEFOLDER" ),
      this.folderName,
      TKPLocalizationManager.Instance.GetTranslationForKey( "PRINT_SETTINGS_OUTPUT_GOOGLEDRIVE" )
    );

    return ( ! IsTerminalError( ) );
  }


  private string CreateFolder(
    string folderName,
    string folderParentID,
    string description
  )
  {
    // The previous parent and content type are saved so they can be put back once the folder
    // request completes.
    string oldFileParentID = fileParentID;
    string oldContentType = contentType;
    fileParentID = folderParentID;
    contentType = "application/vnd.google-apps.folder";
    this.folderName = folderName;

    bool done = false, ok = false;

    HTTPRequest req = new HTTPRequest(
      new Uri(
        ServiceAddress.Url( "www.googleapis.com" ) + "/drive/v2/files"
      ),
      (
        HTTPRequest _request,
        HTTPResponse response
      ) =>
      {
        if( response != null )
        {
          Debug.Log( response.DataAsText );

          http.statusCode = response.StatusCode;
          // Any 2xx counts as success; http.statusCode records the code either way.
          ok = response.StatusCode >= 200 && response.StatusCode < 300;
        }

        done = true;
      }
    );

    req.MethodType = HTTPMethods.Post;
    req.AddHeader(
      "Authorization", "Bearer " + TPNetUtils.Muddle( this.token, false )
    );

    Dictionary<string, object> meta =
      new Dictionary<string, object>{
        { "title", folderName },
        { "mimeType", this.contentType },
        { "parents", new List<Dictionary<string, string>>( ) }
      };
    ( ( List<Dictionary<string, string>> ) meta[ "parents" ] )
      .Add( new Dictionary<string, string>{
        { "id", folderParentID }
      } );

    req.RawData = Encoding.UTF8.GetBytes(
      MiniJSON.Json.Serialize( meta )
    );

    req.AddHeader( "Content-Type", "application/json" );

    req.Send( );

    while( ! done )
    { Thread.Sleep( 100 ); }

    fileParentID = oldFileParentID;
    contentType = oldContentType;

    if( ok )
    {
      string contents = req.Response.DataAsText;
      Dictionary<string, object> dict =
        MiniJSON.Json.Deserialize( contents ) as Dictionary<string, object>;
      // A success reply without an id throws rather than returning null, so callers must catch it;
      // SetupRootFolder does.
      if( dict == null || ! dict.ContainsKey( "id" ) )
      { throw new Exception( "Google Drive's response has no 'id' attribute" ); }

      return "" + dict[ "id" ];
    }

    // The failure text includes the status formatted by Http.Status, such as " (403 Forbidden)."
    // or just "." when an exception was recorded.
    http.userMsg = String.Format(
      TKPLocalizationManager.Instance.GetTranslationForKey( "REALIZER_UPLOAD_CREATEFOLDERFAIL" ),
      folderName,
      http.Status( " (", ").", "." )
    );

    return null;
  }


  private bool SetupRootFolder( )
  {
    // The login message is set first so it shows during token refresh, the folder lookup and root
    // folder creation.
    http.userMsg = String.Format(
      TKPLocalizationManager.Instance.GetTranslationForKey( "REALIZER_UPLOAD_LOGIN" ),
      TKPLocalizationManager.Instance.GetTranslationForKey( "PRINT_SETTINGS_OUTPUT_GOOGLEDRIVE" )
    );

    // A token is fetched only if none is held; with both a token and a known root id, no request
    // is made.
    if( token == null && ! GetToken( ) )
      { return false; }

    if( rootFolderID != null )
      { return true; }

    try
    {
      // Drive v2 query for a folder with the app's title directly under "root"; maxResults=1 asks
      // for at most one match.
      string q = WWW.EscapeURL(
        "title = 'EvvoNix Design'"
        + " and mimeType = 'application/vnd.google-apps.folder'"
        + " and 'root' in parents"
      );

      Dictionary<string, object> reply = null;
      bool done = false;

      HTTPRequest req = new HTTPRequest(
        new Uri(
          ServiceAddress.Url( "www.googleapis.com" ) + "/"
          + "/drive/v2/"
            + "files" + "?q=" + q + "&maxResults=" + 1
        ),
        (
          HTTPRequest r,
          HTTPResponse response
        ) =>
        {
          done = true;

          reply =
            MiniJSON.Json.Deserialize(
              response.DataAsText
            ) as Dictionary<string, object>;

          http.statusCode = response.StatusCode;
        }
      );
      req.AddHeader(
        "Authorization",
          "Bearer " + TPNetUtils.Muddle( this.token, false )
      );
      req.Send( );


      while( ! done )
      { Thread.Sleep( 100 ); }


      bool hasRoot = false;
      Dictionary<string, object> validRoot = null;

      // Items are inspected only on a 200 reply while not canceling; otherwise the code falls
      // through to folder creation.
      if(
        reply != null
        && http.statusCode == 200
        && ! IsCanceling( )
        && reply.ContainsKey( "items" )
      )
      {
        List<object> items = reply[ "items" ] as List<object>;
        for( int i = 0; i < items.Count; i ++ )
        {
          // An item counts as the root folder if its labels have no "trashed" key or trashed is
          // false.
          validRoot = items[i] as Dictionary<string, object>;

          // If it has no trashed label, we're done. Else, if trashed label is
          // not true, we're done too.
          Dictionary<string, object> labels = validRoot[ "labels" ]
            as Dictionary<string, object>;
          if( labels.ContainsKey( "trashed" ) )
          {
            bool trashed = ( bool )labels[ "trashed" ];
            if( ! trashed )
            { hasRoot = true; }
          }
          else { hasRoot = true; }
        }
      }

      if( hasRoot )
      {
        // The id is taken from validRoot, which holds the last item examined by the loop.
        this.rootFolderID = validRoot[ "id" ] as string;
        return true;
      }
    }
    catch( Exception ex )
    { Debug.LogError( "Exception during folder query: " + ex ); }

    // After a failed lookup, canceling stops here before any folder is created.
    if( IsCanceling( ) ) { return false; }

    try
    {
      if( rootFolderID == null )
      {
        // Creates the app folder under Drive's "root" alias; an exception is logged and leaves
        // rootFolderID null, so the method returns false.
        rootFolderID = this.CreateFolder(
          "EvvoNix Design",
          "root",
          "Models uploaded by EvvoNix Design + App " +
            "(http://models.example/design)."
        );
      }
    }
    catch( Exception ex )
    { Debug.LogError( "Exception during root folder creation: " + ex ); }

    return ( rootFolderID != null );
  }


  private bool GetToken( )
  {
    // Without a refresh token there is no way to obtain a new access token, so callers see
    // failure.
    if( refreshToken == null )
    {
      Debug.Log( "GoogleDrive::GetToken called but no refreshToken provided" );

      return false;
    }

    Debug.Log( "Refreshing token..." );

    try
    {
      Http conn = ServiceAddress.Connect( http,
        "accounts.google.com",
        20000
      );

      // Sends a form-encoded refresh_token grant to the OAuth token endpoint over the raw Http
      // connection and parses the JSON reply into a dictionary.
      Dictionary<string, object> mainDict = TPNetUtils.RESTRequest(
        conn,
        "POST /o/oauth2/token HTTP/1.1\r\nUser-Agent: " + APPAGENT
        + "\r\nHost: accounts.google.com"
        + "\r\nContent-Type: application/x-www-form-urlencoded"
        + "\r\n\r\n",
        "refresh_token=" + TPNetUtils.Muddle( this.refreshToken, false )
        + "&client_id=YOUR_CLIENT_ID.apps.googleusercontent.com"
        + "&client_secret=" + TPNetUtils.Muddle( "YOUR_CLIENT_SECRET", false )
        + "&grant_type=refresh_token"
        ,
        0x10000
      );

      Debug.Log( "Got GD refresh reply? " + ( mainDict != null )
          + ", status: " + http.statusCode );

      // The token connection is closed before the reply is examined, whether or not it succeeded.
      http.Close( );

      if( mainDict != null && http.statusCode == 200 )
      {
        if( ! mainDict.ContainsKey( "access_token" ) )
        {
          throw new Exception( "Google Drive token refresh reply is missing " +
            "'access_token' parameter"
          );
        }

        // The new access token is stored through Muddle with true, while every place that reads
        // token passes false.
        this.token = TPNetUtils.Muddle(
          "" + mainDict[ "access_token" ],
          true
        );
      }
      else
      {
        http.userMsg = String.Format(
          TKPLocalizationManager.Instance.GetTranslationForKey( "REALIZER_AUTH_FAIL_STATUS" ),
          TKPLocalizationManager.Instance.GetTranslationForKey( "PRINT_SETTINGS_OUTPUT_GOOGLEDRIVE" ),
          http.Status( " (", ").", "." )
        );
      }
    }
    catch( Exception ex )
    {
      Debug.Log(
        "Exception during Google Drive token refresh: " + ex
      );

      http.userMsg = String.Format(
        TKPLocalizationManager.Instance.GetTranslationForKey( "REALIZER_AUTH_FAIL" ),
        TKPLocalizationManager.Instance.GetTranslationForKey( "PRINT_SETTINGS_OUTPUT_GOOGLEDRIVE" )
      );
    }

    // Returns true whenever a token is held, including an older token kept after a failed refresh.
    return ( this.token != null );
  }
}

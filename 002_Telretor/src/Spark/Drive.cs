/*
 * Talks to the Spark web API over BestHTTP for two jobs: pulling the public gallery and publishing
 * a local model. The gallery fetch chains three requests per asset (the asset list, each asset's
 * sources, then the first source's bytes) and reports progress through EventMessenger events. The
 * upload runs a fixed sequence in one coroutine: upload the file, create an asset, attach the file
 * to it, publish it, then store the new asset id in the local model file. Helper methods build
 * each request; most send it themselves, but the upload and sources builders leave sending to the
 * caller.
 */
using System.Collections;
using BestHTTP;
using System.Collections.Generic;
using System;
using Spark.Types.Drive;
using System.IO;
using UnifiedIO;
using System.Text;
using TelretorData;
using UnityEngine;

namespace Spark
{
    /// <summary>
    /// RequireComponent keeps an Auth on the same GameObject, so the GetComponent lookup in Awake
    /// has a target; its tokens authorize every call here.
    /// </summary>
    [RequireComponent (typeof (Spark.Auth))]
    public class Drive : MonoBehaviour
    {
        /// <summary>
        /// Used as the tag on every created asset and as the search term in the save-game query, so
        /// both sides depend on this one value.
        /// </summary>
        const string TelretorSaveGameIdentifier = "telretorassets";

        Auth sparkAuth;

        void Awake ()
        {
            // Each registration resolves to the Listener overload whose parameter matches the
            // event type.
            EventMessenger.AddListener<ApplicationStateChangeEvent> (Listener);
            EventMessenger.AddListener<SparkAuthenticatedEvent> (Listener);

            sparkAuth = GetComponent<Auth> ();
        }


        void Listener(SparkAuthenticatedEvent sparkAuthenticatedEvent)
        {
            Debug.Log ("Authentication with Spark complete.");
        }

        public void FetchGalleryItems()
        {
            EventMessenger.SendEvent<SparkGalleryUpdateBegin> ();
            // The begin event goes out before the coroutine starts; the matching complete event is
            // sent only after every asset has been counted as done.
            StartCoroutine (FetchGalleryItems_ ());
        }

        IEnumerator FetchGalleryItems_ ()
        {
            yield return null;

            HTTPRequest assetRequest = GetPublicTelretorAssets (sparkAuth.GuestToken);
            // An HTTPRequest can be yielded as a coroutine, so this waits until the asset list
            // request finishes.
            yield return StartCoroutine (assetRequest);
            Debug.Log ("Waiting for public assets.");

            AssetQueryResponse response = Auth.FromJson<AssetQueryResponse> (assetRequest.Response.DataAsText);

            int total = response.assets.Count;

            int completed = 0;

            // Every callback captures the same completed counter; it rises once per asset, whether
            // the asset stops at the sources step or reaches the structure step.
            for (int x = 0; x < response.assets.Count; x++)
            {
                HTTPRequest sourceRequest = GetSourcesForAsset (response.assets [x].asset_id.ToString(), sparkAuth.GuestToken);

                sourceRequest.Callback = (request, sourceResponse) => {
                    // A missing or failed sources response still counts as done, or the wait loop
                    // below would never reach total.
                    if (sourceResponse == null || !sourceResponse.IsSuccess) {
                        completed++;
                        return;
                    }
                    string sourceString = sourceResponse.DataAsText;
                    Sources parsedSources = Auth.FromJson<Sources> (sourceString);

                    // Only the first source's link is fetched; it is a path appended to ApiBase.
                    Uri uri = new Uri (Auth.ApiBase + parsedSources.sources [0]._link);
                    HTTPRequest structRequest = new HTTPRequest (uri, HTTPMethods.Get);
                    structRequest.AddHeader ("Authorization", "Bearer " + sparkAuth.GuestToken);
                    // Caching is left on here, unlike the list and sources requests, so structure
                    // bytes may be served from the cache.
                    structRequest.DisableCache = false;
                    structRequest.Callback = (originalRequest, structResponse) => {
                        completed++;
                        SparkGalleryItemReceivedEvent sparkGalleryItemReceivedEvent = new SparkGalleryItemReceivedEvent ();

                        sparkGalleryItemReceivedEvent.StructureBytes = structResponse.Data;

                        // Send event indicating we've received a gallery item
                        sparkGalleryItemReceivedEvent.Total = response.count;
                        // True only in the callback that brings the counter up to total; with 3
                        // assets, the third finished structure sets it. Total carries the server's
                        // count field, while this check uses the list length.
                        sparkGalleryItemReceivedEvent.Completed = (completed == total);

                        EventMessenger.SendEvent<SparkGalleryItemReceivedEvent> (sparkGalleryItemReceivedEvent);

                    };
                    structRequest.Send ();
                };
                // Sent only after its Callback is assigned, since GetSourcesForAsset returns the
                // request unsent.
                sourceRequest.Send ();
            }

            // Polls every 0.1 s; with zero assets total is 0, the loop is skipped and the complete
            // event goes out at once.
            while (completed < total)
                yield return new WaitForSeconds (0.1f);

            // Send event indicating that the gallery is now done
            EventMessenger.SendEvent<SparkGalleryUpdateComplete> ();
            yield break;
        }

        void Listener(ApplicationStateChangeEvent applicationStateChangeEvent)
        {
        }

        public void UploadModel(string guid, bool gallery = false)
        {
            StartCoroutine (UploadModel_ (guid, true));
        }

        public IEnumerator UploadModel_(string guid, bool gallery = false)
        {
            yield return null;

            // The same relative path is uploaded, then read and rewritten at the end; guid abc
            // gives Models/abc.bin.
            string path = "Models/" + guid + ".bin";
            Debug.Log ("uploading " + path);
            HTTPRequest request = GetUploadFileRequest (path, false, gallery, sparkAuth.AccessToken, false);
            // GetUploadFileRequest does not send, so the request is sent here before the coroutine
            // waits on it.
            request.Send ();
            yield return StartCoroutine (request);
            Debug.Log (request.Response.DataAsText);

            // Each step parses the previous response: the uploaded file ids feed the attach step,
            // and the created asset's id feeds both attach and publish.
            Files files = Auth.FromJson<Files> (request.Response.DataAsText);
            Debug.Log (files.files [0].file_id);
            HTTPRequest asset = GetCreateAssetRequest (sparkAuth.AccessToken, gallery, "ThingMaker Design Gallery Item", "ThingMaker Design Gallery Item");
            yield return StartCoroutine (asset);

            Asset response = Auth.FromJson<Asset> (asset.Response.DataAsText);

            int asset_id = response.asset_id;
            HTTPRequest update = GetAddFilesToAssetRequest (asset_id, files.files, sparkAuth.AccessToken);
            yield return StartCoroutine (update);

            Debug.Log (update.Response.DataAsText);

            HTTPRequest publish = GetPublishAssetRequest (asset_id.ToString (), sparkAuth.AccessToken);
            yield return StartCoroutine (publish);

            // Update the spark asset id
            Structure mymodel = ProtoLoader.loadObjectFromPath<Structure> (path);
            SparkAsset sparkAsset = new SparkAsset ();
            sparkAsset.IsPublic = true;
            sparkAsset.SparkAssetID = asset_id;
            mymodel.SparkAsset = sparkAsset;
            ProtoLoader.saveObjectToPath<Structure> (path, mymodel);

            Debug.Log (publish.Response.DataAsText);
        }

        public HTTPRequest GetFindTelretorSaveGameAssetRequest(string accessToken)
        {
            // Searches the signed-in member's assets for the save-game tag, limited to this app;
            // sparkMemberData must already be set on Auth.
            Uri uri = new Uri (
                Auth.ApiBase + "/members/" +
                sparkAuth.sparkMemberData.id + "/assets?q=" +
                TelretorSaveGameIdentifier + "&app_only=true");
            HTTPRequest request = new HTTPRequest (uri, HTTPMethods.Get);
            request.AddHeader ("Authorization", "Bearer " + accessToken);
            request.Send ();
            return request;
        }

        public HTTPRequest GetPublicTelretorAssets(string accessToken)
        {
            Uri uri = new Uri (
                Auth.ApiBase + "/assets/?app_only=true");
            HTTPRequest request = new HTTPRequest (uri, HTTPMethods.Get);
            request.AddHeader ("Authorization", "Bearer " + accessToken);
            // Cache disabled so each gallery refresh gets the current asset list.
            request.DisableCache = true;

            request.Send ();
            return request;
        }


        public static HTTPRequest GetUploadFileRequest(string path, bool isZip, bool isPublic, string accessToken, bool delete = false)
        {

            Uri uri = new Uri (
                Auth.ApiBase + "/files/upload");
            HTTPRequest request = new HTTPRequest (uri, HTTPMethods.Post);
            request.AddHeader ("Authorization", "Bearer " + accessToken);

            byte[] streamBuffer;
            // Copies the file in 16 KB chunks into a memory stream, so the whole file is held as
            // one array before it is attached to the form.
            using (Stream input = UnifiedIO.File.GetReadStream (path)) {
                using (MemoryStream ms = new MemoryStream ()) {
                    int read;
                    byte[] localBuf = new byte[16 * 1024];
                    while ((read = input.Read (localBuf, 0, localBuf.Length)) > 0) {
                        ms.Write (localBuf, 0, read);
                    }
                    streamBuffer = ms.ToArray ();
                }
            }
            request.AddBinaryData ("file", streamBuffer, path, "text/plain");
            // bool.ToString yields True or False, so these form fields carry those strings.
            request.AddField ("public", isPublic.ToString ());
            request.AddField ("unzip", isZip.ToString ());
            return request;
        }

        public static HTTPRequest GetCreateAssetRequest(string accessToken, bool isPublic, string title, string description)
        {

            Uri uri = new Uri (
                Auth.ApiBase + "/assets");

            HTTPRequest request = new HTTPRequest (uri, HTTPMethods.Post);
            request.AddHeader ("Authorization", "Bearer " + accessToken);
            request.AddField ("title", title);
            request.AddField ("description", description);
            // Every new asset gets the save-game identifier as its tag, which is what the find
            // query searches for.
            request.AddField ("tags", TelretorSaveGameIdentifier);
            request.Send ();
            return request;
        }

        public static HTTPRequest GetAddFilesToAssetRequest(int assetID, List<Spark.Types.Drive.File> fileIDs, string accessToken)
        {
            StringBuilder builder = new StringBuilder ();
            for (int x = 0; x < fileIDs.Count; x++)
            {
                builder.Append(fileIDs[x].file_id);
                builder.Append(',');
            }
            // Drops the trailing comma, so file ids 12 and 34 give the query value 12,34.
            builder.Remove (builder.Length - 1, 1);

            Uri uri = new Uri (
                Auth.ApiBase + "/assets/" +
                assetID + "/sources?file_ids=" +
                builder.ToString());
            HTTPRequest request = new HTTPRequest (uri, HTTPMethods.Post);
            request.AddHeader ("Authorization", "Bearer " + accessToken);
            request.Send ();

            return request;
        }

        public static HTTPRequest GetPublishAssetRequest(string assetID, string accessToken)
        {

            Uri uri = new Uri (
                Auth.ApiBase + "/assets/" +
                assetID);
            HTTPRequest request = new HTTPRequest (uri, HTTPMethods.Put);
            request.AddHeader ("Authorization", "Bearer " + accessToken);
            // Publishing is a PUT on the asset URL with a single publish=true field.
            request.AddField ("publish", "true");

            request.DisableCache = true;

            request.Send ();
            return request;
        }

        public static HTTPRequest GetSourcesForAsset(string assetID, string accessToken)
        {
            Uri uri = new Uri (
                Auth.ApiBase + "/assets/" +
                assetID + "/sources");
            HTTPRequest request = new HTTPRequest (uri, HTTPMethods.Get);
            request.AddHeader ("Authorization", "Bearer " + accessToken);
            // Returned unsent so the caller can set Callback before calling Send.
            request.DisableCache = true;
            return request;
        }
    }
}

/*
 * Uploads a list of build plates one after another, packing each plate's entries into an archive
 * (with a per-plate manifest.json once manifests are set) on a one-worker pool while the previous
 * plate uploads. SendBuildPlates queues the first archive, then for each plate waits on geomReady
 * or cancel, takes geomData, queues the next archive and hands the bytes to the subclass's
 * UploadFile with _task as its retry callback. The loop and the worker share geomData, geomReady
 * and _currentIndex, and Cancel or Close can stop both from another caller at any time.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

using Telretor;

public abstract class BaseUploader
{
    /// <summary>
    /// Set by Cancel and reset at the start of SendBuildPlates; the upload loop both polls it and
    /// waits on it together with geomReady.
    /// </summary>
    protected ManualResetEvent cancel = new ManualResetEvent(false);
    /// <summary>
    /// Set by CreateGeometry once geomData holds an archive and reset by the loop after taking it,
    /// so each wait ends only for a newly built plate.
    /// </summary>
    protected ManualResetEvent geomReady = new ManualResetEvent(false);

    /// <summary>
    /// One entry array per plate; the same index selects the plate name and, when included, the
    /// manifest.
    /// </summary>
    protected List<ArchiveEntry[]> plates;
    protected string [] plateNames;
    protected List<byte[]> manifests;
	
	/// <summary>
	/// Fraction of full size; GetDescription shows it as a whole percent.
	/// </summary>
	protected float partSize;
    protected bool includeManifest;
	
	protected string creationName;
	protected string token;
	protected string serviceName;

    protected Http http;
	
	protected SimplePool fileAdder;
	protected SimplePool geometer;
	
	/// <summary>
	/// Hand-off slot holding at most one finished archive between the geometer worker and the
	/// upload loop.
	/// </summary>
	protected byte[] geomData;

    /// <summary>
    /// Zero-based index of the plate being uploaded, shown one-based in _task's messages.
    /// </summary>
    protected int _currentIndex;

    protected BaseUploader(Http http, string creationName, List<ArchiveEntry[]> plates, string[] plateNames,
                       float partSize, string token, string serviceName)
    {
        this.http = http;
        this.creationName = creationName;
        this.plates = plates;
        this.plateNames = plateNames;
        this.partSize = partSize;
        this.token = token;
        this.serviceName = serviceName;

        // One worker per pool keeps archives building one at a time, so plate i+1 is packed while
        // plate i uploads.
        fileAdder = new SimplePool(1);
        geometer = new SimplePool(1);
    }

    /// <summary>
    /// Setting manifests also switches manifest inclusion on for good; the list must then have an
    /// entry for every plate index.
    /// </summary>
    public List<byte[]> Manifests { set { manifests = value; includeManifest = true; } }

    public virtual void Cancel()
    {
        // Cancel is signalled before the pools are cancelled, so a worker that finishes mid-cancel
        // sees IsCanceling and drops its archive.
        cancel.Set();
        if (http != null)
        {
            http.cancel = true;
        }
        geomReady.Reset();

        fileAdder.CancelTasks();
        geometer.CancelTasks();
    }

    public bool IsCanceling()
    {
        // A zero timeout tests the event without blocking.
        return cancel.WaitOne(0);
    }

    public virtual void Close()
    {
        Cancel();

        // Now shutdown everything
        fileAdder.StopThreads(false);
        // Threads are stopped only after Cancel has released any wait in SendBuildPlates.
        geometer.StopThreads(false);
    }

    /// <summary>
    /// Retry callback for UploadFile: attempt 0 shows plate progress with the byte goal; later
    /// attempts return false on a terminal status and otherwise show the failure message with the
    /// HTTP status, returning true.
    /// </summary>
    bool _task(int attempt)
    {
        if (attempt == 0)
        {
            http.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_PLATEPROGRESS"), _currentIndex + 1, plates.Count) + " (" + TPNetUtils.FormatBytes(http.requestBytesGoal) + ")";
        }
        else
        {
            if (IsTerminalError()) 
                return false;
            
            http.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_PLATEFAIL"), _currentIndex + 1, http.Status(" (", ")", string.Empty));
        }
        return true;
    }

    public virtual void SendBuildPlates()
    {
        // Clears a previous cancel so an earlier Cancel does not end this run at once.
        cancel.Reset();
        http.cancel = false;
        fileAdder.Start(null);
        geometer.Start(null);

        int i = 0;
        int count = plates.Count;
	
        // Plate 0 is built before the loop so every pass has an archive in flight or ready.
        geometer.EnqueueTask(i, CreateGeometry);

        long totalTx = 0;

        // Now do them all
        for ( ; i < count && !IsCanceling(); ++i)
        {
            _currentIndex = i;
            http.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_PREPPROGRESS"), i+1, count);
            // WaitAny returns the index of the signalled handle, and 1 is the cancel event.
            if (WaitHandle.WaitAny(new WaitHandle[] {geomReady, cancel}) == 1)
                break;

            geomReady.Reset();
            byte[] thisData = geomData;
            geomData = null;

            // Kick off the new one
            if (i < count - 1)
            {
                // Queued before the current upload so building overlaps it; the last plate has no
                // successor.
                geometer.EnqueueTask(i+1, CreateGeometry);
            }
            
            // The goal is the archive length, shown by _task, and is reset to -1 once the plate is
            // sent.
            http.requestBytesGoal = thisData.Length;

            // A failed upload returns at once, so the final message and http.Reset are skipped and
            // http keeps the failure state.
            if (!UploadFile(http, thisData, PlateFileName(i), _task))
                return;
            
            http.requestBytesGoal = -1;
            totalTx += http.requestBytes;
        }

        if (IsCanceling())
        {
            // Marks a cancelled run with status 499, which IsTerminalError also treats as
            // terminal.
            http.statusCode = 499;
            http.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_CANCELLED"), string.Empty);
        }
        else {
            http.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_DONE_NAME"), creationName, serviceName, TPNetUtils.FormatBytes(totalTx));
        }

        if(i<count)
        {
            Debug.Log("Partial upload, " + i + "/" + count);
        }

        http.Reset();
	}
    
    public string GetDescription()
    {
        // For example partSize 0.755 gives 75, since the cast truncates.
        int sizePercent = (int)(partSize * 100);

        return string.Format(
            TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_MODEL_TEXT"),
			"ThingMaker Design",
            plates.Count,
            sizePercent,
			"ThingMaker Design",
			"http://design.example/");
    }

    protected void CreateGeometry(object task)
    {
        // The task object is the boxed plate index passed to EnqueueTask.
        int i = (int)task;

        Dictionary<string,byte[]> extra = null;
        if (includeManifest)
        {
            extra = new Dictionary<string,byte[]>();
            extra["manifest.json"] = manifests[i];
        }

        // And create the new data
        ArchiveStreamer streamer = new ArchiveStreamer(plates[i], extra);
        geomData = streamer.GetArchive();
        // An archive finished after cancel is discarded without signalling, so it is never
        // uploaded.
        if (IsCanceling())
            geomData = null;
        else
        {
            geomReady.Set();
        }
    }

    protected virtual string PlateFileName(int i)
    {
        return null;
    }

    protected abstract bool UploadFile(Http httpConn, byte[] data, string fileName, Func<int, bool> retryFunc);

    /// <summary>
    /// Any 4xx status counts as terminal, so _task stops retrying on it.
    /// </summary>
    protected virtual bool IsTerminalError() {
        // will cover 400 - 499, to be clear 400 and 413 are terminal!
        return http.statusCode >= 400 && http.statusCode <= 499; 
    }
}

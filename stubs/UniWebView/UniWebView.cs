// Stand-in for UniWebView (Asset Store native web view, v2-era API, absent here): the page is the host's, so nothing is shown; the component keeps its url and state, and the host raises its events.
using System;
using UnityEngine;

public enum UniWebViewTransitionEdge
{
    None = 0,
    Top,
    Left,
    Bottom,
    Right
}

public class UniWebView : MonoBehaviour
{
    public delegate bool WebViewShouldCloseDelegate(UniWebView webView);

    // Asked before the web view closes (the user's Done/back); returning true lets it close.
    public event WebViewShouldCloseDelegate OnWebViewShouldClose;

    public string url;
    public bool toolBarShow;

    // Stand-in only: what a person would see.
    public bool Shown { get; private set; }
    public bool ToolBarShown { get; private set; }
    public string LoadedUrl { get; private set; }
    public int LoadCount { get; private set; }

    Action pendingAction;
    float pendingTime;

    public void Load()
    {
        LoadedUrl = url;
        LoadCount++;
    }

    public void Show(bool fade = false, UniWebViewTransitionEdge direction = UniWebViewTransitionEdge.None, float duration = 0.4f, Action finishAction = null)
    {
        Shown = true;
        ToolBarShown = toolBarShow;
        Finish(fade || direction != UniWebViewTransitionEdge.None ? duration : 0f, finishAction);
    }

    public void Hide(bool fade = false, UniWebViewTransitionEdge direction = UniWebViewTransitionEdge.None, float duration = 0.4f, Action finishAction = null)
    {
        Shown = false;
        Finish(fade || direction != UniWebViewTransitionEdge.None ? duration : 0f, finishAction);
    }

    public void HideToolBar(bool animate)
    {
        toolBarShow = false;
        ToolBarShown = false;
    }

    // The finish callback runs once the (unseen) transition's time has passed, at once when there is none.
    void Finish(float duration, Action action)
    {
        if (action == null) return;
        if (duration <= 0f) { action(); return; }
        Action previous = pendingAction;
        pendingAction = action;
        pendingTime = duration;
        if (previous != null) previous();
    }

    void Update()
    {
        if (pendingAction == null) return;
        pendingTime -= Time.deltaTime;
        if (pendingTime > 0f) return;
        Action a = pendingAction;
        pendingAction = null;
        a();
    }

    // Stand-in only: the user asks to close the web view (its Done button or the back key). When no handler
    // objects (each returns true, or there is none), the view hides and the component is destroyed. Returns whether it closed.
    public bool RaiseShouldClose()
    {
        bool close = true;
        WebViewShouldCloseDelegate handlers = OnWebViewShouldClose;
        if (handlers != null)
        {
            foreach (WebViewShouldCloseDelegate h in handlers.GetInvocationList())
                close &= h(this);
        }
        if (close)
        {
            Shown = false;
            Destroy(this);
        }
        return close;
    }
}

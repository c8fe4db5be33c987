/*
 * Tracks one touch or mouse pointer across frames and classifies it as a tap, long press, double
 * tap or swipe. Set (for touches) or SetMouse is called each frame. The call marked initial
 * records the start time and position and clears listeningControllers. Distance thresholds are
 * fractions of Screen.width and times are in seconds. The radius-broken and long-press flags are
 * latched: nothing here clears them once set.
 */
using UnityEngine;
using System.Collections.Generic;

public class Finger {
    public Phase phase;
    public Vector2 position;
    public Vector2 deltaPosition;
    public Vector2 previousPosition = Vector2.zero;
	public float deltaTime;
    public int fingerId;
    
    public float startTime;
    public Vector2 startPosition;

    public bool longPress; 
    public bool tap;
    public float tapEndTime;
    
    public bool tapRadiusBroken;
    public bool longRadiusBroken;
    public bool waitingForLongPress = true;
    
    /// <summary>
    /// On a 1080-pixel-wide screen, tapRadius is 32.4 px and longRadius is 8.64 px, so a long press
    /// tolerates less movement than a tap.
    /// </summary>
    public float longPressTime = 0.5f;
    public float tapTime = 0.3f;
    public float tapRadius = 0.03f;
    public float longRadius = 0.008f;
    public float doubleTapTime = 0.5f;
    
    private float swipeMaxTime = 1f;
    /// <summary>
    /// The swipe limits are in centimetres and seconds; GetSwipe converts its pixel distance with
    /// Util.PixelsToCm.
    /// </summary>
    private float swipeSpeed =  10f; // cm/sec
    private float swipeMinDist = 1f;
    private float swipeMaxDist = 10f;

	public List<Controller> listeningControllers = new List<Controller>();

    public PartControl part;
    public bool wasSet;


    public void Set(Touch touch)
    {
        Set(touch, false);
    }

    /// <summary>
    /// True once a tap has been recorded, or while the finger is still inside tapRadius and younger
    /// than tapTime.
    /// </summary>
    public bool PotentialTap()
    {
        return tap || ((!tapRadiusBroken) && Time.time - startTime < tapTime);
    }
    
    public void Set(Touch touch, bool initial)
    {
        if (initial)
        {
            startTime = Time.time;
            startPosition = touch.position;
            previousPosition = touch.position;
            listeningControllers = new List<Controller>();

        }
        position = touch.position;

        if (!tapRadiusBroken && Vector2.Distance(position, startPosition) > tapRadius * Screen.width)
        {
            tapRadiusBroken = true;
        }
        
        if (!longRadiusBroken && Vector2.Distance(position, startPosition) > longRadius * Screen.width)
        {
            longRadiusBroken = true;
            waitingForLongPress = false;
        }
        
        // The long press fires on the first update at least 0.5 s after the start, provided the
        // finger stayed inside longRadius.
        if (waitingForLongPress && !longRadiusBroken &&  Time.time - startTime >= longPressTime)
        {
            longPress = true;
            waitingForLongPress = false;
        }
        
        // previousPosition is set to the start on the initial call, so the first delta is zero.
        deltaPosition = position - previousPosition;
		deltaTime = touch.deltaTime;
        fingerId = touch.fingerId;
        previousPosition = position;
        wasSet = true;
        
        if (touch.phase == TouchPhase.Began)
        {
            phase = Phase.Began;
        }
        else if (touch.phase == TouchPhase.Moved)
        {
            phase = Phase.Moved;
        }
        else if (touch.phase == TouchPhase.Stationary)
        {
            phase = Phase.Stationary;
        }
        else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
        {
            // A short release that stayed in the radius becomes Waiting rather than Ended, which
            // lets DoubleTap match a following touch. The repeated condition below sets tap
            // exactly when Waiting is chosen.
            if (!tapRadiusBroken && (Time.time - startTime) < tapTime)
            {
                phase = Phase.Waiting;
            }
            else
            {
                phase = Phase.Ended;
            }
            if (phase == Phase.Waiting && Time.time - startTime < tapTime)
            {
                tap = true;
            }
            tapEndTime = Time.time;
        } 
    }

	public void SetMouse(Vector2 mousePosition, int mouseId, bool initial, bool end)
	{
		if (initial)
		{
			startTime = Time.time;
			startPosition = mousePosition;
			phase = Phase.Began;
            listeningControllers = new List<Controller>();
        }
		else if (end)
		{		
			if (!tapRadiusBroken && (Time.time - startTime) < tapTime)
			{
				phase = Phase.Waiting;
			}
			else
			{
				phase = Phase.Ended;
			}
			if (!tapRadiusBroken && Time.time - startTime < tapTime)
			{
				tap = true;
			}
			tapEndTime = Time.time;
		}
		else if (Vector2.Distance(mousePosition, position) == 0f)
		{
			phase = Phase.Stationary;
		}
		else
		{
			phase = Phase.Moved;
		}
		
		
		deltaPosition = mousePosition - position;
		deltaTime = Time.deltaTime;
		position = mousePosition;
		fingerId = mouseId;
		
		if (!tapRadiusBroken && Vector2.Distance(position, startPosition) > tapRadius * Screen.width)
		{
			tapRadiusBroken = true;
		}
		
		if (!longRadiusBroken && Vector2.Distance(position, startPosition) > longRadius * Screen.width)
		{
			longRadiusBroken = true;
			waitingForLongPress = false;
		}
		
		if (waitingForLongPress && !longRadiusBroken &&  Time.time - startTime >= longPressTime)
		{
            longPress = true;
			waitingForLongPress = false;
		}
        
	}
    
    /// <summary>
    /// Call this on the earlier finger with the new touch's position. It matches within 0.5 s of
    /// release and within tapRadius of the earlier start.
    /// </summary>
    public bool DoubleTap(Vector2 position)
    {
        if (this.phase == Phase.Waiting)
        {
            if (Time.time - tapEndTime < doubleTapTime && Vector2.Distance(position, startPosition) < tapRadius * Screen.width)
            {
                return true;
            }
        }
        return false;
    }
    
    
    /// <summary>
    /// Example: 3 cm in 0.2 s is 15 cm/s, which passes the 10 cm/s minimum, so the pixel vector is
    /// returned. A 0.5 cm move fails swipeMinDist and yields Vector2.zero.
    /// </summary>
    public Vector2 GetSwipe()
    {
        if (phase == Phase.Ended && (tapEndTime - startTime) <= swipeMaxTime)
        {
            Vector2 swipe = position - startPosition;
            float distCm = Util.PixelsToCm((int)(swipe.magnitude));
            if (distCm >= swipeMinDist && distCm <= swipeMaxDist)
            {
                float swipeSpeed = distCm / (tapEndTime - startTime);
                if (swipeSpeed >= this.swipeSpeed)
                {
                    return swipe;
                }
            }
        }
        return Vector2.zero;
    }
}

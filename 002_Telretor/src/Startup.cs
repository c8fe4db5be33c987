using UnityEngine;
public class Startup : MonoBehaviour
{
	/// <summary>
	/// Gets whether this instance has completed startup.
	/// </summary>
	/// <value>
	/// <c>true</c> if this instance has started up; otherwise, <c>false</c>.
	/// </value>
	public static bool Complete { get; private set; }

    // Use this for initialization
    public void Awake()
    {
        OnStartup();
    }

    /// <summary>
    /// Invokes all of the startup functions that need to happen once and only once per application launch.
    /// </summary>
    public static void OnStartup()
    {
		if (Startup.Complete)
			return;
        Upsight.init();
        // Set up the dispatcher to queue events to be fired on the main thread
        Dispatcher.Setup();
        BestHTTP.HTTPManager.Setup();
        if(PlayerPrefs.GetInt("tracking_first_launch_logged") == 1)
        {
            Tracking.LogStartup();
        }

		Startup.Complete = true;
    }
}

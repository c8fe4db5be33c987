/*
 * Moves a set of child objects ("cars") along a wheel-shaped path. Each car keeps a position in a
 * vertical stack space, interpolated over time. Update maps the slice of that stack between Bottom
 * and Bottom + height onto an arc that eases the height, offsets the car in z and tilts it most at
 * the middle. Dragging on the wheel's collider scrolls bottom, and after release the scroll coasts
 * with decaying velocity. UpdateStackExtents smooths the live cars' vertical range each frame, and
 * Bottom clamps the scroll against that range.
 */
using UnityEngine;
using System.Collections.Generic;

public class FerrisWheel : Controller
{
	public float height = 5;
	public bool startAllChildren;
	public float depth = 1;
	
	public float rollSpeed = 1.0f;
	
	public float maxRot = 50;
	public Vector3 rotAxis = new Vector3(1,0,0);
	
	public float inertia = 0.5f;
	public float heightSwing = 1.0f;
	public float rotationSwing = 1.0f;
	
	public float adjustSpeed = 1.0f;
	public bool enableInput = true;
	
	public Camera ferrisCamera; //for inspector assignment
	
	private Finger fingerOne;
	/// <summary>
	/// Cars keyed by their GameObject's instance ID.
	/// </summary>
	private readonly Dictionary<int, Car> cars = new Dictionary<int, Car>();
	/// <summary>
	/// Raw scroll offset; it is always read through Bottom, which clamps it.
	/// </summary>
	private float bottom;
	private float velocity;
	/// <summary>
	/// Smoothed lowest and highest live car heights, eased toward the real range in
	/// UpdateStackExtents.
	/// </summary>
	private float stackMin;
	private float stackMax;
	
	private float timeLastUpdate;
	
	/// <summary>
	/// Per-car state: rot is the local rotation when added, combined with the tilt in Update; pos
	/// is the stack-space position; dieTime is an absolute Time.time, zero while the car is live.
	/// </summary>
	[System.Serializable]
	public class Car
	{
		public GameObject go;
		public Quaternion rot;
		public LinearInterpol pos;
		public float dieTime;
		public AlphaFader fader;
		public RemoveMethod removeMethod;
	}
	
	public enum RemoveMethod
	{
		Nothing,
		Disable,
		Destroy
	}
	
	/// <summary>
	/// Accepts only direct children, each object once; its current local rotation and position
	/// become the base rotation and starting stack position.
	/// </summary>
	public void AddCar(GameObject go)
	{
		int id = go.GetInstanceID();
		
		if (go.transform.parent != transform)
		{
			Debug.Log("AddCar: car must be a child of the wheel");
			return;
		}
		
		if (cars.ContainsKey(id))
		{
			Debug.Log("Wheel already contains this car");
			return;
		}
		
		Car car = new Car();
		car.go = go;
		car.rot = go.transform.localRotation;
		car.pos = new LinearInterpol(go.transform.localPosition);
		
		cars[id] = car;
	}
	
	public void RemoveCar(GameObject go, RemoveMethod removeMethod, float dieTime)
	{
		Car car = null;
		
		if (!cars.TryGetValue(go.GetInstanceID(), out car))
		{
			Debug.Log("Car is not on wheel");
			return;
		}
		
		// dieTime is compared with Time.time in Update, so it is an absolute time, not a delay;
		// the car keeps moving until then.
		car.dieTime = dieTime + 0.0001f; // make sure no problems with zero interval dying immediately
		car.removeMethod = removeMethod;
	}
	
	public void SetCarPosition(GameObject go, Vector3 pos, float animLen, float animStart, System.Func<float, float> timeWarp = null)
	{
		int id = go.GetInstanceID();
		
		if (!cars.ContainsKey(id))
		{
			Debug.Log("Wheel does not contain a car for 'go'");
			return;
		}
		
		Car car = cars[id];

		
		// The new animation starts from what car.pos.VVector3() returns at the call rather than
		// from the old start point.
		car.pos.Set(car.pos.VVector3(), pos, animLen, animStart);
		if(timeWarp!=null)car.pos.SetTimewarp(timeWarp);	

	
	}
	
	public void SetCarFader(GameObject go, AlphaFader fader)
	{
		int id = go.GetInstanceID();
		
		if (!cars.ContainsKey(id))
		{
			Debug.Log("Wheel does not contain a car for 'go'");
			return;
		}
		
		Car car = cars[id];
		
		// Clearing a fader resets the old one first; replacing it with another fader does not.
		if (fader == null && car.fader != null)
		{
			car.fader.Reset();
		}
		
		car.fader = fader;
	}
	
	public AlphaFader GetCarFader(GameObject go)
	{
		int id = go.GetInstanceID();
		
		if (!cars.ContainsKey(id))
		{
			Debug.Log("Wheel does not contain a car for 'go'");
			return null;
		}
		
		return cars[id].fader;
	}
	
	public Vector3 GetCarPosition(GameObject go, float t)
	{
		int id = go.GetInstanceID();
		
		if (!cars.ContainsKey(id))
		{
			Debug.Log("Wheel does not contain a car for 'go'");
			return Vector3.zero;
		}

		// Returns the stack-space position at time t, not the wheel-space local position Update
		// computes.
		return cars[id].pos.VVector3(t);
	}
	
	public float Bottom
	{
		get
		{
			// Keeps the window's centre between the lowest and highest heights: stackMin 0,
			// stackMax 10 and height 5 give a Bottom in [-2.5, 7.5].
			return Mathf.Clamp(bottom, stackMin - height * 0.5f, stackMax - height * 0.5f);
		}
	}
	
	public void Reset()
	{
		// Forgets the cars without touching their objects.
		cars.Clear();
		fingerOne = null;
		bottom = velocity = 0;
	}

	public static int CompareCarHeights(Car a, Car b)
	{
		// Orders by target y (pos.to), not by the current animated y.
		float diff = a.pos.to.y - b.pos.to.y;
		
		if (diff == 0)
		{
			return 0;
		}
		
		return (diff < 0) ? -1 : 1;
	}
	
	//returns the live cars' objects sorted by target height
	public GameObject[] GetCars(){

		List<Car> sortedCars = new List<Car>();
		foreach(var key in cars.Keys) {

			// Cars scheduled to die are left out even before their dieTime arrives.
			if(cars[key].dieTime==0) {
				sortedCars.Add(cars[key]);
			}
		}
		sortedCars=quickSort (sortedCars,0, sortedCars.Count - 1);
		GameObject[] goArray=new GameObject[sortedCars.Count];
		for(int i=0;i<sortedCars.Count;i++) {
			goArray[i]=sortedCars[i].go;
		}
		return goArray;

	}
	

	
	public void Start()
	{
		TouchControl.AddAfter(string.Empty + typeof(TexPaint), this);
		
		if (startAllChildren)
		{
			// GetComponentsInChildren also returns this transform and deeper descendants; the self
			// check skips the wheel, and AddCar rejects grandchildren.
			foreach (Transform child in GetComponentsInChildren<Transform>())
			{
				if (child != transform)
				{
					AddCar(child.gameObject);
				}
			}
		}
	}
	
	public void Update()
	{
		float time = Time.time;
		
		// A second call with the same Time.time returns early, so scrolling, decay and removals
		// run once per time step.
		if (time == timeLastUpdate)
		{
			return;
		}
		
		timeLastUpdate = time;
		
		if (fingerOne == null && velocity != 0)
		{
			// Coasting: velocity is multiplied by inertia every frame, not per second, so inertia
			// 0.5 halves it each frame until it snaps to zero below 0.01.
			bottom -= rollSpeed * velocity * Time.deltaTime;
			velocity *= inertia;
			
			if (Mathf.Abs(velocity) < 0.01f)
			{
				velocity = 0;
			}
		}
		
		UpdateStackExtents();
		
		// Dead cars are removed after the loop, since the dictionary cannot change while being
		// enumerated.
		List<Car> dead = new List<Car>();
		bool isActive = false;
		
		foreach (KeyValuePair<int, Car> pair in cars)
		{
			Car car = pair.Value;
			
			if (car.dieTime != 0)
			{
				if (time >= car.dieTime)
				{
					dead.Add(car);
					
					if (car.removeMethod == RemoveMethod.Disable)
					{
						car.go.SetActive(false);
					}
					else if (car.removeMethod == RemoveMethod.Destroy)
					{
						Destroy(car.go);
					}
					
					continue;
				}
			}
			
			// Also set for cars whose dieTime has not come yet.
			isActive = true;
			
			Vector3 position = car.pos.VVector3(time);
			Vector3 p = Vector3.zero;
			float cos = 0;
			
			// A near-zero height gives a flat wheel: y 0, z offset by depth, and cos stays 0, so a
			// positive rotationSwing adds no tilt.
			if (height < 0.0001)
			{
				p = new Vector3(
					position.x,
					0,
					position.z - depth);
			}
			else
			{
				//translate in wheel space
				
				float bottomTime = (position.y - Bottom) / height;
				
				// bottomTime is the car's fraction of the way up the window; cars outside it are
				// pinned to the ends. Example: Bottom 2, height 4, car y 3 gives 0.25.
				float clampBottomTime = Mathf.Clamp(bottomTime, 0.0f, 1.0f);
				float slowBottomTime = Interpol.SkewedSineSlowStartEnd(clampBottomTime, heightSwing);
				
				float y = slowBottomTime * height;
				
				// cos(tπ − π/2) equals sin(tπ): 0 at the window's ends and 1 at its middle, where
				// the z offset is a full depth and the tilt is greatest.
				cos = Mathf.Cos(clampBottomTime * Mathf.PI - Mathf.PI / 2);
				float z = cos * depth;
				
				p = new Vector3(
					position.x,
					y,
					position.z - z);
			}
			
			car.go.transform.localPosition = p;
			
			// With maxRot 50 and cos 1 the tilt is -50 degrees about rotAxis, applied after the
			// stored base rotation.
			float rot = Mathf.Pow(cos, rotationSwing) * -maxRot;
			
			car.go.transform.localRotation = car.rot * Quaternion.AngleAxis(rot, rotAxis);
			
			if (car.fader != null)
			{
				car.fader.Update();
			}
		}
        // The collider is enabled only while at least one car was processed as live this frame.
        if (GetComponent<Collider>() != null)
		{
            GetComponent<Collider>().enabled = isActive;
		}
			
		foreach (Car car in dead)
		{
			cars.Remove(car.go.GetInstanceID());
		}
	}
	
	private void UpdateStackExtents()
	{
		// These locals shadow the fields; the this.-prefixed names are the smoothed extents.
		float stackMax = float.NegativeInfinity;
		float stackMin = float.PositiveInfinity;
		
		float time = Time.time;
		
		foreach (KeyValuePair<int, Car> pair in cars)
		{
			if (pair.Value.dieTime == 0)
			{
				Vector3 v = pair.Value.pos.VVector3(time);
				
				stackMax = Mathf.Max(stackMax, v.y);
				stackMin = Mathf.Min(stackMin, v.y);
			}
		}
		
		if (stackMax == float.NegativeInfinity)
		{
			stackMax = stackMin = 0;
		}
		
		// Bottom here still uses the previous smoothed extents.
		float bottom = Bottom;
		float top = bottom + height;
		
		// A max that shrank but stays at or above the window's top is out of view, so both extents
		// snap at once.
		if (stackMax <= this.stackMax && stackMax >= top)
		{
			this.stackMax = stackMax;
			this.stackMin = stackMin;
		}
		else
		{
			// Otherwise each extent moves by at most ext2 per frame, which grows with the span
			// change. Example: adjustSpeed 1, deltaTime 0.02 give s 2; a span change of 5 gives
			// ext2 max(0.02, 0.1) × 2 = 0.2.
			float s = adjustSpeed * Time.deltaTime * 100.0f;
			
			float ext1 = Mathf.Abs(stackMax - stackMin - (this.stackMax - this.stackMin));
			float ext2 = Mathf.Max(0.02f, 0.02f * ext1) * s;
			
			float diffMax = stackMax - this.stackMax;
			float diffMin = stackMin - this.stackMin;
			
			// Snapping within 0.01 avoids endless tiny steps.
			if (Mathf.Abs(diffMax) < 0.01f && Mathf.Abs(diffMin) < 0.01f)
			{
				this.stackMax = stackMax;
				this.stackMin = stackMin;
			}
			else
			{
				this.stackMax += AbsMin(diffMax, ext2);
				this.stackMin += AbsMin(diffMin, ext2);
			}
		}
	}
	
	private static float AbsMin(float f, float max)
	{
		// Limits the magnitude and keeps the sign: AbsMin(-0.5, 0.2) is -0.2.
		return f >= 0 ? Mathf.Min(f, max) : -Mathf.Min(-f, max);
	}
	
	public override bool Touch(Finger finger, int catchOrder)
	{
		if (!enableInput)
			return false;
		Ray ray = ferrisCamera!=null? ferrisCamera.ScreenPointToRay(finger.position):Camera.main.ScreenPointToRay(finger.position);
		RaycastHit hit;
		
		// Only a hit on the wheel's own collider within 100 units captures the finger; grabbing
		// damps coasting by 5%.
		if (GetComponent<Collider>().Raycast(ray, out hit, 100.0f)
		    && hit.collider != null
		    && hit.collider.gameObject == gameObject)
		{
			fingerOne = finger;
			velocity *= 0.95f;
			return true;
		}
		
		return false;
	}
	
	public override bool Move(Finger finger, int catchOrder)
	{
		if (fingerOne != null)
		{
			// The drag is measured as a fraction of screen height, scaled by rollSpeed.
			float delta = rollSpeed * (finger.deltaPosition.y / Screen.height);
			
			// Starting from the clamped Bottom stops bottom running past its limits while
			// dragging.
			bottom = Bottom - delta;
			
			delta *= 5;
			
			// Blends the drag 1:3 into velocity. Example: a 54-pixel drag on a 1080-pixel screen
			// with rollSpeed 1 gives delta 0.05, so velocity becomes 0.0625 plus three quarters of
			// the old value.
			velocity = delta * 0.25f + velocity * 0.75f;
		}
		
		return true;
	}
	
	public override bool Stationary(Finger finger, int catchOrder)
	{
		return true;
	}
	
	public override bool End(Finger finger, int catchOrder)
	{
		// Only the grabbing finger releases the wheel, which starts coasting in Update.
		if (fingerOne != null && finger.fingerId == fingerOne.fingerId)
		{
			fingerOne = null;
		}
		
		return true;
	}
	public void swap(List<Car> items, int firstIndex, int secondIndex)
	{
		Car temp = items[firstIndex];
		items[firstIndex] = items[secondIndex];
		items[secondIndex] = temp;
	}
	
	
	/// <summary>
	/// Partitions by target y around the middle element; returns the first index of the right part,
	/// everything before it being no greater than the pivot.
	/// </summary>
	public int partition(List<Car> items, int left, int right)
	{
		Car pivot = items[(int)Mathf.Floor((right + left) / 2)];
		int i = left;
		int j = right;
		while (i <= j)
		{
			while (items[i].pos.to.y < pivot.pos.to.y)
			{
				i++;
			}
			while (items[j].pos.to.y > pivot.pos.to.y)
			{
				j--;
			}
			if (i <= j)
			{
				swap(items, i, j);
				i++;
				j--;
			}
		}
		
		return i;
	}
	
	/// <summary>
	/// Sorts the range in place ascending and returns the same list; the Count check is on the
	/// whole list, so an empty or one-item list is left as is.
	/// </summary>
	public List<Car> quickSort(List<Car> items, int left, int right)
	{	
		int index=0;
		if (items.Count > 1)
		{
			index = partition(items, left, right);
			if (left < index - 1)
			{
				quickSort(items, left, index - 1);
			}
			if (index < right)
			{
				quickSort(items, index, right);
			}
		}
		//returns now-sorted List<Car>
		return items;
	}
	



}

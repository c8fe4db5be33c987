using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Helpers used all over the app: the screen rect as last seen, screen points picked through the main camera onto
/// planes and colliders, points rotated about pivots, pixels and centimetres from the screen's dpi, layers and
/// materials set down a hierarchy, GUITextures and sprites made from Resources, part connections and part bounds.
/// </summary>
public static class Util
{
	/// <summary>A part's bounds in part units (x50 = mm on the print).</summary>
	public struct MinMax
	{
		public Vector3 Min;
		public Vector3 Max;
	}

	/// <summary>Where the ray through a screen point meets a collider, if it does.</summary>
	public struct ColliderHit
	{
		public bool success;
		public Vector3 point;
	}

	// Screen.dpi is 0 where the device does not tell; 160 is the baseline density then
	private const float DEFAULT_DPI = 160f;
	private const float CM_PER_INCH = 2.54f;

	// The screen rect as last seen; StateControl keeps it at the screen's size
	private static Rect screenRect = new Rect(0, 0, UnityEngine.Screen.width, UnityEngine.Screen.height);

	public static Rect Screen { get { return screenRect; } set { screenRect = value; } }
	public static Rect screen { get { return screenRect; } }

	private static float Dpi { get { return UnityEngine.Screen.dpi > 0 ? UnityEngine.Screen.dpi : DEFAULT_DPI; } }

	public static float PixelsToCm(int pixels)
	{
		return pixels / Dpi * CM_PER_INCH;
	}

	public static float CmToPixels(float cm)
	{
		return cm / CM_PER_INCH * Dpi;
	}

	// The point of the plane seen at a screen point through the main camera
	public static Vector3 GetPointInPlane(Plane plane, Vector2 screenPoint)
	{
		Ray ray = Camera.main.ScreenPointToRay(screenPoint);
		float distance;
		plane.Raycast(ray, out distance);
		return ray.GetPoint(distance);
	}

	// The point seen at a screen point whose world z is z
	public static Vector3 GetPointAtDepth(Vector2 screenPoint, float z)
	{
		return GetPointInPlane(new Plane(Vector3.forward, new Vector3(0, 0, z)), screenPoint);
	}

	// How many pixels a world distance across the view spans at world z
	public static float WorldToScreenDist(float distance, float z)
	{
		Camera camera = Camera.main;
		Vector3 from = GetPointAtDepth(new Vector2(screenRect.width / 2, screenRect.height / 2), z);
		Vector3 to = from + camera.transform.right * distance;
		return Vector2.Distance(camera.WorldToScreenPoint(from), camera.WorldToScreenPoint(to));
	}

	public static ColliderHit ScreenPointCollision(Collider collider, Vector2 screenPoint)
	{
		ColliderHit result = new ColliderHit();
		RaycastHit hit;
		if (collider.Raycast(Camera.main.ScreenPointToRay(screenPoint), out hit, Mathf.Infinity)) {
			result.success = true;
			result.point = hit.point;
		}
		return result;
	}

	public static bool IsPointOnCollider(Collider collider, Vector2 screenPoint)
	{
		return ScreenPointCollision(collider, screenPoint).success;
	}

	public static Vector3 GetPointOnCollider(Collider collider, Vector2 screenPoint)
	{
		return ScreenPointCollision(collider, screenPoint).point;
	}

	// The part whose collider is first hit at a screen point, on the layers of layerMask
	public static PartControl GetPartControlAtScreenPoint(Vector2 screenPoint, int layerMask)
	{
		RaycastHit hit;
		if (!Physics.Raycast(Camera.main.ScreenPointToRay(screenPoint), out hit, Mathf.Infinity, layerMask))
			return null;
		return hit.collider.GetComponentInParent<PartControl>();
	}

	// The screen rect covered by the object's colliders
	public static Rect GetObjectScreenRectCol(GameObject go)
	{
		Camera camera = Camera.main;
		float xMin = float.MaxValue, yMin = float.MaxValue, xMax = float.MinValue, yMax = float.MinValue;
		foreach (Collider collider in go.GetComponentsInChildren<Collider>()) {
			Bounds b = collider.bounds;
			for (int i = 0; i < 8; i++) {
				Vector3 corner = new Vector3((i & 1) == 0 ? b.min.x : b.max.x, (i & 2) == 0 ? b.min.y : b.max.y, (i & 4) == 0 ? b.min.z : b.max.z);
				Vector3 p = camera.WorldToScreenPoint(corner);
				xMin = Mathf.Min(xMin, p.x);
				yMin = Mathf.Min(yMin, p.y);
				xMax = Mathf.Max(xMax, p.x);
				yMax = Mathf.Max(yMax, p.y);
			}
		}
		return xMin > xMax ? new Rect() : Rect.MinMaxRect(xMin, yMin, xMax, yMax);
	}

	// The world bounds of the object's renderers
	private static Bounds GetRendererBounds(GameObject go, bool includeInactive)
	{
		Bounds bounds = new Bounds(go.transform.position, Vector3.zero);
		Renderer[] renderers = go.GetComponentsInChildren<Renderer>(includeInactive);
		for (int i = 0; i < renderers.Length; i++) {
			if (i == 0) {
				bounds = renderers[i].bounds;
			} else {
				bounds.Encapsulate(renderers[i].bounds.min);
				bounds.Encapsulate(renderers[i].bounds.max);
			}
		}
		return bounds;
	}

	// The local scale that fits the object's renderers into a box (in its parent's units)
	public static float GetGameObjectFillScale(GameObject go, Vector3 box, bool includeInactive)
	{
		Vector3 size = go.transform.InverseTransformVector(GetRendererBounds(go, includeInactive).size);
		return Mathf.Min(box.x / Mathf.Abs(size.x), Mathf.Min(box.y / Mathf.Abs(size.y), box.z / Mathf.Abs(size.z)));
	}

	// How far above (or below, negative) its origin the object's renderers start, in its parent's units
	public static float GetGameObjectFloor(GameObject go)
	{
		Vector3 floor = new Vector3(0, GetRendererBounds(go, true).min.y - go.transform.position.y, 0);
		Transform parent = go.transform.parent;
		return parent != null ? parent.InverseTransformVector(floor).y : floor.y;
	}

	public static Vector3 RotateVectorAroundPoint(Vector3 point, Vector3 pivot, float angle, Vector3 axis)
	{
		return RotateVectorAroundPoint(point, pivot, Quaternion.AngleAxis(angle, axis));
	}

	public static Vector3 RotateVectorAroundPoint(Vector3 point, Vector3 pivot, Quaternion rotation)
	{
		return pivot + rotation * (point - pivot);
	}

	// The angle in degrees turning from one direction to the other, clockwise on screen positive
	// (the sense in which RotateVectorAroundPoint turns screen points about -Vector3.forward)
	public static float AbsAngle(Vector2 from, Vector2 to)
	{
		return -Mathf.Atan2(from.x * to.y - from.y * to.x, from.x * to.x + from.y * to.y) * Mathf.Rad2Deg;
	}

	// Of the candidates, the one pointing most nearly along target
	public static Vector3 ClosestVector(Vector3[] vectors, Vector3 target)
	{
		Vector3 closest = vectors[0];
		float best = float.MinValue;
		foreach (Vector3 v in vectors) {
			float dot = Vector3.Dot(v.normalized, target.normalized);
			if (dot > best) {
				best = dot;
				closest = v;
			}
		}
		return closest;
	}

	// Of +-forward, +-up and +-right of a frame, the one pointing most nearly along target
	public static Vector3 GetClosestNormal(Vector3 forward, Vector3 up, Vector3 target)
	{
		Vector3 right = Vector3.Cross(up, forward);
		return ClosestVector(new Vector3[] { forward, -forward, up, -up, right, -right }, target);
	}

	// The normal of the plane a part is posed in: its forward axis in the world (zero without a part)
	public static Vector3 GetPartNormal(PartControl part)
	{
		return part != null ? part.transform.TransformDirection(part.forwardAxis) : Vector3.zero;
	}

	// The index of part's socket that holds other, -1 if none does
	public static int GetSocketIndex(PartControl part, PartControl other)
	{
		var sockets = part.SocketConnections;
		for (int i = 0; i < sockets.Length; ++i) {
			if (sockets[i] == other)
				return i;
		}
		return -1;
	}

	// The index of part's joint that holds other, -1 if none does
	public static int GetJointIndex(PartControl part, PartControl other)
	{
		var joints = part.JointConnections;
		for (int i = 0; i < joints.Length; ++i) {
			if (joints[i] == other)
				return i;
		}
		return -1;
	}

	// Cubic ease in and out from start to start + change over duration (it keeps growing past the end)
	public static float CubicEaseInOut(float time, float duration, float start, float change)
	{
		time /= duration / 2;
		if (time < 1)
			return change / 2 * time * time * time + start;
		time -= 2;
		return change / 2 * (time * time * time + 2) + start;
	}

	public static void SetLayerRecursively(GameObject go, int layer)
	{
		go.layer = layer;
		foreach (Transform child in go.transform)
			SetLayerRecursively(child.gameObject, layer);
	}

	public static void SetObjectAndChildrenMaterial(GameObject go, Material material)
	{
		foreach (Renderer renderer in go.GetComponentsInChildren<Renderer>(true)) {
			Material[] materials = new Material[Mathf.Max(1, renderer.sharedMaterials.Length)];
			for (int i = 0; i < materials.Length; ++i)
				materials[i] = material;
			renderer.sharedMaterials = materials;
		}
	}

	// The object itself or its first descendant (inactive ones too) with a MeshFilter, null if none
	public static GameObject GetMeshFilterChild(this GameObject go)
	{
		MeshFilter filter = go.GetComponentInChildren<MeshFilter>(true);
		return filter != null ? filter.gameObject : null;
	}

	// The T of the descendant (inactive ones too) named name
	public static T GetComponentByName<T>(this Component root, string name) where T : Component
	{
		foreach (T component in root.GetComponentsInChildren<T>(true)) {
			if (component.gameObject.name == name)
				return component;
		}
		return null;
	}

	// A screen-space GUITexture of a Resources texture, placed by its pixelInset; null if there is no such texture
	public static GUITexture CreateGUITexture(string textureName, string name)
	{
		Texture2D texture = Resources.Load<Texture2D>(textureName);
		if (texture == null)
			return null;
		GameObject go = new GameObject(name);
		go.transform.position = Vector3.zero;
		go.transform.localScale = Vector3.zero;
		GUITexture guiTexture = go.AddComponent<GUITexture>();
		guiTexture.texture = texture;
		return guiTexture;
	}

	// A SpriteRenderer of a Resources sprite; null if there is no such sprite
	public static SpriteRenderer CreateSprite(string spriteName, string name)
	{
		Sprite sprite = Resources.Load<Sprite>(spriteName);
		if (sprite == null)
			return null;
		SpriteRenderer spriteRenderer = new GameObject(name).AddComponent<SpriteRenderer>();
		spriteRenderer.sprite = sprite;
		return spriteRenderer;
	}

	// A drawer item filter: an item (its metadata) passes if its entry under key is value
	public static Func<Dictionary<string, object>, bool> MakeDrawerItemFilter(string key, string value)
	{
		return item => {
			object entry;
			return item.TryGetValue(key, out entry) && string.Empty + entry == value;
		};
	}

	// The bounds of a part's mesh, from the inventory's part data
	public static MinMax GetBoundsForItemID(int itemID)
	{
		MinMax result = new MinMax();
		var partData = Inv.Inventory.global.GetPartData(0, itemID);
		if (partData != null) {
			result.Min = partData.minBounds;
			result.Max = partData.maxBounds;
		}
		return result;
	}
}

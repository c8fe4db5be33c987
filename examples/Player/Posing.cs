using UnityEngine;

/// <summary>
/// The posing prefabs the app loads by path: the rotation gizmo, a ring about each of its axes ("x", "y", "z") that a
/// finger turns, and the context sphere that opens it after a part was posed. Art is absent: the rings are thin
/// colliders, the sphere a collider and a blank sprite, on the layer part picking ignores; the context wheel's item that
/// the gizmo opens with it, and the Modify gizmo's place for a variant of the part (a collider a finger taps, and its
/// script that the gizmo closes it with).
/// </summary>
public static partial class Scenes
{
	private static void BuildPosing()
	{
		Resources.Register("Prefabs/Posing/TorusGizmo", Scene.Prefab("TorusGizmo", go =>
		{
			go.AddComponent<Animator>();
			Scene.Add<RotationGizmo>(go);
			Ring(go, "x", new Vector3(0.05f, 1f, 1f));
			Ring(go, "y", new Vector3(1f, 0.05f, 1f));
			Ring(go, "z", new Vector3(1f, 1f, 0.05f));
		}));
		Resources.Register("Poser/ContextSphere", Scene.Prefab("ContextSphere", go =>
		{
			go.AddComponent<Animator>();
			ContextSphere contextSphere = Scene.Add<ContextSphere>(go);
			contextSphere.sprite = Scene.Object("Sprite", go);
			Shown<SpriteRenderer>(contextSphere.sprite);
			GameObject sphere = Scene.Object("Sphere", go);
			sphere.layer = LayerMask.NameToLayer("Ignore");
			contextSphere.sphere = sphere.AddComponent<SphereCollider>();
		}));
		// the context wheel's item, that its sprite sits on
		Resources.Register("Context/Sprites/ContextItem", Scene.Prefab("ContextItem", go => go.AddComponent<Animator>()));
		Resources.Register("Poser/ModifyGizmoStateIndicator", Scene.Prefab("ModifyGizmoStateIndicator", go =>
		{
			go.layer = LayerMask.NameToLayer("Ignore");
			go.AddComponent<SphereCollider>().radius = 0.25f;
			Scene.Add<ModifyGizmoStateIndicator>(go);
		}));
	}

	private static void Ring(GameObject gizmo, string axis, Vector3 size)
	{
		GameObject ring = Scene.Object(axis, gizmo);
		ring.layer = LayerMask.NameToLayer("Ignore");
		ring.AddComponent<BoxCollider>().size = size;
	}
}

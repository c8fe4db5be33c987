/*
 * Lets a scene-editor user drag an environment object across a sphere around the grid cube,
 * keeping it facing the cube, and saves its pose through the active bot control. Start records the
 * sphere radius and the object's facing and up directions. Touch claims a finger on the collider
 * and fixes the drag sphere. Move and Stationary steer the object along that sphere and orbit or
 * tilt the camera near screen edges. End and OnDestroy write the pose back.
 */
using UnityEngine;

using System.Collections.Generic;

public class EnvironmentController : Controller {
  public Collider touchCollider;
  private bool grabbed;
  Vector3 touchOffset;
  Vector3 center;
  float radiusSquared;
  Vector3 facingVector;
  Vector3 upVector;

  public int index;
  public float minHeight = -100;

  private ModelPersistence modelPersistence;
  private BotControl currentBotControl;
  private GameObject gridCube;
  private Camera editorCamera;
  private StateControl appState;
  private bool isCameraMoving;
  
  public void Awake() {
    EventMessenger.AddListener<ActiveStructureChangedEvent>(OnActiveStructureChanged);
    EventMessenger.AddListener<MovingCameraEvent>(OnMovingCameraEvent);
  }
  
  public void Start () {
    gridCube = GameObject.FindWithTag(Tags.GRID_CUBE);
    
    if (touchCollider != null) {
      TouchControl.AddAfter("PartController", this);
      // The starting distance to the grid cube becomes the drag radius until a touch recomputes
      // it.
      radiusSquared = (touchCollider.transform.position - gridCube.transform.position).sqrMagnitude;
      facingVector = gridCube.transform.position - touchCollider.transform.position;
      // Both directions are stored in local space, so Move can rebuild them after the object has
      // been rotated.
      upVector = transform.InverseTransformDirection(Vector3.ProjectOnPlane(gridCube.transform.up, facingVector));
      facingVector = transform.InverseTransformDirection(facingVector);
    }
    
    GameObject managers = GameObject.FindWithTag(Tags.MANAGERS);
    modelPersistence = managers.GetComponent<ModelPersistence>();
    currentBotControl = modelPersistence.activeBotControl;
    appState = managers.GetComponent<StateControl>();
    
    GameObject editor_camera = GameObject.FindWithTag(Tags.MAIN_CAMERA);
    editorCamera = editor_camera.GetComponent<Camera>();
  }
  
  public void OnMovingCameraEvent(MovingCameraEvent eventInfo) {
    isCameraMoving = eventInfo.isMoving;
  }

  public void OnActiveStructureChanged (ActiveStructureChangedEvent eventInfo) {
    currentBotControl = eventInfo.newBotControl;
  }

  public override bool Touch (Finger finger, int catchOrder) {
    // Only the first catcher, in scene-editor mode while the camera is still, may start a drag.
    if (catchOrder > 0 || appState.mode != Modes.SCENE_EDITOR || isCameraMoving) {
      return false;
    } 

    if (!grabbed && touchCollider != null && Util.IsPointOnCollider(touchCollider, finger.position)) {
      touchOffset = Util.GetPointOnCollider(touchCollider, finger.position) - touchCollider.transform.position;
      // The sphere is shifted by the touch offset, so its surface passes through the touched
      // point. The radius still equals the collider-to-cube distance.
      center = gridCube.transform.position + touchOffset;
      radiusSquared = (touchCollider.transform.position + touchOffset - center).sqrMagnitude;
      grabbed = true;
      return true;
    }

    return false;
  }
  
  public override bool Move (Finger finger, int catchOrder) {
    if (catchOrder > 0) {
      grabbed = false;
      return false;
    }
    
    if (isCameraMoving) {
      grabbed = false;
      return false;
    }
    
    Vector3 hitPosition = GetHitPosition(finger.position);
    
    // The collider eases a tenth of the way per 1/100 s toward the point under the finger, and the
    // whole object moves by that step.
    transform.position += Vector3.Slerp(touchCollider.transform.position, hitPosition - touchOffset, Time.deltaTime * 10) - touchCollider.transform.position;
    
    Vector3 origPosition = touchCollider.transform.position;
    
    Vector3 initialVector = transform.TransformDirection(facingVector);
    Vector3 targetVector = gridCube.transform.position - touchCollider.transform.position;

    // First aims the stored facing direction at the cube, then turns about it so the stored up
    // matches the cube's up.
    transform.rotation = Quaternion.FromToRotation(initialVector, targetVector) * transform.rotation;
    
    initialVector = transform.TransformDirection(upVector);
    targetVector = Vector3.ProjectOnPlane(gridCube.transform.up, targetVector);
    transform.rotation = Quaternion.FromToRotation(initialVector, targetVector) * transform.rotation;
          
    // Rotating about the pivot shifts the collider, so the object is moved back until the collider
    // is where it was before rotating.
    transform.position += origPosition - touchCollider.transform.position;
    
    float orbitRate = 30.0f;
    
    float leftX = Screen.width * 0.17f;
    float rightX = Screen.width - leftX;
    
    float factor = 0.0f;
    if (finger.position.x < leftX) {
      // Factor runs from 0 at the 17% margin to 1 at the screen edge. With a width of 1000 and x
      // at 85, leftX is 170 and the factor is 0.5. Both sides divide by leftX because the margins
      // are equal.
      factor = (leftX - finger.position.x) / leftX;
      currentBotControl.CameraOrbit(orbitRate * factor * Time.deltaTime);
    } else if (finger.position.x > rightX) {
      factor = (finger.position.x - rightX) / leftX;
      currentBotControl.CameraOrbit(-orbitRate * factor * Time.deltaTime);
    }
    
    float bottomY = Screen.height * 0.22f;
    float topY = Screen.height - bottomY;
    
    // The bottom and top 22% bands tilt the camera in the same proportional way.
    if (finger.position.y < bottomY) {
      factor = (bottomY - finger.position.y) / bottomY;
      currentBotControl.CameraTilt(-orbitRate * factor * Time.deltaTime);
    } else if (finger.position.y > topY) {
      factor = (finger.position.y - topY) / bottomY;
      currentBotControl.CameraTilt(orbitRate * factor * Time.deltaTime);
    }
    
    return true;
  }
  
  // http://www.realtimerendering.com/intersections.html
  public Vector3 GetHitPosition(Vector2 screenPosition) {
    Ray ray = editorCamera.ScreenPointToRay((Vector3) screenPosition);
    
    Vector3 l = center - ray.origin;
    Vector3 tca = ray.origin + Vector3.Project(l, ray.direction);
    
    float d2 = (tca - center).sqrMagnitude;
    // A ray that misses the sphere gives a half-chord of 0, so the closest point on the ray is
    // used instead.
    float thc = Mathf.Sqrt(Mathf.Max(0f, radiusSquared - d2));
    float distanceToTarget = 0;
    
    // Both branches reach the far intersection. With the centre 10 units ahead and a radius of 3,
    // the distance is 13.
    if (Vector3.Dot(l, ray.direction) >= 0)
      distanceToTarget = Vector3.Distance(ray.origin, tca) + thc;
    else
      distanceToTarget = thc - Vector3.Distance(ray.origin, tca);

    return ray.GetPoint(distanceToTarget);
  }
  
  public override bool Stationary (Finger finger, int catchOrder) {
    // A finger held still keeps easing and edge-orbiting.
    return Move(finger, catchOrder);
  }

  public override bool End (Finger finger, int catchOrder) {
    grabbed = false;
    if (touchCollider != null && currentBotControl != null) {      
      // The local pose is stored under index and the scene is saved, but only for movable objects.
      currentBotControl.SaveEnvironmentPositionAndRotation(index, transform.localPosition, transform.localRotation);
      modelPersistence.SaveActiveScene();
    }
    
    return true;
  }
  
  public Vector3 GetPosition() {
    if (touchCollider != null) {
      // Movable objects report the collider's position, which is what is dragged, rather than the
      // pivot.
      return touchCollider.transform.position;
    } else {
      return transform.position;
    }
  }
  
  public void SavePositionAndRotation() {
    if (currentBotControl != null) {      
      currentBotControl.SaveEnvironmentPositionAndRotation(index, transform.localPosition, transform.localRotation);
    }
  }

  public void SetPositionAndRotation(Vector3 position, Quaternion rotation) {
    // Objects without a collider ignore restored poses.
    if (touchCollider != null) {
      transform.localPosition = position;
      transform.localRotation = rotation;
    }
  }

  public bool IsMovable() {
    return touchCollider != null;
  }

  public void OnDestroy() {
    TouchControl.Remove(this);
    
    if (touchCollider != null && currentBotControl != null) {      
      // Clears the stored pose for this index to the origin with no rotation.
      currentBotControl.SaveEnvironmentPositionAndRotation(index, Vector3.zero, Quaternion.identity);
    }
  }

}

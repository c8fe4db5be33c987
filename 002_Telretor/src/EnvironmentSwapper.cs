/*
 * Swaps the displayed environment object for a prefab loaded by name from Resources. SwapTo picks
 * a name from objectList and either swaps at once or leaves it pending. Update then fires the
 * animator's "switch" trigger, but only while StartSwap/EndSwap have not marked a swap as in
 * progress. Swap replaces sourceObject with a fresh instance in the same pose under holder, and
 * destroys the old one.
 */
using UnityEngine;

public class EnvironmentSwapper : MonoBehaviour {
    public Transform holder;
    public string[] objectList;
    public GameObject sourceObject;

    private string targetObject;
    private string swapObject;
    /// <summary>
    /// Starts at -1 so that the first SwapTo with any valid index, including 0, passes the
    /// duplicate-index check.
    /// </summary>
    private int currentIndex = -1;

    private Animator animator;
    private bool swapping = false;

    public void Start(){
        animator = GetComponent<Animator>();
    }

    public void Update(){
        if(! swapping && targetObject !=  swapObject){
            // Copying the name before setting the trigger makes the condition false on later
            // frames, so the trigger fires once per request.
            targetObject = swapObject;
            animator.SetTrigger("switch");
        } 
    }

    public void SwapTo(int index, bool instant){
        if (index < 0 || index >= objectList.Length || index == currentIndex)
            return;

        swapObject = objectList[index];
        currentIndex = index;
        if(instant){
            targetObject = swapObject;
            this.Swap();
        }
    }

    public void Swap(){
        if(targetObject != string.Empty){
            GameObject lastObject = sourceObject;
            sourceObject = Instantiate<GameObject>(Resources.Load<GameObject>(targetObject));
            sourceObject.transform.position = lastObject.transform.position;
            sourceObject.transform.rotation = lastObject.transform.rotation;
            // The scale is read before reparenting because assigning transform.parent keeps the
            // world transform and changes localScale; restoring it keeps the prefab's own scale
            // under holder.
            Vector3 localScale = sourceObject.transform.localScale;

            sourceObject.transform.parent = holder.transform;
            sourceObject.transform.localScale = localScale;

            // The new instance takes the old one's active state, so a Hide before the swap still
            // holds after it.
            sourceObject.SetActive(lastObject.activeSelf);
            Destroy(lastObject);
        }
    }

    public void Hide(){
        if(sourceObject != null){
            sourceObject.SetActive(false);
        }
    }

    public void Show(){
        if(sourceObject != null){
            sourceObject.SetActive(true);
        }
    }

    public void StartSwap(){
        swapping = true;
    }

    public void EndSwap(){
        swapping = false;
    }

}

/*
 * Context-wheel buttons. DuplicateButton copies the poser's selected part and its children. A drag
 * hands the copy to the finger, while a tap sets the copy 0.8 units to one side of the poser and
 * starts it hovering. TapButton and SimpleTapButton pass a tap's position to a delegate supplied
 * at construction.
 */
using UnityEngine;

[System.Serializable]
public class DuplicateButton : ContextItem {
    PartControl partCopy;
    Vector3 partCopyOriginalPosition;
    float deltaPosition;

    public DuplicateButton(string path, Poser poser, ContextWheel wheel) : base(path, poser, wheel){

    }

    /// <summary>
    /// Records the poser's position first, because Tap measures its offset from it. It then moves
    /// the copy to the point Util.GetPointInPlane returns for position, on a plane through the copy
    /// that faces -Vector3.forward.
    /// </summary>
    public void DuplicatePart(Vector2 position) {
        partCopy = poser.partControl.DuplicatePartAndChildren();
        partCopyOriginalPosition = poser.transform.position;
        partCopy.MoveWithChildrenToTarget(Util.GetPointInPlane(new Plane(-Vector3.forward, partCopy.transform.position), position));
    }

    public override bool Touch(Vector2 position) {
        if (base.Touch(position))
            return true;

        return false;
    }

    public override bool Move(Finger finger) {
        // Returning true keeps this a possible tap. Once the finger drags, the copy is assigned to
        // finger.part so the drag carries it, and false is returned.
        if (!finger.PotentialTap()) {
            wheel.Destroy();
            poser.CloseGizmo();
            DuplicatePart(finger.position);
            wheel.audio.Play("object_loose");
            finger.part = partCopy;
            partCopy = null;
            return false;
        }
        return true;
    }

    public override void Tap(Vector2 position) {
        wheel.Destroy();
        poser.CloseGizmo();
        DuplicatePart(position);

        partCopy.Grab(position);
        // Only the x offset between the poser's position and the copy's bot is kept, scaled to
        // 0.8. For example, (-3, 2, 1) becomes (-0.8, 0, 0). A zero x offset normalizes to zero
        // and leaves the copy at the poser's position.
        Vector3 deltaPosition = (partCopyOriginalPosition - partCopy.botControl.transform.position);
        deltaPosition.y = 0;
        deltaPosition.z = 0;
        deltaPosition = deltaPosition.normalized * 0.8f;
        Vector3 moveTo = partCopyOriginalPosition + deltaPosition;
        partCopy.MoveWithChildrenToTarget(moveTo);
        partCopy.SetHovering(true);
        partCopy.Drop();

        partCopy.Hover(4, poser.transform.position, poser.transform.rotation);

        partCopy = null;
        wheel.audio.Play("object_loose");
    }
}

[System.Serializable]
public class TapButton : ContextItem {
    private System.Action<Vector2, Poser, ContextWheel> tapFunction;

    public TapButton(string path, Poser poser, ContextWheel wheel, System.Action<Vector2, Poser, ContextWheel> tapFunction)
        : base(path, poser, wheel) {

        this.tapFunction = tapFunction;
    }

    public override void Tap(Vector2 position) {
        tapFunction(position, poser, wheel);
    }
}

[System.Serializable]
public class SimpleTapButton : BaseContextItem {
    private System.Action<Vector2> tapFunction;

    public SimpleTapButton(string path, System.Action<Vector2> tapFunction)
        : base(path) {
        this.tapFunction = tapFunction;
    }

    public override void Tap(Vector2 position) {
        tapFunction(position);
    }
}

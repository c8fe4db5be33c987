/// <summary>
/// Something that owns a rotation gizmo and routes touches to it (Poser).
/// </summary>
public interface IGizmoContainer
{
	void OpenGizmo();
	void CloseGizmo();
	bool IsGizmoOpen();
	float GetGizmoScale();
	bool TouchGizmo(Finger finger);
	void MoveGizmo(Finger finger);
	void EndGizmo();
}

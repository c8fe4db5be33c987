/*
 * Abstract base for posing modes: subclasses supply Update, AnalyzePose and filename-based apply,
 * save and remove of poses, and share the animation flags, spline prefab, persistence and
 * bot-control references. The helpers turn the bot into a local frame and back, and spawn spline
 * objects under the bot for display. RotateBotControlToLocalSpace must run before
 * RestoreBotWorldOrientation, because the restore applies the inverse of the
 * botControlWorldToLocal that the first call stores.
 */
using UnityEngine;
using Telretor;
using TelretorData;

public abstract class PosingInterface
{
	public abstract void Update();

	protected float animateTime;
	protected bool animate;
	protected bool bAnimateToPose;
	protected float accumulatedAnimationTime;
	protected GameObject splinePrefab;
	protected ModelPersistence modelPersistence;
	protected BotControl botControl;
	protected bool firstAnalyze = true;
	protected Quaternion botControlWorldToLocal;
	protected AtomicPart rootPart;

	public abstract void ApplyPose(TelretorData.Pose pose, string filename);
	public abstract void SavePose(string filename);
	public abstract void Remove(string filename);

	public abstract bool AnalyzePose();

	protected void RotateBotControlToLocalSpace()
	{
		Transform botTransform = botControl.GetTransform();
		botControlWorldToLocal = CharacterPose.FromToRotationPreserveUp(botTransform.forward, botTransform.up, Vector3.forward, Vector3.up);
		// Pre-multiplying applies the rotation in world space, and storing it lets
		// RestoreBotWorldOrientation undo exactly this turn.
		botTransform.rotation = botControlWorldToLocal * botTransform.rotation;
	}

	protected void RestoreBotWorldOrientation()
	{
		Transform botTransform = botControl.GetTransform();
		botTransform.rotation = Quaternion.Inverse(botControlWorldToLocal) * botTransform.rotation;
	}

	protected CardinalHermiteSplineComponent CreateSplineObjectFromSpline(CardinalHermiteSpline spline)
	{
		GameObject splineObject = GameObject.Instantiate(splinePrefab);
		// Parenting to the bot makes the spline follow the bot's later movement.
		splineObject.GetComponent<Transform>().SetParent(botControl.GetGameObject().GetComponent<Transform>());
		CardinalHermiteSplineComponent splineComponent = splineObject.GetComponent<CardinalHermiteSplineComponent>();
		splineComponent.spline = spline;
		splineComponent.bDebugDraw = true;
		return splineComponent;
	}

	protected void DebugDrawSpline(CardinalHermiteSpline spline)
	{
		CardinalHermiteSplineComponent splineComponent = CreateSplineObjectFromSpline(spline);
		splineComponent.gizmoColor = Color.red;
	}
}

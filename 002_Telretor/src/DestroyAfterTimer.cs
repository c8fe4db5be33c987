/*
 * Shrinks this object to zero scale over the final part of a timer, then destroys it and asks the
 * managers' ModelPersistence to save the active structure; cancelling restores the scale captured
 * when the timer started.
 */
using DG.Tweening;
using UnityEngine;

public class DestroyAfterTimer : MonoBehaviour {

	[SerializeField] private float timerLength = 30f;
	[SerializeField][Tooltip("Percentage through timer that object begins to shrink out.")] private float shrinkPercentage = 99f;
	private Vector3 startScale;
	private ModelPersistence modelPersistence;

	// Use this for initialization
	public void Start () {
		GameObject manager = GameObject.FindWithTag(Tags.MANAGERS);
		if (manager != null) {
			modelPersistence = manager.GetComponent<ModelPersistence> ();
		}
	}
	
	public void StartTimer() {
		if (!DOTween.IsTweening(transform)) {
			startScale = transform.localScale;
			// With the defaults, (100 - 99) / 100 * 30 gives 0.3 s of shrinking after a 29.7 s
			// delay.
			float shrinkingTimerLength = ((100 - shrinkPercentage) / 100) * timerLength;
			float unshrunkTimerLength = timerLength - shrinkingTimerLength;
			transform.DOScale (0, shrinkingTimerLength).SetDelay (unshrunkTimerLength).SetEase (Ease.InSine).OnComplete (DestroyAndSave);
		}
	}

	public void CancelTimer() {
		if (DOTween.IsTweening(transform)) {
			DOTween.Kill(transform);
			this.transform.localScale = startScale;
		}
	}

	void DestroyAndSave() {
		Destroy (gameObject);
		modelPersistence.SaveActiveStructure (false);
	}
}

/*
 * Scales this object evenly on each pinch, by the gesture's delta times pinchScaleFactor.
 */
using UnityEngine;

public class MoveAreaController : MonoBehaviour {
	private bool Pinching = false;
	public float pinchScaleFactor = 0.02f;

	void OnPinch (PinchGesture gesture)
	{
		transform.localScale += Vector3.one * gesture.Delta * pinchScaleFactor;
	}
}

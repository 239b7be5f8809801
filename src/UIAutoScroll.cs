/*
 * Moves a scroll view along y by scrollRate units per second each frame. It falls back to a scroll
 * view on the same object and can reset it when enabled.
 */
using UnityEngine;

public class UIAutoScroll : MonoBehaviour 
{
	public UIScrollView scrollView = null;
	public bool resetPosOnEnable = true;
	public float scrollRate = 1f;
	private Vector3 moveAmount;
	// Use this for initialization
	void Start () 
	{
		if(scrollView == null)		
			scrollView = gameObject.GetComponent<UIScrollView>();
		
		moveAmount = new Vector3(0,scrollRate,0);
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(scrollView != null)
			scrollView.MoveAbsolute(moveAmount * Time.smoothDeltaTime);
	}
	
	void OnEnable()
	{
		if(resetPosOnEnable && scrollView != null)
			scrollView.ResetPosition();
	}
}

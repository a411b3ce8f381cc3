using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using PellaNix.Utilities;
using UnityEngine.Events;

namespace PellaNix.UI
{
	/// <summary>
	/// Runs before default-order scripts, so canvasGroup is set in Awake before they can call Wipe
	/// or Show.
	/// </summary>
	[RequireComponent(typeof(CanvasGroup))]
	[DefaultExecutionOrder(-10)]
	public class IrisWipe : MonoBehaviour
	{
		[Header("Components")]
		[SerializeField] Camera eventCamera;
		[SerializeField] Transform target;
		public RectTransform iris;

		[Header("Attributes")]
		[SerializeField] float closeScale = 0.1f;
		[SerializeField] float openScale = 1.5f;
		[SerializeField] float scaleTime = 1.0f;
		[SerializeField] float holdCloseTime = 1.0f;
		[SerializeField] float holdCloseTimeScale = 2.0f;
		[SerializeField] float openOnStartDelay = 0.5f;
		[SerializeField] bool openOnTarget = true;
		[SerializeField] bool openOnStart = false;

		CanvasGroup canvasGroup;

		float currentHoldTime;
		float holdScaleTime;

		[Header("Events")]
		public UnityEvent onCloseIn;

		private void Awake()
		{
			canvasGroup = GetComponent<CanvasGroup>();
		}

		private void Start()
		{
			InstantShow(openOnStart);
		}

		public void Wipe()
		{
			CloseIn(target.position);
		}

		public void InstantShow(bool show = true)
		{
			if(show)
			{
				canvasGroup.alpha = 1.0f;																	//make canvas group visible
				canvasGroup.blocksRaycasts = true;

				// Zero scale keeps the screen covered during the delay.
				iris.localScale = Vector3.zero;																//start iris smaller before revealing

				Utilities.Utilities.Delay(openOnStartDelay, () => 											//add a bit of delay for setting up scene
				{
					if (target != null && openOnTarget)
					{
						OpenOut(target.position);
					}
					else
					{
						// Zero is the screen centre.
						OpenOut(Vector2.zero);
					}
				});
			}
			else
			{
				iris.localScale = Vector3.one * openScale;
				canvasGroup.alpha = 0;
				canvasGroup.blocksRaycasts = false;
			}
		}

		public void CloseIn(Vector3 point, float scale = -1, float time = -1, float holdTime = -1)
		{
			Vector2 screenPoint = eventCamera.WorldToScreenPoint(point);						//convert world pos to screen pos
			// anchoredPosition is measured from the screen centre, so the iris must be
			// centre-anchored on a full-screen canvas. For example, on a 1920x1080 screen, a point
			// at (960,540) becomes (0,0).
			screenPoint -= new Vector2(Screen.width / 2, Screen.height / 2);							//screen point moved by half the width and height of the screen element
			// Only this overload sets the hold time. The Vector2 overload reuses the last value,
			// or 0 if this has never run.
			currentHoldTime = holdTime > 0 ? holdTime : holdCloseTime;										//choose custom hold time if set

			CloseIn(screenPoint, scale, time);
		}

		public void CloseIn(Vector2 focus, float scale = -1, float time = -1)
		{
			Show(focus, true, scale, time);
		}

		public void OpenOut(Vector3 point, float scale = -1, float time = -1)
		{
			Vector2 screenPoint = eventCamera.WorldToScreenPoint(point);						//convert world pos to screen pos
			screenPoint -= new Vector2(Screen.width / 2, Screen.height / 2);							//screen point moved by half the width and height of the screen element
			
			OpenOut(screenPoint, scale, time);
		}

		public void OpenOut(Vector2 focus, float scale = -1, float time = -1)
		{
			Show(focus, false, scale, time);
		}

		public void Show(Vector2 focus, bool show = true, float targetScale = -1, float time = -1, float startingScale = -1)
		{
			// A negative argument means use the inspector value. Closing goes from openScale down
			// to closeScale, and opening goes the other way.
			if (targetScale < 0) targetScale = show ? closeScale : openScale;
			if (time < 0) time = this.scaleTime;
			if (startingScale < 0) startingScale = show ? openScale : closeScale;

			// The final shrink to zero is faster than the main scale. For example, with time 1 and
			// holdCloseTimeScale 2, it takes 0.5s.
			holdScaleTime = time / holdCloseTimeScale;

			canvasGroup.alpha = 1;																			//show UI
			canvasGroup.blocksRaycasts = true;
			iris.anchoredPosition = focus;                                                                   //focus UI to the given point

			iris.localScale = Vector3.one * startingScale;
			iris.transform.DOScale(Vector3.one * targetScale, time).OnComplete(() =>						//close/open iris effect			
			{
				if (show)
				{
					// onCloseIn fires only after closing, the hold and the shrink to zero. Opening
					// never raises it.
					iris.transform.DOScale(Vector3.zero, holdScaleTime).SetDelay(currentHoldTime).OnComplete(() =>	//then close fully after holding
					{
						OnWipe(true);
					});
				}
				else
				{
					OnWipe(false);
				}
			});
		}

		void OnWipe(bool callEvent = true)
		{
			if (callEvent)
			{
				onCloseIn?.Invoke();
			}
		}


	}
}

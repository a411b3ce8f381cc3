/*
 * Tracks whether a panel is visible, hidden or fading over its CanvasGroup. PrepareTween and
 * CompleteTween bracket a fade: the first stops running tweens, blocks input and marks the panel
 * Fading, and the second sets the final state and raycast blocking. The convenience Show and Hide
 * methods all call the virtual Show overload, which does nothing here.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.Events;

namespace PellaNix.UI
{
	[RequireComponent(typeof(CanvasGroup))]
	public class UIPanel : MonoBehaviour
	{
		[HideInInspector] public CanvasGroup canvasGroup;

		public enum State { Visible, Hidden, Fading }
		public State state { get; private set; }

		[System.Serializable]
		public class Events
		{
			public UnityEvent onShowStarted, onShowCompleted;
			public UnityEvent onHideStarted, onHideCompleted;
		}
		public Events events;

		public bool IsVisible { get { return state == State.Visible; } }
		public bool IsTweening { get { return state == State.Fading; } }

		public virtual void Awake()
		{
			canvasGroup = GetComponent<CanvasGroup>();
		}

		public void PrepareTween(bool _show, bool callEvents = true)
		{
			// Killing tweens first stops an earlier fade from continuing to change alpha during
			// this one.
			canvasGroup.DOKill();
			// Input stays blocked while fading; only CompleteTween with a show re-enables it.
			canvasGroup.blocksRaycasts = false;
			state = State.Fading;

			if (callEvents)
				EventCallbacks(_show, true);
		}

		public void CompleteTween(bool _show, bool callEvents = true)
		{
			canvasGroup.blocksRaycasts = _show;
			state = _show ? State.Visible : State.Hidden;

			if (callEvents)
				EventCallbacks(_show, false);
		}

		public void EventCallbacks(bool _show, bool onStart = true)
		{
			if (onStart)
			{
				if (_show) events.onShowStarted?.Invoke();
				else events.onHideStarted?.Invoke();
			}
			else
			{
				if (_show) events.onShowCompleted?.Invoke();
				else events.onHideCompleted?.Invoke();
			}
		}

		/// <summary>
		/// Fetches the CanvasGroup if Awake has not set it yet; false means none is attached.
		/// </summary>
		public virtual bool CheckComponents()
		{
			if (!canvasGroup) canvasGroup = GetComponent<CanvasGroup>();

			return canvasGroup != null;
		}

		/// <summary>
		/// The body is empty, so a panel that does not override it ignores every wrapper below.
		/// </summary>
		public virtual void Show(bool show = true, bool instant = false,  bool callEvents = true, float tweenTime = -1, float delay = 0) {}
		public virtual void Show() { Show(true, false, true); }
		public virtual void Hide() { Show(false, false, true); }
		
		public virtual void ShowInstant() { Show(true, true, true); }
		public virtual void HideInstant() { Show(false, true, true); }

		public virtual void EventlessShow() { Show(true, false, false); }
		public virtual void EventlessHide() { Show(false, false, false); }
		/// <summary>
		/// Unlike the overload without parameters, the caller chooses between show and hide.
		/// </summary>
		public virtual void EventlessShowInstant(bool show = true) { Show(show, true, false); }

		public virtual void EventlessShowInstant() { Show(true, true, false); }
		public virtual void EventlessHideInstant() { Show(false, true, false); } 
	}
}

using System.Collections;
using UnityEngine;

/// <summary>
/// A full-screen panel that MenuController shows and hides. Every menu starts with the scene, so
/// OnStart runs for each of them; then only the front menu stays shown. Show and Hide take a short
/// transition, while IsAnimating is true, and end with OnShowFinished / OnHideFinished.
/// </summary>
public class BaseMenu : MonoBehaviour
{
	// Length of a show or hide transition, in seconds of game clock.
	private const float TRANSITION_TIME = 0.5f;

	public bool isShown { get; private set; }
	public bool IsAnimating { get; private set; }

	private Coroutine transition;

	void Start()
	{
		OnStart();

		// A Show that came before Start (a panel first activated by it) keeps the panel shown.
		if (isShown || IsAnimating)
		{
			return;
		}

		if (MenuController.Instance != null && MenuController.Instance.frontMenuPanel == this)
		{
			isShown = true;
		}
		else
		{
			// Hidden without a transition: nothing has been shown yet.
			gameObject.SetActive(false);
		}
	}

	void OnDestroy()
	{
		OnBeingDestroyed();
	}

	public void Show()
	{
		StopTransition();
		gameObject.SetActive(true);
		isShown = true;
		IsAnimating = true;
		OnShow();
		transition = StartCoroutine(ShowRoutine());
	}

	public void Hide()
	{
		StopTransition();
		// An inactive panel is hidden already; its coroutine could not run.
		if (!gameObject.activeInHierarchy)
		{
			isShown = false;
			IsAnimating = false;
			return;
		}

		isShown = false;
		IsAnimating = true;
		OnHide();
		transition = StartCoroutine(HideRoutine());
	}

	private void StopTransition()
	{
		// A Show during a running Hide (or the other way round) wins over it.
		if (transition != null)
		{
			StopCoroutine(transition);
			transition = null;
		}
	}

	private IEnumerator ShowRoutine()
	{
		yield return new WaitForSeconds(TRANSITION_TIME);
		transition = null;
		IsAnimating = false;
		OnShowFinished();
	}

	private IEnumerator HideRoutine()
	{
		yield return new WaitForSeconds(TRANSITION_TIME);
		transition = null;
		IsAnimating = false;
		gameObject.SetActive(false);
		OnHideFinished();
	}

	protected virtual void OnStart()
	{
	}

	protected virtual void OnShow()
	{
	}

	protected virtual void OnHide()
	{
	}

	protected virtual void OnShowFinished()
	{
	}

	protected virtual void OnHideFinished()
	{
	}

	protected virtual void OnBeingDestroyed()
	{
	}
}

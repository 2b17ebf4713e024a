/*
 * Pause screen: resume returns to the brush screen with no new configuration, and stop goes to the
 * front menu.
 */
using UnityEngine;

public class BrushNowPauseMenu : BaseMenu {
    protected override void OnShow() {
		
    }

	protected override void OnHide() {
		
    }

	protected override void OnStart() {

	}

    protected override void OnBeingDestroyed() {
		
    }

	public void ResumeButtonPressed() {
		MenuController.Instance.ShowBrushNowScreen(null);
	}

	public void StopButtonPressed() {
		MenuController.Instance.ShowFrontMenu();
	}
}

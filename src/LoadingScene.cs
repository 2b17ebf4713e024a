/*
 * Loads build scene 1 in the background while animating a spinner, and holds scene activation
 * until loading reaches 0.9 and six more spinner frames have shown.
 */
using UnityEngine;
using System.Collections;

using UnityEngine.UI;

public class LoadingScene : MonoBehaviour {

	public Image spinner;
	public Sprite[] spinnerSprites;

	AsyncOperation loadingOp;
	int fakeTimer = 0;

	int currentIndex = -1;

	// Use this for initialization
	IEnumerator Start () {

		loadingOp = Application.LoadLevelAsync (1);
		// While this is false, progress stops at 0.9 and isDone stays false, so the first loop
		// ends on the 0.9 check.
		loadingOp.allowSceneActivation = false;

		while (!loadingOp.isDone && (loadingOp.progress<0.9f)) {
			currentIndex++;
			spinner.sprite = spinnerSprites [currentIndex];
			if (currentIndex == spinnerSprites.Length - 1)
				currentIndex = -1;
			print("Inside loading op, progress: " + loadingOp.progress);

			yield return new WaitForSeconds(0.07f);
		}

		// Runs six times, with fakeTimer going from 0 through 5, which takes about 0.42 seconds.
		while (fakeTimer <= 5) {
			print("Inside fake timer now");
			currentIndex++;
			spinner.sprite = spinnerSprites [currentIndex];
			if (currentIndex == spinnerSprites.Length - 1)
				currentIndex = -1;
			fakeTimer++;
			print("Fake timer: " + fakeTimer);
			yield return new WaitForSeconds(0.07f);
		}
		loadingOp.allowSceneActivation = true;
		print("+++--- ALLOWING SCENE LOAD");
	}
}

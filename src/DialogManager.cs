/*
 * Shows native dialogs by calling a method on the Java activity and handles the answers that come
 * back by name. ShowQuestionDialogue puts two random numbers into the message and stores a
 * callback. OnSubmit, OnCancel or OnStandardOkPressed then call that callback once and clear it.
 */
using System;
using UnityEngine;

public class DialogManager : MonoBehaviour {
	private static DialogManager _instance;
	/// <summary>
	/// Created on first use and kept across scene loads.
	/// </summary>
	public static DialogManager Instance {
		get {
			if (_instance == null) {
				_instance = new GameObject("DialogManager").AddComponent<DialogManager>();
				DontDestroyOnLoad(_instance.gameObject);
			}

			return _instance;
		}
	}

	private Action<bool> _delegate;

	private int number1 = 5;
	private int number2 = 10;
	
	
	public void ShowQuestionDialogue(Action<bool> del) {
		// The integer Range excludes its upper bound, so each number is 1 to 10 and the sum is 2
		// to 20.
		number1 = UnityEngine.Random.Range(1, 11);
		number2 = UnityEngine.Random.Range(1, 11);
		
		string title = TextManager.GetTextForID(TextID.dialog_question_title);
		string msgFormat = TextManager.GetTextForID(TextID.dialog_question_subtitle);
		string msg = String.Format(msgFormat, number1, number2);
		string btnNo = TextManager.GetTextForID(TextID.dialog_cancel_button);
		string btnOk = TextManager.GetTextForID(TextID.dialog_submit_button);
		
		MenuController.spotiCallbacks.javaActivity.Call("ShowQuestionDialogue", title, msg, btnNo, btnOk);
		
		_delegate = del;
	}

	public void ShowStandardDialogue(string title, string msg) {
		string btnOk = TextManager.GetTextForID(TextID.dialog_ok_button);
		MenuController.spotiCallbacks.javaActivity.Call("ShowStandardDialogue", title, msg, btnOk);
	}
	
	public void OnSubmit(string answer) {
		if (CheckInput(answer)) {
			// Requires ShowQuestionDialogue to have set _delegate first.
			_delegate(true);
		} else {
			_delegate(false);

			MenuController.Instance.ShowAlertDialogue(TextManager.GetTextForID(TextID.alert_qustion_title), TextManager.GetTextForID(TextID.alert_qustion_msg));
		}

		// Cleared so that each question's callback runs at most once.
		_delegate = null;
	}
	
	public void OnCancel(string answer) {
		_delegate(false);
		_delegate = null;
	}

	public void OnStandardOkPressed(string msg) {
		// A standard dialog sets no callback, so this only reports false for a question that is
		// still pending.
		if (_delegate != null) {
			_delegate(false);
			_delegate = null;
		}
	}
	
	private bool CheckInput(string input) {
		int answer = -1;
		// With 3 and 7, only "10" passes. Text that is not a number fails TryParse and returns
		// false.
		if (int.TryParse(input, out answer)) {
			int i = number1 + number2;
			if (answer == i) {
				return true;
			}
		}

		return false;
	}
}

/*
 * Drives a blinking, talking face by tweening two 0 to 1 values with iTween and applying them to
 * the jaw and eye bones. Awake records the bones' starting rotations and starts two
 * self-restarting tween loops. OnJawUpdate and OnEyesUpdate store the current values, and
 * LateUpdate slerps each bone from its starting rotation toward a fixed target by that value.
 */
using System.Collections;
using UnityEngine;

public class CaptainFaceController : MonoBehaviour {

    public Transform JawBone;
    public Transform LeftEye;
    public Transform RightEye;

    private Quaternion initJawRotation;
    private Quaternion initLeftEyeRotation;
    private Quaternion initRightEyeRotation;

    private float jawRotationValue; 
    private float eyeRotationValue;

    /// <summary>
    /// Target local angles reached when eyeRotationValue is 1; a value of 0 leaves the eyes at
    /// their starting rotation.
    /// </summary>
    private Vector3 eyeTargetRotation = new Vector3(-60.52341f, 0.6857452f, 25.59567f);

    private Vector3 jawTargetRotation = new Vector3(-71.04355f, -117.1625f, 139.2709f);
    private Vector3 jawClosedRotation = new Vector3(282.239f, 294.6961f, 89.00784f);

    private bool eyesOpen = true;
    /// <summary>
    /// Each flag names the state the next tween starts from, and flips right after that tween is
    /// queued.
    /// </summary>
    private bool jawClosed = true;

    void Awake()
    {
        if (JawBone == null || LeftEye == null || RightEye == null)
        {
            Debug.LogError("Please configure captain face!");
        }

        initJawRotation = JawBone.localRotation;
        initLeftEyeRotation = LeftEye.localRotation;
        initRightEyeRotation = RightEye.localRotation;

        OnEyesFinished();
        OnJawFinished();
    }

    /// <summary>
    /// While closed, the jaw waits 2 to 3.5 seconds, then opens over 1 to 2 seconds. The next call
    /// closes it with no delay, and oncomplete calling this method again makes the cycle repeat.
    /// </summary>
    void OnJawFinished()
    {
        Hashtable jawHash = iTween.Hash("from", jawClosed ? 0f : 1f, "to", jawClosed ? 1f : 0f, "time",  UnityEngine.Random.Range(1f, 2f), "easetype", iTween.EaseType.linear, "oncomplete", "OnJawFinished", "oncompletetarget", gameObject, "onupdate", "OnJawUpdate", "onupdatetarget", gameObject,
           "delay", jawClosed ? UnityEngine.Random.Range(2f, 3.5f) : 0f);
        
        iTween.ValueTo(gameObject, jawHash);
        jawClosed = !jawClosed;
    }

    void OnJawUpdate(float val)
    {
        jawRotationValue  = val;
    }
    void OnEyesFinished()
    {
        // The eyes stay put for 2 to 3.5 seconds, move to the target in 0.15 seconds, then return
        // in 0.15 seconds with no delay, giving a blink.
        Hashtable eyesHash = iTween.Hash("from", eyesOpen ? 0f : 1f, "to", eyesOpen ? 1f : 0f, "time", 0.15f, "easetype", iTween.EaseType.linear, "oncomplete", "OnEyesFinished", "oncompletetarget", gameObject, "onupdate", "OnEyesUpdate", "onupdatetarget", gameObject,
           "delay", eyesOpen ? UnityEngine.Random.Range(2f, 3.5f) : 0f);
        
        iTween.ValueTo(gameObject, eyesHash);
        eyesOpen = !eyesOpen;
    }

    void OnEyesUpdate(float val)
    {
        eyeRotationValue = val;
    }

    /// <summary>
    /// Runs after animation each frame, so these rotations replace whatever the Animator set on the
    /// same bones.
    /// </summary>
    void LateUpdate()
    {
        JawBone.localRotation = Quaternion.Slerp(initJawRotation, Quaternion.Euler(jawTargetRotation), jawRotationValue);
        LeftEye.localRotation = Quaternion.Slerp(initLeftEyeRotation, Quaternion.Euler(eyeTargetRotation), eyeRotationValue);
        RightEye.localRotation = Quaternion.Slerp(initRightEyeRotation, Quaternion.Euler(eyeTargetRotation), eyeRotationValue);
    }
}

/*
 * Defines the content types a session uses (backgrounds, music tracks, characters and dances),
 * each carrying the shared id, order, lock flag and name. Backgrounds push their three sprites
 * into a prefab's layered images and can drop them again. Tracks route play, pause, resume, fade
 * and stop to a Unity AudioSource when a clip is loaded, and to MenuController.mediaAccessor
 * otherwise. Characters instantiate their prefab and drive its Animator by swapping a dance clip
 * into an override controller, keeping the handle of a short sampling coroutine so a reset can
 * stop it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Newtonsoft.Json;
using UnityEngine.Networking;

public class BaseBrushTimeObject
{
    /// <summary>
    /// ReleaseMemory on backgrounds branches on the sign of this value.
    /// </summary>
    public int id;
    public int order;
    public bool isLocked;
    public string name;
}

public class BrushTimeBackground : BaseBrushTimeObject {
    public Sprite background;
    public Sprite midGround;
    public Sprite foreground;

    /// <summary>
    /// Expects child objects named Background, Midground and Foreground, each with an Image; Find
    /// returns null for a missing name, and the GetComponent call on it then throws. Each sprite
    /// slot is copied as is, nulls included.
    /// </summary>
    public void SetupBackground(GameObject prefabInstance)
    {
        Image backImage = prefabInstance.transform.Find("Background").GetComponent<Image>();
        Image midImage = prefabInstance.transform.Find("Midground").GetComponent<Image>();
        Image foreImage = prefabInstance.transform.Find("Foreground").GetComponent<Image>();

        backImage.sprite = background;
        midImage.sprite = midGround;
        foreImage.sprite = foreground;

        // An empty slot gets alpha 0 so its Image is hidden instead of drawing a plain rectangle;
        // a set slot gets alpha 1. All three colours take the RGB of the background Image, so only
        // alpha differs between the layers.
        Color newColor = background != null ? new Color(backImage.color.r, backImage.color.g, backImage.color.b, 1f) : new Color(backImage.color.r, backImage.color.g, backImage.color.b, 0f);
        backImage.color = newColor;
        newColor = midGround != null ? new Color(backImage.color.r, backImage.color.g, backImage.color.b, 1f) : new Color(backImage.color.r, backImage.color.g, backImage.color.b, 0f);
        midImage.color = newColor;
        newColor = foreground != null ? new Color(backImage.color.r, backImage.color.g, backImage.color.b, 1f) : new Color(backImage.color.r, backImage.color.g, backImage.color.b, 0f);
        foreImage.color = newColor;
    }

    /// <summary>
    /// Clears all three sprite references. Only items with a negative id first pass the sprites to
    /// Resources.UnloadAsset; for id 0 or above the references are just dropped.
    /// </summary>
    public void ReleaseMemory()
    {
        if(id < 0)
        { 
            Resources.UnloadAsset(background);
            Resources.UnloadAsset(midGround);
            Resources.UnloadAsset(foreground);
        }
        background = null;
        midGround = null;
        foreground = null;
    }

}


public class BrushTimeTrack : BaseBrushTimeObject {

    public string artistName;
    public AudioClip clip;
    public bool isFromSpotify;
    public bool isUserAdded;
    public string uri;
    public bool downloadedButNotPrepared;

    /// <summary>
    /// Chooses one backend in a fixed order: a loaded clip wins, then the Spotify flag with uri,
    /// then a non-empty uri for built-in playback; with none of these nothing plays. The clip path
    /// restarts at time 0 without looping, and no timer here stops it after any length.
    /// </summary>
    public void PlaySongForTwoMinutes(AudioSource source)
    {   
        if(clip != null)
        {
            source.clip = clip;
            source.time = 0f;
            source.loop = false;
            source.Play();
        }
        else if(isFromSpotify)
        {
            MenuController.mediaAccessor.PlaySpotifyTrack (uri);
        }
        else if(!string.IsNullOrEmpty(uri) )
        {
            MenuController.mediaAccessor.PlayBuiltIn(uri);
        }
    }

    /// <summary>
    /// Uses the same clip-then-Spotify order as playback, but the last branch calls the built-in
    /// backend even when uri is empty. Pause, resume, fade and stop therefore each reach some
    /// backend for every track.
    /// </summary>
    public void PausePlayback(AudioSource source)
    {
        if(clip != null)
        {
            source.Pause();
        }
        else if(isFromSpotify)
        {
            MenuController.mediaAccessor.PauseSpotify();
        }
        else
        {
            MenuController.mediaAccessor.PauseBuiltIn();
        }
    }

    public void ResumePlayback(AudioSource source)
    {
        if(clip != null)
        {
            source.UnPause();
        }
        else if(isFromSpotify)
        {
            MenuController.mediaAccessor.ResumeSpotify();
        }
        else
        {
            MenuController.mediaAccessor.ResumeBuiltIn();
        }
    }

    /// <summary>
    /// This plain object cannot run coroutines, so a loaded clip fades over 2 seconds through a
    /// coroutine hosted on MenuController.Instance. The built-in fade is also a coroutine started
    /// there, while the Spotify fade is a direct call.
    /// </summary>
    public void FadeOutTrack(AudioSource source)
    {
        Debug.Log("Asked to stop track: " + name);
        if(clip != null)
        {
            MenuController.Instance.StartCoroutine( MenuController.FadeOutAudio(source, 2f) );
        }
        else if(isFromSpotify)
        {
            MenuController.mediaAccessor.FadeOutSpotify();
        }
        else
        { 
            MenuController.Instance.StartCoroutine(MenuController.mediaAccessor.FadeOutBuiltIn());
        }
    }

    /// <summary>
    /// Stops at once with no fade, using the same branch order as the other controls.
    /// </summary>
    public void StopPlayback(AudioSource source)
    {
        Debug.Log("Asked to stop track: " + name);
        if(clip != null)
        {
            source.Stop();
        }
        else if(isFromSpotify)
        {
            MenuController.mediaAccessor.StopSpotify();
        }
        else
        {
            MenuController.mediaAccessor.StopBuiltIn();
        }
    }
}

public class BrushTimeCharacter : BaseBrushTimeObject {
    public GameObject prefab;

    /// <summary>
    /// Rebuilt on every PlayDance and SampleDance call; JsonIgnore keeps this runtime object and
    /// the coroutine handle out of serialized data.
    /// </summary>
    [JsonIgnore]
    private AnimatorOverrideController overrideController;

    /// <summary>
    /// Handle of the last routine started by SampleDance. It is never cleared, so after the first
    /// sample it stays non-null even once the routine has ended.
    /// </summary>
    [JsonIgnore]
    Coroutine coroutine;

    /// <summary>
    /// Clones the prefab and strips Unity's "(Clone)" suffix so the name matches the prefab's.
    /// SetLayerRecursively(9) is called only when the root is not already on layer 9. The caller
    /// owns the returned object.
    /// </summary>
    public GameObject Instantiate()
    {
        GameObject result = MonoBehaviour.Instantiate(prefab);
        result.name = result.name.Replace("(Clone)", string.Empty);
        if (result.layer != 9)
        {
            result.SetLayerRecursively(9);
        }
        return result;
    }

    /// <summary>
    /// Snapping to the default facing and stopping the sample routine happen only once a sample has
    /// been started and an animator is given. SpeedMod is reset to 1 because a stopped sample may
    /// have left it at -1, and Idle restarts from normalized time 0 with layer -1.
    /// </summary>
    public void ResetAnimations(MonoBehaviour coroutineHost, Animator animator)
    {
        
        if((object)coroutine != null && animator != null)
        {
            SnapToDefaultRotation(animator.transform);
            coroutineHost.StopCoroutine(coroutine);
        }

        if (animator != null)
        {
            animator.SetFloat("SpeedMod", 1f);
            animator.Play("Idle", -1, 0f);
        }
    }

    /// <summary>
    /// Wraps the animator's current controller in a fresh override and maps its "Dance" slot to the
    /// chosen clip; renaming the clip renames the shared clip object too. On a second call the
    /// current controller is the previous override, so the new override wraps it.
    /// </summary>
    public void PlayDance(BrushTimeDance dance, GameObject go)
    {
        Animator animator = go.GetComponent<Animator>();

        RuntimeAnimatorController ac = animator.runtimeAnimatorController; //Get Runtime Animator Controller
        overrideController = new AnimatorOverrideController(); //Make a new Override Controller
        overrideController.runtimeAnimatorController = ac; //Apply the base controller as the override controllers base controller
        dance.clip.name = "Dance";
        overrideController["Dance"] = dance.clip;
        animator.runtimeAnimatorController = overrideController; //apply the override controller
        animator.Play("Dance", -1, 0f);
    }

    /// <summary>
    /// Sets SpeedMod to 0; neither this method nor ResumeDance reads the dance argument.
    /// </summary>
    public void PauseDance(BrushTimeDance dance, GameObject go)
    {
        Animator animator = go.GetComponent<Animator>();
        animator.SetFloat("SpeedMod", 0f);
    }

    public void ResumeDance(BrushTimeDance dance, GameObject go)
    {
        Animator animator = go.GetComponent<Animator>();
        animator.SetFloat("SpeedMod", 1f);
    }

    /// <summary>
    /// Any earlier sample is reset first so two routines never drive the same animator. The
    /// override setup matches PlayDance, but the routine plays the DanceSample state instead of
    /// Dance.
    /// </summary>
    public void SampleDance(BrushTimeDance dance, MonoBehaviour coroutineHost, GameObject go)
    {
        Animator animator = go.GetComponent<Animator>();

        if((object)coroutine != null)
        {
            ResetAnimations(coroutineHost, animator);
        }

        RuntimeAnimatorController ac = animator.runtimeAnimatorController; //Get Runtime Animator Controller
        overrideController = new AnimatorOverrideController(); //Make a new Override Controller
        overrideController.runtimeAnimatorController = ac; //Apply the base controller as the override controllers base controller
        dance.clip.name = "Dance";
        overrideController["Dance"] = dance.clip;
        animator.runtimeAnimatorController = overrideController; //apply the override controller
        coroutine = coroutineHost.StartCoroutine(DanceSampleRoutine(animator));
    }

    /// <summary>
    /// Six-second preview: DanceSample plays from the start for 3 seconds, then SpeedMod is -1 for
    /// the next 3, then SpeedMod returns to 1 and Idle plays. The null checks end the routine
    /// quietly if the animator was destroyed during a wait.
    /// </summary>
    IEnumerator DanceSampleRoutine(Animator animator)
    {
        animator.Play("DanceSample", -1, 0f);
        yield return new WaitForSeconds(3);
        if(animator == null)
            yield break;
        animator.SetFloat("SpeedMod", -1f);
        yield return new WaitForSeconds(3);
        if(animator == null)
            yield break;
        animator.SetFloat("SpeedMod", 1f);
        animator.Play("Idle", -1, 0f);
    }

    /// <summary>
    /// Default facing is 180 degrees about Y, in world space, since this sets rotation rather than
    /// localRotation.
    /// </summary>
    private void SnapToDefaultRotation(Transform trans)
    {
        trans.rotation = Quaternion.Euler(0f, 180f, 0f);
    }
}

public class BrushTimeDance : BaseBrushTimeObject {
    public AnimationClip clip;
}

/// <summary>
/// Converts seconds into a fraction of clip length: 0.5s of 2s gives 0.25.
/// </summary>
public static class AnimationClipExt {
	public static float GetSampleExitTime(this UnityEngine.AnimationClip clip, float secondsToSample) {
		float exitTime = secondsToSample / clip.length;
		
		return exitTime;
	}
}

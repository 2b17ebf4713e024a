// Stand-in for Unity's engine: Handheld (full-screen movies: there is nothing to play).
namespace UnityEngine
{
    public enum FullScreenMovieControlMode
    {
        Full = 0, CancelOnInput = 2,
    }

    public enum FullScreenMovieScalingMode
    {
        AspectFit = 1, AspectFill = 2,
    }

    public static class Handheld
    {
        /// <summary>Logs the request; no movie is shown.</summary>
        public static bool PlayFullScreenMovie(string path, Color bgColor,
            FullScreenMovieControlMode controlMode = FullScreenMovieControlMode.Full,
            FullScreenMovieScalingMode scalingMode = FullScreenMovieScalingMode.AspectFit)
        {
            Debug.Log("Handheld.PlayFullScreenMovie(" + path + "): nothing to play");
            return false;
        }
    }
}

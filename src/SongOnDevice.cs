/// <summary>
/// A song picked from the device's own music. The device sends "null" for missing metadata.
/// </summary>
public class SongOnDevice
{
	public string artist;
	public string songName;
	public string path;
}

/// <summary>
/// Shape of the JSON file list: each entry carries a numeric type and a path.
/// </summary>
public class VRData
{
	public File[] Files { get; set; }

	public class File
	{
		public int type { get; set; }
		public string path { get; set; }
	}
}

/// <summary>
/// Holds a program file's path and its title as plain strings.
/// </summary>
public struct ProgramFileData
{
	public string path;
	public string title;
}

namespace solritec
{
/// <summary>
/// Etwas, das ausgeführt werden kann.
/// </summary>
public interface IRunnable
{
	/// <summary>
	/// Runs a task with no arguments.
	/// </summary>
	void run();
}
}

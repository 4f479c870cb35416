using System;

namespace solritec
{
/// <summary>
/// Führt einen Befehl aus, der als String übergeben wird.
/// </summary>
public interface IExecuter
{
	/// <summary>
	/// The format of cmdStr is up to the implementer.
	/// </summary>
	void run(string cmdStr);
}
}

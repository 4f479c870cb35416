using System;

namespace brivalio.ui
{
	/// <summary>
	/// The program's start.
	/// </summary>
	public class Program
	{
		[STAThread]
		static void Main()
		{
			BrivalioApp.run();
		}
	}
}

// Stand-in for the Unity engine's log: writes the formatted line to the console.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static void LogFormat(string format, params object[] args)
		{
			Console.WriteLine(format, args);
		}
	}
}

// Stand-in for the engine's UnityEngine.Debug (the engine is not rebuilt): the log goes to stdout,
// errors to stderr.
using System;

namespace UnityEngine {
	public static class Debug {
		public static void Log(object message) {
			Console.Out.WriteLine(message);
		}

		public static void LogError(object message) {
			Console.Error.WriteLine(message);
		}
	}
}

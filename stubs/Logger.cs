// Stand-in for the game's logger: one line on the console per call, the channel first, then the
// values. The namespace TorviNex.Logger, which the files import, holds nothing they use.
using System;

public static class Logger
{
	public static void DebugCh(string channel, params object[] values) { Log("DEBUG", channel, values); }
	public static void InfoCh(string channel, params object[] values) { Log("INFO", channel, values); }
	public static void WarnCh(string channel, params object[] values) { Log("WARN", channel, values); }
	public static void ErrorCh(string channel, params object[] values) { Log("ERROR", channel, values); }

	private static void Log(string level, string channel, object[] values)
	{
		Console.WriteLine(level + " [" + channel + "] " + string.Join(" ", values));
	}
}

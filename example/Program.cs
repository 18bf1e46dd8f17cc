using System;

/// <summary>The start: builds the level, with the rig its arguments name, and plays it from the input lines on standard input.</summary>
public static class Program
{
	public static void Main(string[] args)
	{
		Level level = Level.Build(1, args);
		if (level == null) { return; }
		for (string line; (line = Console.ReadLine()) != null;)
		{
			if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) { continue; }
			if (level.Play(line)) { Console.Write(level.Screen()); }
		}
	}
}

using System;
using UnityEngine;

/// <summary>
/// Starts the game: builds the scene, runs frames until the unit pool is ready, then runs the
/// commands read from standard input, a second of frames after each.
/// </summary>
public static class Program
{
	public static int Main()
	{
		Stage stage = Stage.Build();
		stage.Boot();
		Console.WriteLine("ready; " + Stage.Help);
		string line;
		while ((line = Console.ReadLine()) != null) {
			if (!stage.Command(line, Console.Out))
				return 0;
		}
		Engine.Broadcast("OnApplicationQuit");
		return 0;
	}
}

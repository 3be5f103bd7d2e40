// The start: boots the game as Unity's player would, then reads a player's commands from standard
// input, one a line, until quit or the end of input.
using System;
using UnityEngine;

public static class Program
{
	public static void Main(string[] args)
	{
		Host.Boot();
		Console.WriteLine("game server at " + (Host.Server != null ? Host.Server.Url : Environment.GetEnvironmentVariable("GAME_SERVER_URL")));
		Engine.Run(0.5f, true);
		string line;
		while (!Engine.HasQuit && (line = Console.ReadLine()) != null)
		{
			Console.WriteLine("> " + line);
			if (!Host.Command(line, Console.Out)) break;
		}
		Host.Server?.Dispose();
	}
}

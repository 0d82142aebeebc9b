// Starts the game as the start command does (example/), with its printed output captured.
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Play
{
    static readonly StringWriter output = new StringWriter();

    /// <summary>Program.Start with the choice, then the commands; returns what they printed.</summary>
    public static string Start(string choice, params string[] commands)
    {
        Console.SetOut(output);
        output.GetStringBuilder().Clear();
        Program.Start(choice.Split(' ', StringSplitOptions.RemoveEmptyEntries));
        return Run(commands);
    }

    /// <summary>Runs commands as if read from standard input; returns what was printed since the last call.</summary>
    public static string Run(params string[] commands)
    {
        foreach (string command in commands)
        {
            Program.Run(command);
        }
        string text = output.ToString();
        output.GetStringBuilder().Clear();
        return text;
    }

    public static MazeManager Maze { get { return GameManager.Instance.mazeManager; } }
}

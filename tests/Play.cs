using System;
using System.IO;
using UnityEngine.SceneManagement;
using Xunit;

// The engine stand-in and DataManager.Instance are static, as in Unity: one game at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the console host at Menu with its screen captured, as the start does.</summary>
public abstract class Play : IDisposable
{
    readonly StringWriter screen = new StringWriter();
    readonly TextWriter standardOutput = Console.Out;

    protected Play(string code = "")
    {
        Console.SetOut(screen);
        DataManager.Instance = null;
        Host.Code = code;
        Host.Start();
    }

    protected string Screen => screen.ToString();

    protected static string Scene => SceneManager.GetActiveScene().name;

    protected static void Type(params string[] lines)
    {
        foreach (var line in lines) Host.Type(line);
    }

    public void Dispose() => Console.SetOut(standardOutput);
}

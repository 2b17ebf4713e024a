using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Gives each test a fresh world: a new engine stand-in, the game's and stand-ins' static state as at
/// start-up, an empty persistent data folder and the game's own Resources folder.
/// </summary>
public static class TestWorld
{
    public static string RepoRoot { get { return Program.RepoRoot; } }

    /// <summary>Runs frames until done, for answers that come over the network in real time (10 s at most).</summary>
    public static void StepUntil(Func<bool> done, string what = "the answer")
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!done())
        {
            if (clock.Elapsed > TimeSpan.FromSeconds(10))
                Assert.Fail("Gave up after 10 s waiting for " + what);
            EngineHost.Step();
            Thread.Sleep(1);
        }
    }

    public static string Reset()
    {
        EngineHost.Reset();
        ResetStatics(typeof(MenuController).Assembly, null);
        ResetStatics(typeof(EngineHost).Assembly, "UnityEngine");
        string data = Path.Combine(Path.GetTempPath(), "brushtime-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(data);
        EngineHost.DataFolder = data;
        EngineHost.ResourcesFolder = Path.Combine(RepoRoot, "src", "Resources");
        return EngineHost.PersistentDataPath;
    }

    // Statics keep their start-up values: each field is cleared and the type's static initialiser runs again.
    static void ResetStatics(Assembly assembly, string skipNamespace)
    {
        foreach (Type type in assembly.GetTypes())
        {
            if (type.IsGenericTypeDefinition || (skipNamespace != null && type.Namespace != null && type.Namespace.StartsWith(skipNamespace)))
                continue;
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!field.IsLiteral && !field.IsInitOnly)
                    field.SetValue(null, null);
            }
            if (type.TypeInitializer != null)
            {
                // The runtime runs a static initialiser once; a call from emitted code runs it again.
                DynamicMethod rerun = new DynamicMethod("rerun", null, Type.EmptyTypes, type.Module, true);
                ILGenerator il = rerun.GetILGenerator();
                il.Emit(OpCodes.Call, type.TypeInitializer);
                il.Emit(OpCodes.Ret);
                ((Action)rerun.CreateDelegate(typeof(Action)))();
            }
        }
    }
}

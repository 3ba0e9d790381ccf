// The start: plays the engine's part on the console. Usage: Host [actions.hs]; the file's Haskell
// is what each battle's code editor holds. Each line typed goes to the open scene.
using System;
using System.IO;
using UnityEngine;

using var compiler = new OnlineCompiler();
Host.Code = args.Length > 0 ? File.ReadAllText(args[0]) : "";
Host.CompilerUrl = compiler.Url;
Host.Start();
string line;
while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
    Host.Type(line);

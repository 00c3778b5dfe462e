using System;

// The start: the scene as Unity would load it, the host and a second client, then one frame per
// line of standard input; at the end, the scoreboard and each entity's name, health and position.
EXAMPLE_Scene scene = new EXAMPLE_Scene();
scene.StartHost();
string line;
while ((line = Console.ReadLine()) != null)
    scene.Frame(line);
Console.Write(scene.Report());

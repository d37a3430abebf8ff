// The start: builds the game's world, loads the mod, then one command a line from standard input.
//   dotnet run --project stubs/Game -- [--save DIR]
var host = new Game.GameHost();
host.Start();
if (args.Length == 2 && args[0] == "--save") host.Load(args[1]);
string line;
while ((line = Console.ReadLine()) != null) host.Run(line);

// Stand-in for GTA IV's part as the host of its .NET ScriptHook: creates the real SonicScript in the
// game folder (this program's own), then feeds it the commands typed on standard input (see README.md).
using System;
using System.Linq;
using System.Windows.Forms;
using GTA;

static class Program {
    static void Main()
    {
        // Settings and the HUD image are read through paths relative to the working directory, so
        // it is set to this program's folder, which plays the game folder.
        Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
        SonicScript script = new SonicScript();
        for (string line; (line = Console.ReadLine()) != null;) {
            string[] a = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            try {
                switch (a.Length > 0 ? a[0] : "") {
                    case "down": script.Press(Key(a[1])); break;
                    case "up": script.Release(Key(a[1])); break;
                    case "click": script.Click(); break;
                    case "tick": script.Run(int.Parse(a[1])); break;
                    case "ped": World.AddPed(float.Parse(a[1]), float.Parse(a[2]), a.Length > 3 ? int.Parse(a[3]) : 200); break;
                    case "car": World.AddCar(float.Parse(a[1]), float.Parse(a[2])); break;
                    case "knock": script.Player.Character.ForceRagdoll(3000, true); break;
                    case "state": State(script.Player); break;
                    default: throw new FormatException("unknown command");
                }
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is OverflowException) {
                Console.WriteLine($"error: '{line}': {e.Message}");
            }
        }
    }

    static Keys Key(string name) => (Keys)Enum.Parse(typeof(Keys), name, true);

    static void State(Player player)
    {
        Ped p = player.Character;
        Console.WriteLine($"player {p.Position} velocity {p.Velocity} heading {p.Heading:0} animation {p.Animation.Playing ?? "none"} model {player.Model} tireless {player.NeverGetsTired} ragdoll {p.isRagdoll}");
        foreach (Ped ped in World.Peds.Where(q => q != p))
            Console.WriteLine($"ped {ped.Position} velocity {ped.Velocity} health {ped.Health} ragdoll {ped.isRagdoll} in vehicle {ped.isInVehicle()}");
        foreach (string sprite in Game.LastFrame.Sprites)
            Console.WriteLine("sprite " + sprite);
    }
}

// Stand-in for GTA IV and its .NET ScriptHook: the script base class, its settings and its events,
// with what the host and the tests call to raise them as the game would.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace GTA {
    public abstract class Script {
        protected Script()
        {
            Settings = new Settings(Path.Combine("Scripts", GetType().Name + ".ini"));
        }

        public event EventHandler<KeyEventArgs> KeyDown, KeyUp;
        public event EventHandler<MouseEventArgs> MouseDown;
        public event EventHandler Tick;
        public event EventHandler<GraphicsEventArgs> PerFrameDrawing;
        public int Interval { get; set; }
        public Settings Settings { get; }
        public Player Player => Game.LocalPlayer;

        public void Press(Keys key)
        {
            Game.Held.Add(key);
            KeyDown?.Invoke(this, new KeyEventArgs { Key = key });
        }

        public void Release(Keys key)
        {
            Game.Held.Remove(key);
            KeyUp?.Invoke(this, new KeyEventArgs { Key = key });
        }

        public void Click()
        {
            MouseDown?.Invoke(this, new MouseEventArgs { Button = MouseButtons.Left });
        }

        // Each tick: the world moves for Interval ms, Tick is raised, then one frame is drawn.
        public void Run(int ticks)
        {
            for (int i = 0; i < ticks; i++) {
                World.Step(Interval);
                Tick?.Invoke(this, EventArgs.Empty);
                Game.LastFrame = new Graphics();
                PerFrameDrawing?.Invoke(this, new GraphicsEventArgs { Graphics = Game.LastFrame });
            }
        }
    }

    // Plain Name=Value lines of Scripts\<script>.ini; a missing or unreadable value gives the default.
    public class Settings {
        readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        internal Settings(string path)
        {
            if (File.Exists(path))
                foreach (string line in File.ReadAllLines(path)) {
                    int i = line.IndexOf('=');
                    if (i > 0) values[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
                }
        }

        public string GetValueString(string name) => values.TryGetValue(name, out string value) ? value : "";
        public bool GetValueBool(string name, bool value) => bool.TryParse(GetValueString(name), out bool b) ? b : value;
        public Keys GetValueKey(string name, Keys value) => Enum.TryParse(GetValueString(name), true, out Keys k) ? k : value;

        public Model GetValueModel(string name, Model value)
        {
            string model = GetValueString(name);
            return model != "" ? new Model(model) : value;
        }
    }

    public class KeyEventArgs : EventArgs { public Keys Key; }
    public class MouseEventArgs : EventArgs { public MouseButtons Button; }
    public class GraphicsEventArgs : EventArgs { public Graphics Graphics; }

    public class Texture {
        public Texture(byte[] data) { }
    }

    // The renderer: keeps what one frame drew.
    public class Graphics {
        public readonly List<string> Sprites = new List<string>();

        public void DrawSprite(Texture texture, float x, float y, float width, float height, float rotation, Color color)
        {
            Sprites.Add($"{x},{y} {width}x{height} rotation {rotation} alpha {color.A}");
        }
    }
}

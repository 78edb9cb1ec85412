// Stand-in host: the typed commands a person plays the stand-in game with. Each line is one
// command; frames run at 1/60 s while keys, pad buttons or the clock are held.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public static class Commands
    {
        public const string Help =
            "press KEY | hold KEY SECONDS | type TEXT | pad N BUTTON SECONDS (up down left right a b) | click X Y [right]\n" +
            "wait SECONDS | screen | scene | goto X Y Z [YAW] | quit";

        [DllImport("xinput1_4.dll")]
        public static extern void XInputStandInSetState(uint pad, ushort buttons, short leftX, short leftY);

        static readonly string[] Buttons = { "up", "down", "left", "right", "a", "b" };
        static readonly ushort[] Masks = { 1, 2, 4, 8, 4096, 8192 };

        static float Num(string s) => float.Parse(s, CultureInfo.InvariantCulture);
        static KeyCode Key(string s) => (KeyCode)Enum.Parse(typeof(KeyCode), s, true);

        /// <summary>Runs one command line; false for quit.</summary>
        public static bool Run(string line, TextWriter output)
        {
            string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0 || w[0].StartsWith("#")) return true;
            switch (w[0].ToLowerInvariant())
            {
                case "quit": return false;
                case "press":
                    Input.SetKey(Key(w[1]), true);
                    World.Run(World.Step);
                    Input.SetKey(Key(w[1]), false);
                    World.Run(World.Step);
                    break;
                case "hold":
                    Input.SetKey(Key(w[1]), true);
                    World.Run(Num(w[2]));
                    Input.SetKey(Key(w[1]), false);
                    World.Run(World.Step);
                    break;
                case "type":
                    Input.Type(line.Trim().Substring(5));
                    World.Run(World.Step);
                    break;
                case "pad":
                    uint pad = uint.Parse(w[1]);
                    XInputStandInSetState(pad, Masks[Array.IndexOf(Buttons, w[2].ToLowerInvariant())], 0, 0);
                    World.Run(Num(w[3]));
                    XInputStandInSetState(pad, 0, 0, 0);
                    World.Run(World.Step);
                    break;
                case "click":
                    Input.Click(Num(w[1]), Num(w[2]), w.Length > 3 && w[3] == "right" ? 1 : 0);
                    World.Run(World.Step);
                    break;
                case "wait":
                    World.Run(Num(w[1]));
                    break;
                case "screen":
                    foreach (GUI.Drawn d in GUI.Screen.OrderBy(d => Mathf.RoundToInt(d.Rect.y / 4f)).ThenBy(d => d.Rect.x))
                        output.WriteLine("  " + d);
                    break;
                case "scene":
                    foreach (GameObject g in SceneManager.GetActiveScene().GetRootGameObjects().Where(g => g.activeSelf))
                        output.WriteLine("  " + g.name + " " + g.transform.position);
                    PlayerBody body = World.Character.GetPlayerBody();
                    output.WriteLine("  (player at " + World.Character.GetCenterFeetPosition() + ", facing " + World.Character.transform.eulerAngles.y.ToString("0")
                                     + ", velocity " + body.RagdollVelocity + ", money $" + World.Player.GetPlayerControllerEmployment().GetLocalMoney() + ")");
                    break;
                case "goto":
                    World.Character.SetPlayerPositionAndRotation(new Vector3(Num(w[1]), Num(w[2]), Num(w[3])),
                        Quaternion.Euler(0, w.Length > 4 ? Num(w[4]) : 0, 0), true);
                    World.Run(World.Step);
                    break;
                default:
                    output.WriteLine(Help);
                    break;
            }
            return true;
        }
    }
}

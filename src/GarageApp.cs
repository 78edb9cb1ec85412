/*
 * Spawns the player's rides: a row for each ride of G.Rides(), and a tap brings it through
 * G.SpawnRide. A refusal shows as a notice; a ride that comes plays "vroom", says so and closes
 * the device. Only the host can use it, which the header tells everyone else.
 */
using UnityEngine;

namespace WobblyLifePlus
{
    internal sealed class GarageApp : ListApp
    {
        public GarageApp(PhoneMod mod) : base(mod, "Garage", "garage") { }

        protected override float HeaderHeight(PhoneUi ui) { return 6f * ui.U; }

        protected override void DrawHeader(PhoneUi ui, Rect r)
        {
            ui.Text(r, G.IsHost() ? "Pick a ride. It parks right in front of you!" : "Only the host can use the Garage.",
                    3f, new Color(1f, 1f, 1f, 0.85f), TextAnchor.MiddleLeft, false, false);
        }

        protected override void Build()
        {
            foreach (Ride ride in G.Rides())
            {
                Ride r = ride;
                Rows.Add(new Row(r.Name, "ride", () => Spawn(r)) { Chip = new Color(0.4f, 0.7f, 1f) });
            }
            if (Rows.Count == 0) Rows.Add(new Row("No rides found yet. Load into your world!", null, null));
        }

        private void Spawn(Ride r)
        {
            string problem = G.SpawnRide(r);
            if (problem != null) { Mod.Notify("Garage", problem, "garage"); return; }
            Mod.Sfx("vroom");
            Mod.Notify("Garage", "Your " + r.Name + " is here!", "garage");
            Mod.Close();
        }
    }
}

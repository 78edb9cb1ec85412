/*
 * Rides to the places of the map. Lists what G.Places gives for where the player stands, each with
 * its distance; a tap rides there through G.TeleportTo. A refusal shows as a notice and the phone
 * stays open; a ride plays "vroom", names the place and closes the phone. A ride taken while a
 * delivery job runs sets JobsApp.Taxied, which halves that job's pay.
 */
using UnityEngine;

namespace WobblyLifePlus
{
    internal sealed class TaxiApp : ListApp
    {
        public TaxiApp(PhoneMod mod) : base(mod, "Taxi", "taxi") { }

        protected override float HeaderHeight(PhoneUi ui) { return 6f * ui.U; }

        protected override void DrawHeader(PhoneUi ui, Rect r)
        {
            ui.Text(r, "Where to? Pick a place and hop in!", 3f, new Color(1f, 1f, 1f, 0.85f), TextAnchor.MiddleLeft, false, false);
        }

        protected override void Build()
        {
            PlayerCharacter me = G.Char();
            if (!me) { Rows.Add(new Row("Load into your world first!", null, null)); return; }
            Vector3 here = me.GetCenterFeetPosition();
            foreach (Place p0 in G.Places(here))
            {
                Place p = p0;
                Rows.Add(new Row(p.Name, Mathf.RoundToInt(Vector3.Distance(here, p.Pos)) + " m", () => Ride(p)) { Chip = new Color(1f, 0.85f, 0.3f) });
            }
        }

        private void Ride(Place p)
        {
            string problem = G.TeleportTo(p.Pos);
            if (problem != null) { Mod.Notify("Taxi", problem, "taxi"); return; }
            if (JobsApp.Target != null) JobsApp.Taxied = true;
            Mod.Sfx("vroom");
            Mod.Notify("Taxi", "Here you are: " + p.Name + "!", "taxi");
            Mod.Close();
        }
    }
}

/*
 * The balance and the daily bonus. The header shows G.Money(), or "---" without a player; the
 * bonus row pays the DailyBonus setting once a real day through G.AddMoney, and only when that
 * worked marks the day taken, plays "coin" and says so. Until the next day it shows how long to
 * wait.
 */
using UnityEngine;

namespace WobblyLifePlus
{
    internal sealed class BankApp : ListApp
    {
        public BankApp(PhoneMod mod) : base(mod, "Bank", "bank") { }

        protected override float HeaderHeight(PhoneUi ui) { return 12f * ui.U; }

        protected override void DrawHeader(PhoneUi ui, Rect r)
        {
            Gfx.Panel(r, new Color(0.1f, 0.6f, 0.3f, 0.9f), ui.U * 3f);
            ui.Text(new Rect(r.x + ui.U * 2, r.y, r.width, r.height), "Balance", 3.2f, Color.white, TextAnchor.MiddleLeft, true, false);
            ui.Text(new Rect(r.x, r.y, r.width - ui.U * 2, r.height), "$" + (G.HasMoney() ? G.Money().ToString("N0") : "---"), 5f, Color.white, TextAnchor.MiddleRight, true, false);
        }

        protected override void Build()
        {
            Rows.Add(new Row("Daily bonus", Mod.BonusReady ? "$" + Mod.BonusAmount.ToString("N0") : Mod.BonusWait, Claim)
            { Chip = Mod.BonusReady ? new Color(1f, 0.85f, 0.2f) : new Color(0.6f, 0.6f, 0.6f) });
        }

        private void Claim()
        {
            if (!Mod.BonusReady) { Mod.Notify("Bank", "You took today's bonus. Come back " + Mod.BonusWait + "!", "bank"); return; }
            if (!G.AddMoney(Mod.BonusAmount)) { Mod.Notify("Bank", "Load into your world first!", "bank"); return; }
            Mod.MarkBonusClaimed();
            Mod.Sfx("coin");
            Mod.Notify("Bank", "Daily bonus: +$" + Mod.BonusAmount.ToString("N0") + "!", "bank");
        }
    }
}

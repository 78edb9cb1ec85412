/*
 * The base of the list apps: Build fills Rows from the app's state, and the rows are built afresh
 * both in Tick and before drawing, so a tick right after Open acts on the real rows. Tick moves
 * Sel up and down over the selectable rows, runs the selected row's Left or Right on a sideways
 * step and its Run (else Right) on Ok. Draw puts the optional header on top and the rows below it
 * through PhoneUi.DrawRows, which scrolls with Top.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WobblyLifePlus
{
    internal abstract class ListApp : App
    {
        public readonly List<Row> Rows = new List<Row>();
        /// <summary>
        /// Sel is the selected row and Top the first row shown; fields, because DrawRows takes
        /// them by ref.
        /// </summary>
        public int Sel;
        public int Top;

        protected ListApp(PhoneMod mod, string name, string icon) : base(mod, name, icon) { }

        public override void Open()
        {
            Sel = 0;
            Top = 0;
            OnOpen();
        }

        protected virtual void OnOpen() { }
        protected virtual float HeaderHeight(PhoneUi ui) { return 0f; }
        protected virtual void DrawHeader(PhoneUi ui, Rect r) { }
        protected abstract void Build();

        private void Rebuild()
        {
            Rows.Clear();
            Build();
        }

        public override void Tick(Nav n)
        {
            Rebuild();
            if (Rows.Count == 0) return;
            Sel = Mathf.Clamp(Sel, 0, Rows.Count - 1);
            // A step skips rows that can't be picked; with none that way, the selection stays.
            if (n.Dy != 0)
                for (int i = Sel + n.Dy; i >= 0 && i < Rows.Count; i += n.Dy)
                    if (Rows[i].Selectable) { Sel = i; break; }
            Row row = Rows[Sel];
            if (n.Dx < 0 && row.Left != null) row.Left();
            else if (n.Dx > 0 && row.Right != null) row.Right();
            if (n.Ok && (row.Run ?? row.Right) != null)
            {
                Mod.Tap();
                (row.Run ?? row.Right)();
            }
        }

        public override void Draw(PhoneUi ui, Rect r)
        {
            Rebuild();
            float h = HeaderHeight(ui);
            if (h > 0f)
            {
                DrawHeader(ui, new Rect(r.x, r.y, r.width, h));
                h += 1.5f * ui.U;
            }
            ui.DrawRows(new Rect(r.x, r.y + h, r.width, r.height - h), Rows, ref Sel, ref Top);
        }
    }
}

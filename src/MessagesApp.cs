/*
 * The chat with your AI friend, named by the FriendName setting: the lines so far with the newest
 * at the bottom, and a text box under them. Ok or a click on the box gives it focus; then keys go
 * in from Input.inputString (backspace deletes, Enter sends), and Escape or back leaves the box.
 * A sent line shows at once and goes to Chat with the conversation so far; until the reply comes
 * the friend "is typing". ForgeSays adds the friend's line, raising Badge while the chat is not on
 * screen and, with notify, showing a notice and playing "ding".
 */
using System.Collections.Generic;
using UnityEngine;

namespace WobblyLifePlus
{
    internal sealed class MessagesApp : App
    {
        /// <summary>
        /// Each line is its role ("user" for yours, "assistant" for the friend's) and its text.
        /// </summary>
        private readonly List<KeyValuePair<string, string>> lines = new List<KeyValuePair<string, string>>();
        private string draft = "";
        private bool focus;
        private bool waiting;

        public MessagesApp(PhoneMod mod) : base(mod, "Messages", "messages")
        {
            mod.Chat.Done = Answer;
        }

        public override bool Typing { get { return focus; } }
        private bool OnScreen { get { return Mod.IsOpen && Mod.Current == this; } }

        public override void Open() { Badge = 0; }

        public override bool OnBack()
        {
            if (!focus) return false;
            focus = false;
            return true;
        }

        public override void Tick(Nav n)
        {
            if (!focus)
            {
                if (n.Ok) focus = true;
                return;
            }
            if (K.Down(KeyCode.Escape)) { focus = false; return; }
            foreach (char c in Input.inputString)
            {
                if (c == '\b') { if (draft.Length > 0) draft = draft.Substring(0, draft.Length - 1); }
                else if (c == '\n' || c == '\r') Send();
                else if (!char.IsControl(c)) draft += c;
            }
        }

        private void Send()
        {
            string text = draft.Trim();
            if (text.Length == 0 || waiting) return;
            draft = "";
            lines.Add(new KeyValuePair<string, string>("user", text));
            waiting = true;
            Mod.Tap();
            Mod.Chat.Ask(lines);
        }

        private void Answer(string reply)
        {
            waiting = false;
            ForgeSays(reply ?? "Sorry, my head is all foggy... I can't think right now. Try again in a bit!", !OnScreen);
        }

        public void ForgeSays(string text, bool notify)
        {
            lines.Add(new KeyValuePair<string, string>("assistant", text));
            if (!OnScreen) Badge++;
            if (!notify) return;
            Mod.Notify(Mod.FriendName, text, "messages");
            Mod.Sfx("ding");
        }

        public override void Draw(PhoneUi ui, Rect r)
        {
            float U = ui.U;
            Event e = Event.current;
            Rect box = new Rect(r.x, r.yMax - 9f * U, r.width, 8f * U);
            Gfx.Panel(box, focus ? Color.white : new Color(1f, 1f, 1f, 0.7f), 4f * U);
            ui.Text(new Rect(box.x + 3f * U, box.y, box.width - 6f * U, box.height),
                focus ? draft + "|" : (draft.Length > 0 ? draft : "Tap here to type..."), 3f, new Color(0.1f, 0.1f, 0.2f), TextAnchor.MiddleLeft);
            if (e.type == EventType.MouseUp && e.button == 0 && box.Contains(e.mousePosition)) { focus = true; e.Use(); }

            float y = box.y - 2f * U;
            if (waiting)
            {
                y -= 5f * U;
                ui.Text(new Rect(r.x + 2f * U, y, r.width, 5f * U), Mod.FriendName + " is typing...", 2.8f, new Color(1f, 1f, 1f, 0.8f), TextAnchor.MiddleLeft);
            }
            // Newest at the bottom: lines are laid upward until the area is full.
            for (int i = lines.Count - 1; i >= 0 && y > r.y + 6f * U; i--)
            {
                bool mine = lines[i].Key == "user";
                float w = r.width * 0.75f;
                float h = ui.TextHeight(lines[i].Value, 3f, w - 4f * U) + 3f * U;
                y -= h + 1.5f * U;
                Rect bubble = new Rect(mine ? r.xMax - w : r.x, y, w, h);
                Gfx.Panel(bubble, mine ? Mod.Accent : new Color(0.95f, 0.95f, 1f, 0.95f), 3f * U);
                ui.Text(new Rect(bubble.x + 2f * U, bubble.y + 1.5f * U, w - 4f * U, h - 3f * U), lines[i].Value, 3f,
                    mine ? Color.white : new Color(0.1f, 0.1f, 0.2f), TextAnchor.UpperLeft, false, true);
            }
            Gfx.Fill(new Rect(r.x, r.y, r.width, 6f * U), new Color(0f, 0f, 0.05f, 0.6f));
            ui.Text(new Rect(r.x + 2f * U, r.y, r.width, 6f * U), "Chat with " + Mod.FriendName, 3.2f, Color.white, TextAnchor.MiddleLeft, true);
        }
    }
}

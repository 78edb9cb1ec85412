/*
 * The base of every app on the devices. An app has a name and an icon for the home screen, a
 * badge count, and answers the calls that PhoneMod and PhoneUi make: Open when it is opened,
 * OnBack when back is pressed (true when the app handled it itself), Tick with one frame's Nav
 * step and Draw into the area under the title bar.
 */
using UnityEngine;

namespace WobblyLifePlus
{
    internal abstract class App
    {
        protected readonly PhoneMod Mod;
        public readonly string Name;
        private readonly string icon;
        /// <summary>
        /// The count the home screen shows on the tile; 0 shows none.
        /// </summary>
        public int Badge;

        protected App(PhoneMod mod, string name, string icon)
        {
            Mod = mod;
            Name = name;
            this.icon = icon;
        }

        public Texture2D Icon { get { return Gfx.Icon(icon); } }
        /// <summary>
        /// True while a text box of the app has focus, so keys go to it instead of the device.
        /// </summary>
        public virtual bool Typing { get { return false; } }
        public virtual void Open() { }
        public virtual bool OnBack() { return false; }
        public abstract void Tick(Nav n);
        public abstract void Draw(PhoneUi ui, Rect r);
    }
}

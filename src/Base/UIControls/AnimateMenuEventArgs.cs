using System;

namespace TorvaNia.Base.UIControls
{
    /// <summary>
    /// How the page content moves while a side menu shows or hides.
    /// </summary>
    public class AnimateMenuEventArgs : EventArgs
    {
        public bool Animate { get; set; }
        public uint Duration { get; set; }
        public double FromX { get; set; }
        public double FromY { get; set; }
        public double ToX { get; set; }
        public double ToY { get; set; }
    }
}

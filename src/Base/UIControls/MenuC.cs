namespace TorvaNia.Base.UIControls
{
    /// <summary>
    /// Side menu style C: the drawer of MenuA, sliding in from the right, on the side of the
    /// title bar's menu button.
    /// </summary>
    public class MenuC : MenuA
    {
        public MenuC() : base(true)
        {
        }
    }
}

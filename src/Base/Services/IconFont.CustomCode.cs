/*
 * Maps icon names to single-character codes that select glyphs in an icon font, one class per
 * font. A code has meaning only in the font its class targets, so the same letter draws different
 * icons in IconSet and IconGeneral, and the label showing it must use the matching font. Codes are
 * case-sensitive, and in IconGeneral several names share one code and so draw the same glyph.
 */
namespace TorvaNia.Base.Services
{
    /// <summary>
    /// This class holds the codes for icons in the SSHealth font
    /// </summary>
    internal static class IconSet
    {
        /// <summary>
        /// Codes here run from A to V with no repeats, one uppercase letter per icon.
        /// </summary>
        public const string Health = "A";
        public const string PatientProfile = "B";
        public const string Grocery = "C";
        public const string Settings = "D";
        public const string TransferRx = "E";
        public const string Locator = "F";
        public const string Refill = "G";
        /// <summary>
        /// IconGeneral also has a Home, coded L for the other font; pick the class that matches the
        /// label's font.
        /// </summary>
        public const string Home = "H";
        public const string MyStore = "I";
        public const string Search = "J";
        public const string Camera = "K";
        public const string Edit = "L";
        public const string MessageCenter = "M";
        public const string PasswordRecovery = "N";
        public const string Dollar = "O";
        public const string HealthInfo = "P";
        public const string DrugInteraction = "Q";
        public const string VitaminGuide = "R";
        public const string Rewards = "S";
        public const string EyeExam = "T";
        public const string Survey = "U";
        public const string Calendar = "V";
        public const string Space = " ";
    }

    /// <summary>
    /// This class holds codes for icons in the SSGeneral font
    /// </summary>
    internal static class IconGeneral
    {
        public const string Menu = "A";
        public const string TabMap = "B";
        public const string TabList = "C";
        public const string Success = "D";
        public const string TabHistory = "E";
        public const string Time = "F";
        public const string Diet = "G";
        public const string Optical = "H";
        public const string HomeDelivery = "I";
        public const string DriveThru = "J";
        public const string Vaccination = "K";
        public const string Home = "L";
        public const string Pill = "M";
        /// <summary>
        /// This is the digit zero, the same code as RefillCheckboxOn, while Login below uses the
        /// letter O.
        /// </summary>
        public const string AutoRefillReady = "0";
        public const string AutoRefillNotReady = "N";
        public const string Login = "O";
        public const string Warning = "P";
        public const string AddPatient = "Q";
        public const string AutoFillActive = "R";
        public const string CurrentLocation = "S";
        public const string CheckboxOn = "T";
        public const string CheckboxOff = "U";
        public const string Barcode = "V";
        /// <summary>
        /// BottleFilled and TabRxList share W, so both draw the same glyph.
        /// </summary>
        public const string BottleFilled = "W";
        public const string TabRxList = "W";
        /// <summary>
        /// Three names share X and draw one glyph: BottleOutline, RxLogo and Dietitian.
        /// </summary>
        public const string BottleOutline = "X";
        public const string RxLogo = "X";
        public const string Dietitian = "X";
        /// <summary>
        /// Lowercase codes are glyphs distinct from the uppercase ones above, so the exact case
        /// must be kept.
        /// </summary>
        public const string ChevronUp = "a";
        public const string ChevronDown = "b";
        public const string BiometricFace = "c";
        public const string BiometricFinger = "d";
        /// <summary>
        /// Digits 0 to 9 follow the letters; RefillCheckboxOn shares 0 with AutoRefillReady.
        /// </summary>
        public const string RefillCheckboxOn = "0";
        public const string RefillCheckboxOff = "1";
        public const string PipFull = "2";
        public const string PipEmpty = "3";
        public const string LeftChevron = "4";
        public const string RightChevron = "5";
        public const string LeftArrow = "6";
        public const string RightArrow = "7";
        public const string RoundCheck = "8";
        public const string RoundX = "9";
        public const string Space = " ";
    }


}

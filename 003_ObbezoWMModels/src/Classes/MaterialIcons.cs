/*
 * Maps shipping-container kinds to icon strings and holds a set of named static string properties
 * for use as icon text. Two overloads of ShippingConainterIcon, one taking a container object and
 * one taking the type enum directly, switch on the container type and return one of the class's
 * own icon properties. Unknown, unset or missing input falls back to PackageVariant. The named
 * values come in three groups: plain digits, plain uppercase letters, and single characters in the
 * Unicode Private Use Area, whose look depends on the font that draws them. Every member here is
 * static, and the lazily built Instance gives a single shared object for callers that need one
 * rather than static access.
 */
namespace Obbezo.WM.Models.Classes
{
    public partial class MaterialIcons
    {
        /// <summary>
        /// Backing store for Instance; stays null until Instance is first read and then holds the
        /// one object every later read returns.
        /// </summary>
        private static MaterialIcons _Instance;
        /// <summary>
        /// Shared instance for callers, such as bindings, that need an object rather than static
        /// members. Every member in this part of the partial class is static, so reading through
        /// Instance returns the same strings as reading through the type.
        /// </summary>
        public static MaterialIcons Instance
        {
            get
            {
                // Builds the object on first access only; later reads skip the constructor and
                // hand back the stored reference.
                if (_Instance == null) { _Instance = new MaterialIcons(); }
                return _Instance;
            }
        }
        /// <summary>
        /// Picks an icon for a container object by its ShippingContainerType. It gives the same
        /// results as the enum overload below for every type, so a change to the mapping has to be
        /// made in both. A null container gives PackageVariant instead of throwing, so callers can
        /// pass a container that may not be loaded yet.
        /// </summary>
        public static string ShippingConainterIcon(Obbezo.WM.Models.Objects.Stock.ShippingContainer Box)
        {
            // Guards the property read on Box; without it a null argument would throw
            // NullReferenceException when ShippingContainerType is read.
            if (Box != null)
            {
                // Each container kind maps to exactly one icon. Box, None and any unlisted value
                // all share PackageVariant, so only Bag, Pallet, Container, Vehicle and Tote get
                // an icon of their own.
                switch (Box.ShippingContainerType)
                {
                    // For example, a container whose type is Bag returns the value of the Sack
                    // property.
                    case Obbezo.WM.Models.Classes.Enums.ShippingContainerType.Bag:
                        { return MaterialIcons.Sack; }
                    case Obbezo.WM.Models.Classes.Enums.ShippingContainerType.Box:
                        { return MaterialIcons.PackageVariant; }
                    case Obbezo.WM.Models.Classes.Enums.ShippingContainerType.Pallet:
                        { return MaterialIcons.LayersTriple; }
                    // The Container kind gets its own icon, Ferry, distinct from Vehicle, which
                    // gets Truck.
                    case Obbezo.WM.Models.Classes.Enums.ShippingContainerType.Container:
                        { return MaterialIcons.Ferry; }
                    case Obbezo.WM.Models.Classes.Enums.ShippingContainerType.Vehicle:
                        { return MaterialIcons.Truck; }
                    // Tote returns BasketFill, the filled basket, not Basket or BasketUnfill.
                    case Obbezo.WM.Models.Classes.Enums.ShippingContainerType.Tote:
                        { return MaterialIcons.BasketFill; }
                    // An unset type (None) is drawn the same as a plain box, so a container with
                    // no type still shows an icon.
                    case Obbezo.WM.Models.Classes.Enums.ShippingContainerType.None:
                        { return MaterialIcons.PackageVariant; }
                    // Reached for an enum value with no case above, for example an integer cast to
                    // ShippingContainerType that matches no named member, or a member added to the
                    // enum later; such values show the box icon until a case is written for them.
                    default:
                        { return MaterialIcons.PackageVariant; }
                }
            }
            // Reached only when Box is null, because every path through the switch returns.
            return MaterialIcons.PackageVariant;
        }
        /// <summary>
        /// Same mapping as the overload above, for callers that already hold the type rather than a
        /// container. ShippingContainerType is an enum, so there is no null case here, and every
        /// input reaches the switch.
        /// </summary>
        public static string ShippingConainterIcon(Obbezo.WM.Models.Classes.Enums.ShippingContainerType ShippingContainerType)
        {
            // Case-for-case the same switch as in the object overload; keeping the two in step
            // keeps a container and its bare type showing the same icon.
            switch (ShippingContainerType)
            {
                case Obbezo.WM.Models.Classes.Enums.ShippingContainerType.Bag:
                    { return MaterialIcons.Sack; }
                case Obbezo.WM.Models.Classes.Enums.ShippingContainerType.Box:
                    { return MaterialIcons.PackageVariant; }
                case Obbezo.WM.Models.Classes.Enums.ShippingContainerType.Pallet:
                    { return MaterialIcons.LayersTriple; }
                case Obbezo.WM.Models.Classes.Enums.ShippingContainerType.Container:
                    { return MaterialIcons.Ferry; }
                case Obbezo.WM.Models.Classes.Enums.ShippingContainerType.Vehicle:
                    { return MaterialIcons.Truck; }
                case Obbezo.WM.Models.Classes.Enums.ShippingContainerType.Tote:
                    { return MaterialIcons.BasketFill; }
                case Obbezo.WM.Models.Classes.Enums.ShippingContainerType.None:
                    { return MaterialIcons.PackageVariant; }
                // Catches values outside the enum's named members, such as a cast integer, and
                // returns the box icon, so the method always returns a value and never throws.
                default:
                    { return MaterialIcons.PackageVariant; }
            }
        }
        #region " Numbers "
        /// <summary>
        /// Returns the ordinary ASCII digit, not a Private Use Area code point, so the text draws
        /// as the digit in any font.
        /// </summary>
        public static string Numeric0 { get { return "0"; } }
        /// <summary>
        /// Like Numeric0, each digit property returns its own digit as one plain character;
        /// Numeric1 gives "1" through Numeric9 giving "9".
        /// </summary>
        public static string Numeric1 { get { return "1"; } }
        public static string Numeric2 { get { return "2"; } }
        public static string Numeric3 { get { return "3"; } }
        public static string Numeric4 { get { return "4"; } }
        public static string Numeric5 { get { return "5"; } }
        public static string Numeric6 { get { return "6"; } }
        public static string Numeric7 { get { return "7"; } }
        public static string Numeric8 { get { return "8"; } }
        public static string Numeric9 { get { return "9"; } }
        #endregion
        #region " Alphabet "
        /// <summary>
        /// Returns the plain uppercase Latin letter, so like the digits it renders the same in any
        /// font and does not depend on an icon font.
        /// </summary>
        public static string AlphaA { get { return "A"; } }
        /// <summary>
        /// Each Alpha property returns the one uppercase letter named in its suffix; AlphaB gives
        /// "B" and so on.
        /// </summary>
        public static string AlphaB { get { return "B"; } }
        public static string AlphaC { get { return "C"; } }
        public static string AlphaD { get { return "D"; } }
        public static string AlphaE { get { return "E"; } }
        public static string AlphaF { get { return "F"; } }
        public static string AlphaG { get { return "G"; } }
        public static string AlphaH { get { return "H"; } }
        public static string AlphaI { get { return "I"; } }
        public static string AlphaJ { get { return "J"; } }
        public static string AlphaK { get { return "K"; } }
        public static string AlphaL { get { return "L"; } }
        public static string AlphaM { get { return "M"; } }
        /// <summary>
        /// AlphaN is followed directly by AlphaP in this list; every letter property that exists
        /// returns its own letter, so callers can only use the letters declared here.
        /// </summary>
        public static string AlphaN { get { return "N"; } }
        public static string AlphaP { get { return "P"; } }
        public static string AlphaQ { get { return "Q"; } }
        public static string AlphaR { get { return "R"; } }
        public static string AlphaS { get { return "S"; } }
        public static string AlphaT { get { return "T"; } }
        public static string AlphaU { get { return "U"; } }
        public static string AlphaV { get { return "V"; } }
        public static string AlphaW { get { return "W"; } }
        public static string AlphaX { get { return "X"; } }
        public static string AlphaY { get { return "Y"; } }
        public static string AlphaZ { get { return "Z"; } }
        #endregion
        public static string VectorSquare { get { return "\uF001"; } }
        public static string AccessPoint { get { return "\uF002"; } }
        public static string AccessPointNetwork { get { return "\uF003"; } }
        /// <summary>
        /// The property name is the only description of the glyph; the code point itself carries no
        /// meaning until a font that covers it draws it.
        /// </summary>
        public static string Account { get { return "\uF004"; } }
        public static string AccountAlert { get { return "\uF005"; } }
        public static string AccountBox { get { return "\uF006"; } }
        public static string AccountBoxOutline { get { return "\uF007"; } }
        public static string AccountCheck { get { return "\uF008"; } }
        public static string AccountCircle { get { return "\uF009"; } }
        public static string AccountConvert { get { return "\uF00A"; } }
        public static string AccountKey { get { return "\uF00B"; } }
        public static string TooltipAccount { get { return "\uF00C"; } }
        public static string AccountMinus { get { return "\uF00D"; } }
        public static string AccountMultiple { get { return "\uF00E"; } }
        public static string AccountMultipleOutline { get { return "\uF00F"; } }
        public static string AccountMultiplePlus { get { return "\uF010"; } }
        public static string AccountNetwork { get { return "\uF011"; } }
        public static string AccountOff { get { return "\uF012"; } }
        public static string AccountOutline { get { return "\uF013"; } }
        public static string AccountPlus { get { return "\uF014"; } }
        public static string AccountRemove { get { return "\uF015"; } }
        public static string AccountSearch { get { return "\uF016"; } }
        public static string AccountStar { get { return "\uF017"; } }
        public static string Orbit { get { return "\uF018"; } }
        public static string AccountSwitch { get { return "\uF019"; } }
        public static string Adjust { get { return "\uF01A"; } }
        public static string AirConditioner { get { return "\uF01B"; } }
        public static string Airballoon { get { return "\uF01C"; } }
        public static string Airplane { get { return "\uF01D"; } }
        public static string AirplaneOff { get { return "\uF01E"; } }
        public static string Airplay { get { return "\uF01F"; } }
        public static string Alarm { get { return "\uF020"; } }
        public static string AlarmCheck { get { return "\uF021"; } }
        public static string AlarmMultiple { get { return "\uF022"; } }
        public static string AlarmOff { get { return "\uF023"; } }
        public static string AlarmPlus { get { return "\uF024"; } }
        public static string Album { get { return "\uF025"; } }
        public static string Alert { get { return "\uF026"; } }
        public static string AlertBox { get { return "\uF027"; } }
        public static string AlertCircle { get { return "\uF028"; } }
        public static string AlertOctagon { get { return "\uF029"; } }
        public static string AlertOutline { get { return "\uF02A"; } }
        public static string Alpha { get { return "\uF02B"; } }
        public static string Alphabetical { get { return "\uF02C"; } }
        public static string Amazon { get { return "\uF02D"; } }
        public static string AmazonDrive { get { return "\uF02E"; } }
        public static string Ambulance { get { return "\uF02F"; } }
        public static string Amplifier { get { return "\uF030"; } }
        public static string Anchor { get { return "\uF031"; } }
        public static string Android { get { return "\uF032"; } }
        public static string AndroidDebugBridge { get { return "\uF033"; } }
        public static string AndroidStudio { get { return "\uF034"; } }
        public static string Apple { get { return "\uF035"; } }

        /// <summary>
        /// Continues the sequence directly after Apple; the blank line above has no effect on the
        /// values.
        /// </summary>
        public static string AppleFinder { get { return "\uF036"; } }
        public static string AppleIos { get { return "\uF037"; } }
        public static string AppleIcloud { get { return "\uF038"; } }
        public static string AppleSafari { get { return "\uF039"; } }
        public static string FontAwesome { get { return "\uF03A"; } }
        public static string Apps { get { return "\uF03B"; } }
        public static string Archive { get { return "\uF03C"; } }
        public static string ArrangeBringForward { get { return "\uF03D"; } }
        public static string ArrangeBringToFront { get { return "\uF03E"; } }
        public static string ArrangeSendBackward { get { return "\uF03F"; } }
        public static string ArrangeSendToBack { get { return "\uF040"; } }
        public static string ArrowAll { get { return "\uF041"; } }
        public static string ArrowBottomLeft { get { return "\uF042"; } }
        public static string ArrowBottomRight { get { return "\uF043"; } }
        public static string ArrowCollapseAll { get { return "\uF044"; } }
        public static string ArrowDown { get { return "\uF045"; } }
        public static string ArrowDownThick { get { return "\uF046"; } }
        public static string ArrowDownBoldCircle { get { return "\uF047"; } }
        public static string ArrowDownBoldCircleOutline { get { return "\uF048"; } }
        public static string ArrowDownBoldHexagonOutline { get { return "\uF049"; } }
        public static string ArrowDownDropCircle { get { return "\uF04A"; } }
        public static string ArrowDownDropCircleOutline { get { return "\uF04B"; } }
        public static string ArrowExpandAll { get { return "\uF04C"; } }
        public static string ArrowLeft { get { return "\uF04D"; } }
        public static string ArrowLeftThick { get { return "\uF04E"; } }
        public static string ArrowLeftBoldCircle { get { return "\uF04F"; } }
        public static string ArrowLeftBoldCircleOutline { get { return "\uF050"; } }
        public static string ArrowLeftBoldHexagonOutline { get { return "\uF051"; } }
        public static string ArrowLeftDropCircle { get { return "\uF052"; } }
        public static string ArrowLeftDropCircleOutline { get { return "\uF053"; } }
        public static string ArrowRight { get { return "\uF054"; } }
        public static string ArrowRightThick { get { return "\uF055"; } }
        public static string ArrowRightBoldCircle { get { return "\uF056"; } }
        public static string ArrowRightBoldCircleOutline { get { return "\uF057"; } }
        public static string ArrowRightBoldHexagonOutline { get { return "\uF058"; } }
        public static string ArrowRightDropCircle { get { return "\uF059"; } }
        public static string ArrowRightDropCircleOutline { get { return "\uF05A"; } }
        public static string ArrowTopLeft { get { return "\uF05B"; } }
        public static string ArrowTopRight { get { return "\uF05C"; } }
        public static string ArrowUp { get { return "\uF05D"; } }
        public static string ArrowUpThick { get { return "\uF05E"; } }
        public static string ArrowUpBoldCircle { get { return "\uF05F"; } }
        public static string ArrowUpBoldCircleOutline { get { return "\uF060"; } }
        public static string ArrowUpBoldHexagonOutline { get { return "\uF061"; } }
        public static string ArrowUpDropCircle { get { return "\uF062"; } }
        public static string ArrowUpDropCircleOutline { get { return "\uF063"; } }
        public static string Assistant { get { return "\uF064"; } }
        public static string At { get { return "\uF065"; } }
        public static string Attachment { get { return "\uF066"; } }
        public static string Audiobook { get { return "\uF067"; } }
        public static string AutoFix { get { return "\uF068"; } }
        public static string AutoUpload { get { return "\uF069"; } }
        public static string Autorenew { get { return "\uF06A"; } }
        public static string AvTimer { get { return "\uF06B"; } }
        public static string Baby { get { return "\uF06C"; } }
        public static string Backburger { get { return "\uF06D"; } }
        public static string Backspace { get { return "\uF06E"; } }
        public static string BackupRestore { get { return "\uF06F"; } }
        /// <summary>
        /// Bank through the Barcode properties continue the sequence, each one above its neighbour.
        /// </summary>
        public static string Bank { get { return "\uF070"; } }
        public static string Barcode { get { return "\uF071"; } }
        public static string BarcodeScan { get { return "\uF072"; } }
        public static string Barley { get { return "\uF073"; } }
        public static string Barrel { get { return "\uF074"; } }
        public static string Basecamp { get { return "\uF075"; } }
        public static string Basket { get { return "\uF076"; } }
        /// <summary>
        /// BasketFill is the value ShippingConainterIcon returns for a Tote container.
        /// </summary>
        public static string BasketFill { get { return "\uF077"; } }
        public static string BasketUnfill { get { return "\uF078"; } }
        public static string Battery { get { return "\uF079"; } }
        public static string Battery10 { get { return "\uF07A"; } }
        public static string Battery20 { get { return "\uF07B"; } }
        public static string Battery30 { get { return "\uF07C"; } }
        public static string Battery40 { get { return "\uF07D"; } }
        public static string Battery50 { get { return "\uF07E"; } }
        public static string Battery60 { get { return "\uF07F"; } }
        public static string Battery70 { get { return "\uF080"; } }
        public static string Battery80 { get { return "\uF081"; } }
        public static string Battery90 { get { return "\uF082"; } }
        public static string BatteryAlert { get { return "\uF083"; } }
        public static string BatteryCharging { get { return "\uF084"; } }
        public static string BatteryCharging100 { get { return "\uF085"; } }
        public static string BatteryCharging20 { get { return "\uF086"; } }
        public static string BatteryCharging30 { get { return "\uF087"; } }
        public static string BatteryCharging40 { get { return "\uF088"; } }
        public static string BatteryCharging60 { get { return "\uF089"; } }
        public static string BatteryCharging80 { get { return "\uF08A"; } }
        public static string BatteryCharging90 { get { return "\uF08B"; } }
        public static string BatteryMinus { get { return "\uF08C"; } }
        public static string BatteryNegative { get { return "\uF08D"; } }
        public static string BatteryOutline { get { return "\uF08E"; } }
        public static string BatteryPlus { get { return "\uF08F"; } }
        public static string BatteryPositive { get { return "\uF090"; } }
        public static string BatteryUnknown { get { return "\uF091"; } }
        public static string Beach { get { return "\uF092"; } }
        public static string Flask { get { return "\uF093"; } }
        public static string FlaskEmpty { get { return "\uF094"; } }
        public static string FlaskEmptyOutline { get { return "\uF095"; } }
        public static string FlaskOutline { get { return "\uF096"; } }
        public static string Beats { get { return "\uF097"; } }
        public static string Beer { get { return "\uF098"; } }
        public static string Behance { get { return "\uF099"; } }
        public static string Bell { get { return "\uF09A"; } }
        public static string BellOff { get { return "\uF09B"; } }
        public static string BellOutline { get { return "\uF09C"; } }
        public static string BellPlus { get { return "\uF09D"; } }
        public static string BellRing { get { return "\uF09E"; } }
        public static string BellRingOutline { get { return "\uF09F"; } }
        public static string BellSleep { get { return "\uF0A0"; } }
        public static string Beta { get { return "\uF0A1"; } }
        public static string Bible { get { return "\uF0A2"; } }
        public static string Bike { get { return "\uF0A3"; } }
        public static string Bing { get { return "\uF0A4"; } }
        public static string Binoculars { get { return "\uF0A5"; } }
        public static string Bio { get { return "\uF0A6"; } }
        public static string Biohazard { get { return "\uF0A7"; } }
        public static string Bitbucket { get { return "\uF0A8"; } }
        public static string BlackMesa { get { return "\uF0A9"; } }
        public static string Blackberry { get { return "\uF0AA"; } }
        public static string BlenderSoftware { get { return "\uF0AB"; } }
        public static string Blinds { get { return "\uF0AC"; } }
        public static string BlockHelper { get { return "\uF0AD"; } }
        public static string Blogger { get { return "\uF0AE"; } }
        public static string Bluetooth { get { return "\uF0AF"; } }
        public static string BluetoothAudio { get { return "\uF0B0"; } }
        public static string BluetoothConnect { get { return "\uF0B1"; } }
        public static string BluetoothOff { get { return "\uF0B2"; } }
        public static string BluetoothSettings { get { return "\uF0B3"; } }
        public static string BluetoothTransfer { get { return "\uF0B4"; } }
        public static string Blur { get { return "\uF0B5"; } }
        public static string BlurLinear { get { return "\uF0B6"; } }
        public static string BlurOff { get { return "\uF0B7"; } }
        public static string BlurRadial { get { return "\uF0B8"; } }
        public static string Bone { get { return "\uF0B9"; } }
        public static string Book { get { return "\uF0BA"; } }
        public static string BookMultiple { get { return "\uF0BB"; } }
        public static string BookVariantMultiple { get { return "\uF0BC"; } }
        public static string BookOpen { get { return "\uF0BD"; } }
        public static string BookOpenVariant { get { return "\uF0BE"; } }
        public static string BookVariant { get { return "\uF0BF"; } }
        public static string Bookmark { get { return "\uF0C0"; } }
        public static string BookmarkCheck { get { return "\uF0C1"; } }
        public static string BookmarkMusic { get { return "\uF0C2"; } }
        public static string BookmarkOutline { get { return "\uF0C3"; } }
        public static string BookmarkPlusOutline { get { return "\uF0C4"; } }
        public static string BookmarkPlus { get { return "\uF0C5"; } }
        public static string BookmarkRemove { get { return "\uF0C6"; } }
        public static string BorderAll { get { return "\uF0C7"; } }
        public static string BorderBottom { get { return "\uF0C8"; } }
        public static string BorderColor { get { return "\uF0C9"; } }
        public static string BorderHorizontal { get { return "\uF0CA"; } }
        public static string BorderInside { get { return "\uF0CB"; } }
        public static string BorderLeft { get { return "\uF0CC"; } }
        public static string BorderNone { get { return "\uF0CD"; } }
        public static string BorderOutside { get { return "\uF0CE"; } }
        public static string BorderRight { get { return "\uF0CF"; } }
        public static string BorderStyle { get { return "\uF0D0"; } }
        public static string BorderTop { get { return "\uF0D1"; } }
        public static string BorderVertical { get { return "\uF0D2"; } }
        public static string Bowling { get { return "\uF0D3"; } }
        public static string Box { get { return "\uF0D4"; } }
        public static string BoxCutter { get { return "\uF0D5"; } }
        public static string Briefcase { get { return "\uF0D6"; } }
        public static string BriefcaseCheck { get { return "\uF0D7"; } }
        public static string BriefcaseDownload { get { return "\uF0D8"; } }
        public static string BriefcaseUpload { get { return "\uF0D9"; } }
        public static string Brightness1 { get { return "\uF0DA"; } }
        public static string Brightness2 { get { return "\uF0DB"; } }
        public static string Brightness3 { get { return "\uF0DC"; } }
        public static string Brightness4 { get { return "\uF0DD"; } }
        public static string Brightness5 { get { return "\uF0DE"; } }
        public static string Brightness6 { get { return "\uF0DF"; } }
        public static string Brightness7 { get { return "\uF0E0"; } }
        public static string BrightnessAuto { get { return "\uF0E1"; } }
        public static string Broom { get { return "\uF0E2"; } }
        public static string Brush { get { return "\uF0E3"; } }
        public static string Bug { get { return "\uF0E4"; } }
        public static string BulletinBoard { get { return "\uF0E5"; } }
        public static string Bullhorn { get { return "\uF0E6"; } }
        public static string Bus { get { return "\uF0E7"; } }
        public static string Cached { get { return "\uF0E8"; } }
        public static string Cake { get { return "\uF0E9"; } }
        public static string CakeLayered { get { return "\uF0EA"; } }
        public static string CakeVariant { get { return "\uF0EB"; } }
        public static string Calculator { get { return "\uF0EC"; } }
        public static string Calendar { get { return "\uF0ED"; } }
        public static string CalendarBlank { get { return "\uF0EE"; } }
        public static string CalendarCheck { get { return "\uF0EF"; } }
        public static string CalendarClock { get { return "\uF0F0"; } }
        public static string CalendarMultiple { get { return "\uF0F1"; } }
        public static string CalendarMultipleCheck { get { return "\uF0F2"; } }
        public static string CalendarPlus { get { return "\uF0F3"; } }
        public static string CalendarRemove { get { return "\uF0F4"; } }
        public static string CalendarText { get { return "\uF0F5"; } }
        public static string CalendarToday { get { return "\uF0F6"; } }
        public static string CallMade { get { return "\uF0F7"; } }
        public static string CallMerge { get { return "\uF0F8"; } }
        public static string CallMissed { get { return "\uF0F9"; } }
        public static string CallReceived { get { return "\uF0FA"; } }
        public static string CallSplit { get { return "\uF0FB"; } }
        public static string Camcorder { get { return "\uF0FC"; } }
        public static string CamcorderBox { get { return "\uF0FD"; } }
        public static string CamcorderBoxOff { get { return "\uF0FE"; } }
        public static string CamcorderOff { get { return "\uF0FF"; } }
        public static string Camera { get { return "\uF100"; } }
        public static string CameraEnhance { get { return "\uF101"; } }
        public static string CameraFront { get { return "\uF102"; } }
        public static string CameraFrontVariant { get { return "\uF103"; } }
        public static string CameraIris { get { return "\uF104"; } }
        public static string CameraPartyMode { get { return "\uF105"; } }
        public static string CameraRear { get { return "\uF106"; } }
        public static string CameraRearVariant { get { return "\uF107"; } }
        public static string CameraSwitch { get { return "\uF108"; } }
        public static string CameraTimer { get { return "\uF109"; } }
        public static string Candycane { get { return "\uF10A"; } }
        public static string Car { get { return "\uF10B"; } }
        public static string CarBattery { get { return "\uF10C"; } }
        public static string CarConnected { get { return "\uF10D"; } }
        public static string CarWash { get { return "\uF10E"; } }
        public static string Carrot { get { return "\uF10F"; } }
        public static string Cart { get { return "\uF110"; } }
        public static string CartOutline { get { return "\uF111"; } }
        public static string CartPlus { get { return "\uF112"; } }
        public static string CaseSensitiveAlt { get { return "\uF113"; } }
        public static string Cash { get { return "\uF114"; } }
        public static string Cash100 { get { return "\uF115"; } }
        public static string CashMultiple { get { return "\uF116"; } }
        public static string CashUsd { get { return "\uF117"; } }
        public static string Cast { get { return "\uF118"; } }
        public static string CastConnected { get { return "\uF119"; } }
        public static string Castle { get { return "\uF11A"; } }
        public static string Cat { get { return "\uF11B"; } }
        public static string Cellphone { get { return "\uF11C"; } }
        public static string CellphoneAndroid { get { return "\uF11D"; } }
        public static string CellphoneBasic { get { return "\uF11E"; } }
        public static string CellphoneDock { get { return "\uF11F"; } }
        public static string CellphoneIphone { get { return "\uF120"; } }
        public static string CellphoneLink { get { return "\uF121"; } }
        public static string CellphoneLinkOff { get { return "\uF122"; } }
        public static string CellphoneSettings { get { return "\uF123"; } }
        public static string Certificate { get { return "\uF124"; } }
        public static string ChairSchool { get { return "\uF125"; } }
        public static string ChartArc { get { return "\uF126"; } }
        public static string ChartAreaspline { get { return "\uF127"; } }
        public static string ChartBar { get { return "\uF128"; } }
        public static string ChartHistogram { get { return "\uF129"; } }
        public static string ChartLine { get { return "\uF12A"; } }
        public static string ChartPie { get { return "\uF12B"; } }
        public static string Check { get { return "\uF12C"; } }
        public static string CheckAll { get { return "\uF12D"; } }
        public static string CheckboxBlank { get { return "\uF12E"; } }
        public static string CheckboxBlankCircle { get { return "\uF12F"; } }
        public static string CheckboxBlankCircleOutline { get { return "\uF130"; } }
        public static string CheckboxBlankOutline { get { return "\uF131"; } }
        public static string CheckboxMarked { get { return "\uF132"; } }
        public static string CheckboxMarkedCircle { get { return "\uF133"; } }
        public static string CheckboxMarkedCircleOutline { get { return "\uF134"; } }
        public static string CheckboxMarkedOutline { get { return "\uF135"; } }
        public static string CheckboxMultipleBlank { get { return "\uF136"; } }
        public static string CheckboxMultipleBlankOutline { get { return "\uF137"; } }
        public static string CheckboxMultipleMarked { get { return "\uF138"; } }
        public static string CheckboxMultipleMarkedOutline { get { return "\uF139"; } }
        public static string Checkerboard { get { return "\uF13A"; } }
        public static string ChemicalWeapon { get { return "\uF13B"; } }
        public static string ChevronDoubleDown { get { return "\uF13C"; } }
        public static string ChevronDoubleLeft { get { return "\uF13D"; } }
        public static string ChevronDoubleRight { get { return "\uF13E"; } }
        public static string ChevronDoubleUp { get { return "\uF13F"; } }
        public static string ChevronDown { get { return "\uF140"; } }
        public static string ChevronLeft { get { return "\uF141"; } }
        public static string ChevronRight { get { return "\uF142"; } }
        public static string ChevronUp { get { return "\uF143"; } }
        public static string Church { get { return "\uF144"; } }
        public static string CiscoWebex { get { return "\uF145"; } }
        public static string City { get { return "\uF146"; } }
        public static string Clipboard { get { return "\uF147"; } }
        public static string ClipboardAccount { get { return "\uF148"; } }
        public static string ClipboardAlert { get { return "\uF149"; } }
        public static string ClipboardArrowDown { get { return "\uF14A"; } }
        public static string ClipboardArrowLeft { get { return "\uF14B"; } }
        public static string ClipboardCheck { get { return "\uF14C"; } }
        public static string ClipboardOutline { get { return "\uF14D"; } }
        public static string ClipboardText { get { return "\uF14E"; } }
        public static string Clippy { get { return "\uF14F"; } }
        public static string ClockOutline { get { return "\uF150"; } }
        public static string ClockEnd { get { return "\uF151"; } }
        public static string ClockFast { get { return "\uF152"; } }
        public static string ClockIn { get { return "\uF153"; } }
        public static string ClockOut { get { return "\uF154"; } }
        public static string ClockStart { get { return "\uF155"; } }
        public static string Close { get { return "\uF156"; } }
        public static string CloseBox { get { return "\uF157"; } }
        public static string CloseBoxOutline { get { return "\uF158"; } }
        public static string CloseCircle { get { return "\uF159"; } }
        public static string CloseCircleOutline { get { return "\uF15A"; } }
        public static string CloseNetwork { get { return "\uF15B"; } }
        public static string CloseOctagon { get { return "\uF15C"; } }
        public static string CloseOctagonOutline { get { return "\uF15D"; } }
        public static string ClosedCaption { get { return "\uF15E"; } }
        public static string Cloud { get { return "\uF15F"; } }
        public static string CloudCheck { get { return "\uF160"; } }
        public static string CloudCircle { get { return "\uF161"; } }
        public static string CloudDownload { get { return "\uF162"; } }
        public static string CloudOutline { get { return "\uF163"; } }
        public static string CloudOffOutline { get { return "\uF164"; } }
        public static string CloudPrint { get { return "\uF165"; } }
        public static string CloudPrintOutline { get { return "\uF166"; } }
    }
}

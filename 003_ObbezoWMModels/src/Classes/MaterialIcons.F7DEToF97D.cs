/*
 * Supplies a fixed table of 414 named one-character strings as static get-only properties, with
 * code points rising in declaration order from U+F7DE at the top to U+F97D at the bottom. Callers
 * read a property by name and get back the same string every time. Nothing here computes,
 * validates or changes state, so no call order matters. The values are set by the type's static
 * initialization, which the runtime completes before any of these properties returns. Because the
 * class is partial, each property name must be unique across all declarations of the class, or
 * compilation fails.
 */
namespace Obbezo.WM.Models.Classes
{
    public partial class MaterialIcons
    {
        /// <summary>
        /// Each entry is a get-only auto-property with an initializer. There is no setter, so
        /// callers cannot replace the value, and the hidden backing field is assigned once during
        /// static initialization, so repeated reads return the same instance.
        /// </summary>
        public static string Mushroom { get; } = "\uF7DE";
        public static string MushroomOutline { get; } = "\uF7DF";
        public static string NintendoSwitch { get; } = "\uF7E0";
        /// <summary>
        /// Despite its name, Null returns a non-null, one-character string. MaterialIcons.Null ==
        /// null is false and string.IsNullOrEmpty(MaterialIcons.Null) is false, so it cannot serve
        /// as a marker for an absent value.
        /// </summary>
        public static string Null { get; } = "\uF7E1";
        public static string Passport { get; } = "\uF7E2";
        public static string PeriodicTableCo2 { get; } = "\uF7E3";
        public static string Pipe { get; } = "\uF7E4";
        public static string PipeDisconnected { get; } = "\uF7E5";
        /// <summary>
        /// PowerSocketEu, PowerSocketUk and PowerSocketUs sit on three adjacent values, F7E6 to
        /// F7E8. PowerSocketAu appears much later, at F904, so members of one name family cannot be
        /// assumed to be neighbours.
        /// </summary>
        public static string PowerSocketEu { get; } = "\uF7E6";
        public static string PowerSocketUk { get; } = "\uF7E7";
        public static string PowerSocketUs { get; } = "\uF7E8";
        public static string Rice { get; } = "\uF7E9";
        public static string Ring { get; } = "\uF7EA";
        public static string Sass { get; } = "\uF7EB";
        public static string SendLock { get; } = "\uF7EC";
        public static string SoySauce { get; } = "\uF7ED";
        public static string StandardDefinition { get; } = "\uF7EE";
        /// <summary>
        /// The digits in SurroundSound20 through SurroundSound71 belong to the identifiers only.
        /// The four values are simply consecutive, F7EF to F7F2, and nothing here turns those
        /// digits into a number.
        /// </summary>
        public static string SurroundSound20 { get; } = "\uF7EF";
        public static string SurroundSound31 { get; } = "\uF7F0";
        public static string SurroundSound51 { get; } = "\uF7F1";
        public static string SurroundSound71 { get; } = "\uF7F2";
        public static string TelevisionClassic { get; } = "\uF7F3";
        public static string TextboxPassword { get; } = "\uF7F4";
        public static string ThoughtBubble { get; } = "\uF7F5";
        /// <summary>
        /// Where an Outline form directly follows its base name, it is the next value:
        /// ThoughtBubble F7F5 and ThoughtBubbleOutline F7F6, or Mushroom F7DE and MushroomOutline
        /// F7DF. This is a pattern in the data, not a rule the code enforces, so each value has to
        /// be read from its declaration.
        /// </summary>
        public static string ThoughtBubbleOutline { get; } = "\uF7F6";
        public static string Trackpad { get; } = "\uF7F7";
        public static string UltraHighDefinition { get; } = "\uF7F8";
        public static string VanPassenger { get; } = "\uF7F9";
        public static string VanUtility { get; } = "\uF7FA";
        public static string Vanish { get; } = "\uF7FB";
        public static string Video3d { get; } = "\uF7FC";
        public static string Wall { get; } = "\uF7FD";
        public static string Xmpp { get; } = "\uF7FE";
        /// <summary>
        /// AccountMultiplePlusOutline holds F7FF and the next entry holds F800, so the low digits
        /// roll over while the entries stay one apart. Every value in this class lies above the
        /// surrogate range D800 to DFFF, so each string is one complete UTF-16 code unit and needs
        /// no pair handling when measured or split.
        /// </summary>
        public static string AccountMultiplePlusOutline { get; } = "\uF7FF";
        public static string AccountPlusOutline { get; } = "\uF800";
        public static string GoogleAllo { get; } = "\uF801";
        public static string Artist { get; } = "\uF802";
        public static string Atlassian { get; } = "\uF803";
        public static string Azure { get; } = "\uF804";
        public static string Basketball { get; } = "\uF805";
        public static string BatteryChargingWireless { get; } = "\uF806";
        /// <summary>
        /// The wireless charging levels follow a fixed step: for a level n in tens, the value is
        /// F807 + (n / 10 − 1). Level 50 gives F807 + 4 = F80B and level 90 gives F807 + 8 = F80F,
        /// matching the declarations below.
        /// </summary>
        public static string BatteryChargingWireless10 { get; } = "\uF807";
        public static string BatteryChargingWireless20 { get; } = "\uF808";
        public static string BatteryChargingWireless30 { get; } = "\uF809";
        public static string BatteryChargingWireless40 { get; } = "\uF80A";
        public static string BatteryChargingWireless50 { get; } = "\uF80B";
        public static string BatteryChargingWireless60 { get; } = "\uF80C";
        public static string BatteryChargingWireless70 { get; } = "\uF80D";
        public static string BatteryChargingWireless80 { get; } = "\uF80E";
        public static string BatteryChargingWireless90 { get; } = "\uF80F";
        /// <summary>
        /// The Alert and Outline forms of the wireless charging series continue directly after
        /// level 90, at F810 and F811, instead of starting a new range.
        /// </summary>
        public static string BatteryChargingWirelessAlert { get; } = "\uF810";
        public static string BatteryChargingWirelessOutline { get; } = "\uF811";
        public static string Bitcoin { get; } = "\uF812";
        public static string BriefcaseOutline { get; } = "\uF813";
        public static string CellphoneWireless { get; } = "\uF814";
        public static string Clover { get; } = "\uF815";
        public static string CommentQuestion { get; } = "\uF816";
        public static string ContentSaveOutline { get; } = "\uF817";
        public static string DeleteRestore { get; } = "\uF818";
        public static string Door { get; } = "\uF819";
        /// <summary>
        /// Door, DoorClosed and DoorOpen occupy F819, F81A and F81B. Entries stay in ascending
        /// code-point order throughout the class, which makes an out-of-order or repeated value
        /// easy to see when the table is edited.
        /// </summary>
        public static string DoorClosed { get; } = "\uF81A";
        public static string DoorOpen { get; } = "\uF81B";
        public static string FanOff { get; } = "\uF81C";
        public static string FilePercent { get; } = "\uF81D";
        public static string Finance { get; } = "\uF81E";
        public static string FlashCircle { get; } = "\uF81F";
        public static string FloorPlan { get; } = "\uF820";
        public static string ForumOutline { get; } = "\uF821";
        public static string Golf { get; } = "\uF822";
        public static string GoogleHome { get; } = "\uF823";
        public static string GuyFawkesMask { get; } = "\uF824";
        public static string HomeAccount { get; } = "\uF825";
        public static string HomeHeart { get; } = "\uF826";
        public static string HotTub { get; } = "\uF827";
        public static string Hulu { get; } = "\uF828";
        public static string IceCream { get; } = "\uF829";
        public static string ImageOff { get; } = "\uF82A";
        public static string Karate { get; } = "\uF82B";
        public static string Ladybug { get; } = "\uF82C";
        public static string Notebook { get; } = "\uF82D";
        public static string PhoneReturn { get; } = "\uF82E";
        public static string PokerChip { get; } = "\uF82F";
        /// <summary>
        /// Shape F830 and ShapeOutline F831 repeat the pattern of a base form and its Outline form
        /// on adjacent values.
        /// </summary>
        public static string Shape { get; } = "\uF830";
        public static string ShapeOutline { get; } = "\uF831";
        public static string ShipWheel { get; } = "\uF832";
        public static string SoccerField { get; } = "\uF833";
        public static string TableColumn { get; } = "\uF834";
        public static string TableOfContents { get; } = "\uF835";
        public static string TableRow { get; } = "\uF836";
        public static string TableSettings { get; } = "\uF837";
        public static string TelevisionBox { get; } = "\uF838";
        public static string TelevisionClassicOff { get; } = "\uF839";
        public static string TelevisionOff { get; } = "\uF83A";
        public static string Towing { get; } = "\uF83B";
        public static string UploadMultiple { get; } = "\uF83C";
        /// <summary>
        /// Video4kBox and the VideoInput entries, F83D to F841, are consecutive, but names sharing
        /// a prefix are not kept together across the class: Video3d is at F7FC and VideoAccount at
        /// F918.
        /// </summary>
        public static string Video4kBox { get; } = "\uF83D";
        public static string VideoInputAntenna { get; } = "\uF83E";
        public static string VideoInputComponent { get; } = "\uF83F";
        public static string VideoInputHdmi { get; } = "\uF840";
        public static string VideoInputSvideo { get; } = "\uF841";
        public static string ViewDashboardVariant { get; } = "\uF842";
        public static string Vuejs { get; } = "\uF843";
        public static string Xamarin { get; } = "\uF844";
        public static string XamarinOutline { get; } = "\uF845";
        public static string YoutubeCreatorStudio { get; } = "\uF846";
        public static string YoutubeGaming { get; } = "\uF847";
        public static string AccountGroup { get; } = "\uF848";
        public static string Accusoft { get; } = "\uF849";
        public static string Airport { get; } = "\uF84A";
        public static string ArrowCollapseHorizontal { get; } = "\uF84B";
        public static string ArrowCollapseVertical { get; } = "\uF84C";
        public static string ArrowExpandHorizontal { get; } = "\uF84D";
        public static string ArrowExpandVertical { get; } = "\uF84E";
        public static string AugmentedReality { get; } = "\uF84F";
        public static string Badminton { get; } = "\uF850";
        public static string Baseball { get; } = "\uF851";
        public static string BaseballBat { get; } = "\uF852";
        public static string BottleWine { get; } = "\uF853";
        public static string CheckOutline { get; } = "\uF854";
        public static string CheckboxIntermediate { get; } = "\uF855";
        /// <summary>
        /// The chess pieces run F856 to F85B in the order King, Knight, Pawn, Queen, Rook, Bishop.
        /// That order is neither alphabetical nor by piece value, so a piece has to be looked up by
        /// property name, not by an offset from ChessKing.
        /// </summary>
        public static string ChessKing { get; } = "\uF856";
        public static string ChessKnight { get; } = "\uF857";
        public static string ChessPawn { get; } = "\uF858";
        public static string ChessQueen { get; } = "\uF859";
        public static string ChessRook { get; } = "\uF85A";
        public static string ChessBishop { get; } = "\uF85B";
        public static string ClipboardPulse { get; } = "\uF85C";
        public static string ClipboardPulseOutline { get; } = "\uF85D";
        public static string CommentMultiple { get; } = "\uF85E";
        public static string CommentTextMultiple { get; } = "\uF85F";
        public static string CommentTextMultipleOutline { get; } = "\uF860";
        public static string Crane { get; } = "\uF861";
        public static string Curling { get; } = "\uF862";
        public static string CurrencyBdt { get; } = "\uF863";
        public static string CurrencyKzt { get; } = "\uF864";
        public static string DatabaseSearch { get; } = "\uF865";
        public static string DiceD12 { get; } = "\uF866";
        public static string Docker { get; } = "\uF867";
        public static string DoorbellVideo { get; } = "\uF868";
        public static string Ethereum { get; } = "\uF869";
        public static string EyePlus { get; } = "\uF86A";
        public static string EyePlusOutline { get; } = "\uF86B";
        public static string EyeSettings { get; } = "\uF86C";
        public static string EyeSettingsOutline { get; } = "\uF86D";
        public static string FileQuestion { get; } = "\uF86E";
        public static string FolderNetwork { get; } = "\uF86F";
        public static string FunctionVariant { get; } = "\uF870";
        public static string GarageAlert { get; } = "\uF871";
        /// <summary>
        /// GaugeEmpty, GaugeFull and GaugeLow are F872, F873 and F874, which is alphabetical order,
        /// not fill order. A gauge reading therefore cannot be turned into one of these values by
        /// adding an offset.
        /// </summary>
        public static string GaugeEmpty { get; } = "\uF872";
        public static string GaugeFull { get; } = "\uF873";
        public static string GaugeLow { get; } = "\uF874";
        public static string GlassWine { get; } = "\uF875";
        public static string Graphql { get; } = "\uF876";
        public static string HighDefinitionBox { get; } = "\uF877";
        public static string HockeyPuck { get; } = "\uF878";
        public static string HockeySticks { get; } = "\uF879";
        public static string HomeAlert { get; } = "\uF87A";
        public static string ImagePlus { get; } = "\uF87B";
        public static string Jquery { get; } = "\uF87C";
        public static string Lifebuoy { get; } = "\uF87D";
        public static string MixedReality { get; } = "\uF87E";
        public static string Nativescript { get; } = "\uF87F";
        public static string Onepassword { get; } = "\uF880";
        public static string Patreon { get; } = "\uF881";
        public static string Paypal { get; } = "\uF882";
        public static string Peace { get; } = "\uF883";
        public static string PhoneRotateLandscape { get; } = "\uF884";
        public static string PhoneRotatePortrait { get; } = "\uF885";
        public static string Pier { get; } = "\uF886";
        public static string PierCrane { get; } = "\uF887";
        public static string PipeLeak { get; } = "\uF888";
        public static string Piston { get; } = "\uF889";
        public static string PlayNetwork { get; } = "\uF88A";
        public static string Reminder { get; } = "\uF88B";
        public static string RoomService { get; } = "\uF88C";
        public static string Salesforce { get; } = "\uF88D";
        public static string ShieldAccount { get; } = "\uF88E";
        public static string Teach { get; } = "\uF88F";
        public static string ThermostatBox { get; } = "\uF890";
        public static string Tractor { get; } = "\uF891";
        public static string VectorEllipse { get; } = "\uF892";
        public static string VirtualReality { get; } = "\uF893";
        public static string WatchExportVariant { get; } = "\uF894";
        public static string WatchImportVariant { get; } = "\uF895";
        public static string WatchVariant { get; } = "\uF896";
        public static string WeatherHurricane { get; } = "\uF897";
        public static string AccountHeart { get; } = "\uF898";
        public static string Alien { get; } = "\uF899";
        public static string Anvil { get; } = "\uF89A";
        /// <summary>
        /// BatteryCharging10 is F89B and BatteryCharging70 is F89D, two apart with no value between
        /// them here. This is the first of the two places where the declared code points are not
        /// contiguous, and the per-level formula of the wireless series does not apply to this
        /// pair.
        /// </summary>
        public static string BatteryCharging10 { get; } = "\uF89B";
        public static string BatteryCharging70 { get; } = "\uF89D";
        public static string BatteryChargingOutline { get; } = "\uF89E";
        public static string BedEmpty { get; } = "\uF89F";
        /// <summary>
        /// The six Border*Variant entries run F8A0 to F8A5 in the order All, Bottom, Left, None,
        /// Right, Top, which is alphabetical by side.
        /// </summary>
        public static string BorderAllVariant { get; } = "\uF8A0";
        public static string BorderBottomVariant { get; } = "\uF8A1";
        public static string BorderLeftVariant { get; } = "\uF8A2";
        public static string BorderNoneVariant { get; } = "\uF8A3";
        public static string BorderRightVariant { get; } = "\uF8A4";
        public static string BorderTopVariant { get; } = "\uF8A5";
        public static string CalendarEdit { get; } = "\uF8A6";
        public static string ClipboardCheckOutline { get; } = "\uF8A7";
        public static string ConsoleNetwork { get; } = "\uF8A8";
        public static string FileCompare { get; } = "\uF8A9";
        public static string FireTruck { get; } = "\uF8AA";
        public static string FolderKey { get; } = "\uF8AB";
        public static string FolderKeyNetwork { get; } = "\uF8AC";
        public static string Gpu { get; } = "\uF8AD";
        public static string HomeCurrencyUsd { get; } = "\uF8AE";
        public static string InboxMultiple { get; } = "\uF8AF";
        public static string LanguageLua { get; } = "\uF8B0";
        public static string LockSmart { get; } = "\uF8B1";
        public static string MicrophoneMinus { get; } = "\uF8B2";
        public static string MicrophonePlus { get; } = "\uF8B3";
        public static string PaletteSwatch { get; } = "\uF8B4";
        public static string PeriodicTable { get; } = "\uF8B5";
        public static string Pickaxe { get; } = "\uF8B6";
        public static string QrcodeEdit { get; } = "\uF8B7";
        public static string RemoteDesktop { get; } = "\uF8B8";
        public static string Sausage { get; } = "\uF8B9";
        public static string SettingsOutline { get; } = "\uF8BA";
        /// <summary>
        /// SignalCellular1 to SignalCellular3 are F8BB to F8BD, so the value is F8BA + n. For n = 2
        /// that gives F8BC, and SignalCellularOutline follows at F8BE.
        /// </summary>
        public static string SignalCellular1 { get; } = "\uF8BB";
        public static string SignalCellular2 { get; } = "\uF8BC";
        public static string SignalCellular3 { get; } = "\uF8BD";
        public static string SignalCellularOutline { get; } = "\uF8BE";
        public static string Ssh { get; } = "\uF8BF";
        public static string SwapHorizontalVariant { get; } = "\uF8C0";
        public static string SwapVerticalVariant { get; } = "\uF8C1";
        public static string Tooth { get; } = "\uF8C2";
        public static string TrainVariant { get; } = "\uF8C3";
        public static string AccountMultipleCheck { get; } = "\uF8C4";
        public static string AmazonAlexa { get; } = "\uF8C5";
        public static string Arch { get; } = "\uF8C6";
        public static string Axe { get; } = "\uF8C7";
        public static string BullseyeArrow { get; } = "\uF8C8";
        public static string BusClock { get; } = "\uF8C9";
        public static string CameraAccount { get; } = "\uF8CA";
        public static string CameraImage { get; } = "\uF8CB";
        public static string CarLimousine { get; } = "\uF8CC";
        /// <summary>
        /// CardsClub is F8CD and CardsDiamond is F8CE, but CardsSpade below is F8D0, and no
        /// property here holds F8CF. This is the second break in the sequence, so counting entries
        /// from the top gives a value one too low from this point on.
        /// </summary>
        public static string CardsClub { get; } = "\uF8CD";
        public static string CardsDiamond { get; } = "\uF8CE";
        public static string CardsSpade { get; } = "\uF8D0";
        public static string CellphoneText { get; } = "\uF8D1";
        public static string CellphoneMessage { get; } = "\uF8D2";
        public static string ChartMultiline { get; } = "\uF8D3";
        public static string CircleEditOutline { get; } = "\uF8D4";
        public static string Cogs { get; } = "\uF8D5";
        public static string CreditCardSettings { get; } = "\uF8D6";
        public static string DeathStar { get; } = "\uF8D7";
        public static string DeathStarVariant { get; } = "\uF8D8";
        public static string Debian { get; } = "\uF8D9";
        public static string Fedora { get; } = "\uF8DA";
        public static string FileUndo { get; } = "\uF8DB";
        public static string FloorLamp { get; } = "\uF8DC";
        public static string FolderEdit { get; } = "\uF8DD";
        public static string FormatColumns { get; } = "\uF8DE";
        public static string Freebsd { get; } = "\uF8DF";
        /// <summary>
        /// The seven logic-gate entries, And, Nand, Nor, Not, Or, Xnor and Xor, take F8E0 to F8E6
        /// in alphabetical order.
        /// </summary>
        public static string GateAnd { get; } = "\uF8E0";
        public static string GateNand { get; } = "\uF8E1";
        public static string GateNor { get; } = "\uF8E2";
        public static string GateNot { get; } = "\uF8E3";
        public static string GateOr { get; } = "\uF8E4";
        public static string GateXnor { get; } = "\uF8E5";
        public static string GateXor { get; } = "\uF8E6";
        public static string Gentoo { get; } = "\uF8E7";
        public static string GlobeModel { get; } = "\uF8E8";
        public static string Hammer { get; } = "\uF8E9";
        public static string HomeLock { get; } = "\uF8EA";
        public static string HomeLockOpen { get; } = "\uF8EB";
        public static string LinuxMint { get; } = "\uF8EC";
        public static string LockAlert { get; } = "\uF8ED";
        public static string LockQuestion { get; } = "\uF8EE";
        public static string MapMarkerDistance { get; } = "\uF8EF";
        public static string Midi { get; } = "\uF8F0";
        public static string MidiPort { get; } = "\uF8F1";
        public static string Nas { get; } = "\uF8F2";
        /// <summary>
        /// NetworkStrength levels alternate with their Alert forms, so plain level n sits at F8F3 +
        /// 2 × (n − 1) and its Alert form is one above. For n = 3 that gives F8F3 + 4 = F8F7, with
        /// NetworkStrength3Alert at F8F8.
        /// </summary>
        public static string NetworkStrength1 { get; } = "\uF8F3";
        public static string NetworkStrength1Alert { get; } = "\uF8F4";
        public static string NetworkStrength2 { get; } = "\uF8F5";
        public static string NetworkStrength2Alert { get; } = "\uF8F6";
        public static string NetworkStrength3 { get; } = "\uF8F7";
        public static string NetworkStrength3Alert { get; } = "\uF8F8";
        public static string NetworkStrength4 { get; } = "\uF8F9";
        public static string NetworkStrength4Alert { get; } = "\uF8FA";
        public static string NetworkStrengthOff { get; } = "\uF8FB";
        public static string NetworkStrengthOffOutline { get; } = "\uF8FC";
        public static string NetworkStrengthOutline { get; } = "\uF8FD";
        public static string PlaySpeed { get; } = "\uF8FE";
        /// <summary>
        /// PlaylistEdit is F8FF and PowerCycle is F900. Two hex digits change at this step, yet the
        /// entries are still one apart.
        /// </summary>
        public static string PlaylistEdit { get; } = "\uF8FF";
        public static string PowerCycle { get; } = "\uF900";
        public static string PowerOff { get; } = "\uF901";
        public static string PowerOn { get; } = "\uF902";
        public static string PowerSleep { get; } = "\uF903";
        /// <summary>
        /// PowerSocketAu at F904 shares its name family with the Eu, Uk and Us entries near the top
        /// of the class. It is 284 code points above PowerSocketUs (F904 − F7E8 = 0x11C).
        /// </summary>
        public static string PowerSocketAu { get; } = "\uF904";
        public static string PowerStandby { get; } = "\uF905";
        public static string Rabbit { get; } = "\uF906";
        public static string RobotVacuumVariant { get; } = "\uF907";
        public static string SatelliteUplink { get; } = "\uF908";
        public static string ScannerOff { get; } = "\uF909";
        public static string Slackware { get; } = "\uF90A";
        public static string SquareEditOutline { get; } = "\uF90B";
        public static string SteamBox { get; } = "\uF90C";
        public static string SteeringOff { get; } = "\uF90D";
        public static string TableSearch { get; } = "\uF90E";
        public static string TagMinus { get; } = "\uF90F";
        public static string TestTubeEmpty { get; } = "\uF910";
        public static string TestTubeOff { get; } = "\uF911";
        public static string TicketOutline { get; } = "\uF912";
        public static string TrackLight { get; } = "\uF913";
        public static string Transition { get; } = "\uF914";
        public static string TransitionMasked { get; } = "\uF915";
        public static string TumbleDryer { get; } = "\uF916";
        public static string TumblrBox { get; } = "\uF917";
        public static string VideoAccount { get; } = "\uF918";
        public static string VideoImage { get; } = "\uF919";
        public static string VideoStabilization { get; } = "\uF91A";
        public static string WallSconce { get; } = "\uF91B";
        public static string WallSconceFlat { get; } = "\uF91C";
        public static string WallSconceVariant { get; } = "\uF91D";
        /// <summary>
        /// Wifi strength entries come in threes per level, in the order plain, Alert, Lock, so
        /// plain level n is F91E + 3 × (n − 1). For n = 4 that gives F91E + 9 = F927, with
        /// WifiStrength4Alert at F928 and WifiStrength4Lock at F929.
        /// </summary>
        public static string WifiStrength1 { get; } = "\uF91E";
        public static string WifiStrength1Alert { get; } = "\uF91F";
        public static string WifiStrength1Lock { get; } = "\uF920";
        public static string WifiStrength2 { get; } = "\uF921";
        public static string WifiStrength2Alert { get; } = "\uF922";
        public static string WifiStrength2Lock { get; } = "\uF923";
        public static string WifiStrength3 { get; } = "\uF924";
        public static string WifiStrength3Alert { get; } = "\uF925";
        public static string WifiStrength3Lock { get; } = "\uF926";
        public static string WifiStrength4 { get; } = "\uF927";
        public static string WifiStrength4Alert { get; } = "\uF928";
        public static string WifiStrength4Lock { get; } = "\uF929";
        /// <summary>
        /// The Wifi entries without a level, F92A to F92E, follow the alphabetical order of their
        /// suffixes (AlertOutline, LockOutline, Off, OffOutline, Outline) rather than the plain,
        /// Alert, Lock grouping.
        /// </summary>
        public static string WifiStrengthAlertOutline { get; } = "\uF92A";
        public static string WifiStrengthLockOutline { get; } = "\uF92B";
        public static string WifiStrengthOff { get; } = "\uF92C";
        public static string WifiStrengthOffOutline { get; } = "\uF92D";
        public static string WifiStrengthOutline { get; } = "\uF92E";
        public static string PinOffOutline { get; } = "\uF92F";
        public static string PinOutline { get; } = "\uF930";
        public static string ShareOutline { get; } = "\uF931";
        public static string TrackpadLock { get; } = "\uF932";
        public static string AccountBoxMultiple { get; } = "\uF933";
        public static string AccountSearchOutline { get; } = "\uF934";
        public static string Adobe { get; } = "\uF935";
        public static string AngleAcute { get; } = "\uF936";
        public static string AngleObtuse { get; } = "\uF937";
        public static string AngleRight { get; } = "\uF938";
        public static string AnimationPlay { get; } = "\uF939";
        public static string ArrowSplitHorizontal { get; } = "\uF93A";
        public static string ArrowSplitVertical { get; } = "\uF93B";
        public static string AudioVideo { get; } = "\uF93C";
        /// <summary>
        /// The Bluetooth battery names put the number before the word, so level n in tens is at
        /// F93D + (n / 10 − 1); level 60 gives F93D + 5 = F942. The Alert, plain, Variant and
        /// Unknown forms follow at F946 to F949.
        /// </summary>
        public static string Battery10Bluetooth { get; } = "\uF93D";
        public static string Battery20Bluetooth { get; } = "\uF93E";
        public static string Battery30Bluetooth { get; } = "\uF93F";
        public static string Battery40Bluetooth { get; } = "\uF940";
        public static string Battery50Bluetooth { get; } = "\uF941";
        public static string Battery60Bluetooth { get; } = "\uF942";
        public static string Battery70Bluetooth { get; } = "\uF943";
        public static string Battery80Bluetooth { get; } = "\uF944";
        public static string Battery90Bluetooth { get; } = "\uF945";
        public static string BatteryAlertBluetooth { get; } = "\uF946";
        public static string BatteryBluetooth { get; } = "\uF947";
        public static string BatteryBluetoothVariant { get; } = "\uF948";
        public static string BatteryUnknownBluetooth { get; } = "\uF949";
        public static string Buddhism { get; } = "\uF94A";
        public static string CalendarSearch { get; } = "\uF94B";
        public static string CellphoneErase { get; } = "\uF94C";
        public static string CellphoneKey { get; } = "\uF94D";
        public static string CellphoneLock { get; } = "\uF94E";
        public static string CellphoneOff { get; } = "\uF94F";
        public static string CellphoneSettingsVariant { get; } = "\uF950";
        public static string CellphoneSound { get; } = "\uF951";
        public static string Christianity { get; } = "\uF952";
        public static string Clock { get; } = "\uF953";
        public static string ClockAlert { get; } = "\uF954";
        public static string CloudSearch { get; } = "\uF955";
        public static string CloudSearchOutline { get; } = "\uF956";
        public static string Cordova { get; } = "\uF957";
        public static string Cryengine { get; } = "\uF958";
        public static string Cupcake { get; } = "\uF959";
        public static string CurrentAc { get; } = "\uF95A";
        public static string CurrentDc { get; } = "\uF95B";
        /// <summary>
        /// DatabaseImport F95C comes before DatabaseExport F95D, so even within an adjacent pair
        /// the values do not always follow the alphabetical order of the names.
        /// </summary>
        public static string DatabaseImport { get; } = "\uF95C";
        public static string DatabaseExport { get; } = "\uF95D";
        public static string DeskLamp { get; } = "\uF95E";
        public static string DiscPlayer { get; } = "\uF95F";
        public static string EmailSearch { get; } = "\uF960";
        public static string EmailSearchOutline { get; } = "\uF961";
        public static string Exponent { get; } = "\uF962";
        public static string ExponentBox { get; } = "\uF963";
        public static string FileDownload { get; } = "\uF964";
        public static string FileDownloadOutline { get; } = "\uF965";
        public static string Firebase { get; } = "\uF966";
        public static string FolderSearch { get; } = "\uF967";
        public static string FolderSearchOutline { get; } = "\uF968";
        public static string FormatListCheckbox { get; } = "\uF969";
        public static string Fountain { get; } = "\uF96A";
        public static string GoogleFit { get; } = "\uF96B";
        /// <summary>
        /// GreaterThan F96C and GreaterThanOrEqual F96D mirror LessThan F97B and LessThanOrEqual
        /// F97C in name only. The two pairs are 15 values apart (F97B − F96C = 0xF), not adjacent.
        /// </summary>
        public static string GreaterThan { get; } = "\uF96C";
        public static string GreaterThanOrEqual { get; } = "\uF96D";
        public static string HardHat { get; } = "\uF96E";
        public static string HeadphonesBluetooth { get; } = "\uF96F";
        public static string HeartCircle { get; } = "\uF970";
        public static string HeartCircleOutline { get; } = "\uF971";
        public static string Hinduism { get; } = "\uF972";
        public static string HomeMinus { get; } = "\uF973";
        public static string HomePlus { get; } = "\uF974";
        public static string ImageOutline { get; } = "\uF975";
        public static string ImageSearch { get; } = "\uF976";
        public static string ImageSearchOutline { get; } = "\uF977";
        public static string Islam { get; } = "\uF978";
        public static string Judaism { get; } = "\uF979";
        public static string KeyboardOutline { get; } = "\uF97A";
        public static string LessThan { get; } = "\uF97B";
        public static string LessThanOrEqual { get; } = "\uF97C";
        /// <summary>
        /// LightSwitch closes the class at F97D, the highest value declared here. Keeping the table
        /// in ascending order means any larger value goes after this line.
        /// </summary>
        public static string LightSwitch { get; } = "\uF97D";
    }
}

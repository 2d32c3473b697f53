/*
 * Maps readable names to one-character strings, each holding a single code point from the Unicode
 * Private Use Area, running from U+F645 up to U+F7DD. Every member is a static, get-only,
 * expression-bodied property that returns a string literal, so the class holds no state, needs no
 * instance and has no required call order. A caller reads a property and puts the result into
 * displayed text. Private Use code points carry no standard glyph, so what appears depends on the
 * font used to draw that text. Declarations follow ascending code point, not name.
 */
namespace Obbezo.WM.Models.Classes
{
    public partial class MaterialIcons
    {
        
        public static string FileTree => "\uf645";
        public static string FormatAnnotationPlus => "\uf646";
        public static string GasCylinder => "\uf647";
        public static string GreasePencil => "\uf648";
        public static string HumanFemale => "\uf649";
        public static string HumanGreeting => "\uf64a";
        public static string HumanHandsdown => "\uf64b";
        public static string HumanHandsup => "\uf64c";
        public static string HumanMale => "\uf64d";
        /// <summary>
        /// Each value is a single code unit, so ordinal comparison of two members follows their hex
        /// values. For example, string.CompareOrdinal(InformationVariant, LeadPencil) compares F64E
        /// with F64F and returns a negative number, matching declaration order.
        /// </summary>
        public static string InformationVariant => "\uf64e";
        public static string LeadPencil => "\uf64f";
        public static string MapMarkerMinus => "\uf650";
        public static string MapMarkerPlus => "\uf651";
        public static string Marker => "\uf652";
        public static string MessagePlus => "\uf653";
        public static string Microscope => "\uf654";
        public static string MoveResize => "\uf655";
        public static string MoveResizeVariant => "\uf656";
        public static string PawOff => "\uf657";
        public static string PhoneMinus => "\uf658";
        public static string PhonePlus => "\uf659";
        public static string Pot => "\uf65a";
        public static string PotMix => "\uf65b";
        /// <summary>
        /// Values strictly rise from each declaration to the next, so no two properties here share
        /// a code point. A reverse lookup from a character to a property name, built over these
        /// members, finds at most one name per character.
        /// </summary>
        public static string SerialPort => "\uf65c";
        public static string ShapeCirclePlus => "\uf65d";
        public static string ShapePolygonPlus => "\uf65e";
        public static string ShapeRectanglePlus => "\uf65f";
        public static string ShapeSquarePlus => "\uf660";
        public static string SkipNextCircle => "\uf661";
        public static string SkipNextCircleOutline => "\uf662";
        public static string SkipPreviousCircle => "\uf663";
        public static string SkipPreviousCircleOutline => "\uf664";
        public static string Spray => "\uf665";
        public static string StopCircle => "\uf666";
        public static string StopCircleOutline => "\uf667";
        public static string TestTube => "\uf668";
        public static string TextShadow => "\uf669";
        public static string TuneVertical => "\uf66a";
        /// <summary>
        /// The names are not alphabetical (CartOff follows TuneVertical) because the list is
        /// ordered by code point. A new member belongs at the position of its value, so the escapes
        /// keep rising down the list.
        /// </summary>
        public static string CartOff => "\uf66b";
        public static string ChartGantt => "\uf66c";
        public static string ChartScatterPlotHexbin => "\uf66d";
        public static string ChartTimeline => "\uf66e";
        public static string Discord => "\uf66f";
        public static string FileRestore => "\uf670";
        public static string LanguageC => "\uf671";
        public static string LanguageCpp => "\uf672";
        public static string Xaml => "\uf673";
        public static string Bandcamp => "\uf674";
        public static string CreditCardPlus => "\uf675";
        public static string Itunes => "\uf676";
        public static string BowTie => "\uf677";
        public static string CalendarRange => "\uf678";
        public static string CurrencyUsdOff => "\uf679";
        public static string FlashRedEye => "\uf67a";
        public static string Oar => "\uf67b";
        public static string Piano => "\uf67c";
        public static string WeatherLightningRainy => "\uf67d";
        public static string WeatherSnowyRainy => "\uf67e";
        public static string YinYang => "\uf67f";
        public static string TowerBeach => "\uf680";
        public static string TowerFire => "\uf681";
        public static string DeleteCircle => "\uf682";
        public static string Dna => "\uf683";
        public static string Hamburger => "\uf684";
        public static string Gondola => "\uf685";
        public static string Inbox => "\uf686";
        public static string ReorderHorizontal => "\uf687";
        public static string ReorderVertical => "\uf688";
        public static string ShieldHome => "\uf689";
        public static string TagHeart => "\uf68a";
        public static string Skull => "\uf68b";
        public static string Solid => "\uf68c";
        public static string AlarmSnooze => "\uf68d";
        public static string BabyBuggy => "\uf68e";
        public static string BeakerOutline => "\uf68f";
        public static string Bomb => "\uf690";
        public static string CalendarQuestion => "\uf691";
        public static string CameraBurst => "\uf692";
        public static string CodeTagsCheck => "\uf693";
        public static string Coins => "\uf694";
        public static string CropRotate => "\uf695";
        public static string DeveloperBoard => "\uf696";
        public static string DoNotDisturb => "\uf697";
        public static string DoNotDisturbOff => "\uf698";
        public static string Douban => "\uf699";
        public static string EmoticonDeadOutline => "\uf69a";
        public static string EmoticonExcitedOutline => "\uf69b";
        public static string FolderStar => "\uf69c";
        public static string FormatColorText => "\uf69d";
        public static string FormatSection => "\uf69e";
        public static string Gradient => "\uf69f";
        public static string HomeOutline => "\uf6a0";
        public static string MessageBulleted => "\uf6a1";
        public static string MessageBulletedOff => "\uf6a2";
        public static string Nuke => "\uf6a3";
        public static string PowerPlug => "\uf6a4";
        public static string PowerPlugOff => "\uf6a5";
        public static string Publish => "\uf6a6";
        public static string RestoreClock => "\uf6a7";
        public static string Robot => "\uf6a8";
        /// <summary>
        /// Identifiers may contain digits but cannot begin with one, which is why the digits sit at
        /// the end of this name. The returned value does not depend on the name and is still a
        /// single code unit, here U+F6A9.
        /// </summary>
        public static string FormatRotate90 => "\uf6a9";
        public static string Scanner => "\uf6aa";
        public static string Subway => "\uf6ab";
        public static string TimerSandEmpty => "\uf6ac";
        public static string TransitTransfer => "\uf6ad";
        public static string Unity => "\uf6ae";
        public static string Update => "\uf6af";
        public static string WatchVibrate => "\uf6b0";
        public static string Angular => "\uf6b1";
        public static string Dolby => "\uf6b2";
        public static string Emby => "\uf6b3";
        public static string Lamp => "\uf6b4";
        public static string MenuDownOutline => "\uf6b5";
        public static string MenuUpOutline => "\uf6b6";
        public static string NoteMultiple => "\uf6b7";
        public static string NoteMultipleOutline => "\uf6b8";
        public static string Plex => "\uf6b9";
        public static string ShieldAirplane => "\uf6ba";
        public static string AccountEdit => "\uf6bb";
        public static string AlertDecagram => "\uf6bc";
        public static string AllInclusive => "\uf6bd";
        public static string Angularjs => "\uf6be";
        public static string ArrowDownBox => "\uf6bf";
        public static string ArrowLeftBox => "\uf6c0";
        public static string ArrowRightBox => "\uf6c1";
        public static string ArrowUpBox => "\uf6c2";
        public static string Asterisk => "\uf6c3";
        public static string BombOff => "\uf6c4";
        public static string Bootstrap => "\uf6c5";
        public static string CardsVariant => "\uf6c6";
        public static string ClipboardFlow => "\uf6c7";
        public static string CloseOutline => "\uf6c8";
        public static string CoffeeOutline => "\uf6c9";
        /// <summary>
        /// An expression-bodied property has no backing field, so every read of Contacts evaluates
        /// the literal again. The runtime interns string literals, so repeated reads return the
        /// same instance, object.ReferenceEquals on two reads is true, and no allocation happens on
        /// access.
        /// </summary>
        public static string Contacts => "\uf6ca";
        public static string DeleteEmpty => "\uf6cb";
        public static string EarthBox => "\uf6cc";
        public static string EarthBoxOff => "\uf6cd";
        public static string EmailAlert => "\uf6ce";
        public static string EyeOutline => "\uf6cf";
        public static string EyeOffOutline => "\uf6d0";
        public static string FastForwardOutline => "\uf6d1";
        public static string Feather => "\uf6d2";
        public static string FindReplace => "\uf6d3";
        public static string FlashOutline => "\uf6d4";
        public static string FormatFont => "\uf6d5";
        public static string FormatPageBreak => "\uf6d6";
        public static string FormatPilcrow => "\uf6d7";
        public static string Garage => "\uf6d8";
        public static string GarageOpen => "\uf6d9";
        public static string GithubFace => "\uf6da";
        public static string GoogleKeep => "\uf6db";
        public static string GooglePhotos => "\uf6dc";
        public static string HeartHalfFull => "\uf6dd";
        public static string HeartHalf => "\uf6de";
        public static string HeartHalfOutline => "\uf6df";
        public static string HexagonMultiple => "\uf6e0";
        public static string Hook => "\uf6e1";
        public static string HookOff => "\uf6e2";
        public static string Infinity => "\uf6e3";
        public static string LanguageSwift => "\uf6e4";
        public static string LanguageTypescript => "\uf6e5";
        public static string LaptopOff => "\uf6e6";
        public static string LightbulbOn => "\uf6e7";
        public static string LightbulbOnOutline => "\uf6e8";
        public static string LockPattern => "\uf6e9";
        public static string Loop => "\uf6ea";
        public static string MagnifyMinusOutline => "\uf6eb";
        public static string MagnifyPlusOutline => "\uf6ec";
        public static string Mailbox => "\uf6ed";
        /// <summary>
        /// char.GetUnicodeCategory on the single char of any member here returns
        /// UnicodeCategory.PrivateUse. Code can use that check to tell these glyph strings apart
        /// from ordinary text characters mixed into the same string.
        /// </summary>
        public static string MedicalBag => "\uf6ee";
        public static string MessageSettings => "\uf6ef";
        public static string MessageSettingsVariant => "\uf6f0";
        public static string MinusBoxOutline => "\uf6f1";
        public static string Network => "\uf6f2";
        public static string DownloadNetwork => "\uf6f3";
        public static string HelpNetwork => "\uf6f4";
        public static string UploadNetwork => "\uf6f5";
        public static string Npm => "\uf6f6";
        public static string Nut => "\uf6f7";
        public static string Octagram => "\uf6f8";
        public static string PageLayoutBody => "\uf6f9";
        public static string PageLayoutFooter => "\uf6fa";
        public static string PageLayoutHeader => "\uf6fb";
        public static string PageLayoutSidebarLeft => "\uf6fc";
        public static string PageLayoutSidebarRight => "\uf6fd";
        public static string PencilCircle => "\uf6fe";
        public static string Pentagon => "\uf6ff";
        /// <summary>
        /// Here the hex value carries from F6FF to F700, which changes nothing for the code. U+F700
        /// is still below U+FFFF and inside the Private Use Area (U+E000 through U+F8FF), so the
        /// string stays one char long.
        /// </summary>
        public static string PentagonOutline => "\uf700";
        public static string Pillar => "\uf701";
        public static string Pistol => "\uf702";
        public static string PlusBoxOutline => "\uf703";
        public static string PlusOutline => "\uf704";
        public static string Prescription => "\uf705";
        public static string PrinterSettings => "\uf706";
        public static string React => "\uf707";
        public static string Restart => "\uf708";
        public static string RewindOutline => "\uf709";
        public static string Rhombus => "\uf70a";
        public static string RhombusOutline => "\uf70b";
        public static string RobotVacuum => "\uf70c";
        public static string Run => "\uf70d";
        public static string SearchWeb => "\uf70e";
        public static string Shovel => "\uf70f";
        public static string ShovelOff => "\uf710";
        public static string Signal2g => "\uf711";
        public static string Signal3g => "\uf712";
        public static string Signal4g => "\uf713";
        public static string SignalHspa => "\uf714";
        public static string SignalHspaPlus => "\uf715";
        public static string Snowflake => "\uf716";
        public static string SourceCommit => "\uf717";
        public static string SourceCommitEnd => "\uf718";
        public static string SourceCommitEndLocal => "\uf719";
        public static string SourceCommitLocal => "\uf71a";
        public static string SourceCommitNextLocal => "\uf71b";
        public static string SourceCommitStart => "\uf71c";
        public static string SourceCommitStartNextLocal => "\uf71d";
        public static string SpeakerWireless => "\uf71e";
        public static string Stadium => "\uf71f";
        public static string Svg => "\uf720";
        public static string TagPlus => "\uf721";
        public static string TagRemove => "\uf722";
        public static string TicketPercent => "\uf723";
        /// <summary>
        /// Tilde returns U+F724, not the ASCII tilde U+007E. Comparing it with "~" gives false, and
        /// the character has no ASCII meaning. Text built from it shows the intended mark only in a
        /// font that defines a glyph at that code point.
        /// </summary>
        public static string Tilde => "\uf724";
        public static string TreasureChest => "\uf725";
        public static string TruckTrailer => "\uf726";
        public static string ViewParallel => "\uf727";
        public static string ViewSequential => "\uf728";
        public static string WashingMachine => "\uf729";
        public static string Webpack => "\uf72a";
        public static string Widgets => "\uf72b";
        public static string Wiiu => "\uf72c";
        public static string ArrowDownBold => "\uf72d";
        public static string ArrowDownBoldBox => "\uf72e";
        public static string ArrowDownBoldBoxOutline => "\uf72f";
        public static string ArrowLeftBold => "\uf730";
        public static string ArrowLeftBoldBox => "\uf731";
        public static string ArrowLeftBoldBoxOutline => "\uf732";
        public static string ArrowRightBold => "\uf733";
        public static string ArrowRightBoldBox => "\uf734";
        public static string ArrowRightBoldBoxOutline => "\uf735";
        public static string ArrowUpBold => "\uf736";
        public static string ArrowUpBoldBox => "\uf737";
        public static string ArrowUpBoldBoxOutline => "\uf738";
        public static string Cancel => "\uf739";
        public static string FileAccount => "\uf73a";
        public static string GestureDoubleTap => "\uf73b";
        public static string GestureSwipeDown => "\uf73c";
        public static string GestureSwipeLeft => "\uf73d";
        public static string GestureSwipeRight => "\uf73e";
        public static string GestureSwipeUp => "\uf73f";
        /// <summary>
        /// Because these members are properties and not const fields, they cannot appear where C#
        /// requires a compile-time constant. Examples are a case label in a switch statement, an
        /// attribute argument or a default parameter value. Such places must use the escape literal
        /// itself.
        /// </summary>
        public static string GestureTap => "\uf740";
        public static string GestureTwoDoubleTap => "\uf741";
        public static string GestureTwoTap => "\uf742";
        public static string HumbleBundle => "\uf743";
        public static string Kickstarter => "\uf744";
        public static string Netflix => "\uf745";
        public static string Onenote => "\uf746";
        public static string Periscope => "\uf747";
        public static string Uber => "\uf748";
        public static string VectorRadius => "\uf749";
        public static string XboxControllerBatteryAlert => "\uf74a";
        public static string XboxControllerBatteryEmpty => "\uf74b";
        public static string XboxControllerBatteryFull => "\uf74c";
        public static string XboxControllerBatteryLow => "\uf74d";
        public static string XboxControllerBatteryMedium => "\uf74e";
        public static string XboxControllerBatteryUnknown => "\uf74f";
        public static string ClipboardPlus => "\uf750";
        public static string FilePlus => "\uf751";
        public static string FormatAlignBottom => "\uf752";
        public static string FormatAlignMiddle => "\uf753";
        public static string FormatAlignTop => "\uf754";
        public static string FormatListChecks => "\uf755";
        public static string FormatQuoteOpen => "\uf756";
        public static string GridLarge => "\uf757";
        public static string HeartOff => "\uf758";
        /// <summary>
        /// char.IsWhiteSpace and char.IsLetterOrDigit both return false for these characters. So
        /// string.Trim leaves them in place, while filtering that keeps only letters and digits
        /// would drop them from the text.
        /// </summary>
        public static string Music => "\uf759";
        public static string MusicOff => "\uf75a";
        public static string TabPlus => "\uf75b";
        public static string VolumePlus => "\uf75c";
        public static string VolumeMinus => "\uf75d";
        public static string VolumeMute => "\uf75e";
        public static string UnfoldLessVertical => "\uf75f";
        public static string UnfoldMoreVertical => "\uf760";
        public static string Taco => "\uf761";
        public static string SquareOutline => "\uf762";
        public static string Square => "\uf763";
        /// <summary>
        /// No property is declared for U+F764 or U+F765: the values jump from Square (F763) to
        /// AlertOctagram (F766). Code that maps any code point in this range back to a name must
        /// allow for values that have no member.
        /// </summary>
        public static string AlertOctagram => "\uf766";
        public static string Atom => "\uf767";
        public static string CeilingLight => "\uf768";
        public static string ChartBarStacked => "\uf769";
        public static string ChartLineStacked => "\uf76a";
        public static string Decagram => "\uf76b";
        public static string DecagramOutline => "\uf76c";
        public static string DiceMultiple => "\uf76d";
        public static string DiceD10 => "\uf76e";
        public static string FolderOpen => "\uf76f";
        public static string GuitarAcoustic => "\uf770";
        /// <summary>
        /// The properties are static, so they are read through the class name, as
        /// MaterialIcons.Loading. There is no instance state, and reads from any number of threads
        /// return the same literal with no locking involved.
        /// </summary>
        public static string Loading => "\uf771";
        public static string LockReset => "\uf772";
        public static string Ninja => "\uf773";
        public static string OctagramOutline => "\uf774";
        public static string PencilCircleOutline => "\uf775";
        public static string SelectionOff => "\uf776";
        public static string SetAll => "\uf777";
        public static string SetCenter => "\uf778";
        public static string SetCenterRight => "\uf779";
        public static string SetLeft => "\uf77a";
        public static string SetLeftCenter => "\uf77b";
        public static string SetLeftRight => "\uf77c";
        public static string SetNone => "\uf77d";
        public static string SetRight => "\uf77e";
        public static string ShieldHalfFull => "\uf77f";
        public static string SignDirection => "\uf780";
        public static string SignText => "\uf781";
        public static string SignalOff => "\uf782";
        public static string SquareRoot => "\uf783";
        public static string StickerEmoji => "\uf784";
        public static string Summit => "\uf785";
        public static string SwordCross => "\uf786";
        public static string TruckFast => "\uf787";
        public static string Yammer => "\uf788";
        public static string CastOff => "\uf789";
        public static string HelpBox => "\uf78a";
        public static string TimerSandFull => "\uf78b";
        public static string Waves => "\uf78c";
        public static string AlarmBell => "\uf78d";
        public static string AlarmLight => "\uf78e";
        public static string AndroidHead => "\uf78f";
        public static string CheckDecagram => "\uf790";
        public static string ArrowCollapseDown => "\uf791";
        public static string ArrowCollapseLeft => "\uf792";
        public static string ArrowCollapseRight => "\uf793";
        public static string ArrowCollapseUp => "\uf794";
        public static string ArrowExpandDown => "\uf795";
        public static string ArrowExpandLeft => "\uf796";
        public static string ArrowExpandRight => "\uf797";
        public static string ArrowExpandUp => "\uf798";
        public static string BookLock => "\uf799";
        public static string BookLockOpen => "\uf79a";
        public static string BusArticulatedEnd => "\uf79b";
        public static string BusArticulatedFront => "\uf79c";
        public static string BusDoubleDecker => "\uf79d";
        public static string BusSchool => "\uf79e";
        public static string BusSide => "\uf79f";
        public static string CameraGopro => "\uf7a0";
        public static string CameraMeteringCenter => "\uf7a1";
        public static string CameraMeteringMatrix => "\uf7a2";
        public static string CameraMeteringPartial => "\uf7a3";
        public static string CameraMeteringSpot => "\uf7a4";
        public static string Cannabis => "\uf7a5";
        public static string CarConvertible => "\uf7a6";
        public static string CarEstate => "\uf7a7";
        public static string CarHatchback => "\uf7a8";
        public static string CarPickup => "\uf7a9";
        public static string CarSide => "\uf7aa";
        public static string CarSports => "\uf7ab";
        public static string Caravan => "\uf7ac";
        public static string Cctv => "\uf7ad";
        public static string ChartDonut => "\uf7ae";
        public static string ChartDonutVariant => "\uf7af";
        public static string ChartLineVariant => "\uf7b0";
        public static string ChiliHot => "\uf7b1";
        public static string ChiliMedium => "\uf7b2";
        public static string ChiliMild => "\uf7b3";
        public static string CloudBraces => "\uf7b4";
        public static string CloudTags => "\uf7b5";
        public static string ConsoleLine => "\uf7b6";
        public static string Corn => "\uf7b7";
        public static string CurrencyChf => "\uf7b8";
        public static string CurrencyCny => "\uf7b9";
        public static string CurrencyEth => "\uf7ba";
        /// <summary>
        /// U+F7BB has no member: CurrencyEth holds F7BA and CurrencyKrw jumps to F7BC. Together
        /// with F764 and F765, it is one of three values between the first and last property here
        /// that have no name.
        /// </summary>
        public static string CurrencyKrw => "\uf7bc";
        public static string CurrencySign => "\uf7bd";
        public static string CurrencyTwd => "\uf7be";
        public static string DesktopClassic => "\uf7bf";
        public static string DipSwitch => "\uf7c0";
        public static string Donkey => "\uf7c1";
        public static string DotsHorizontalCircle => "\uf7c2";
        public static string DotsVerticalCircle => "\uf7c3";
        public static string EarHearing => "\uf7c4";
        public static string Elephant => "\uf7c5";
        public static string Eventbrite => "\uf7c6";
        public static string FoodCroissant => "\uf7c7";
        public static string Forklift => "\uf7c8";
        public static string Fuel => "\uf7c9";
        public static string Gesture => "\uf7ca";
        public static string GoogleAnalytics => "\uf7cb";
        public static string GoogleAssistant => "\uf7cc";
        public static string HeadphonesOff => "\uf7cd";
        public static string HighDefinition => "\uf7ce";
        public static string HomeAssistant => "\uf7cf";
        public static string HomeAutomation => "\uf7d0";
        /// <summary>
        /// A member can be interpolated directly, as $"{MaterialIcons.HomeCircle} Home", which
        /// gives the code point followed by a space and the word. The escape is resolved when the
        /// code compiles, so nothing is parsed at run time.
        /// </summary>
        public static string HomeCircle => "\uf7d1";
        public static string LanguageGo => "\uf7d2";
        public static string LanguageR => "\uf7d3";
        public static string LavaLamp => "\uf7d4";
        public static string LedStrip => "\uf7d5";
        public static string Locker => "\uf7d6";
        public static string LockerMultiple => "\uf7d7";
        public static string MapMarkerOutline => "\uf7d8";
        public static string Metronome => "\uf7d9";
        public static string MetronomeTick => "\uf7da";
        public static string MicroSd => "\uf7db";
        public static string Mixer => "\uf7dc";
        /// <summary>
        /// MovieRoll holds the highest value here, U+F7DD (decimal 63453). From U+F645 to U+F7DD is
        /// 0x198 + 1 = 409 code points. Taking away the three with no member (F764, F765, F7BB)
        /// leaves the 406 properties declared from FileTree down to this one.
        /// </summary>
        public static string MovieRoll => "\uf7dd";

    }
}

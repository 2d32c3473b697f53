namespace Obbezo.WM.Models.Classes;

public partial class MaterialIcons
{

    /// <summary>
    /// Each member is a static, expression-bodied, get-only property rather than a const field, so
    /// its value is not a compile-time constant. It cannot serve as an attribute argument, a switch
    /// case label, a constant pattern or a default parameter value. The getter returns the same
    /// interned string literal on every read, so two reads of Jeepney are equal both by reference
    /// and by value.
    /// </summary>
    public static string Jeepney => "\uF302";
    public static string Jira => "\uF303";
    public static string Jsfiddle => "\uF304";
    public static string Keg => "\uF305";
    public static string Key => "\uF306";
    public static string KeyChange => "\uF307";
    public static string KeyMinus => "\uF308";
    public static string KeyPlus => "\uF309";
    public static string KeyRemove => "\uF30A";
    public static string KeyVariant => "\uF30B";
    public static string Keyboard => "\uF30C";
    public static string KeyboardBackspace => "\uF30D";
    public static string KeyboardCaps => "\uF30E";
    public static string KeyboardClose => "\uF30F";
    public static string KeyboardOff => "\uF310";
    public static string KeyboardReturn => "\uF311";
    public static string KeyboardTab => "\uF312";
    public static string KeyboardVariant => "\uF313";
    public static string Kodi => "\uF314";
    public static string Label => "\uF315";
    public static string LabelOutline => "\uF316";
    public static string Lan => "\uF317";
    public static string LanConnect => "\uF318";
    public static string LanDisconnect => "\uF319";
    public static string LanPending => "\uF31A";
    /// <summary>
    /// Concatenation keeps the icon as exactly one char: LanguageCsharp + " C#" has Length 4, with
    /// the icon at index 0 and the text at indices 1 to 3. Trimming or substring code that counts
    /// characters treats the icon as a single one of them.
    /// </summary>
    public static string LanguageCsharp => "\uF31B";
    public static string LanguageCss3 => "\uF31C";
    public static string LanguageHtml5 => "\uF31D";
    public static string LanguageJavascript => "\uF31E";
    public static string LanguagePhp => "\uF31F";
    public static string LanguagePython => "\uF320";
    public static string LanguagePythonText => "\uF321";
    public static string Laptop => "\uF322";
    public static string LaptopChromebook => "\uF323";
    public static string LaptopMac => "\uF324";
    public static string LaptopWindows => "\uF325";
    public static string Lastfm => "\uF326";
    public static string Launch => "\uF327";
    public static string Layers => "\uF328";
    public static string LayersOff => "\uF329";
    public static string Leaf => "\uF32A";
    public static string LedOff => "\uF32B";
    public static string LedOn => "\uF32C";
    public static string LedOutline => "\uF32D";
    public static string LedVariantOff => "\uF32E";
    public static string LedVariantOn => "\uF32F";
    public static string LedVariantOutline => "\uF330";
    public static string Library => "\uF331";
    public static string LibraryBooks => "\uF332";
    public static string LibraryMusic => "\uF333";
    public static string LibraryPlus => "\uF334";
    public static string Lightbulb => "\uF335";
    public static string LightbulbOutline => "\uF336";
    public static string Link => "\uF337";
    public static string LinkOff => "\uF338";
    public static string LinkVariant => "\uF339";
    public static string LinkVariantOff => "\uF33A";
    public static string Linkedin => "\uF33B";
    public static string LinkedinBox => "\uF33C";
    public static string Linux => "\uF33D";
    public static string Lock => "\uF33E";
    public static string LockOpen => "\uF33F";
    public static string LockOpenOutline => "\uF340";
    public static string LockOutline => "\uF341";
    public static string Login => "\uF342";
    public static string Logout => "\uF343";
    public static string Looks => "\uF344";
    public static string Loupe => "\uF345";
    public static string Lumx => "\uF346";
    public static string Magnet => "\uF347";
    public static string MagnetOn => "\uF348";
    public static string Magnify => "\uF349";
    public static string MagnifyMinus => "\uF34A";
    public static string MagnifyPlus => "\uF34B";
    public static string MailRu => "\uF34C";
    public static string Map => "\uF34D";
    public static string MapMarker => "\uF34E";
    public static string MapMarkerCircle => "\uF34F";
    public static string MapMarkerMultiple => "\uF350";
    public static string MapMarkerOff => "\uF351";
    public static string MapMarkerRadius => "\uF352";
    public static string Margin => "\uF353";
    public static string Markdown => "\uF354";
    public static string MarkerCheck => "\uF355";
    public static string GlassCocktail => "\uF356";
    public static string MaterialUi => "\uF357";
    public static string MathCompass => "\uF358";
    public static string Maxcdn => "\uF359";
    public static string Medium => "\uF35A";
    public static string Memory => "\uF35B";
    public static string Menu => "\uF35C";
    public static string MenuDown => "\uF35D";
    public static string MenuLeft => "\uF35E";
    public static string MenuRight => "\uF35F";
    public static string MenuUp => "\uF360";
    public static string Message => "\uF361";
    public static string MessageAlert => "\uF362";
    public static string MessageDraw => "\uF363";
    public static string MessageImage => "\uF364";
    public static string MessageOutline => "\uF365";
    public static string MessageProcessing => "\uF366";
    public static string MessageReply => "\uF367";
    public static string MessageReplyText => "\uF368";
    public static string MessageText => "\uF369";
    public static string MessageTextOutline => "\uF36A";
    public static string MessageVideo => "\uF36B";
    public static string Microphone => "\uF36C";
    public static string MicrophoneOff => "\uF36D";
    public static string MicrophoneOutline => "\uF36E";
    public static string MicrophoneSettings => "\uF36F";
    public static string MicrophoneVariant => "\uF370";
    public static string MicrophoneVariantOff => "\uF371";
    public static string Microsoft => "\uF372";
    public static string Minecraft => "\uF373";
    public static string Minus => "\uF374";
    public static string MinusBox => "\uF375";
    public static string MinusCircle => "\uF376";
    public static string MinusCircleOutline => "\uF377";
    public static string MinusNetwork => "\uF378";
    public static string Monitor => "\uF379";
    public static string MonitorMultiple => "\uF37A";
    public static string More => "\uF37B";
    public static string Motorbike => "\uF37C";
    public static string Mouse => "\uF37D";
    public static string MouseOff => "\uF37E";
    public static string MouseVariant => "\uF37F";
    public static string MouseVariantOff => "\uF380";
    public static string Movie => "\uF381";
    public static string Multiplication => "\uF382";
    public static string MultiplicationBox => "\uF383";
    public static string MusicBox => "\uF384";
    public static string MusicBoxOutline => "\uF385";
    public static string MusicCircle => "\uF386";
    public static string MusicNote => "\uF387";
    public static string MusicNoteHalf => "\uF389";
    public static string MusicNoteOff => "\uF38A";
    public static string MusicNoteQuarter => "\uF38B";
    public static string MusicNoteSixteenth => "\uF38C";
    public static string MusicNoteWhole => "\uF38D";
    public static string Nature => "\uF38E";
    public static string NaturePeople => "\uF38F";
    public static string Navigation => "\uF390";
    public static string Needle => "\uF391";
    public static string SmokeDetector => "\uF392";
    public static string Thermostat => "\uF393";
    public static string NewBox => "\uF394";
    public static string Newspaper => "\uF395";
    public static string Nfc => "\uF396";
    public static string NfcTap => "\uF397";
    public static string NfcVariant => "\uF398";
    public static string Nodejs => "\uF399";
    public static string Note => "\uF39A";
    public static string NoteOutline => "\uF39B";
    public static string NotePlus => "\uF39C";
    public static string NotePlusOutline => "\uF39D";
    public static string NoteText => "\uF39E";
    public static string NotificationClearAll => "\uF39F";
    public static string Numeric => "\uF3A0";
    public static string Numeric0Box => "\uF3A1";
    public static string Numeric0BoxMultipleOutline => "\uF3A2";
    public static string Numeric0BoxOutline => "\uF3A3";
    public static string Numeric1Box => "\uF3A4";
    public static string Numeric1BoxMultipleOutline => "\uF3A5";
    public static string Numeric1BoxOutline => "\uF3A6";
    public static string Numeric2Box => "\uF3A7";
    public static string Numeric2BoxMultipleOutline => "\uF3A8";
    public static string Numeric2BoxOutline => "\uF3A9";
    public static string Numeric3Box => "\uF3AA";
    public static string Numeric3BoxMultipleOutline => "\uF3AB";
    public static string Numeric3BoxOutline => "\uF3AC";
    public static string Numeric4Box => "\uF3AD";
    public static string Numeric4BoxMultipleOutline => "\uF3AE";
    public static string Numeric4BoxOutline => "\uF3AF";
    public static string Numeric5Box => "\uF3B0";
    public static string Numeric5BoxMultipleOutline => "\uF3B1";
    public static string Numeric5BoxOutline => "\uF3B2";
    public static string Numeric6Box => "\uF3B3";
    public static string Numeric6BoxMultipleOutline => "\uF3B4";
    public static string Numeric6BoxOutline => "\uF3B5";
    public static string Numeric7Box => "\uF3B6";
    public static string Numeric7BoxMultipleOutline => "\uF3B7";
    public static string Numeric7BoxOutline => "\uF3B8";
    public static string Numeric8Box => "\uF3B9";
    public static string Numeric8BoxMultipleOutline => "\uF3BA";
    public static string Numeric8BoxOutline => "\uF3BB";
    public static string Numeric9Box => "\uF3BC";
    public static string Numeric9BoxMultipleOutline => "\uF3BD";
    public static string Numeric9BoxOutline => "\uF3BE";
    /// <summary>
    /// The 9Plus group keeps the same stride as if it were a tenth digit: 0xF3A1 + 3 × 10 = 0xF3BF.
    /// </summary>
    public static string Numeric9PlusBox => "\uF3BF";
    public static string Numeric9PlusBoxMultipleOutline => "\uF3C0";
    public static string Numeric9PlusBoxOutline => "\uF3C1";
    public static string Nutrition => "\uF3C2";
    public static string Octagon => "\uF3C3";
    public static string OctagonOutline => "\uF3C4";
    public static string Odnoklassniki => "\uF3C5";
    public static string Office => "\uF3C6";
    public static string Oil => "\uF3C7";
    public static string OilTemperature => "\uF3C8";
    public static string Omega => "\uF3C9";
    public static string Onedrive => "\uF3CA";
    public static string OpenInApp => "\uF3CB";
    public static string OpenInNew => "\uF3CC";
    public static string Openid => "\uF3CD";
    public static string Opera => "\uF3CE";
    public static string Ornament => "\uF3CF";
    public static string OrnamentVariant => "\uF3D0";
    public static string InboxArrowUp => "\uF3D1";
    public static string Owl => "\uF3D2";
    public static string Package => "\uF3D3";
    public static string PackageDown => "\uF3D4";
    public static string PackageUp => "\uF3D5";
    public static string PackageVariant => "\uF3D6";
    public static string PackageVariantClosed => "\uF3D7";
    public static string Palette => "\uF3D8";
    public static string PaletteAdvanced => "\uF3D9";
    public static string Panda => "\uF3DA";
    public static string Pandora => "\uF3DB";
    public static string Panorama => "\uF3DC";
    public static string PanoramaFisheye => "\uF3DD";
    public static string PanoramaHorizontal => "\uF3DE";
    public static string PanoramaVertical => "\uF3DF";
    public static string PanoramaWideAngle => "\uF3E0";
    public static string PaperCutVertical => "\uF3E1";
    public static string Paperclip => "\uF3E2";
    public static string Parking => "\uF3E3";
    public static string Pause => "\uF3E4";
    public static string PauseCircle => "\uF3E5";
    public static string PauseCircleOutline => "\uF3E6";
    public static string PauseOctagon => "\uF3E7";
    public static string PauseOctagonOutline => "\uF3E8";
    public static string Paw => "\uF3E9";
    public static string Pen => "\uF3EA";
    public static string Pencil => "\uF3EB";
    public static string PencilBox => "\uF3EC";
    public static string PencilBoxOutline => "\uF3ED";
    public static string PencilLock => "\uF3EE";
    public static string PencilOff => "\uF3EF";
    public static string Percent => "\uF3F0";
    public static string Pharmacy => "\uF3F1";
    public static string Phone => "\uF3F2";
    public static string PhoneBluetooth => "\uF3F3";
    public static string PhoneForward => "\uF3F4";
    public static string PhoneHangup => "\uF3F5";
    public static string PhoneInTalk => "\uF3F6";
    public static string PhoneIncoming => "\uF3F7";
    public static string PhoneLock => "\uF3F8";
    public static string PhoneLog => "\uF3F9";
    public static string PhoneMissed => "\uF3FA";
    public static string PhoneOutgoing => "\uF3FB";
    public static string PhonePaused => "\uF3FC";
    public static string PhoneSettings => "\uF3FD";
    public static string PhoneVoip => "\uF3FE";
    public static string Pi => "\uF3FF";
    public static string PiBox => "\uF400";
    public static string Pig => "\uF401";
    public static string Pill => "\uF402";
    public static string Pin => "\uF403";
    public static string PinOff => "\uF404";
    public static string PineTree => "\uF405";
    public static string PineTreeBox => "\uF406";
    public static string Pinterest => "\uF407";
    public static string PinterestBox => "\uF408";
    public static string Pizza => "\uF409";
    public static string Play => "\uF40A";
    public static string PlayBoxOutline => "\uF40B";
    public static string PlayCircle => "\uF40C";
    public static string PlayCircleOutline => "\uF40D";
    public static string PlayPause => "\uF40E";
    public static string PlayProtectedContent => "\uF40F";
    public static string PlaylistMinus => "\uF410";
    public static string PlaylistPlay => "\uF411";
    public static string PlaylistPlus => "\uF412";
    public static string PlaylistRemove => "\uF413";
    public static string Playstation => "\uF414";
    public static string Plus => "\uF415";
    public static string PlusBox => "\uF416";
    public static string PlusCircle => "\uF417";
    public static string PlusCircleMultipleOutline => "\uF418";
    public static string PlusCircleOutline => "\uF419";
    public static string PlusNetwork => "\uF41A";
    public static string PlusOne => "\uF41B";
    public static string Pocket => "\uF41C";
    public static string Pokeball => "\uF41D";
    public static string Polaroid => "\uF41E";
    public static string Poll => "\uF41F";
    public static string PollBox => "\uF420";
    public static string Polymer => "\uF421";
    public static string Popcorn => "\uF422";
    public static string Pound => "\uF423";
    public static string PoundBox => "\uF424";
    public static string Power => "\uF425";
    public static string PowerSettings => "\uF426";
    public static string PowerSocket => "\uF427";
    public static string Presentation => "\uF428";
    public static string PresentationPlay => "\uF429";
    public static string Printer => "\uF42A";
    /// <summary>
    /// Names such as Printer3d and Rotate3dVariant keep a lower-case d after the digit. C#
    /// identifiers are case-sensitive, so callers must spell them exactly; Printer3D would not
    /// compile.
    /// </summary>
    public static string Printer3d => "\uF42B";
    public static string PrinterAlert => "\uF42C";
    public static string ProfessionalHexagon => "\uF42D";
    public static string Projector => "\uF42E";
    public static string ProjectorScreen => "\uF42F";
    public static string Pulse => "\uF430";
    public static string Puzzle => "\uF431";
    public static string Qrcode => "\uF432";
    public static string QrcodeScan => "\uF433";
    public static string Quadcopter => "\uF434";
    public static string QualityHigh => "\uF435";
    public static string Quicktime => "\uF436";
    public static string Radar => "\uF437";
    public static string Radiator => "\uF438";
    public static string Radio => "\uF439";
    public static string RadioHandheld => "\uF43A";
    public static string RadioTower => "\uF43B";
    public static string Radioactive => "\uF43C";
    public static string RadioboxMarked => "\uF43E";
    public static string RaspberryPi => "\uF43F";
    public static string RayEnd => "\uF440";
    public static string RayEndArrow => "\uF441";
    public static string RayStart => "\uF442";
    public static string RayStartArrow => "\uF443";
    public static string RayStartEnd => "\uF444";
    public static string RayVertex => "\uF445";
    public static string Lastpass => "\uF446";
    public static string Read => "\uF447";
    public static string YoutubeTv => "\uF448";
    public static string Receipt => "\uF449";
    public static string Record => "\uF44A";
    public static string RecordRec => "\uF44B";
    public static string Recycle => "\uF44C";
    public static string Reddit => "\uF44D";
    public static string Redo => "\uF44E";
    public static string RedoVariant => "\uF44F";
    public static string Refresh => "\uF450";
    public static string Regex => "\uF451";
    public static string RelativeScale => "\uF452";
    public static string Reload => "\uF453";
    public static string Remote => "\uF454";
    public static string RenameBox => "\uF455";
    public static string Repeat => "\uF456";
    public static string RepeatOff => "\uF457";
    public static string RepeatOnce => "\uF458";
    public static string Replay => "\uF459";
    public static string Reply => "\uF45A";
    public static string ReplyAll => "\uF45B";
    public static string Reproduction => "\uF45C";
    public static string ResizeBottomRight => "\uF45D";
    public static string Responsive => "\uF45E";
    public static string Rewind => "\uF45F";
    public static string Ribbon => "\uF460";
    public static string Road => "\uF461";
    public static string RoadVariant => "\uF462";
    public static string Rocket => "\uF463";
    public static string Rotate3dVariant => "\uF464";
    public static string RotateLeft => "\uF465";
    public static string RotateLeftVariant => "\uF466";
    public static string RotateRight => "\uF467";
    public static string RotateRightVariant => "\uF468";
    public static string RouterWireless => "\uF469";
    public static string Routes => "\uF46A";
    public static string Rss => "\uF46B";
    public static string RssBox => "\uF46C";
    public static string Ruler => "\uF46D";
    public static string RunFast => "\uF46E";
    public static string Sale => "\uF46F";
    public static string Satellite => "\uF470";
    public static string SatelliteVariant => "\uF471";
    public static string Scale => "\uF472";
    public static string ScaleBathroom => "\uF473";
    public static string School => "\uF474";
    public static string ScreenRotation => "\uF475";
    public static string ScreenRotationLock => "\uF476";
    public static string Screwdriver => "\uF477";
    public static string ScriptOutline => "\uF478";
    public static string Sd => "\uF479";
    public static string Seal => "\uF47A";
    public static string SeatFlat => "\uF47B";
    public static string SeatFlatAngled => "\uF47C";
    public static string SeatIndividualSuite => "\uF47D";
    public static string SeatLegroomExtra => "\uF47E";
    public static string SeatLegroomNormal => "\uF47F";
    public static string SeatLegroomReduced => "\uF480";
    public static string SeatReclineExtra => "\uF481";
    public static string SeatReclineNormal => "\uF482";
    public static string Security => "\uF483";
    public static string SecurityNetwork => "\uF484";
    public static string Select => "\uF485";
    public static string SelectAll => "\uF486";
    public static string SelectInverse => "\uF487";
    public static string SelectOff => "\uF488";
    public static string Selection => "\uF489";
    public static string Send => "\uF48A";
    public static string Server => "\uF48B";
    public static string ServerMinus => "\uF48C";
    public static string ServerNetwork => "\uF48D";
    public static string ServerNetworkOff => "\uF48E";
    public static string ServerOff => "\uF48F";
    public static string ServerPlus => "\uF490";
    public static string ServerRemove => "\uF491";
    public static string ServerSecurity => "\uF492";
    /// <summary>
    /// Short common names such as Settings, Select and Send are read through the class name, as in
    /// MaterialIcons.Settings, unless a using static directive imports them. Even with that
    /// directive, a member of the same name in the caller's own type is found first and hides this
    /// one.
    /// </summary>
    public static string Settings => "\uF493";
    public static string SettingsBox => "\uF494";
    public static string ShapePlus => "\uF495";
    public static string Share => "\uF496";
    public static string ShareVariant => "\uF497";
    public static string Shield => "\uF498";
    public static string ShieldOutline => "\uF499";
    public static string Shopping => "\uF49A";
    public static string ShoppingMusic => "\uF49B";
    public static string Shredder => "\uF49C";
    public static string Shuffle => "\uF49D";
    public static string ShuffleDisabled => "\uF49E";
    public static string ShuffleVariant => "\uF49F";
    public static string Sigma => "\uF4A0";
    public static string SignCaution => "\uF4A1";
    public static string Signal => "\uF4A2";
    public static string Silverware => "\uF4A3";
    public static string SilverwareFork => "\uF4A4";

}

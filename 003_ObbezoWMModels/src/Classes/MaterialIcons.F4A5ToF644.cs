/*
 * Maps readable names to one-character strings, so callers can put an icon glyph into text by name
 * instead of typing a private-use code point. Each static get-only property returns a string
 * literal built with a \U escape. The properties are listed in rising code-point order from U+F4A5
 * to U+F644: 412 of them, with four code points in that span left without a member. The class is
 * declared partial, so these members join a single MaterialIcons type at compile time. No state is
 * shared and no call order matters, since each property can be read at any time without an
 * instance.
 */
namespace Obbezo.WM.Models.Classes
{
    public partial class MaterialIcons
    {

        /// <summary>
        /// Reading this property evaluates the literal "\U0000F4A5" each time. The eight-digit \U
        /// escape names one code point, and because 0xF4A5 is below 0x10000 it becomes a single
        /// UTF-16 char, so SilverwareSpoon.Length is 1 and (int)SilverwareSpoon[0] is 0xF4A5. That
        /// code point lies in the Basic Multilingual Plane private use area, U+E000 through U+F8FF,
        /// which has no standard meaning. The string therefore carries no glyph by itself: what
        /// appears depends on the font the text is rendered with.
        /// </summary>
        public static string SilverwareSpoon => "\U0000F4A5";
        /// <summary>
        /// These are expression-bodied properties, not const fields, so none of them is a
        /// compile-time constant. They cannot appear in attribute arguments, switch case labels or
        /// default parameter values; code that needs one there must repeat the literal. In every
        /// other use, reading one is the same as reading the literal, and because C# interns string
        /// literals, each read returns the same string instance.
        /// </summary>
        public static string SilverwareVariant => "\U0000F4A6";
        public static string Sim => "\U0000F4A7";
        public static string SimAlert => "\U0000F4A8";
        public static string SimOff => "\U0000F4A9";
        /// <summary>
        /// Callers get a glyph by member access alone. For example, $"{MaterialIcons.Sitemap} Map"
        /// yields a string whose first char is U+F4AA, followed by a space and the word. The icon
        /// and the label then share whatever font the control applies, and the icon shows only if
        /// that font maps U+F4AA.
        /// </summary>
        public static string Sitemap => "\U0000F4AA";
        public static string SkipBackward => "\U0000F4AB";
        public static string SkipForward => "\U0000F4AC";
        public static string SkipNext => "\U0000F4AD";
        public static string SkipPrevious => "\U0000F4AE";
        public static string Skype => "\U0000F4AF";
        public static string SkypeBusiness => "\U0000F4B0";
        public static string Slack => "\U0000F4B1";
        public static string Sleep => "\U0000F4B2";
        public static string SleepOff => "\U0000F4B3";
        public static string Smoking => "\U0000F4B4";
        public static string SmokingOff => "\U0000F4B5";
        public static string Snapchat => "\U0000F4B6";
        public static string Snowman => "\U0000F4B7";
        public static string Soccer => "\U0000F4B8";
        public static string Sofa => "\U0000F4B9";
        /// <summary>
        /// Names that share a stem, such as Sort and its variants, sit on neighbouring code points
        /// only because the list follows code points. The code attaches no link between them:
        /// SortAscending and SortDescending are separate strings whose only char differs, 0xF4BC
        /// against 0xF4BD.
        /// </summary>
        public static string Sort => "\U0000F4BA";
        public static string SortAlphabetical => "\U0000F4BB";
        public static string SortAscending => "\U0000F4BC";
        public static string SortDescending => "\U0000F4BD";
        public static string SortNumeric => "\U0000F4BE";
        public static string SortVariant => "\U0000F4BF";
        public static string Soundcloud => "\U0000F4C0";
        public static string SourceFork => "\U0000F4C1";
        public static string SourcePull => "\U0000F4C2";
        public static string Speaker => "\U0000F4C3";
        public static string SpeakerOff => "\U0000F4C4";
        public static string Speedometer => "\U0000F4C5";
        public static string Spellcheck => "\U0000F4C6";
        public static string Spotify => "\U0000F4C7";
        public static string Spotlight => "\U0000F4C8";
        public static string SpotlightBeam => "\U0000F4C9";
        public static string SquareInc => "\U0000F4CA";
        public static string SquareIncCash => "\U0000F4CB";
        public static string StackOverflow => "\U0000F4CC";
        public static string Stairs => "\U0000F4CD";
        /// <summary>
        /// Comparing text against one of these properties with == or string.Equals without options
        /// compares chars ordinally. A match therefore means the text is exactly the one char
        /// U+F4CE, with nothing before or after it.
        /// </summary>
        public static string Star => "\U0000F4CE";
        public static string StarCircle => "\U0000F4CF";
        public static string StarHalf => "\U0000F4D0";
        public static string StarOff => "\U0000F4D1";
        public static string StarOutline => "\U0000F4D2";
        public static string Steam => "\U0000F4D3";
        public static string Steering => "\U0000F4D4";
        public static string StepBackward => "\U0000F4D5";
        /// <summary>
        /// A trailing digit in a name, as in StepBackward2, is only part of the identifier. The
        /// value still follows the running code-point order, here U+F4D6, right after StepBackward
        /// at U+F4D5.
        /// </summary>
        public static string StepBackward2 => "\U0000F4D6";
        public static string StepForward => "\U0000F4D7";
        public static string StepForward2 => "\U0000F4D8";
        public static string Stethoscope => "\U0000F4D9";
        public static string Stocking => "\U0000F4DA";
        public static string Stop => "\U0000F4DB";
        public static string Store => "\U0000F4DC";
        public static string Store24Hour => "\U0000F4DD";
        public static string Stove => "\U0000F4DE";
        public static string SubwayVariant => "\U0000F4DF";
        public static string Sunglasses => "\U0000F4E0";
        public static string SwapHorizontal => "\U0000F4E1";
        public static string SwapVertical => "\U0000F4E2";
        public static string Swim => "\U0000F4E3";
        public static string Switch => "\U0000F4E4";
        public static string Sword => "\U0000F4E5";
        public static string Sync => "\U0000F4E6";
        public static string SyncAlert => "\U0000F4E7";
        public static string SyncOff => "\U0000F4E8";
        public static string Tab => "\U0000F4E9";
        public static string TabUnselected => "\U0000F4EA";
        public static string Table => "\U0000F4EB";
        public static string TableColumnPlusAfter => "\U0000F4EC";
        public static string TableColumnPlusBefore => "\U0000F4ED";
        public static string TableColumnRemove => "\U0000F4EE";
        public static string TableColumnWidth => "\U0000F4EF";
        public static string TableEdit => "\U0000F4F0";
        public static string TableLarge => "\U0000F4F1";
        public static string TableRowHeight => "\U0000F4F2";
        public static string TableRowPlusAfter => "\U0000F4F3";
        public static string TableRowPlusBefore => "\U0000F4F4";
        public static string TableRowRemove => "\U0000F4F5";
        public static string Tablet => "\U0000F4F6";
        public static string TabletAndroid => "\U0000F4F7";
        public static string TabletIpad => "\U0000F4F8";
        public static string Tag => "\U0000F4F9";
        public static string TagFaces => "\U0000F4FA";
        public static string TagMultiple => "\U0000F4FB";
        public static string TagOutline => "\U0000F4FC";
        public static string TagTextOutline => "\U0000F4FD";
        public static string Target => "\U0000F4FE";
        public static string Taxi => "\U0000F4FF";
        public static string Teamviewer => "\U0000F500";
        public static string Telegram => "\U0000F501";
        public static string Television => "\U0000F502";
        public static string TelevisionGuide => "\U0000F503";
        public static string TemperatureCelsius => "\U0000F504";
        public static string TemperatureFahrenheit => "\U0000F505";
        public static string TemperatureKelvin => "\U0000F506";
        public static string TennisBall => "\U0000F507";
        /// <summary>
        /// Tent at U+F508 is followed by TextToSpeech at U+F50A, so no member here returns U+F509.
        /// Before this point, a member's zero-based position in the list equals its offset from
        /// U+F4A5: Tent is at position 99 with offset 0x63, which is 99. From TextToSpeech on, the
        /// offset runs one ahead, position 100 against offset 0x65, which is 101. Mapping positions
        /// to code points by arithmetic does not hold across this spot.
        /// </summary>
        public static string Tent => "\U0000F508";
        public static string TextToSpeech => "\U0000F50A";
        public static string TextToSpeechOff => "\U0000F50B";
        public static string Texture => "\U0000F50C";
        public static string Theater => "\U0000F50D";
        public static string ThemeLightDark => "\U0000F50E";
        public static string Thermometer => "\U0000F50F";
        public static string ThermometerLines => "\U0000F510";
        public static string ThumbDown => "\U0000F511";
        public static string ThumbDownOutline => "\U0000F512";
        public static string ThumbUp => "\U0000F513";
        public static string ThumbUpOutline => "\U0000F514";
        public static string ThumbsUpDown => "\U0000F515";
        public static string Ticket => "\U0000F516";
        public static string TicketAccount => "\U0000F517";
        public static string TicketConfirmation => "\U0000F518";
        public static string Tie => "\U0000F519";
        public static string Timelapse => "\U0000F51A";
        public static string Timer => "\U0000F51B";
        /// <summary>
        /// Timer10 comes before Timer3 because the list follows code points, U+F51C then U+F51D,
        /// not name order. The order of declarations has no effect at run time, since each property
        /// is reached by name and returns its own literal.
        /// </summary>
        public static string Timer10 => "\U0000F51C";
        public static string Timer3 => "\U0000F51D";
        public static string TimerOff => "\U0000F51E";
        public static string TimerSand => "\U0000F51F";
        public static string Timetable => "\U0000F520";
        public static string ToggleSwitch => "\U0000F521";
        public static string ToggleSwitchOff => "\U0000F522";
        public static string Tooltip => "\U0000F523";
        public static string TooltipEdit => "\U0000F524";
        public static string TooltipImage => "\U0000F525";
        public static string TooltipOutline => "\U0000F526";
        public static string TooltipPlusOutline => "\U0000F527";
        public static string TooltipText => "\U0000F528";
        public static string ToothOutline => "\U0000F529";
        public static string Tor => "\U0000F52A";
        public static string TrafficLight => "\U0000F52B";
        public static string Train => "\U0000F52C";
        public static string Tram => "\U0000F52D";
        public static string Transcribe => "\U0000F52E";
        public static string TranscribeClose => "\U0000F52F";
        public static string TransferRight => "\U0000F530";
        public static string Tree => "\U0000F531";
        public static string Trello => "\U0000F532";
        public static string TrendingDown => "\U0000F533";
        public static string TrendingNeutral => "\U0000F534";
        public static string TrendingUp => "\U0000F535";
        public static string Triangle => "\U0000F536";
        public static string TriangleOutline => "\U0000F537";
        public static string Trophy => "\U0000F538";
        public static string TrophyAward => "\U0000F539";
        public static string TrophyOutline => "\U0000F53A";
        public static string TrophyVariant => "\U0000F53B";
        public static string TrophyVariantOutline => "\U0000F53C";
        public static string Truck => "\U0000F53D";
        public static string TruckDelivery => "\U0000F53E";
        public static string TshirtCrewOutline => "\U0000F53F";
        public static string TshirtVOutline => "\U0000F540";
        public static string Tumblr => "\U0000F541";
        public static string TumblrReblog => "\U0000F542";
        public static string Twitch => "\U0000F543";
        public static string Twitter => "\U0000F544";
        public static string TwitterBox => "\U0000F545";
        public static string TwitterCircle => "\U0000F546";
        public static string TwitterRetweet => "\U0000F547";
        public static string Ubuntu => "\U0000F548";
        public static string Umbraco => "\U0000F549";
        public static string Umbrella => "\U0000F54A";
        public static string UmbrellaOutline => "\U0000F54B";
        /// <summary>
        /// .NET strings are immutable, so a caller that receives Undo cannot change the glyph other
        /// callers see. The only way to change what every use of a name shows is to edit its
        /// literal here, and that edit reaches every place that reads the property.
        /// </summary>
        public static string Undo => "\U0000F54C";
        public static string UndoVariant => "\U0000F54D";
        public static string UnfoldLessHorizontal => "\U0000F54E";
        public static string UnfoldMoreHorizontal => "\U0000F54F";
        public static string Ungroup => "\U0000F550";
        public static string Untappd => "\U0000F551";
        public static string Upload => "\U0000F552";
        public static string Usb => "\U0000F553";
        public static string VectorArrangeAbove => "\U0000F554";
        public static string VectorArrangeBelow => "\U0000F555";
        public static string VectorCircle => "\U0000F556";
        public static string VectorCircleVariant => "\U0000F557";
        public static string VectorCombine => "\U0000F558";
        public static string VectorCurve => "\U0000F559";
        public static string VectorDifference => "\U0000F55A";
        public static string VectorDifferenceAb => "\U0000F55B";
        public static string VectorDifferenceBa => "\U0000F55C";
        public static string VectorIntersection => "\U0000F55D";
        public static string VectorLine => "\U0000F55E";
        public static string VectorPoint => "\U0000F55F";
        public static string VectorPolygon => "\U0000F560";
        public static string VectorPolyline => "\U0000F561";
        public static string VectorSelection => "\U0000F562";
        public static string VectorTriangle => "\U0000F563";
        public static string VectorUnion => "\U0000F564";
        /// <summary>
        /// ShieldCheck sits among the Vector names because its code point, U+F565, falls between
        /// VectorUnion at U+F564 and Vibrate at U+F566. If its literal were edited to match a
        /// neighbour's code point, two names would yield the same glyph, and the compiler would not
        /// report it.
        /// </summary>
        public static string ShieldCheck => "\U0000F565";
        /// <summary>
        /// Vibrate at U+F566 is followed by VideoSwitch at U+F569, so no member here returns U+F567
        /// or U+F568. Together with the earlier skipped code point, the offset from U+F4A5 now runs
        /// three ahead of a member's zero-based position. VideoSwitch is at position 193, while
        /// 0xF569 minus 0xF4A5 is 0xC4, or 196.
        /// </summary>
        public static string Vibrate => "\U0000F566";
        public static string VideoSwitch => "\U0000F569";
        public static string ViewAgenda => "\U0000F56A";
        public static string ViewArray => "\U0000F56B";
        public static string ViewCarousel => "\U0000F56C";
        public static string ViewColumn => "\U0000F56D";
        public static string ViewDashboard => "\U0000F56E";
        public static string ViewDay => "\U0000F56F";
        public static string ViewGrid => "\U0000F570";
        public static string ViewHeadline => "\U0000F571";
        public static string ViewList => "\U0000F572";
        public static string ViewModule => "\U0000F573";
        public static string ViewQuilt => "\U0000F574";
        public static string ViewStream => "\U0000F575";
        public static string ViewWeek => "\U0000F576";
        public static string Vimeo => "\U0000F577";
        public static string Venmo => "\U0000F578";
        public static string Vk => "\U0000F579";
        public static string VkBox => "\U0000F57A";
        public static string VkCircle => "\U0000F57B";
        public static string Vlc => "\U0000F57C";
        public static string Voicemail => "\U0000F57D";
        public static string VolumeHigh => "\U0000F57E";
        public static string VolumeLow => "\U0000F57F";
        public static string VolumeMedium => "\U0000F580";
        public static string VolumeOff => "\U0000F581";
        public static string Vpn => "\U0000F582";
        public static string Walk => "\U0000F583";
        public static string Wallet => "\U0000F584";
        public static string WalletGiftcard => "\U0000F585";
        public static string WalletMembership => "\U0000F586";
        public static string WalletTravel => "\U0000F587";
        public static string Wan => "\U0000F588";
        public static string Watch => "\U0000F589";
        public static string WatchExport => "\U0000F58A";
        public static string WatchImport => "\U0000F58B";
        public static string Water => "\U0000F58C";
        public static string WaterOff => "\U0000F58D";
        public static string WaterPercent => "\U0000F58E";
        public static string WaterPump => "\U0000F58F";
        public static string WeatherCloudy => "\U0000F590";
        /// <summary>
        /// None of these properties touches a resource, file or font at run time; a read only
        /// returns the literal. They can be read from any thread and as often as needed, for
        /// example once per row inside a list template.
        /// </summary>
        public static string WeatherFog => "\U0000F591";
        public static string WeatherHail => "\U0000F592";
        public static string WeatherLightning => "\U0000F593";
        public static string WeatherNight => "\U0000F594";
        public static string WeatherPartlyCloudy => "\U0000F595";
        public static string WeatherPouring => "\U0000F596";
        public static string WeatherRainy => "\U0000F597";
        public static string WeatherSnowy => "\U0000F598";
        public static string WeatherSunny => "\U0000F599";
        public static string WeatherSunset => "\U0000F59A";
        public static string WeatherSunsetDown => "\U0000F59B";
        public static string WeatherSunsetUp => "\U0000F59C";
        public static string WeatherWindy => "\U0000F59D";
        public static string WeatherWindyVariant => "\U0000F59E";
        public static string Web => "\U0000F59F";
        public static string Webcam => "\U0000F5A0";
        public static string Weight => "\U0000F5A1";
        public static string WeightKilogram => "\U0000F5A2";
        public static string Whatsapp => "\U0000F5A3";
        public static string WheelchairAccessibility => "\U0000F5A4";
        public static string WhiteBalanceAuto => "\U0000F5A5";
        public static string WhiteBalanceIncandescent => "\U0000F5A6";
        public static string WhiteBalanceIridescent => "\U0000F5A7";
        public static string WhiteBalanceSunny => "\U0000F5A8";
        public static string Wifi => "\U0000F5A9";
        public static string WifiOff => "\U0000F5AA";
        public static string Wii => "\U0000F5AB";
        public static string Wikipedia => "\U0000F5AC";
        public static string WindowClose => "\U0000F5AD";
        public static string WindowClosed => "\U0000F5AE";
        public static string WindowMaximize => "\U0000F5AF";
        public static string WindowMinimize => "\U0000F5B0";
        public static string WindowOpen => "\U0000F5B1";
        public static string WindowRestore => "\U0000F5B2";
        public static string Windows => "\U0000F5B3";
        public static string Wordpress => "\U0000F5B4";
        public static string Worker => "\U0000F5B5";
        public static string Wrap => "\U0000F5B6";
        public static string Wrench => "\U0000F5B7";
        public static string Wunderlist => "\U0000F5B8";
        public static string Xbox => "\U0000F5B9";
        public static string XboxController => "\U0000F5BA";
        public static string XboxControllerOff => "\U0000F5BB";
        public static string Xda => "\U0000F5BC";
        public static string Xing => "\U0000F5BD";
        public static string XingBox => "\U0000F5BE";
        public static string XingCircle => "\U0000F5BF";
        public static string Xml => "\U0000F5C0";
        public static string Yeast => "\U0000F5C1";
        public static string Yelp => "\U0000F5C2";
        public static string Youtube => "\U0000F5C3";
        public static string ZipBox => "\U0000F5C4";
        /// <summary>
        /// After ZipBox at U+F5C4, the names restart near the start of the alphabet with
        /// SurroundSound and VectorRectangle, while the code points keep rising. This shows the
        /// list is ordered by code point, not by name. A new entry keeps that order only if it is
        /// placed where its code point falls.
        /// </summary>
        public static string SurroundSound => "\U0000F5C5";
        public static string VectorRectangle => "\U0000F5C6";
        public static string PlaylistCheck => "\U0000F5C7";
        public static string FormatLineStyle => "\U0000F5C8";
        public static string FormatLineWeight => "\U0000F5C9";
        public static string Translate => "\U0000F5CA";
        public static string Voice => "\U0000F5CB";
        public static string Opacity => "\U0000F5CC";
        public static string NearMe => "\U0000F5CD";
        public static string ClockAlertOutline => "\U0000F5CE";
        public static string HumanPregnant => "\U0000F5CF";
        public static string Sticker => "\U0000F5D0";
        public static string ScaleBalance => "\U0000F5D1";
        public static string AccountCardDetails => "\U0000F5D2";
        public static string AccountMultipleMinus => "\U0000F5D3";
        public static string AirplaneLanding => "\U0000F5D4";
        public static string AirplaneTakeoff => "\U0000F5D5";
        public static string AlertCircleOutline => "\U0000F5D6";
        public static string Altimeter => "\U0000F5D7";
        public static string Animation => "\U0000F5D8";
        public static string BookMinus => "\U0000F5D9";
        public static string BookOpenPageVariant => "\U0000F5DA";
        public static string BookPlus => "\U0000F5DB";
        public static string Boombox => "\U0000F5DC";
        public static string Bullseye => "\U0000F5DD";
        public static string CommentRemove => "\U0000F5DE";
        public static string CameraOff => "\U0000F5DF";
        public static string CheckCircle => "\U0000F5E0";
        public static string CheckCircleOutline => "\U0000F5E1";
        public static string Candle => "\U0000F5E2";
        public static string ChartBubble => "\U0000F5E3";
        public static string CreditCardOff => "\U0000F5E4";
        public static string CupOff => "\U0000F5E5";
        public static string Copyright => "\U0000F5E6";
        public static string CursorText => "\U0000F5E7";
        public static string DeleteForever => "\U0000F5E8";
        public static string DeleteSweep => "\U0000F5E9";
        public static string DiceD20 => "\U0000F5EA";
        public static string DiceD4 => "\U0000F5EB";
        public static string DiceD6 => "\U0000F5EC";
        public static string DiceD8 => "\U0000F5ED";
        public static string Disc => "\U0000F5EE";
        public static string EmailOpenOutline => "\U0000F5EF";
        public static string EmailVariant => "\U0000F5F0";
        public static string EvStation => "\U0000F5F1";
        public static string FoodForkDrink => "\U0000F5F2";
        public static string FoodOff => "\U0000F5F3";
        public static string FormatTitle => "\U0000F5F4";
        public static string GoogleMaps => "\U0000F5F5";
        public static string HeartPulse => "\U0000F5F6";
        public static string Highway => "\U0000F5F7";
        public static string HomeMapMarker => "\U0000F5F8";
        public static string Incognito => "\U0000F5F9";
        public static string Kettle => "\U0000F5FA";
        public static string LockPlus => "\U0000F5FB";
        /// <summary>
        /// LockPlus at U+F5FB is followed by LogoutVariant at U+F5FD, the fourth code point in the
        /// range with no member. From here to the end, the offset from U+F4A5 runs four ahead of a
        /// member's zero-based position. FaceProfile, for instance, is at position 411 with offset
        /// 0x19F, or 415.
        /// </summary>
        public static string LogoutVariant => "\U0000F5FD";
        public static string MusicNoteBluetooth => "\U0000F5FE";
        public static string MusicNoteBluetoothOff => "\U0000F5FF";
        /// <summary>
        /// PageFirst moves from U+F5FF to U+F600. The escape still has eight hex digits with four
        /// leading zeros, and the value is still one UTF-16 char in the private use area, so
        /// nothing about how the string is built changes at this step.
        /// </summary>
        public static string PageFirst => "\U0000F600";
        public static string PageLast => "\U0000F601";
        public static string PhoneClassic => "\U0000F602";
        public static string PriorityHigh => "\U0000F603";
        public static string PriorityLow => "\U0000F604";
        public static string Qqchat => "\U0000F605";
        public static string Pool => "\U0000F606";
        public static string RoundedCorner => "\U0000F607";
        public static string Rowing => "\U0000F608";
        public static string Saxophone => "\U0000F609";
        public static string SignalVariant => "\U0000F60A";
        public static string StackExchange => "\U0000F60B";
        public static string SubdirectoryArrowLeft => "\U0000F60C";
        public static string SubdirectoryArrowRight => "\U0000F60D";
        public static string Textbox => "\U0000F60E";
        public static string Violin => "\U0000F60F";
        public static string VisualStudio => "\U0000F610";
        public static string Wechat => "\U0000F611";
        public static string Watermark => "\U0000F612";
        public static string FileHidden => "\U0000F613";
        public static string Application => "\U0000F614";
        public static string ArrowCollapse => "\U0000F615";
        public static string ArrowExpand => "\U0000F616";
        public static string Bowl => "\U0000F617";
        public static string Bridge => "\U0000F618";
        public static string Buffer => "\U0000F619";
        public static string Chip => "\U0000F61A";
        public static string ContentSaveSettings => "\U0000F61B";
        public static string Dialpad => "\U0000F61C";
        public static string Dictionary => "\U0000F61D";
        public static string FormatHorizontalAlignCenter => "\U0000F61E";
        public static string FormatHorizontalAlignLeft => "\U0000F61F";
        public static string FormatHorizontalAlignRight => "\U0000F620";
        public static string FormatVerticalAlignBottom => "\U0000F621";
        public static string FormatVerticalAlignCenter => "\U0000F622";
        public static string FormatVerticalAlignTop => "\U0000F623";
        public static string Hackernews => "\U0000F624";
        public static string HelpCircleOutline => "\U0000F625";
        public static string Json => "\U0000F626";
        public static string Lambda => "\U0000F627";
        public static string Matrix => "\U0000F628";
        public static string Meteor => "\U0000F629";
        public static string Mixcloud => "\U0000F62A";
        public static string SigmaLower => "\U0000F62B";
        public static string SourceBranch => "\U0000F62C";
        public static string SourceMerge => "\U0000F62D";
        public static string Tune => "\U0000F62E";
        public static string Webhook => "\U0000F62F";
        public static string AccountSettings => "\U0000F630";
        public static string AccountDetails => "\U0000F631";
        /// <summary>
        /// Each property name must be unique within the whole MaterialIcons type, however many
        /// partial declarations it has. Declaring AppleKeyboardCaps a second time stops compilation
        /// with a duplicate-member error, whereas reusing an existing code point under a new name
        /// compiles without complaint.
        /// </summary>
        public static string AppleKeyboardCaps => "\U0000F632";
        public static string AppleKeyboardCommand => "\U0000F633";
        public static string AppleKeyboardControl => "\U0000F634";
        public static string AppleKeyboardOption => "\U0000F635";
        public static string AppleKeyboardShift => "\U0000F636";
        public static string BoxShadow => "\U0000F637";
        public static string Cards => "\U0000F638";
        public static string CardsOutline => "\U0000F639";
        public static string CardsPlayingOutline => "\U0000F63A";
        public static string CheckboxMultipleBlankCircle => "\U0000F63B";
        public static string CheckboxMultipleBlankCircleOutline => "\U0000F63C";
        public static string CheckboxMultipleMarkedCircle => "\U0000F63D";
        public static string CheckboxMultipleMarkedCircleOutline => "\U0000F63E";
        public static string CloudSync => "\U0000F63F";
        public static string Collage => "\U0000F640";
        public static string DirectionsFork => "\U0000F641";
        public static string EraserVariant => "\U0000F642";
        public static string Face => "\U0000F643";
        /// <summary>
        /// FaceProfile ends the list at U+F644. An entry with a code point of U+10000 or more would
        /// need a \U escape that produces a surrogate pair, giving a string of Length 2. Code that
        /// takes only the first char would then get a lone high surrogate. Every value here stays
        /// below U+F8FF and has Length 1.
        /// </summary>
        public static string FaceProfile => "\U0000F644";

    }

}

/*
 * Gives each icon name a one-character string with a code point between U+F167 and U+F301, so
 * callers can name a glyph instead of writing a raw escape. Each member is a static,
 * expression-bodied getter that returns a string literal. There is no field, no shared state and
 * no required order of access. C# interns string literals, so repeated reads of one property
 * return the same instance. The class is partial, so these members join any others declared under
 * the same class name, and the code points rise by exactly one per declaration from first to last.
 */
namespace Obbezo.WM.Models.Classes
{
    public partial class MaterialIcons
    {
        /// <summary>
        /// First entry of the run, at offset 0 from U+F167. These members are properties, not const
        /// fields, so none can be a switch case label, an attribute argument or a default parameter
        /// value, because each of those needs a compile-time constant. Each escape has four hex
        /// digits and stays below U+FFFF, so every string is one UTF-16 char with Length 1 and
        /// never a surrogate pair. The code point lies in Unicode's Private Use Area, which assigns
        /// it no standard character, so what appears on screen depends on the font used to draw the
        /// text.
        /// </summary>
        public static string    CloudUpload        => "\uf167";
        public static string    CodeArray        => "\uf168";
        public static string    CodeBraces        => "\uf169";
        public static string    CodeBrackets        => "\uf16a";
        public static string    CodeEqual        => "\uf16b";
        public static string    CodeGreaterThan        => "\uf16c";
        public static string    CodeGreaterThanOrEqual        => "\uf16d";
        public static string    CodeLessThan        => "\uf16e";
        public static string    CodeLessThanOrEqual        => "\uf16f";
        public static string    CodeNotEqual        => "\uf170";
        public static string    CodeNotEqualVariant        => "\uf171";
        public static string    CodeParentheses        => "\uf172";
        public static string    CodeString        => "\uf173";
        public static string    CodeTags        => "\uf174";
        public static string    Codepen        => "\uf175";
        public static string    Coffee        => "\uf176";
        public static string    CoffeeToGo        => "\uf177";
        public static string    Coin        => "\uf178";
        public static string    ColorHelper        => "\uf179";
        /// <summary>
        /// The Comment-prefixed names fill sixteen consecutive code points, U+F17A through U+F189.
        /// As everywhere in this class, a name's position fixes its value: CommentCheck is the
        /// sixth of the group and holds U+F17A + 5 = U+F17F.
        /// </summary>
        public static string    Comment        => "\uf17a";
        public static string    CommentAccount        => "\uf17b";
        public static string    CommentAccountOutline        => "\uf17c";
        public static string    CommentAlert        => "\uf17d";
        public static string    CommentAlertOutline        => "\uf17e";
        public static string    CommentCheck        => "\uf17f";
        public static string    CommentCheckOutline        => "\uf180";
        public static string    CommentMultipleOutline        => "\uf181";
        public static string    CommentOutline        => "\uf182";
        public static string    CommentPlusOutline        => "\uf183";
        public static string    CommentProcessing        => "\uf184";
        public static string    CommentProcessingOutline        => "\uf185";
        public static string    CommentQuestionOutline        => "\uf186";
        public static string    CommentRemoveOutline        => "\uf187";
        public static string    CommentText        => "\uf188";
        public static string    CommentTextOutline        => "\uf189";
        public static string    Compare        => "\uf18a";
        public static string    Compass        => "\uf18b";
        public static string    CompassOutline        => "\uf18c";
        /// <summary>
        /// Because Console is a member of this class, an unqualified Console inside any part of
        /// MaterialIcons resolves to this string property rather than to System.Console. A call
        /// such as Console.WriteLine written in the class would then look for WriteLine on string
        /// and fail to compile; it has to be written as System.Console. The value sits at offset
        /// 0xF18D − 0xF167 = 0x26, so this is the 39th property.
        /// </summary>
        public static string    Console        => "\uf18d";
        public static string    ContactMail        => "\uf18e";
        public static string    ContentCopy        => "\uf18f";
        public static string    ContentCut        => "\uf190";
        public static string    ContentDuplicate        => "\uf191";
        public static string    ContentPaste        => "\uf192";
        public static string    ContentSave        => "\uf193";
        public static string    ContentSaveAll        => "\uf194";
        public static string    Contrast        => "\uf195";
        public static string    ContrastBox        => "\uf196";
        public static string    ContrastCircle        => "\uf197";
        public static string    Cookie        => "\uf198";
        public static string    Counter        => "\uf199";
        public static string    Cow        => "\uf19a";
        public static string    CreditCard        => "\uf19b";
        public static string    CreditCardMultiple        => "\uf19c";
        public static string    CreditCardScan        => "\uf19d";
        public static string    Crop        => "\uf19e";
        public static string    CropFree        => "\uf19f";
        public static string    CropLandscape        => "\uf1a0";
        public static string    CropPortrait        => "\uf1a1";
        public static string    CropSquare        => "\uf1a2";
        public static string    Crosshairs        => "\uf1a3";
        public static string    CrosshairsGps        => "\uf1a4";
        public static string    Crown        => "\uf1a5";
        public static string    Cube        => "\uf1a6";
        public static string    CubeOutline        => "\uf1a7";
        public static string    CubeSend        => "\uf1a8";
        public static string    CubeUnfolded        => "\uf1a9";
        public static string    Cup        => "\uf1aa";
        public static string    CupWater        => "\uf1ab";
        /// <summary>
        /// The eight Currency names take U+F1AC to U+F1B3 in the order declared. A caller that
        /// compares a string with one of them using == compares content, so any string holding the
        /// same single char matches, whatever its source.
        /// </summary>
        public static string    CurrencyBtc        => "\uf1ac";
        public static string    CurrencyEur        => "\uf1ad";
        public static string    CurrencyGbp        => "\uf1ae";
        public static string    CurrencyInr        => "\uf1af";
        public static string    CurrencyNgn        => "\uf1b0";
        public static string    CurrencyRub        => "\uf1b1";
        public static string    CurrencyTry        => "\uf1b2";
        public static string    CurrencyUsd        => "\uf1b3";
        public static string    CursorDefault        => "\uf1b4";
        public static string    CursorDefaultOutline        => "\uf1b5";
        public static string    CursorMove        => "\uf1b6";
        public static string    CursorPointer        => "\uf1b7";
        /// <summary>
        /// Renaming any of these public properties changes the member name that callers compile
        /// against, while changing a literal changes the glyph every caller shows. Neither edit is
        /// picked up until the callers are rebuilt against the new class.
        /// </summary>
        public static string    Database        => "\uf1b8";
        public static string    DatabaseMinus        => "\uf1b9";
        public static string    DatabasePlus        => "\uf1ba";
        public static string    DebugStepInto        => "\uf1bb";
        public static string    DebugStepOut        => "\uf1bc";
        public static string    DebugStepOver        => "\uf1bd";
        public static string    DecimalDecrease        => "\uf1be";
        public static string    DecimalIncrease        => "\uf1bf";
        public static string    Delete        => "\uf1c0";
        public static string    DeleteVariant        => "\uf1c1";
        public static string    Delta        => "\uf1c2";
        public static string    Deskphone        => "\uf1c3";
        public static string    DesktopMac        => "\uf1c4";
        public static string    DesktopTower        => "\uf1c5";
        public static string    Details        => "\uf1c6";
        public static string    Deviantart        => "\uf1c7";
        public static string    DiamondStone        => "\uf1c8";
        /// <summary>
        /// Creation sits between DiamondStone (U+F1C8) and Dice1 (U+F1CA) because declaration order
        /// follows the code points, not the names; it holds U+F1C9. Sorting members alphabetically
        /// would change no value, but a reader who assumes alphabetical order when looking up a
        /// code point will land on the wrong entry here and at the few other out-of-order names
        /// further down.
        /// </summary>
        public static string    Creation        => "\uf1c9";
        /// <summary>
        /// The six Dice names map face n to U+F1C9 + n: Dice1 gives U+F1CA, Dice4 gives U+F1CD and
        /// Dice6 gives U+F1CF.
        /// </summary>
        public static string    Dice1        => "\uf1ca";
        public static string    Dice2        => "\uf1cb";
        public static string    Dice3        => "\uf1cc";
        public static string    Dice4        => "\uf1cd";
        public static string    Dice5        => "\uf1ce";
        public static string    Dice6        => "\uf1cf";
        public static string    Directions        => "\uf1d0";
        public static string    DiscAlert        => "\uf1d1";
        public static string    Disqus        => "\uf1d2";
        public static string    DisqusOutline        => "\uf1d3";
        public static string    Division        => "\uf1d4";
        public static string    DivisionBox        => "\uf1d5";
        public static string    Dns        => "\uf1d6";
        public static string    Domain        => "\uf1d7";
        public static string    DotsHorizontal        => "\uf1d8";
        public static string    DotsVertical        => "\uf1d9";
        public static string    Download        => "\uf1da";
        public static string    Drag        => "\uf1db";
        public static string    DragHorizontal        => "\uf1dc";
        public static string    DragVertical        => "\uf1dd";
        public static string    Drawing        => "\uf1de";
        public static string    DrawingBox        => "\uf1df";
        public static string    Dribbble        => "\uf1e0";
        public static string    DribbbleBox        => "\uf1e1";
        public static string    Drone        => "\uf1e2";
        public static string    Dropbox        => "\uf1e3";
        public static string    Drupal        => "\uf1e4";
        public static string    Duck        => "\uf1e5";
        public static string    Dumbbell        => "\uf1e6";
        public static string    Earth        => "\uf1e7";
        public static string    EarthOff        => "\uf1e8";
        public static string    Edge        => "\uf1e9";
        public static string    Eject        => "\uf1ea";
        public static string    ElevationDecline        => "\uf1eb";
        public static string    ElevationRise        => "\uf1ec";
        public static string    Elevator        => "\uf1ed";
        public static string    Email        => "\uf1ee";
        public static string    EmailOpen        => "\uf1ef";
        public static string    EmailOutline        => "\uf1f0";
        /// <summary>
        /// EmailLock at U+F1F1 follows EmailOutline rather than coming before EmailOpen, because it
        /// takes the next number, not the next name in sort order.
        /// </summary>
        public static string    EmailLock        => "\uf1f1";
        /// <summary>
        /// The Emoticon names occupy eight consecutive values, U+F1F2 to U+F1F9. EmoticonPoop and
        /// EmoticonTongue have no Outline suffix but sit in the same run.
        /// </summary>
        public static string    EmoticonOutline        => "\uf1f2";
        public static string    EmoticonCoolOutline        => "\uf1f3";
        public static string    EmoticonDevilOutline        => "\uf1f4";
        public static string    EmoticonHappyOutline        => "\uf1f5";
        public static string    EmoticonNeutralOutline        => "\uf1f6";
        public static string    EmoticonPoop        => "\uf1f7";
        public static string    EmoticonSadOutline        => "\uf1f8";
        public static string    EmoticonTongue        => "\uf1f9";
        public static string    Engine        => "\uf1fa";
        public static string    EngineOutline        => "\uf1fb";
        public static string    Equal        => "\uf1fc";
        public static string    EqualBox        => "\uf1fd";
        public static string    Eraser        => "\uf1fe";
        public static string    Escalator        => "\uf1ff";
        /// <summary>
        /// Going from U+F1FF to U+F200 changes the third hex digit, but the step is still +1.
        /// Ethernet is at offset 0xF200 − 0xF167 = 0x99 = 153, so it is the 154th property. You can
        /// check any entry this way: its offset from U+F167 equals its zero-based position in the
        /// list.
        /// </summary>
        public static string    Ethernet        => "\uf200";
        public static string    EthernetCable        => "\uf201";
        public static string    EthernetCableOff        => "\uf202";
        public static string    Etsy        => "\uf203";
        public static string    Evernote        => "\uf204";
        public static string    Exclamation        => "\uf205";
        public static string    ExitToApp        => "\uf206";
        public static string    Export        => "\uf207";
        public static string    Eye        => "\uf208";
        public static string    EyeOff        => "\uf209";
        public static string    Eyedropper        => "\uf20a";
        public static string    EyedropperVariant        => "\uf20b";
        public static string    Facebook        => "\uf20c";
        public static string    FacebookBox        => "\uf20d";
        public static string    FacebookMessenger        => "\uf20e";
        public static string    Factory        => "\uf20f";
        public static string    Fan        => "\uf210";
        public static string    FastForward        => "\uf211";
        public static string    Fax        => "\uf212";
        public static string    Ferry        => "\uf213";
        /// <summary>
        /// The same shadowing as Console applies here. An unqualified File inside this class binds
        /// to this property, so code in any part of MaterialIcons that means System.IO.File needs
        /// the full name. The File-prefixed names take 27 consecutive values, U+F214 to U+F22E.
        /// </summary>
        public static string    File        => "\uf214";
        public static string    FileChart        => "\uf215";
        public static string    FileCheck        => "\uf216";
        public static string    FileCloud        => "\uf217";
        public static string    FileDelimited        => "\uf218";
        public static string    FileDocument        => "\uf219";
        public static string    FileDocumentBox        => "\uf21a";
        public static string    FileExcel        => "\uf21b";
        public static string    FileExcelBox        => "\uf21c";
        public static string    FileExport        => "\uf21d";
        public static string    FileFind        => "\uf21e";
        public static string    FileImage        => "\uf21f";
        public static string    FileImport        => "\uf220";
        public static string    FileLock        => "\uf221";
        public static string    FileMultiple        => "\uf222";
        public static string    FileMusic        => "\uf223";
        public static string    FileOutline        => "\uf224";
        public static string    FilePdf        => "\uf225";
        public static string    FilePdfBox        => "\uf226";
        public static string    FilePowerpoint        => "\uf227";
        public static string    FilePowerpointBox        => "\uf228";
        public static string    FilePresentationBox        => "\uf229";
        public static string    FileSend        => "\uf22a";
        public static string    FileVideo        => "\uf22b";
        public static string    FileWord        => "\uf22c";
        public static string    FileWordBox        => "\uf22d";
        public static string    FileXml        => "\uf22e";
        public static string    Film        => "\uf22f";
        public static string    Filmstrip        => "\uf230";
        public static string    FilmstripOff        => "\uf231";
        public static string    Filter        => "\uf232";
        public static string    FilterOutline        => "\uf233";
        public static string    FilterRemove        => "\uf234";
        public static string    FilterRemoveOutline        => "\uf235";
        public static string    FilterVariant        => "\uf236";
        public static string    Fingerprint        => "\uf237";
        public static string    Fire        => "\uf238";
        public static string    Firefox        => "\uf239";
        public static string    Fish        => "\uf23a";
        public static string    Flag        => "\uf23b";
        public static string    FlagCheckered        => "\uf23c";
        public static string    FlagOutline        => "\uf23d";
        /// <summary>
        /// FlagVariantOutline at U+F23E comes before FlagTriangle at U+F23F and FlagVariant at
        /// U+F240. Here code-point order and name order disagree again: the plain form is two above
        /// its Outline form, not one below it.
        /// </summary>
        public static string    FlagVariantOutline        => "\uf23e";
        public static string    FlagTriangle        => "\uf23f";
        public static string    FlagVariant        => "\uf240";
        public static string    Flash        => "\uf241";
        public static string    FlashAuto        => "\uf242";
        public static string    FlashOff        => "\uf243";
        public static string    Flashlight        => "\uf244";
        public static string    FlashlightOff        => "\uf245";
        public static string    Flattr        => "\uf246";
        public static string    FlipToBack        => "\uf247";
        public static string    FlipToFront        => "\uf248";
        public static string    Floppy        => "\uf249";
        public static string    Flower        => "\uf24a";
        /// <summary>
        /// The Folder names run from U+F24B to U+F259, fifteen values with none skipped.
        /// FolderGoogleDrive is one of them, separate from the GoogleDrive property later in the
        /// list.
        /// </summary>
        public static string    Folder        => "\uf24b";
        public static string    FolderAccount        => "\uf24c";
        public static string    FolderDownload        => "\uf24d";
        public static string    FolderGoogleDrive        => "\uf24e";
        public static string    FolderImage        => "\uf24f";
        public static string    FolderLock        => "\uf250";
        public static string    FolderLockOpen        => "\uf251";
        public static string    FolderMove        => "\uf252";
        public static string    FolderMultiple        => "\uf253";
        public static string    FolderMultipleImage        => "\uf254";
        public static string    FolderMultipleOutline        => "\uf255";
        public static string    FolderOutline        => "\uf256";
        public static string    FolderPlus        => "\uf257";
        public static string    FolderRemove        => "\uf258";
        public static string    FolderUpload        => "\uf259";
        public static string    Food        => "\uf25a";
        public static string    FoodApple        => "\uf25b";
        public static string    FoodVariant        => "\uf25c";
        public static string    Football        => "\uf25d";
        public static string    FootballAustralian        => "\uf25e";
        public static string    FootballHelmet        => "\uf25f";
        /// <summary>
        /// The Format-prefixed names fill 44 consecutive code points, U+F260 through U+F28B. This
        /// is the longest single-prefix run in the class.
        /// </summary>
        public static string    FormatAlignCenter        => "\uf260";
        public static string    FormatAlignJustify        => "\uf261";
        public static string    FormatAlignLeft        => "\uf262";
        public static string    FormatAlignRight        => "\uf263";
        public static string    FormatBold        => "\uf264";
        public static string    FormatClear        => "\uf265";
        public static string    FormatColorFill        => "\uf266";
        public static string    FormatFloatCenter        => "\uf267";
        public static string    FormatFloatLeft        => "\uf268";
        public static string    FormatFloatNone        => "\uf269";
        public static string    FormatFloatRight        => "\uf26a";
        /// <summary>
        /// The six numbered headers map digit n to U+F26A + n. FormatHeader1 is U+F26B,
        /// FormatHeader3 is U+F26D and FormatHeader6 is U+F270. The four named header variants that
        /// follow continue from U+F271.
        /// </summary>
        public static string    FormatHeader1        => "\uf26b";
        public static string    FormatHeader2        => "\uf26c";
        public static string    FormatHeader3        => "\uf26d";
        public static string    FormatHeader4        => "\uf26e";
        public static string    FormatHeader5        => "\uf26f";
        public static string    FormatHeader6        => "\uf270";
        public static string    FormatHeaderDecrease        => "\uf271";
        public static string    FormatHeaderEqual        => "\uf272";
        public static string    FormatHeaderIncrease        => "\uf273";
        public static string    FormatHeaderPound        => "\uf274";
        public static string    FormatIndentDecrease        => "\uf275";
        public static string    FormatIndentIncrease        => "\uf276";
        public static string    FormatItalic        => "\uf277";
        public static string    FormatLineSpacing        => "\uf278";
        public static string    FormatListBulleted        => "\uf279";
        public static string    FormatListBulletedType        => "\uf27a";
        public static string    FormatListNumbered        => "\uf27b";
        public static string    FormatPaint        => "\uf27c";
        public static string    FormatParagraph        => "\uf27d";
        public static string    FormatQuoteClose        => "\uf27e";
        public static string    FormatSize        => "\uf27f";
        public static string    FormatStrikethrough        => "\uf280";
        public static string    FormatStrikethroughVariant        => "\uf281";
        public static string    FormatSubscript        => "\uf282";
        public static string    FormatSuperscript        => "\uf283";
        public static string    FormatText        => "\uf284";
        public static string    FormatTextdirectionLToR        => "\uf285";
        public static string    FormatTextdirectionRToL        => "\uf286";
        public static string    FormatUnderline        => "\uf287";
        public static string    FormatWrapInline        => "\uf288";
        public static string    FormatWrapSquare        => "\uf289";
        public static string    FormatWrapTight        => "\uf28a";
        public static string    FormatWrapTopBottom        => "\uf28b";
        public static string    Forum        => "\uf28c";
        public static string    Forward        => "\uf28d";
        public static string    Foursquare        => "\uf28e";
        /// <summary>
        /// FridgeOutline takes U+F28F and precedes Fridge at U+F290, FridgeTop and FridgeBottom, so
        /// declaration order follows the numbers here too. These properties carry no check that two
        /// names hold different code points, so an edited literal can quietly duplicate a
        /// neighbour's value.
        /// </summary>
        public static string    FridgeOutline        => "\uf28f";
        public static string    Fridge        => "\uf290";
        public static string    FridgeTop        => "\uf291";
        public static string    FridgeBottom        => "\uf292";
        public static string    Fullscreen        => "\uf293";
        public static string    FullscreenExit        => "\uf294";
        public static string    Function        => "\uf295";
        public static string    Gamepad        => "\uf296";
        public static string    GamepadVariant        => "\uf297";
        public static string    GasStation        => "\uf298";
        public static string    Gate        => "\uf299";
        public static string    Gauge        => "\uf29a";
        public static string    Gavel        => "\uf29b";
        /// <summary>
        /// The four Gender names run U+F29C to U+F29F. The next value, U+F2A0, belongs to Ghost, so
        /// the block is already full with no gap left for a fifth.
        /// </summary>
        public static string    GenderFemale        => "\uf29c";
        public static string    GenderMale        => "\uf29d";
        public static string    GenderMaleFemale        => "\uf29e";
        public static string    GenderTransgender        => "\uf29f";
        public static string    Ghost        => "\uf2a0";
        public static string    GiftOutline        => "\uf2a1";
        public static string    Git        => "\uf2a2";
        public static string    GithubBox        => "\uf2a3";
        public static string    GithubCircle        => "\uf2a4";
        public static string    GlassFlute        => "\uf2a5";
        public static string    GlassMug        => "\uf2a6";
        public static string    GlassStange        => "\uf2a7";
        public static string    GlassTulip        => "\uf2a8";
        public static string    Glassdoor        => "\uf2a9";
        public static string    Glasses        => "\uf2aa";
        public static string    Gmail        => "\uf2ab";
        public static string    Gnome        => "\uf2ac";
        /// <summary>
        /// The Google-prefixed names run from U+F2AD to U+F2C0, twenty consecutive values.
        /// GoogleHangouts is the exception: it sits outside this run, further down.
        /// </summary>
        public static string    Google        => "\uf2ad";
        public static string    GoogleCardboard        => "\uf2ae";
        public static string    GoogleChrome        => "\uf2af";
        public static string    GoogleCircles        => "\uf2b0";
        public static string    GoogleCirclesCommunities        => "\uf2b1";
        public static string    GoogleCirclesExtended        => "\uf2b2";
        public static string    GoogleCirclesGroup        => "\uf2b3";
        public static string    GoogleController        => "\uf2b4";
        public static string    GoogleControllerOff        => "\uf2b5";
        public static string    GoogleDrive        => "\uf2b6";
        public static string    GoogleEarth        => "\uf2b7";
        public static string    GoogleGlass        => "\uf2b8";
        public static string    GoogleNearby        => "\uf2b9";
        public static string    GooglePages        => "\uf2ba";
        public static string    GooglePhysicalWeb        => "\uf2bb";
        public static string    GooglePlay        => "\uf2bc";
        public static string    GooglePlus        => "\uf2bd";
        public static string    GooglePlusBox        => "\uf2be";
        public static string    GoogleTranslate        => "\uf2bf";
        /// <summary>
        /// GoogleClassroom at U+F2C0 comes after GoogleTranslate rather than among the GoogleC
        /// names, because it takes the number right after U+F2BF.
        /// </summary>
        public static string    GoogleClassroom        => "\uf2c0";
        public static string    Grid        => "\uf2c1";
        public static string    GridOff        => "\uf2c2";
        public static string    Group        => "\uf2c3";
        public static string    GuitarElectric        => "\uf2c4";
        public static string    GuitarPick        => "\uf2c5";
        public static string    GuitarPickOutline        => "\uf2c6";
        public static string    HandPointingRight        => "\uf2c7";
        public static string    Hanger        => "\uf2c8";
        /// <summary>
        /// GoogleHangouts holds U+F2C9, between Hanger at U+F2C8 and Harddisk at U+F2CA. Its place
        /// in the list follows the numbering, so someone searching for it next to the other Google
        /// names will not find it there.
        /// </summary>
        public static string    GoogleHangouts        => "\uf2c9";
        public static string    Harddisk        => "\uf2ca";
        public static string    Headphones        => "\uf2cb";
        public static string    HeadphonesBox        => "\uf2cc";
        public static string    HeadphonesSettings        => "\uf2cd";
        public static string    Headset        => "\uf2ce";
        public static string    HeadsetDock        => "\uf2cf";
        public static string    HeadsetOff        => "\uf2d0";
        public static string    Heart        => "\uf2d1";
        public static string    HeartBox        => "\uf2d2";
        public static string    HeartBoxOutline        => "\uf2d3";
        public static string    HeartBroken        => "\uf2d4";
        public static string    HeartOutline        => "\uf2d5";
        public static string    Help        => "\uf2d6";
        public static string    HelpCircle        => "\uf2d7";
        public static string    Hexagon        => "\uf2d8";
        public static string    HexagonOutline        => "\uf2d9";
        public static string    History        => "\uf2da";
        public static string    Hololens        => "\uf2db";
        public static string    Home        => "\uf2dc";
        public static string    HomeModern        => "\uf2dd";
        public static string    HomeVariant        => "\uf2de";
        public static string    Hops        => "\uf2df";
        public static string    Hospital        => "\uf2e0";
        public static string    HospitalBuilding        => "\uf2e1";
        public static string    HospitalMarker        => "\uf2e2";
        public static string    Hotel        => "\uf2e3";
        public static string    Houzz        => "\uf2e4";
        public static string    HouzzBox        => "\uf2e5";
        public static string    Human        => "\uf2e6";
        public static string    HumanChild        => "\uf2e7";
        public static string    HumanMaleFemale        => "\uf2e8";
        /// <summary>
        /// The Image-prefixed names take seventeen values, U+F2E9 to U+F2F9. Image is also a common
        /// type name, and inside this class the unqualified name refers to this string property.
        /// </summary>
        public static string    Image        => "\uf2e9";
        public static string    ImageAlbum        => "\uf2ea";
        public static string    ImageArea        => "\uf2eb";
        public static string    ImageAreaClose        => "\uf2ec";
        public static string    ImageBroken        => "\uf2ed";
        public static string    ImageBrokenVariant        => "\uf2ee";
        public static string    ImageFilter        => "\uf2ef";
        public static string    ImageFilterBlackWhite        => "\uf2f0";
        public static string    ImageFilterCenterFocus        => "\uf2f1";
        public static string    ImageFilterCenterFocusWeak        => "\uf2f2";
        public static string    ImageFilterDrama        => "\uf2f3";
        public static string    ImageFilterFrames        => "\uf2f4";
        public static string    ImageFilterHdr        => "\uf2f5";
        public static string    ImageFilterNone        => "\uf2f6";
        public static string    ImageFilterTiltShift        => "\uf2f7";
        public static string    ImageFilterVintage        => "\uf2f8";
        public static string    ImageMultiple        => "\uf2f9";
        public static string    Import        => "\uf2fa";
        public static string    InboxArrowDown        => "\uf2fb";
        public static string    Information        => "\uf2fc";
        public static string    InformationOutline        => "\uf2fd";
        public static string    Instagram        => "\uf2fe";
        public static string    Instapaper        => "\uf2ff";
        public static string    InternetExplorer        => "\uf300";
        /// <summary>
        /// Last of the run. InvertColors at U+F301 is offset 0x19A = 410 from U+F167, so 411
        /// properties are declared here, one for each code point in the span and none skipped.
        /// </summary>
        public static string    InvertColors        => "\uf301";
    }
}

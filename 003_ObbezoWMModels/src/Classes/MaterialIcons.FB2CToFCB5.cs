/*
 * Provides a fixed table of named text values, one per icon name, for code that needs the string
 * to show for a given icon. Every member is a static, get-only property whose getter does nothing
 * but return a string literal. Callers read a value by name, for example MaterialIcons.Chat, with
 * no instance, no setup and no call order to follow. There are no fields and no shared state, so
 * each read is independent and the result depends only on which property is read. Nothing here
 * chooses a font or draws anything; the returned value is plain text.
 */
namespace Obbezo.WM.Models.Classes
{
    public partial class MaterialIcons
    {
        /// <summary>
        /// Each getter below follows the same rule: it takes no input, has no branch and cannot
        /// fail, so it never returns null and returns the same literal on every call. Identical
        /// string literals in C# are interned, so repeated reads of one property yield the same
        /// string instance. Comparing the result with == or Equals compares contents, which is the
        /// safe way to test whether a piece of text is a given icon value.
        /// </summary>
        public static string AccountAlertOutline
        {
            get
            {
                return "שּׁ";
            }
        }
        /// <summary>
        /// The Account names come in pairs, such as AccountArrowLeft and AccountArrowLeftOutline,
        /// with the Outline variant declared next. Each name in a pair has its own literal, so a
        /// caller that switches between the filled and outlined look must read the other property;
        /// neither value is derived from the other.
        /// </summary>
        public static string AccountArrowLeft
        {
            get
            {
                return "שּׂ";
            }
        }
        public static string AccountArrowLeftOutline
        {
            get
            {
                return "אַ";
            }
        }
        public static string AccountArrowRight
        {
            get
            {
                return "אָ";
            }
        }
        public static string AccountArrowRightOutline
        {
            get
            {
                return "אּ";
            }
        }
        public static string AccountCircleOutline
        {
            get
            {
                return "בּ";
            }
        }
        public static string AccountClock
        {
            get
            {
                return "גּ";
            }
        }
        public static string AccountClockOutline
        {
            get
            {
                return "דּ";
            }
        }
        public static string AccountGroupOutline
        {
            get
            {
                return "הּ";
            }
        }
        public static string AccountQuestion
        {
            get
            {
                return "וּ";
            }
        }
        public static string AccountQuestionOutline
        {
            get
            {
                return "זּ";
            }
        }
        public static string Artstation
        {
            get
            {
                return "\uFB37";
            }
        }
        public static string BackspaceOutline
        {
            get
            {
                return "טּ";
            }
        }
        public static string BarleyOff
        {
            get
            {
                return "יּ";
            }
        }
        public static string Barn
        {
            get
            {
                return "ךּ";
            }
        }
        public static string Bat
        {
            get
            {
                return "כּ";
            }
        }
        public static string Battlenet
        {
            get
            {
                return "לּ";
            }
        }
        public static string Billiards
        {
            get
            {
                // This is another escaped literal; see the note on Artstation. Changing the escape
                // changes the value callers receive, and nothing in this class checks the value
                // against anything.
                return "\uFB3D";
            }
        }
        public static string BilliardsRack
        {
            get
            {
                return "מּ";
            }
        }
        public static string BookOpenOutline
        {
            get
            {
                return "\uFB3F";
            }
        }
        public static string BookOutline
        {
            get
            {
                return "נּ";
            }
        }
        public static string BoxingGlove
        {
            get
            {
                return "סּ";
            }
        }
        public static string CalendarBlankOutline
        {
            get
            {
                // This is an escaped literal. If it is rewritten as the character itself, the
                // compiled string is unchanged as long as the source file is saved in an encoding
                // that keeps the character.
                return "\uFB42";
            }
        }
        public static string CalendarOutline
        {
            get
            {
                return "ףּ";
            }
        }
        public static string CalendarRangeOutline
        {
            get
            {
                return "פּ";
            }
        }
        public static string CameraControl
        {
            get
            {
                // This is the last escaped literal in the table. The remaining properties use the
                // character directly, so the file's saved encoding matters for all of them.
                return "\uFB45";
            }
        }
        public static string CameraEnhanceOutline
        {
            get
            {
                return "צּ";
            }
        }
        public static string CarDoor
        {
            get
            {
                return "קּ";
            }
        }
        public static string CarElectric
        {
            get
            {
                return "רּ";
            }
        }
        public static string CarKey
        {
            get
            {
                return "שּ";
            }
        }
        public static string CarMultiple
        {
            get
            {
                return "תּ";
            }
        }
        /// <summary>
        /// The Card family starts here. Card, CardBulleted, CardOutline and CardText each have
        /// related variants, such as Off, Outline or Settings, declared close by. Every variant is
        /// a separate property with its own literal.
        /// </summary>
        public static string Card
        {
            get
            {
                return "וֹ";
            }
        }
        public static string CardBulleted
        {
            get
            {
                return "בֿ";
            }
        }
        public static string CardBulletedOff
        {
            get
            {
                return "כֿ";
            }
        }
        public static string CardBulletedOffOutline
        {
            get
            {
                return "פֿ";
            }
        }
        public static string CardBulletedOutline
        {
            get
            {
                return "ﭏ";
            }
        }
        public static string CardBulletedSettings
        {
            get
            {
                return "ﭐ";
            }
        }
        public static string CardBulletedSettingsOutline
        {
            get
            {
                return "ﭑ";
            }
        }
        public static string CardOutline
        {
            get
            {
                return "ﭒ";
            }
        }
        public static string CardText
        {
            get
            {
                return "ﭓ";
            }
        }
        public static string CardTextOutline
        {
            get
            {
                return "ﭔ";
            }
        }
        /// <summary>
        /// Chat, ChatAlert and ChatProcessing are independent values. A caller showing a state
        /// change, for example from Chat to ChatAlert, swaps the whole string; it does not add
        /// anything to the base value.
        /// </summary>
        public static string Chat
        {
            get
            {
                return "ﭕ";
            }
        }
        public static string ChatAlert
        {
            get
            {
                return "ﭖ";
            }
        }
        public static string ChatProcessing
        {
            get
            {
                return "ﭗ";
            }
        }
        public static string ChefHat
        {
            get
            {
                return "ﭘ";
            }
        }
        public static string CloudDownloadOutline
        {
            get
            {
                return "ﭙ";
            }
        }
        public static string CloudUploadOutline
        {
            get
            {
                return "ﭚ";
            }
        }
        public static string Coffin
        {
            get
            {
                return "ﭛ";
            }
        }
        public static string CompassOff
        {
            get
            {
                return "ﭜ";
            }
        }
        public static string CompassOffOutline
        {
            get
            {
                return "ﭝ";
            }
        }
        /// <summary>
        /// ControllerClassic and its Outline variant form a pair like the Account pairs above. The
        /// identifiers are used exactly as declared, and renaming one breaks every caller that
        /// reads it by name.
        /// </summary>
        public static string ControllerClassic
        {
            get
            {
                return "ﭞ";
            }
        }
        public static string ControllerClassicOutline
        {
            get
            {
                return "ﭟ";
            }
        }
        public static string CubeScan
        {
            get
            {
                return "ﭠ";
            }
        }
        public static string CurrencyBrl
        {
            get
            {
                return "ﭡ";
            }
        }
        public static string DatabaseEdit
        {
            get
            {
                return "ﭢ";
            }
        }
        public static string DeathlyHallows
        {
            get
            {
                return "ﭣ";
            }
        }
        /// <summary>
        /// The Delete names keep the same pattern of a base name plus Outline. Each getter returns
        /// its own literal and shares nothing with the others.
        /// </summary>
        public static string DeleteCircleOutline
        {
            get
            {
                return "ﭤ";
            }
        }
        public static string DeleteForeverOutline
        {
            get
            {
                return "ﭥ";
            }
        }
        public static string Diamond
        {
            get
            {
                return "ﭦ";
            }
        }
        public static string DiamondOutline
        {
            get
            {
                return "ﭧ";
            }
        }
        public static string DnsOutline
        {
            get
            {
                return "ﭨ";
            }
        }
        public static string DotsHorizontalCircleOutline
        {
            get
            {
                return "ﭩ";
            }
        }
        public static string DotsVerticalCircleOutline
        {
            get
            {
                return "ﭪ";
            }
        }
        public static string DownloadOutline
        {
            get
            {
                return "ﭫ";
            }
        }
        public static string DragVariant
        {
            get
            {
                return "ﭬ";
            }
        }
        public static string EjectOutline
        {
            get
            {
                return "ﭭ";
            }
        }
        public static string EmailMarkAsUnread
        {
            get
            {
                return "ﭮ";
            }
        }
        public static string ExportVariant
        {
            get
            {
                return "ﭯ";
            }
        }
        public static string EyeCircle
        {
            get
            {
                return "ﭰ";
            }
        }
        public static string EyeCircleOutline
        {
            get
            {
                return "ﭱ";
            }
        }
        public static string FaceOutline
        {
            get
            {
                return "ﭲ";
            }
        }
        /// <summary>
        /// File and Flag entries: FlagMinus, FlagPlus and FlagRemove are three separate values and
        /// not one value with a modifier. A caller picks the property that matches the action it
        /// wants to show.
        /// </summary>
        public static string FileFindOutline
        {
            get
            {
                return "ﭳ";
            }
        }
        public static string FileRemove
        {
            get
            {
                return "ﭴ";
            }
        }
        public static string FlagMinus
        {
            get
            {
                return "ﭵ";
            }
        }
        public static string FlagPlus
        {
            get
            {
                return "ﭶ";
            }
        }
        public static string FlagRemove
        {
            get
            {
                return "ﭷ";
            }
        }
        public static string FolderAccountOutline
        {
            get
            {
                return "ﭸ";
            }
        }
        public static string FolderPlusOutline
        {
            get
            {
                return "ﭹ";
            }
        }
        public static string FolderRemoveOutline
        {
            get
            {
                return "ﭺ";
            }
        }
        public static string FolderStarOutline
        {
            get
            {
                return "ﭻ";
            }
        }
        /// <summary>
        /// Gitlab, Gog and other short or brand-like names are used as they stand. The identifier
        /// is the only key callers have, so its spelling, including case, must match exactly at
        /// each call site.
        /// </summary>
        public static string Gitlab
        {
            get
            {
                return "ﭼ";
            }
        }
        public static string Gog
        {
            get
            {
                return "ﭽ";
            }
        }
        public static string GraveStone
        {
            get
            {
                return "ﭾ";
            }
        }
        public static string Halloween
        {
            get
            {
                return "ﭿ";
            }
        }
        public static string HatFedora
        {
            get
            {
                return "ﮀ";
            }
        }
        public static string HelpRhombus
        {
            get
            {
                return "ﮁ";
            }
        }
        public static string HelpRhombusOutline
        {
            get
            {
                return "ﮂ";
            }
        }
        public static string HomeVariantOutline
        {
            get
            {
                return "ﮃ";
            }
        }
        public static string InboxMultipleOutline
        {
            get
            {
                return "ﮄ";
            }
        }
        public static string LibraryShelves
        {
            get
            {
                return "ﮅ";
            }
        }
        public static string Mapbox
        {
            get
            {
                return "ﮆ";
            }
        }
        public static string MenuOpen
        {
            get
            {
                return "ﮇ";
            }
        }
        public static string Molecule
        {
            get
            {
                return "ﮈ";
            }
        }
        public static string OneUp
        {
            get
            {
                return "ﮉ";
            }
        }
        public static string OpenSourceInitiative
        {
            get
            {
                return "ﮊ";
            }
        }
        public static string PacMan
        {
            get
            {
                return "ﮋ";
            }
        }
        /// <summary>
        /// The Page entries pair Next and Previous, each with an Outline variant, which gives four
        /// properties. A caller that flips direction chooses between them by name; the values are
        /// not mirrored from one another.
        /// </summary>
        public static string PageNext
        {
            get
            {
                return "ﮌ";
            }
        }
        public static string PageNextOutline
        {
            get
            {
                return "ﮍ";
            }
        }
        public static string PagePrevious
        {
            get
            {
                return "ﮎ";
            }
        }
        public static string PagePreviousOutline
        {
            get
            {
                return "ﮏ";
            }
        }
        /// <summary>
        /// Pan is followed by ten directional variants: BottomLeft, BottomRight, Down, Horizontal,
        /// Left, Right, TopLeft, TopRight, Up and Vertical. With Pan itself that makes eleven
        /// properties. Code that maps a direction to an icon has to list these names itself,
        /// because this class offers no lookup by direction.
        /// </summary>
        public static string Pan
        {
            get
            {
                return "ﮐ";
            }
        }
        public static string PanBottomLeft
        {
            get
            {
                return "ﮑ";
            }
        }
        public static string PanBottomRight
        {
            get
            {
                return "ﮒ";
            }
        }
        public static string PanDown
        {
            get
            {
                return "ﮓ";
            }
        }
        public static string PanHorizontal
        {
            get
            {
                return "ﮔ";
            }
        }
        public static string PanLeft
        {
            get
            {
                return "ﮕ";
            }
        }
        public static string PanRight
        {
            get
            {
                return "ﮖ";
            }
        }
        public static string PanTopLeft
        {
            get
            {
                return "ﮗ";
            }
        }
        public static string PanTopRight
        {
            get
            {
                return "ﮘ";
            }
        }
        public static string PanUp
        {
            get
            {
                return "ﮙ";
            }
        }
        public static string PanVertical
        {
            get
            {
                return "ﮚ";
            }
        }
        public static string Pumpkin
        {
            get
            {
                return "ﮛ";
            }
        }
        public static string Rollupjs
        {
            get
            {
                return "ﮜ";
            }
        }
        /// <summary>
        /// Script, ScriptText and ScriptTextOutline form a chain of variants. Each is still a plain
        /// literal with no link to the others.
        /// </summary>
        public static string Script
        {
            get
            {
                return "ﮝ";
            }
        }
        public static string ScriptText
        {
            get
            {
                return "ﮞ";
            }
        }
        public static string ScriptTextOutline
        {
            get
            {
                return "ﮟ";
            }
        }
        /// <summary>
        /// The Shield and Skull entries come in pairs and triples with Outline variants. As
        /// elsewhere, none of these getters has side effects, so reading one many times costs only
        /// a property call.
        /// </summary>
        public static string ShieldKey
        {
            get
            {
                return "ﮠ";
            }
        }
        public static string ShieldKeyOutline
        {
            get
            {
                return "ﮡ";
            }
        }
        public static string SkullCrossbones
        {
            get
            {
                return "ﮢ";
            }
        }
        public static string SkullCrossbonesOutline
        {
            get
            {
                return "ﮣ";
            }
        }
        public static string SkullOutline
        {
            get
            {
                return "ﮤ";
            }
        }
        public static string SpaceInvaders
        {
            get
            {
                return "ﮥ";
            }
        }
        public static string SpiderWeb
        {
            get
            {
                return "ﮦ";
            }
        }
        /// <summary>
        /// ViewSplitHorizontal and ViewSplitVertical are declared before SwapHorizontalBold, so the
        /// names are not in strict alphabetical order here. Declaration order has no effect:
        /// callers reach members by identifier, and reflection does not promise to list properties
        /// in declaration order either.
        /// </summary>
        public static string ViewSplitHorizontal
        {
            get
            {
                return "ﮧ";
            }
        }
        public static string ViewSplitVertical
        {
            get
            {
                return "ﮨ";
            }
        }
        public static string SwapHorizontalBold
        {
            get
            {
                return "ﮩ";
            }
        }
        public static string SwapVerticalBold
        {
            get
            {
                return "ﮪ";
            }
        }
        public static string TagHeartOutline
        {
            get
            {
                return "ﮫ";
            }
        }
        public static string TargetAccount
        {
            get
            {
                return "ﮬ";
            }
        }
        /// <summary>
        /// Timeline has four variants: Timeline, TimelineOutline, TimelineText and
        /// TimelineTextOutline. This is the same base, Text and Outline pattern that appears with
        /// Card and Script.
        /// </summary>
        public static string Timeline
        {
            get
            {
                return "ﮭ";
            }
        }
        public static string TimelineOutline
        {
            get
            {
                return "ﮮ";
            }
        }
        public static string TimelineText
        {
            get
            {
                return "ﮯ";
            }
        }
        public static string TimelineTextOutline
        {
            get
            {
                return "ﮰ";
            }
        }
        public static string TooltipImageOutline
        {
            get
            {
                return "ﮱ";
            }
        }
        /// <summary>
        /// The Tooltip entries cover Image, Plus and Text variants. Adding a new one means
        /// declaring another static get-only property that returns its literal, with a name not
        /// already used in MaterialIcons, since duplicate member names do not compile.
        /// </summary>
        public static string TooltipPlus
        {
            get
            {
                return "﮲";
            }
        }
        public static string TooltipTextOutline
        {
            get
            {
                return "﮳";
            }
        }
        public static string TrainCar
        {
            get
            {
                return "﮴";
            }
        }
        public static string Triforce
        {
            get
            {
                return "﮵";
            }
        }
        public static string Ubisoft
        {
            get
            {
                return "﮶";
            }
        }
        public static string VideoOffOutline
        {
            get
            {
                return "﮷";
            }
        }
        public static string VideoOutline
        {
            get
            {
                return "﮸";
            }
        }
        public static string WalletOutline
        {
            get
            {
                return "﮹";
            }
        }
        public static string Waze
        {
            get
            {
                return "﮺";
            }
        }
        public static string WrapDisabled
        {
            get
            {
                return "﮻";
            }
        }
        public static string WrenchOutline
        {
            get
            {
                return "﮼";
            }
        }
        /// <summary>
        /// A second alphabetical run starts here, going back to names beginning with A after
        /// WrenchOutline. Nothing depends on this layout; a new entry can go in either run, as long
        /// as its name stays unique in the class.
        /// </summary>
        public static string AccessPointNetworkOff
        {
            get
            {
                return "﮽";
            }
        }
        public static string AccountCheckOutline
        {
            get
            {
                return "﮾";
            }
        }
        public static string AccountHeartOutline
        {
            get
            {
                return "﮿";
            }
        }
        public static string AccountKeyOutline
        {
            get
            {
                return "﯀";
            }
        }
        public static string AccountMultipleMinusOutline
        {
            get
            {
                return "﯁";
            }
        }
        public static string AccountNetworkOutline
        {
            get
            {
                return "﯂";
            }
        }
        public static string AccountOffOutline
        {
            get
            {
                return "﯃";
            }
        }
        public static string AccountStarOutline
        {
            get
            {
                return "﯄";
            }
        }
        public static string Airbag
        {
            get
            {
                return "﯅";
            }
        }
        public static string AlarmLightOutline
        {
            get
            {
                return "﯆";
            }
        }
        /// <summary>
        /// The Alpha series runs from AlphaA to AlphaZ. Each letter has three properties:
        /// BoxOutline, Circle and CircleOutline, which makes 26 times 3, or 78, members. For
        /// example, the letter M gives AlphaMBoxOutline, AlphaMCircle and AlphaMCircleOutline.
        /// There is no method that builds these names from a letter, so code that picks one from a
        /// char has to map the letter to the property itself.
        /// </summary>
        public static string AlphaABoxOutline
        {
            get
            {
                return "﯇";
            }
        }
        public static string AlphaACircle
        {
            get
            {
                return "﯈";
            }
        }
        public static string AlphaACircleOutline
        {
            get
            {
                return "﯉";
            }
        }
        public static string AlphaBBoxOutline
        {
            get
            {
                return "﯊";
            }
        }
        public static string AlphaBCircle
        {
            get
            {
                return "﯋";
            }
        }
        public static string AlphaBCircleOutline
        {
            get
            {
                return "﯌";
            }
        }
        public static string AlphaCBoxOutline
        {
            get
            {
                return "﯍";
            }
        }
        public static string AlphaCCircle
        {
            get
            {
                return "﯎";
            }
        }
        public static string AlphaCCircleOutline
        {
            get
            {
                return "﯏";
            }
        }
        public static string AlphaDBoxOutline
        {
            get
            {
                return "﯐";
            }
        }
        public static string AlphaDCircle
        {
            get
            {
                return "﯑";
            }
        }
        public static string AlphaDCircleOutline
        {
            get
            {
                return "﯒";
            }
        }
        public static string AlphaEBoxOutline
        {
            get
            {
                return "ﯓ";
            }
        }
        public static string AlphaECircle
        {
            get
            {
                return "ﯔ";
            }
        }
        public static string AlphaECircleOutline
        {
            get
            {
                return "ﯕ";
            }
        }
        public static string AlphaFBoxOutline
        {
            get
            {
                return "ﯖ";
            }
        }
        public static string AlphaFCircle
        {
            get
            {
                return "ﯗ";
            }
        }
        public static string AlphaFCircleOutline
        {
            get
            {
                return "ﯘ";
            }
        }
        public static string AlphaGBoxOutline
        {
            get
            {
                return "ﯙ";
            }
        }
        public static string AlphaGCircle
        {
            get
            {
                return "ﯚ";
            }
        }
        public static string AlphaGCircleOutline
        {
            get
            {
                return "ﯛ";
            }
        }
        public static string AlphaHBoxOutline
        {
            get
            {
                return "ﯜ";
            }
        }
        public static string AlphaHCircle
        {
            get
            {
                return "ﯝ";
            }
        }
        public static string AlphaHCircleOutline
        {
            get
            {
                return "ﯞ";
            }
        }
        public static string AlphaIBoxOutline
        {
            get
            {
                return "ﯟ";
            }
        }
        public static string AlphaICircle
        {
            get
            {
                return "ﯠ";
            }
        }
        public static string AlphaICircleOutline
        {
            get
            {
                return "ﯡ";
            }
        }
        public static string AlphaJBoxOutline
        {
            get
            {
                return "ﯢ";
            }
        }
        public static string AlphaJCircle
        {
            get
            {
                return "ﯣ";
            }
        }
        public static string AlphaJCircleOutline
        {
            get
            {
                return "ﯤ";
            }
        }
        public static string AlphaKBoxOutline
        {
            get
            {
                return "ﯥ";
            }
        }
        public static string AlphaKCircle
        {
            get
            {
                return "ﯦ";
            }
        }
        public static string AlphaKCircleOutline
        {
            get
            {
                return "ﯧ";
            }
        }
        public static string AlphaLBoxOutline
        {
            get
            {
                return "ﯨ";
            }
        }
        public static string AlphaLCircle
        {
            get
            {
                return "ﯩ";
            }
        }
        public static string AlphaLCircleOutline
        {
            get
            {
                return "ﯪ";
            }
        }
        public static string AlphaMBoxOutline
        {
            get
            {
                return "ﯫ";
            }
        }
        public static string AlphaMCircle
        {
            get
            {
                return "ﯬ";
            }
        }
        public static string AlphaMCircleOutline
        {
            get
            {
                return "ﯭ";
            }
        }
        public static string AlphaNBoxOutline
        {
            get
            {
                return "ﯮ";
            }
        }
        public static string AlphaNCircle
        {
            get
            {
                return "ﯯ";
            }
        }
        public static string AlphaNCircleOutline
        {
            get
            {
                return "ﯰ";
            }
        }
        public static string AlphaOBoxOutline
        {
            get
            {
                return "ﯱ";
            }
        }
        public static string AlphaOCircle
        {
            get
            {
                return "ﯲ";
            }
        }
        public static string AlphaOCircleOutline
        {
            get
            {
                return "ﯳ";
            }
        }
        /// <summary>
        /// AlphaP starts the second half of the Alpha series, with the same three variants per
        /// letter as before. Keeping each letter's three properties together makes a missing
        /// variant easy to spot.
        /// </summary>
        public static string AlphaPBoxOutline
        {
            get
            {
                return "ﯴ";
            }
        }
        public static string AlphaPCircle
        {
            get
            {
                return "ﯵ";
            }
        }
        public static string AlphaPCircleOutline
        {
            get
            {
                return "ﯶ";
            }
        }
        public static string AlphaQBoxOutline
        {
            get
            {
                return "ﯷ";
            }
        }
        public static string AlphaQCircle
        {
            get
            {
                return "ﯸ";
            }
        }
        public static string AlphaQCircleOutline
        {
            get
            {
                return "ﯹ";
            }
        }
        public static string AlphaRBoxOutline
        {
            get
            {
                return "ﯺ";
            }
        }
        public static string AlphaRCircle
        {
            get
            {
                return "ﯻ";
            }
        }
        public static string AlphaRCircleOutline
        {
            get
            {
                return "ﯼ";
            }
        }
        public static string AlphaSBoxOutline
        {
            get
            {
                return "ﯽ";
            }
        }
        public static string AlphaSCircle
        {
            get
            {
                return "ﯾ";
            }
        }
        public static string AlphaSCircleOutline
        {
            get
            {
                return "ﯿ";
            }
        }
        public static string AlphaTBoxOutline
        {
            get
            {
                return "ﰀ";
            }
        }
        public static string AlphaTCircle
        {
            get
            {
                return "ﰁ";
            }
        }
        public static string AlphaTCircleOutline
        {
            get
            {
                return "ﰂ";
            }
        }
        public static string AlphaUBoxOutline
        {
            get
            {
                return "ﰃ";
            }
        }
        public static string AlphaUCircle
        {
            get
            {
                return "ﰄ";
            }
        }
        public static string AlphaUCircleOutline
        {
            get
            {
                return "ﰅ";
            }
        }
        public static string AlphaVBoxOutline
        {
            get
            {
                return "ﰆ";
            }
        }
        public static string AlphaVCircle
        {
            get
            {
                return "ﰇ";
            }
        }
        public static string AlphaVCircleOutline
        {
            get
            {
                return "ﰈ";
            }
        }
        public static string AlphaWBoxOutline
        {
            get
            {
                return "ﰉ";
            }
        }
        public static string AlphaWCircle
        {
            get
            {
                return "ﰊ";
            }
        }
        public static string AlphaWCircleOutline
        {
            get
            {
                return "ﰋ";
            }
        }
        public static string AlphaXBoxOutline
        {
            get
            {
                return "ﰌ";
            }
        }
        public static string AlphaXCircle
        {
            get
            {
                return "ﰍ";
            }
        }
        public static string AlphaXCircleOutline
        {
            get
            {
                return "ﰎ";
            }
        }
        public static string AlphaYBoxOutline
        {
            get
            {
                return "ﰏ";
            }
        }
        public static string AlphaYCircle
        {
            get
            {
                return "ﰐ";
            }
        }
        public static string AlphaYCircleOutline
        {
            get
            {
                return "ﰑ";
            }
        }
        public static string AlphaZBoxOutline
        {
            get
            {
                return "ﰒ";
            }
        }
        public static string AlphaZCircle
        {
            get
            {
                return "ﰓ";
            }
        }
        /// <summary>
        /// AlphaZCircleOutline is the last of the 78 Alpha members. The properties after it go back
        /// to unrelated names.
        /// </summary>
        public static string AlphaZCircleOutline
        {
            get
            {
                return "ﰔ";
            }
        }
        /// <summary>
        /// The Briefcase entries from BriefcaseDownloadOutline to BriefcaseUploadOutline are all
        /// Outline variants of actions on the same base name. Each one is a separate literal.
        /// </summary>
        public static string BallotRecount
        {
            get
            {
                return "ﰕ";
            }
        }
        public static string BallotRecountOutline
        {
            get
            {
                return "ﰖ";
            }
        }
        public static string BasketballHoop
        {
            get
            {
                return "ﰗ";
            }
        }
        public static string BasketballHoopOutline
        {
            get
            {
                return "ﰘ";
            }
        }
        public static string BriefcaseDownloadOutline
        {
            get
            {
                return "ﰙ";
            }
        }
        public static string BriefcaseEditOutline
        {
            get
            {
                return "ﰚ";
            }
        }
        public static string BriefcaseMinusOutline
        {
            get
            {
                return "ﰛ";
            }
        }
        public static string BriefcasePlusOutline
        {
            get
            {
                return "ﰜ";
            }
        }
        public static string BriefcaseRemoveOutline
        {
            get
            {
                return "ﰝ";
            }
        }
        public static string BriefcaseSearchOutline
        {
            get
            {
                return "ﰞ";
            }
        }
        public static string BriefcaseUploadOutline
        {
            get
            {
                return "ﰟ";
            }
        }
        public static string CalendarCheckOutline
        {
            get
            {
                return "ﰠ";
            }
        }
        public static string CalendarRemoveOutline
        {
            get
            {
                return "ﰡ";
            }
        }
        public static string CalendarTextOutline
        {
            get
            {
                return "ﰢ";
            }
        }
        /// <summary>
        /// The Car entries (CarBrakeAbs, CarBrakeAlert, CarEsp, the three CarLight names and
        /// CarTireAlert) are independent values. Odd names such as CarEsp and CarBrakeAbs are used
        /// as they stand.
        /// </summary>
        public static string CarBrakeAbs
        {
            get
            {
                return "ﰣ";
            }
        }
        public static string CarBrakeAlert
        {
            get
            {
                return "ﰤ";
            }
        }
        public static string CarEsp
        {
            get
            {
                return "ﰥ";
            }
        }
        public static string CarLightDimmed
        {
            get
            {
                return "ﰦ";
            }
        }
        public static string CarLightFog
        {
            get
            {
                return "ﰧ";
            }
        }
        public static string CarLightHigh
        {
            get
            {
                return "ﰨ";
            }
        }
        public static string CarTireAlert
        {
            get
            {
                return "ﰩ";
            }
        }
        public static string CartArrowRight
        {
            get
            {
                return "ﰪ";
            }
        }
        public static string Charity
        {
            get
            {
                return "ﰫ";
            }
        }
        public static string ChartBellCurve
        {
            get
            {
                return "ﰬ";
            }
        }
        public static string CheckBoxMultipleOutline
        {
            get
            {
                return "ﰭ";
            }
        }
        public static string CheckBoxOutline
        {
            get
            {
                return "ﰮ";
            }
        }
        public static string CheckNetwork
        {
            get
            {
                return "ﰯ";
            }
        }
        public static string CheckNetworkOutline
        {
            get
            {
                return "ﰰ";
            }
        }
        public static string ClipboardAccountOutline
        {
            get
            {
                return "ﰱ";
            }
        }
        /// <summary>
        /// The Clipboard entries pair a filled and an Outline form for ArrowUp, Play and TextPlay,
        /// while ClipboardAccount and ClipboardArrowDown appear only as Outline here. A caller
        /// should not assume every base name has both forms.
        /// </summary>
        public static string ClipboardArrowDownOutline
        {
            get
            {
                return "ﰲ";
            }
        }
        public static string ClipboardArrowUp
        {
            get
            {
                return "ﰳ";
            }
        }
        public static string ClipboardArrowUpOutline
        {
            get
            {
                return "ﰴ";
            }
        }
        public static string ClipboardPlay
        {
            get
            {
                return "ﰵ";
            }
        }
        public static string ClipboardPlayOutline
        {
            get
            {
                return "ﰶ";
            }
        }
        public static string ClipboardTextPlay
        {
            get
            {
                return "ﰷ";
            }
        }
        public static string ClipboardTextPlayOutline
        {
            get
            {
                return "ﰸ";
            }
        }
        public static string CloseBoxMultiple
        {
            get
            {
                return "ﰹ";
            }
        }
        public static string CloseBoxMultipleOutline
        {
            get
            {
                return "ﰺ";
            }
        }
        public static string CloseNetworkOutline
        {
            get
            {
                return "ﰻ";
            }
        }
        public static string ConsoleNetworkOutline
        {
            get
            {
                return "ﰼ";
            }
        }
        public static string CurrencyIls
        {
            get
            {
                return "ﰽ";
            }
        }
        public static string DeleteSweepOutline
        {
            get
            {
                return "ﰾ";
            }
        }
        public static string Diameter
        {
            get
            {
                return "ﰿ";
            }
        }
        public static string DiameterOutline
        {
            get
            {
                return "ﱀ";
            }
        }
        public static string DiameterVariant
        {
            get
            {
                return "ﱁ";
            }
        }
        public static string DownloadNetworkOutline
        {
            get
            {
                return "ﱂ";
            }
        }
        public static string DumpTruck
        {
            get
            {
                return "ﱃ";
            }
        }
        /// <summary>
        /// The Emoticon group starts with Emoticon and continues with mood variants. Some moods,
        /// such as Angry, Cry, Kiss and Wink, have an Outline variant, while others, such as Cool,
        /// Dead and Devil, appear only in one form.
        /// </summary>
        public static string Emoticon
        {
            get
            {
                return "ﱄ";
            }
        }
        public static string EmoticonAngry
        {
            get
            {
                return "ﱅ";
            }
        }
        public static string EmoticonAngryOutline
        {
            get
            {
                return "ﱆ";
            }
        }
        public static string EmoticonCool
        {
            get
            {
                return "ﱇ";
            }
        }
        public static string EmoticonCry
        {
            get
            {
                return "ﱈ";
            }
        }
        public static string EmoticonCryOutline
        {
            get
            {
                return "ﱉ";
            }
        }
        public static string EmoticonDead
        {
            get
            {
                return "ﱊ";
            }
        }
        public static string EmoticonDevil
        {
            get
            {
                return "ﱋ";
            }
        }
        public static string EmoticonExcited
        {
            get
            {
                return "ﱌ";
            }
        }
        public static string EmoticonHappy
        {
            get
            {
                return "ﱍ";
            }
        }
        public static string EmoticonKiss
        {
            get
            {
                return "ﱎ";
            }
        }
        public static string EmoticonKissOutline
        {
            get
            {
                return "ﱏ";
            }
        }
        public static string EmoticonNeutral
        {
            get
            {
                return "ﱐ";
            }
        }
        public static string EmoticonPoopOutline
        {
            get
            {
                return "ﱑ";
            }
        }
        public static string EmoticonSad
        {
            get
            {
                return "ﱒ";
            }
        }
        public static string EmoticonTongueOutline
        {
            get
            {
                return "ﱓ";
            }
        }
        public static string EmoticonWink
        {
            get
            {
                return "ﱔ";
            }
        }
        public static string EmoticonWinkOutline
        {
            get
            {
                return "ﱕ";
            }
        }
        public static string Eslint
        {
            get
            {
                return "ﱖ";
            }
        }
        /// <summary>
        /// FaceRecognition and the File and Folder search, table and text entries keep the base and
        /// Outline pattern. Every getter here is as simple as the rest, so the only thing that can
        /// change between versions is the literal or the name.
        /// </summary>
        public static string FaceRecognition
        {
            get
            {
                return "ﱗ";
            }
        }
        public static string FileSearch
        {
            get
            {
                return "ﱘ";
            }
        }
        public static string FileSearchOutline
        {
            get
            {
                return "ﱙ";
            }
        }
        public static string FileTable
        {
            get
            {
                return "ﱚ";
            }
        }
        public static string FileTableOutline
        {
            get
            {
                return "ﱛ";
            }
        }
        public static string FolderKeyNetworkOutline
        {
            get
            {
                return "ﱜ";
            }
        }
        public static string FolderNetworkOutline
        {
            get
            {
                return "ﱝ";
            }
        }
        public static string FolderText
        {
            get
            {
                return "ﱞ";
            }
        }
        public static string FolderTextOutline
        {
            get
            {
                return "ﱟ";
            }
        }
        public static string FoodAppleOutline
        {
            get
            {
                return "ﱠ";
            }
        }
        public static string Fuse
        {
            get
            {
                return "ﱡ";
            }
        }
        public static string FuseBlade
        {
            get
            {
                return "ﱢ";
            }
        }
        public static string GoogleAdwords
        {
            get
            {
                return "ﱣ";
            }
        }
        public static string GoogleStreetView
        {
            get
            {
                return "ﱤ";
            }
        }
        public static string HazardLights
        {
            get
            {
                return "ﱥ";
            }
        }
        public static string HelpNetworkOutline
        {
            get
            {
                return "ﱦ";
            }
        }
        public static string Iframe
        {
            get
            {
                return "ﱧ";
            }
        }
        public static string IframeOutline
        {
            get
            {
                return "ﱨ";
            }
        }
        public static string ImageSizeSelectActual
        {
            get
            {
                return "ﱩ";
            }
        }
        public static string ImageSizeSelectLarge
        {
            get
            {
                return "ﱪ";
            }
        }
        public static string ImageSizeSelectSmall
        {
            get
            {
                return "ﱫ";
            }
        }
        public static string IpNetworkOutline
        {
            get
            {
                return "ﱬ";
            }
        }
        public static string Ipod
        {
            get
            {
                return "ﱭ";
            }
        }
        public static string LanguageHaskell
        {
            get
            {
                return "ﱮ";
            }
        }
        public static string LeafMaple
        {
            get
            {
                return "ﱯ";
            }
        }
        public static string LinkPlus
        {
            get
            {
                return "ﱰ";
            }
        }
        public static string MapMarkerCheck
        {
            get
            {
                return "ﱱ";
            }
        }
        /// <summary>
        /// MathCos, MathSin and MathTan are three separate values. They are display strings, not
        /// numeric functions, and the getters do no calculation.
        /// </summary>
        public static string MathCos
        {
            get
            {
                return "ﱲ";
            }
        }
        public static string MathSin
        {
            get
            {
                return "ﱳ";
            }
        }
        public static string MathTan
        {
            get
            {
                return "ﱴ";
            }
        }
        public static string Microwave
        {
            get
            {
                return "ﱵ";
            }
        }
        public static string MinusNetworkOutline
        {
            get
            {
                return "ﱶ";
            }
        }
        public static string NetworkOff
        {
            get
            {
                return "ﱷ";
            }
        }
        public static string NetworkOffOutline
        {
            get
            {
                return "ﱸ";
            }
        }
        public static string NetworkOutline
        {
            get
            {
                return "ﱹ";
            }
        }
        /// <summary>
        /// Numeric1Circle to Numeric9Circle each come with a CircleOutline variant, which is 9
        /// times 2, or 18, properties. Numeric9PlusCircle and its Outline variant follow, making 20
        /// in the series. There is no entry for zero or for numbers above nine, so code that picks
        /// one from an integer must handle values outside 1 to 9 itself, for example by using
        /// Numeric9PlusCircle for 12.
        /// </summary>
        public static string Numeric1Circle
        {
            get
            {
                return "ﱼ";
            }
        }
        public static string Numeric1CircleOutline
        {
            get
            {
                return "ﱽ";
            }
        }
        public static string Numeric2Circle
        {
            get
            {
                return "ﱾ";
            }
        }
        public static string Numeric2CircleOutline
        {
            get
            {
                return "ﱿ";
            }
        }
        public static string Numeric3Circle
        {
            get
            {
                return "ﲀ";
            }
        }
        public static string Numeric3CircleOutline
        {
            get
            {
                return "ﲁ";
            }
        }
        public static string Numeric4Circle
        {
            get
            {
                return "ﲂ";
            }
        }
        public static string Numeric4CircleOutline
        {
            get
            {
                return "ﲃ";
            }
        }
        public static string Numeric5Circle
        {
            get
            {
                return "ﲄ";
            }
        }
        public static string Numeric5CircleOutline
        {
            get
            {
                return "ﲅ";
            }
        }
        public static string Numeric6Circle
        {
            get
            {
                return "ﲆ";
            }
        }
        public static string Numeric6CircleOutline
        {
            get
            {
                return "ﲇ";
            }
        }
        public static string Numeric7Circle
        {
            get
            {
                return "ﲈ";
            }
        }
        public static string Numeric7CircleOutline
        {
            get
            {
                return "ﲉ";
            }
        }
        public static string Numeric8Circle
        {
            get
            {
                return "ﲊ";
            }
        }
        public static string Numeric8CircleOutline
        {
            get
            {
                return "ﲋ";
            }
        }
        public static string Numeric9Circle
        {
            get
            {
                return "ﲌ";
            }
        }
        public static string Numeric9CircleOutline
        {
            get
            {
                return "ﲍ";
            }
        }
        /// <summary>
        /// Numeric9PlusCircle is the catch-all member of the numeric series. A caller with a count
        /// of 10 or more, which has no property of its own, would read this one, following the
        /// name; nothing in the class enforces that choice.
        /// </summary>
        public static string Numeric9PlusCircle
        {
            get
            {
                return "ﲎ";
            }
        }
        public static string Numeric9PlusCircleOutline
        {
            get
            {
                return "ﲏ";
            }
        }
        public static string Parachute
        {
            get
            {
                return "ﲐ";
            }
        }
        public static string ParachuteOutline
        {
            get
            {
                return "ﲑ";
            }
        }
        public static string PencilOutline
        {
            get
            {
                return "ﲒ";
            }
        }
        public static string PlayNetworkOutline
        {
            get
            {
                return "ﲓ";
            }
        }
        public static string PlaylistMusic
        {
            get
            {
                return "ﲔ";
            }
        }
        public static string PlaylistMusicOutline
        {
            get
            {
                return "ﲕ";
            }
        }
        public static string PlusNetworkOutline
        {
            get
            {
                return "ﲖ";
            }
        }
        public static string PostageStamp
        {
            get
            {
                return "ﲗ";
            }
        }
        public static string ProgressAlert
        {
            get
            {
                return "ﲘ";
            }
        }
        public static string ProgressWrench
        {
            get
            {
                return "ﲙ";
            }
        }
        /// <summary>
        /// RadioAm and RadioFm are separate values. The names are used as declared, and callers
        /// choose between them by identifier.
        /// </summary>
        public static string RadioAm
        {
            get
            {
                return "ﲚ";
            }
        }
        public static string RadioFm
        {
            get
            {
                return "ﲛ";
            }
        }
        public static string Radius
        {
            get
            {
                return "ﲜ";
            }
        }
        public static string RadiusOutline
        {
            get
            {
                return "ﲝ";
            }
        }
        public static string RulerSquare
        {
            get
            {
                return "ﲞ";
            }
        }
        public static string Seat
        {
            get
            {
                return "ﲟ";
            }
        }
        public static string SeatOutline
        {
            get
            {
                return "ﲠ";
            }
        }
        public static string Seatbelt
        {
            get
            {
                return "ﲡ";
            }
        }
        public static string Sheep
        {
            get
            {
                return "ﲢ";
            }
        }
        /// <summary>
        /// The Shield entries here add Airplane, Check, Cross, Home and Lock variants. Only
        /// ShieldCross has both a filled and an Outline form among them, so not every combination
        /// exists.
        /// </summary>
        public static string ShieldAirplaneOutline
        {
            get
            {
                return "ﲣ";
            }
        }
        public static string ShieldCheckOutline
        {
            get
            {
                return "ﲤ";
            }
        }
        public static string ShieldCross
        {
            get
            {
                return "ﲥ";
            }
        }
        public static string ShieldCrossOutline
        {
            get
            {
                return "ﲦ";
            }
        }
        public static string ShieldHomeOutline
        {
            get
            {
                return "ﲧ";
            }
        }
        public static string ShieldLockOutline
        {
            get
            {
                return "ﲨ";
            }
        }
        /// <summary>
        /// SortVariantLock and SortVariantLockOpen are separate values. A lock or unlock toggle in
        /// a caller has to switch between the two properties itself.
        /// </summary>
        public static string SortVariantLock
        {
            get
            {
                return "ﲩ";
            }
        }
        public static string SortVariantLockOpen
        {
            get
            {
                return "ﲪ";
            }
        }
        public static string SourceRepository
        {
            get
            {
                return "ﲫ";
            }
        }
        public static string SourceRepositoryMultiple
        {
            get
            {
                return "ﲬ";
            }
        }
        public static string Spa
        {
            get
            {
                return "ﲭ";
            }
        }
        public static string SpaOutline
        {
            get
            {
                return "ﲮ";
            }
        }
        /// <summary>
        /// The closing entries, from ToasterOven to VibrateOff, follow the same rule as every other
        /// getter: a fixed literal, no input, no state and no failure path.
        /// </summary>
        public static string ToasterOven
        {
            get
            {
                return "ﲯ";
            }
        }
        public static string TruckCheck
        {
            get
            {
                return "ﲰ";
            }
        }
        public static string Turnstile
        {
            get
            {
                return "ﲱ";
            }
        }
        public static string TurnstileOutline
        {
            get
            {
                return "ﲲ";
            }
        }
        public static string Turtle
        {
            get
            {
                return "ﲳ";
            }
        }
        public static string UploadNetworkOutline
        {
            get
            {
                return "ﲴ";
            }
        }
        /// <summary>
        /// VibrateOff is the last property in the class. A new entry can be added after it, as a
        /// static get-only property with a unique name, without affecting any existing caller.
        /// </summary>
        public static string VibrateOff
        {
            get
            {
                return "ﲵ";
            }
        }

    }
}

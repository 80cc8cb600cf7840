/// <summary>
/// Modal drawer entry kinds with implicit values 0 through 36, as the inline comments record. Count
/// follows the last entry and equals 37. Because the values are implicit, inserting an entry in the
/// middle shifts every later number, so any integer already stored would then name a different
/// kind.
/// </summary>
public enum ModalDrawerEntryType
{
    BasicButton,  //0
    IconButton,   //1
    StandardMessage,  //2
    CardDetails,  //3 
    AttackButton, //4 
    AbilityButton, //5
    RetreatButton, //6
    CardSelection, //7
    CardGrid,     //8
    HandSelection, //9
    SimpleImage,   //10
    ItemCost, // 11
    InfiniteWheel, // 12
    EmoteList, // 13
    LongMessage, // 14
    BannerImage, //15
    TabArrows, //16
    CardTabs, //17
    CardGridUI, //18
    StatTable, // 19
    StatusEffectWindow, //20
    ButtonGrid, //21
    FilteredCardGrid, //22
    PlayerToggleCardGrid, //23
    TextToggleGroup, //24
    LandscapeMulligan, //25
    FilteredEffectList, //26
    IconDynamicButton, //27
    RockPaperScissors, //28
    EnergyTypeSelection, //29
    PlayerPrefToggle, //30
    PreFilteredCardGrid, //31
    TwoColumnCardGrid, //32
    TitleBody, //33
    DeckGrid, //34
    Divider, //35
    ThumbnailAssetButton, //36
    Count
}

/*
 * Declares, at global scope with no namespace, a set of enums, one serializable struct, one
 * delegate type and many interfaces; there are no method bodies, only values and contracts whose
 * implementers supply the behavior. Many enums give every member an explicit integer. Some put a
 * None member at -1 or at the end rather than at 0, and one defines aliases, so the numbers matter
 * wherever these values are stored, cast or compared.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The handler is passed back with each message, so one implementer can receive from several
/// handlers and still tell them apart.
/// </summary>
public interface AltIClientSocketHandlerDelegate
{
    void ClientSocketHandlerDidReadMessage(AltClientSocketHandler handler, string message);
}

/// <summary>
/// None is 0, so it is also default(AspectMode) and the value of any field that is never assigned.
/// </summary>
public enum AspectMode
{
    None = 0,
    WidthControlsScale = 1,
    HeightControlsScale = 2,
}

public enum AttachmentCurrentState
{
    Normal = 0,
    Condensed = 1,
}

public enum AttachmentPathType
{
    Line = 0,
    CurveUp = 1,
    CurveDown = 2,
}

public enum AttackSizeType
{
    Large = 0,
    Medium = 1,
    Small = 2,
}

public enum AvatarCameraViewMode
{
    FullBody = 0,
    Head = 1,
}

public enum AvatarItemHUBStateTransitions
{
    ToDisabled = 0,
    ToFull = 1,
    ToHalf = 2,
}

public enum AvatarItemRenderers
{
    Main = 0,
    Body = 1,
    Hat = 2,
    Hair = 3,
    Face = 4,
    Eyes = 5,
    EyeLashes = 6,
}

public enum AvatarLighting
{
    BattleIntro = 0,
    BattleOutro = 1,
    Profile = 2,
    Results = 3,
    Cutscene = 4,
    Match = 5,
}

public enum AvatarTextureType
{
    Diffuse = 0,
    Emissive = 1,
    Normal = 2,
    Metallic = 3,
}

/// <summary>
/// none is 8 rather than 0, so an unassigned AvatarType field reads as avatars, not none.
/// </summary>
public enum AvatarType
{
    avatars = 0,
    upper = 1,
    lower = 2,
    hats = 3,
    shoes = 4,
    glasses = 5,
    eyebrows = 6,
    eyes = 7,
    none = 8,
}

public enum CameraFocalPoints
{
    Head = 0,
    Torso = 1,
    Legs = 2,
    Shoes = 3,
    Overview = 4,
    CatchPhrase = 5,
    Original = 6,
    Versus = 7,
    Victory = 8,
    Profile = 9,
}

/// <summary>
/// None is -1, so default(CardCategory), which is 0, is Daldedor rather than None. NumCategories is
/// 4, the count of members 0 to 3 (Daldedor, Trainer, Energy, All).
/// </summary>
public enum CardCategory
{
    None = -1,
    Daldedor = 0,
    Trainer = 1,
    Energy = 2,
    All = 3,
    NumCategories = 4,
}

public enum CardFXType
{
    STANDARD = 0,
    FOIL = 1,
}

/// <summary>
/// Splits inputCards into two lists returned through out parameters; C# requires any method
/// matching this delegate to assign both lists before it returns.
/// </summary>
public delegate void CardGroupFilterProcess(List<Card3D> inputCards, out List<Card3D> passedFilter, out List<Card3D> failedFilter);

public enum CardViewMode
{
    BIG = 0,
    SMALL = 1,
    HIDDEN = 2,
    ICON = 3,
    NONE = 4,
}

public enum ColorGroupID
{
    Hair = 0,
    SkinToneF = 1,
    SkinToneM = 2,
    EyesF = 3,
    EyesM = 4,
    None = 5,
}

public enum CurrentAvatarUIState
{
    Closed = 0,
    FullOpen = 1,
    HalfOpen = 2,
}

public enum CurrentSwipePath
{
    Left = 0,
    Right = 1,
    NONE = 2,
}

/// <summary>
/// VICTORY and DEFEAT are aliases equal to Victory (2) and Loss (3). Comparing values treats each
/// pair as one member, but ToString on 2 or 3 may return either name of the pair.
/// </summary>
public enum CustomBoardFXType
{
    Ko = 0,
    Setup = 1,
    Victory = 2,
    Loss = 3,
    PlayerTurnStart = 4,
    OpponentTurnStart = 5,
    Stadium = 6,
    Trainer = 7,
    VICTORY = Victory,
    DEFEAT = Loss,
}

public enum DataScope
{
    Local = 0,
    Global = 1,
}

/// <summary>
/// Laid out like CardCategory: None is -1 and the default 0 is Box. NumTypes is 3, the count of
/// Box, Sleeve and Coin.
/// </summary>
public enum DeckCustomizationType
{
    None = -1,
    Box = 0,
    Sleeve = 1,
    Coin = 2,
    NumTypes = 3,
}

public enum DeckFilterType
{
    ALL = 0,
    FAVORITED = 1,
    RECENT = 2,
}

public enum DraggingDir
{
    NONE = 0,
    HORIZONTAL = 1,
    VERTICAL = 2,
}

[ExecuteInEditMode]
public enum DynamicBtnStyle
{
    Gradient = 0,
    Flat = 1,
    Hollow = 2,
    Octagon = 3,
    Custom = 4,
}

public enum EnergyBoardEffectLength
{
    Persistent = 0,
    Reduced = 1,
    Pulse = 2,
}

/// <summary>
/// Marked serializable so Unity can store it in inspector fields and assets. As a struct it is
/// copied on assignment, and its default has amount 0 and the energy type whose value is 0.
/// </summary>
[System.Serializable]
public struct EnergyCost
{
    public CardData_Energy.EnergyType type;
    public int amount;
}

/// <summary>
/// Same order as the Drag members of GuidanceImage, offset by 4: Up 0 matches DragUp 4 and Down 3
/// matches DragDown 7.
/// </summary>
public enum FTUEDragDirection
{
    Up = 0,
    Left = 1,
    Right = 2,
    Down = 3,
}

public enum FTUEScene
{
    MainMenu = 0,
    Match = 1,
}

public enum FXBoardHexRenderType
{
    JumboTron = 0,
    BenchPlayer = 1,
    BenchOpponent = 2,
}

public enum FXBoardType
{
    Main = 0,
    Render = 1,
}

/// <summary>
/// Linear is 0, so an unassigned curve type is linear; the other six members are sine variants.
/// </summary>
public enum FXCurveType
{
    Linear = 0,
    SineCurveUp = 1,
    SineCurveDown = 2,
    SineCurveLeft = 3,
    SineCurveRight = 4,
    SineCurveDiagonalLeft = 5,
    SineCurveDiagonalRight = 6,
}

public enum FXEventMovementType
{
    Melee = 0,
    Projectile = 1,
}

public enum FXSpawnType
{
    Attack = 0,
    Board = 1,
    Authored = 2,
    None = 3,
}

/// <summary>
/// NONE is last at 9, so default(FoilType) is COSMOS; an unassigned field reads as a foil, not as
/// no foil.
/// </summary>
public enum FoilType
{
    COSMOS = 0,
    CRACKEDICE = 1,
    FLATSILVER = 2,
    GALAXY = 3,
    RAINBOW = 4,
    SQUARES = 5,
    SUNLAVA = 6,
    THATCH = 7,
    TINSEL = 8,
    NONE = 9,
}

/// <summary>
/// None is 0 and the default; the four Drag members run from 4 to 7.
/// </summary>
public enum GuidanceImage
{
    None = 0,
    LeftClickOrTap = 1,
    Arrow = 2,
    RightClick = 3,
    DragUp = 4,
    DragLeft = 5,
    DragRight = 6,
    DragDown = 7,
}

public enum HUBMainGroups
{
    Play = 0,
    Profile = 1,
    NONE = 2,
}

public enum HexFXType
{
    Heal = 0,
    Damage = 1,
    Touch = 2,
    Bench = 3,
    GX = 4,
}

/// <summary>
/// Each neighbour lookup returns the adjacent stack as the Key and an int as the Value. It takes
/// both the current stack and its index, so an implementer need not search for the position again.
/// </summary>
public interface IAdjacentArchetypeCardStackProvider
{
    int GetCardIndex(ArchetypeDBCards cards);
    KeyValuePair<ArchetypeDBCards, int> GetPreviousCard(ArchetypeDBCards currentStack, int currentStackIndex);
    KeyValuePair<ArchetypeDBCards, int> GetNextCard(ArchetypeDBCards currentStack, int currentStackIndex);
}

/// <summary>
/// Same shape as IAdjacentArchetypeCardStackProvider, but over CardDataRow entries instead of
/// archetype stacks.
/// </summary>
public interface IAdjacentCardProvider
{
    int GetCardIndex(CardDatabase.DataAccess.CardDataRow card);
    KeyValuePair<CardDatabase.DataAccess.CardDataRow, int> GetPreviousCard(CardDatabase.DataAccess.CardDataRow currentCard, int currentCardIndex);
    KeyValuePair<CardDatabase.DataAccess.CardDataRow, int> GetNextCard(CardDatabase.DataAccess.CardDataRow currentCard, int currentCardIndex);
}

public interface IBoardAttachedSelectionActionAdapter
{
    void HandleTimeExpired();
    Card3D GetSelectedParentCard();
    void SetSelectionRegionHighlight(bool isOn);
    void ReturnSelectedParentToTinyBoard();
    void ReturnCardToSelectedParent(Card3D card);
    bool IsACardInSelectionMode();
    void EnterSelectionModeForParentCard(Card3D parentCard, IEnumerable<MatchLogic.CardAddress> validOptionEntityIDs, MatchLogic.EntitySelection entitySelection);
    void SetMovesActivatedCard(bool tinyBoardControlsActivatedCard);
}

/// <summary>
/// The optional arguments default to EnergyType's zero value and to null. In C#, these defaults are
/// applied only when a call is made through an IBoardFXController reference, not through the
/// implementing class's own signature.
/// </summary>
public interface IBoardFXController
{
    void PlayCenterBoardEffect(Transform mainEffect, Transform mask, bool localPlayer, EnergyType energyType = default(EnergyType), Transform dissolveEffect = null);
    void QueueCenterBoardEffect(Transform mainEffect, Transform mask, bool localPlayer, EnergyType energyType = default(EnergyType));
    void LoadPersistentBoardFX(BoardFXSettings mainEffect, BoardFXSettings mask, bool localPlayer, EnergyType energyType = default(EnergyType));
    void LoadReducedPersistentBoardFX(BoardFXSettings mainEffect, BoardFXSettings mask, bool localPlayer, EnergyType energyType = default(EnergyType), Transform dissolve = null);
    void LoadOneshotBoardFX(BoardFXSettings mainEffect, BoardFXSettings mask, bool localPlayer);
    void LoadPulseOneshotBoardFX(BoardFXSettings mainEffect, bool localPlayer, EnergyType energyType);
    void LoadDissolvePersistentEffect(BoardFXSettings dissolve, bool localPlayer);
    void ClearBoard();
    bool IsCurrentPersistentFxTheSameAs(EnergyType energyType);
    bool DoPlayerEnergyTypesMatch();
    bool IsFXPlaying(BoardFXSettings.BoardFXMode fxMode);
}

/// <summary>
/// Exposes a read-only flag beside the report method; the contract does not stop ReportSelection
/// from being called while the flag is false.
/// </summary>
public interface IBoardSelectionListener
{
    bool IsAwaitingSelection { get; }
    void ReportSelection(Card3D selection);
}

public interface ICardDropListener
{
    bool IsAwaitingDrop { get; }
    bool IsCardBlocked(Card3D potentialDropCard);
    void ReportDrop(PlayerCardOwner newParent, Card3D droppedCard);
}

/// <summary>
/// CanReceiveDrop and OnReceiveDrop both return bool, so an implementer can refuse a card both
/// before and at the moment of the drop.
/// </summary>
public interface ICardDropTarget
{
    void OnHoverEnter(Card3D card);
    void OnHoverExit(Card3D card);
    bool CanReceiveDrop(Card3D card);
    bool OnReceiveDrop(Card3D card);
    float GetDropScaleFactor();
}

/// <summary>
/// Show is overloaded: one form takes only the card, the other also a Transform slot.
/// </summary>
public interface ICardInspectionOverlay
{
    bool IsOpen();
    bool IsShowingCard(Card3D card);
    void Show(Card3D card);
    void Show(Card3D card, Transform slot);
    void Close();
}

/// <summary>
/// Every callback except OnEnter and OnExit carries an alternate-press flag. OnCardRelease alone
/// adds prohibitDropHandling, which defaults to false.
/// </summary>
public interface ICardInteraction
{
    void OnCardPressed(Card3D card, Vector2 touchPosScreen, bool isAltPress);
    void OnCardDragged(Card3D card, Vector2 touchPosScreen, bool isAltPress);
    void OnCardRelease(Card3D card, Vector2 touchPosScreen, bool isAltPress, bool prohibitDropHandling = false);
    void OnCardTapped(Card3D card, Vector2 touchPosScreen, bool isAltPress);
    void OnCardLongPress(Card3D card, Vector2 touchPosScreen, bool isAltPress);
    void OnEnter(Card3D card, Vector2 touchPosScreen);
    void OnExit(Card3D card, Vector2 touchPosScreen);
}

public interface ICardInteractionAnimationTrigger
{
    void CardPressed(Card3D card);
    void CardUnPressed(Card3D card);
    void CardReleased(Card3D card);
    void InvalidSelection(Card3D card);
}

/// <summary>
/// Extends ICardInteraction, so every implementer must also provide its seven callbacks. The
/// ownership methods' bool flags default to false when called through this interface.
/// </summary>
public interface ICardOwner : ICardInteraction
{
    bool CanGainCard(Card3D card);
    void OnGainOwnership(OwnerData data, bool gainedFromDrop = false);
    void OnLoseOwnership(OwnerData data, bool droppingCard = false, bool reveal = false);
    CardMover GetMover(Card3D card3D);
    void AfterGainOwnershipMoverAssignment(OwnerData data);
    PlayerPos playerPos { get; }
    void Reveal(Card3D card);
    void PrepareForDrop(ICardDropListener listener);
    void StopWaitingForDrop();
    Vector3 PreferredCardScale(Card3D card);
    bool IsPersistentOwner { get; }
}

/// <summary>
/// Only the id is required; the remaining parameters carry defaults, with index -1 and pos at
/// BoardPos's zero value.
/// </summary>
public interface ICardProvider
{
    Card3D GetCard(string id, MatchLogic.BoardPos pos = default(MatchLogic.BoardPos), int index = -1, bool initBig = true, bool forceRefresh = false, bool reportErrorIfDoesNotExist = true);
}

public interface ICardSelectionBridge
{
    void ReturnCardToSelectionSource(Card3D card);
    void SendCardToSelectionDestination(Card3D card);
    void RefreshSourceValidity();
    bool CanCardBeSentToDestination(Card3D card);
}

/// <summary>
/// All members are read-only properties. GetCardsInSlot is a property despite its verb-style name,
/// so it is read without parentheses.
/// </summary>
public interface ICardSelectionSourceSlot
{
    void UpdateSelectability(bool isSelectable, bool darkenUnselectable);
    Card3D TopCardInSlot { get; }
    int SlotArchetype { get; }
    Card3D ReferenceCard { get; }
    IEnumerable<Card3D> GetCardsInSlot { get; }
}

public interface ICarouselSlotUpdateListener
{
    void Setup();
    void VisibilityChanged(bool isOn);
    void ScrollPositionChanged(float normalizedSlotPosition);
    void PreSlotDeletion();
    bool IsVisible();
}

/// <summary>
/// Generic over the data type, so one class can implement it several times for different TData
/// types.
/// </summary>
public interface IDataModifyingUiElement<TData>
{
    void UpdateCachedValue(TData newData);
    void InvokeValueChangedCallback(TData newData);
    bool ShouldInvokeValueChangedCallback { get; }
}

/// <summary>
/// ToReflectedMethodInput takes the target System.Type and returns object, so a caller must cast
/// the result to that type.
/// </summary>
public interface IDebugCommandArgumentProvider
{
    string AccessName { get; }
    string Value { get; }
    CommandArgument ToArgument { get; }
    object ToReflectedMethodInput(System.Type t);
}

/// <summary>
/// The registries arrive through AssignRegistries and are exposed only as getters; the contract
/// itself does not require AssignRegistries to be called before the getters are read.
/// </summary>
public interface IDebugCommandUser
{
    void AssignRegistries(DebugCommandRunner commandRunner, DebugCommandRegistry commandRegistry, DebugVariableRegistry variableRegistry);
    DebugCommandRunner CommandRunner { get; }
    DebugCommandRegistry CommandRegistry { get; }
    DebugVariableRegistry VariableRegistry { get; }
}

public interface IDeckSelectListener
{
    void DeckSelected(SharedSDKUtils.DeckInfo selection, DeckSelectEntry deckSelectEntry);
    void SettingsSelected(SharedSDKUtils.DeckInfo selection);
    void FavoriteStatusModified(SharedSDKUtils.DeckInfo modifiedDeck, bool isFavorite);
}

/// <summary>
/// Holds two independent width and height pairs, one for the system and one for rendering; nothing
/// here requires the pairs to be equal.
/// </summary>
public interface IDisplay
{
    int systemWidth { get; }
    int systemHeight { get; }
    int renderingWidth { get; }
    int renderingHeight { get; }
}

/// <summary>
/// OnDragChange is the only callback that takes an argument, a float; the others signal events with
/// no data.
/// </summary>
public interface IDragDetectionListener
{
    void OnBeginDrag();
    void OnEndDrag();
    void OnDragChange(float newValue);
    void OnDragLeftAction();
    void OnDragRightAction();
    void OnTransitionComplete();
    void OnReturnTransitionComplete();
}

/// <summary>
/// DragDirection uses the type nested inside BaseCardDrag, so implementers depend on that class.
/// </summary>
public interface IDragStatusProvider
{
    bool CanDrag(Card3D card);
    BaseCardDrag.AllowedDragDirection DragDirection { get; }
}

public interface IEasyDebugEditorPanelRenderer
{
    void SetActiveDirectory(EasyDebugScreen.DebugDirectory dir);
}

public interface IElementSelector
{
    void SelectItemByID(int id, bool forceFocusedSelection = true);
}

public interface IEmoteSelectionListener
{
    void EmoteSelected(string emoteKey);
}

/// <summary>
/// One of three parallel contracts, one each for position, rotation and scale. Each is given the
/// CardPositioner and returns an offset: a Vector3 for position and scale, a Quaternion for
/// rotation.
/// </summary>
public interface IEndpointPositionOffsetProvider
{
    Vector3 GetCardPositionOffset(CardPositioner positioner);
}

public interface IEndpointRotationOffsetProvider
{
    Quaternion GetCardRotationOffset(CardPositioner positioner);
}

public interface IEndpointScaleOffsetProvider
{
    Vector3 GetCardScaleOffset(CardPositioner positioner);
}

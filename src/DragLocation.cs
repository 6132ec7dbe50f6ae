/// <summary>
/// A place that an object can be dragged from or dropped on.
/// </summary>
public enum DragLocation
{
    /// <summary>
    /// None is 0, so a freshly created field means "no location".
    /// </summary>
    None,
    Armory,
    Inventory,
    Container,
    Hand1Slot,
    Hand2Slot,
    ArmorSlot,
    Barracks,
    SquadList,
    Floor,
    MapEditorEntityList,
    SeatSlot,
    Bestiary,
    WaveEntities,
    /// <summary>
    /// Entries above this point are locations that belong to map pages.
    /// </summary>
    DroppedItemInstanceLoadedAmmo,
    //UI bits that don't move across map pages and thus can be safely dropped into anytime
    InGameUnitListButton,
    MineFieldItem,
    DialogueTopicItem,
    ScriptTrigger,
    ScriptResponse,
    /// <summary>
    /// Appending here keeps the integer values of the earlier locations unchanged.
    /// </summary>
    ScriptCondition,
}

/// <summary>
/// Describes a single drag-and-drop, from its source location to the location where it landed.
/// </summary>
public class DropEvent {
	//The object that was dragged
	public object droppedItem;
	//Where was it dragged from
	public DragLocation dragSource;
	//Where did it land
	public DragLocation dragReceiver;
	//Suppress asking for amount via UI
	public bool suppressAmountDialog;
	//If the object being dropped onto has additional info
	public object dropExtraInfo;
	//If the object being dragged has additional info
	public object dragExtraInfo;
}

/*
 * Drives one seat icon in a vehicle's seat picker. UpdateUI stores the seat data and picks the
 * icon sprite, tooltip key and tint, and a click asks gameUI to swap into that seat. Pointer down
 * marks the button pressed and redraws at once. The hover flag is only read by the next UpdateUI
 * call, so entering or leaving changes the tint on the following refresh.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SeatButton : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler, IEventSystemHandler
{
	public GameUI gameUI;

	public Tooltip tooltip;

	private Seat seat;

	private bool selected;

	private int gunnerSeatIndex;

	private int passangerSeatsUsed;

	private int seatIndex;

	public Image icon;

	public Text passengerCountLabel;

	public Sprite[] seatIcons;

	public Color pressedSeatColor = Utilities.HexToColor("ffdd80");

	public Color hoveredSeatColor = Utilities.HexToColor("d1ff9b");

	public Color emptySeatColor = Utilities.HexToColor("555950");

	public Color occupiedSeatColor = Utilities.HexToColor("a1b58a");

	public Color yourSeatColor = Utilities.HexToColor("00B5FF");

	private bool hovered;

	private bool pressed;

	public void UpdateUI(int index, Seat seat, bool selected, int passangerSeatsUsed, int gunnerSeatIndex)
	{
		seatIndex = index;
		this.seat = seat;
		this.selected = selected;
		this.gunnerSeatIndex = gunnerSeatIndex;
		this.passangerSeatsUsed = passangerSeatsUsed;
		icon.sprite = GetSpriteForType(seat.type, gunnerSeatIndex);
		tooltip.tooltipID = "UI.InGame.CarWidget.SeatButton_" + seat.type + ".Tooltip";
		// Tint priority is pressed, then your own seat, then empty or occupied, with hover
		// overriding only that last case.
		if (pressed)
		{
			icon.color = pressedSeatColor;
		}
		else if (selected)
		{
			icon.color = yourSeatColor;
		}
		else
		{
			// Passenger seats count as occupied when any passenger seat is used, not by this
			// seat's own passenger field.
			if (seat.type == SeatType.Passenger)
			{
				if (passangerSeatsUsed == 0)
				{
					icon.color = emptySeatColor;
				}
				else
				{
					icon.color = occupiedSeatColor;
				}
			}
			else if (seat.passenger == null)
			{
				icon.color = emptySeatColor;
			}
			else
			{
				icon.color = occupiedSeatColor;
			}
			if (hovered && !selected)
			{
				icon.color = hoveredSeatColor;
			}
		}
	}

	private Sprite GetSpriteForType(SeatType type, int gunnerSeatIndex)
	{
		switch (type)
		{
		case SeatType.Driver:
			return seatIcons[0];
		case SeatType.Passenger:
			return seatIcons[1];
		case SeatType.Gunner:
			// Gunner icons cycle through the entries after the first two. With five icons, gunner
			// index 4 gives 2 + 4 % 3 = 3.
			return seatIcons[2 + gunnerSeatIndex % (seatIcons.Length - 2)];
		default:
			return null;
		}
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		// Clears the pressed state set in OnPointerDown, but the tint changes only on the next
		// UpdateUI call.
		pressed = false;
		int requestedSeat = seatIndex;
		if (seat.type == SeatType.Passenger)
		{
			// Passenger seats share one button, so the request targets the next unused passenger
			// seat. Index 3 with 2 used asks for seat 5.
			requestedSeat += passangerSeatsUsed;
		}
		gameUI.RequestSeatSwap(requestedSeat);
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		pressed = true;
		UpdateUI(seatIndex, seat, selected, passangerSeatsUsed, gunnerSeatIndex);
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		hovered = true;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		hovered = false;
	}
}

/*
 * Shows one seat swap request with a countdown bar. Update destroys the widget after TIMEOUT
 * seconds and refreshes the text and buttons every frame. A request you sent shows status only and
 * is accepted automatically once its target seat empties. A received request shows the sender's
 * name and seat type with accept and reject buttons.
 */
using UnityEngine;
using UnityEngine.UI;

public class SeatSwapWidget : MonoBehaviour
{
	private static int TIMEOUT = 10;

	public Text text;

	public Image timeLeft;

	public Button acceptButton;

	public Button rejectButton;

	internal float startTime;

	internal SeatSwapRequest request;

	internal bool sentByMe;

	internal bool denied;

	private void Update()
	{
		// Destroy takes effect at the end of the frame, so UpdateUI still runs once more below.
		if (Time.time - startTime > (float)TIMEOUT)
		{
			Object.Destroy(base.gameObject);
		}
		UpdateUI();
	}

	internal void UpdateUI()
	{
		if (sentByMe)
		{
			if (denied)
			{
				text.text = Texts.GetText("UI.InGame.SwapSeatRequestDenied");
				acceptButton.gameObject.SetActive(false);
				rejectButton.gameObject.SetActive(false);
			}
			else if (request.vehicle.vehicleData.seats[request.targetSeatIndex].passenger == null)
			{
				// The target seat has emptied, so the swap is accepted directly and the prompt
				// closes.
				GameManager.GetInstance().AcceptSeatSwapRequest(request.vehicle.photonView.viewID, request.targetSeatIndex, request.sourceSeatIndex);
				Object.Destroy(base.gameObject);
			}
			else if (request.vehicle.vehicleData.seats[request.targetSeatIndex].passenger.IsOwnedBy(PhotonNetwork.player))
			{
				// You already sit in the target seat, so there is nothing left to show.
				Object.Destroy(base.gameObject);
			}
			else
			{
				text.text = Texts.GetText("UI.InGame.SwapSeatRequestSentText");
				acceptButton.gameObject.SetActive(false);
				rejectButton.gameObject.SetActive(false);
			}
		}
		else if (request.vehicle.vehicleData.seats[request.sourceSeatIndex].passenger != null)
		{
			// For a received request, the source seat's current passenger names the sender. The
			// widget closes if that seat is empty.
			string name = GameManager.GetInstance().FindPlayerInfo(request.vehicle.vehicleData.seats[request.sourceSeatIndex].passenger.ownerPlayerID).Name;
			name = name + "(" + Texts.GetText("UI.Generic.SeatType." + request.vehicle.vehicleData.seats[request.sourceSeatIndex].type) + ")";
			text.text = Texts.GetText("UI.InGame.SwapSeatRequestReceiveText").Replace("{NAME}", name);
			acceptButton.gameObject.SetActive(true);
			rejectButton.gameObject.SetActive(true);
		}
		else
		{
			Object.Destroy(base.gameObject);
		}
		// The fill runs from 1 at startTime down to 0 at TIMEOUT. For example, 4 seconds in gives
		// 1 - 4/10 = 0.6.
		timeLeft.fillAmount = 1f - (Time.time - startTime) / (float)TIMEOUT;
	}
}

/*
 * Holds two serializable records: a seat swap request that counts as equal to another only when
 * the vehicle and both seat indices match, so equal requests also hash alike, and a chat message
 * that turns a duration into a fixed expiry time on the unscaled clock.
 */
using System;
using UnityEngine;

[Serializable]
public class SeatSwapRequest {
	public VehicleEntity vehicle;
	public int targetSeatIndex;
	public int sourceSeatIndex;

	public SeatSwapRequest(VehicleEntity vehicle, int targetSeatIndex, int sourceSeatIndex) {
		this.vehicle = vehicle;
		this.targetSeatIndex = targetSeatIndex;
		this.sourceSeatIndex = sourceSeatIndex;
	}

	public override bool Equals(object obj) {
		var other = obj as SeatSwapRequest;
		if (other == null) {
			return false;
		}
		return other.vehicle == vehicle && other.targetSeatIndex == targetSeatIndex && other.sourceSeatIndex == sourceSeatIndex;
	}

	public override int GetHashCode() {
		var hash = 13;
		hash = hash * 7 + ((object)vehicle).GetHashCode();
		hash = hash * 11 + targetSeatIndex.GetHashCode();
		hash = hash * 13 + sourceSeatIndex.GetHashCode();
		return hash;
	}
}

[Serializable]
public class ChatMessage {
	public string message;
	public float expiresAt;
	public OverHeadMessageType type;
	public bool blink;

	public ChatMessage(string message, float duration, OverHeadMessageType type, bool blink = false) {
		this.message = message;
		// Stores an absolute time rather than the duration: a message created at unscaled time 10
		// with duration 5 expires at 15, even while the time scale is changed.
		this.expiresAt = Time.unscaledTime + duration;
		this.type = type;
		this.blink = blink;
	}
}

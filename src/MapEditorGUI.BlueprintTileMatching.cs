/*
 * Fits one tile type onto the map editor's node grid. It sweeps a list of node positions again and
 * again until a whole sweep places nothing. For each candidate it reads the node's TileNodeState
 * and its neighbours' states through GetArrayNodeState, all at the node's own y. Wall, door and
 * window pieces are chosen from which of the four sides hold walls, doors or windows. Floor and
 * roof pieces are chosen from which quarter-cells of nearby nodes can still be claimed. A match
 * writes new states through SetArrayNodeState, ConnectOrClaimWall or ConnectOrClaimFloor and
 * records the piece and its rotation with CacheTempTile into tempNodeTileSets. Later matches read
 * those states, so the order of sortedKeys and the order in which types are matched decide which
 * piece wins a node.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

public partial class MapEditorGUI : AbstractGUIScreen
{
		/// <summary>
		/// Runs sweeps for the single given type. sortedKeys is shrunk in place, so the caller's
		/// list loses every position found to be ClaimedWall or FloorClaimedFull.
		/// </summary>
		private void MatchTile (List<Vector3> sortedKeys, TileType type)
		{
			// Starts true so at least one sweep runs. Any placement sets it again, because a claim
			// changes neighbour states and can make a position rejected earlier in the sweep match
			// on the next one.
			bool hasChanged = true;
			while (hasChanged) {
				// Cleared at the start of each sweep, so the loop ends after the first sweep in
				// which no case places a piece.
				hasChanged = false;

				// Indexes the list directly because entries are removed during the sweep. The
				// bound sortedKeys.Count is read again on every step.
				for (int l = 0; l < sortedKeys.Count; l++) {

					// The position is copied out before the removal check, so the rest of this
					// iteration still works on it even after its list entry is gone.
					Vector3 arrayNodePosition = sortedKeys [l];
					TileNodeState node = GetArrayNodeState (arrayNodePosition);
					// A claimed wall or a fully claimed floor can take no further piece, so it is
					// dropped from later sweeps. The l-- keeps the element that slid into index l
					// from being skipped. For example, removing index 0 sets l to -1, and the loop
					// step brings it back to 0. A node with only some floor quadrants claimed
					// stays in the list.
					if (node == TileNodeState.ClaimedWall || node == TileNodeState.FloorClaimedFull) {
						sortedKeys.RemoveAt (l);
						l--;
					}

					// Only positions whose tile set offers this type are tried. Other positions
					// stay in the list untouched, for calls with other types.
					if (tempNodeTileSets [arrayNodePosition].FindTileDataOfType (type) == null) {
						continue;
					}

					// The four side neighbours on the x/z plane at the node's height. Forward and
					// back are +z and -z, left and right are -x and +x, and the corner and
					// two-away positions below follow the same axes.
					Vector3 leftPos = new Vector3 (arrayNodePosition.x - 1, arrayNodePosition.y, arrayNodePosition.z);
					Vector3 rightPos = new Vector3 (arrayNodePosition.x + 1, arrayNodePosition.y, arrayNodePosition.z);
					Vector3 forwardPos = new Vector3 (arrayNodePosition.x, arrayNodePosition.y, arrayNodePosition.z + 1);
					Vector3 backPos = new Vector3 (arrayNodePosition.x, arrayNodePosition.y, arrayNodePosition.z - 1);
					//4 corner neighbours
					Vector3 topLeftPos = new Vector3 (arrayNodePosition.x - 1, arrayNodePosition.y, arrayNodePosition.z + 1);
					Vector3 topRightPos = new Vector3 (arrayNodePosition.x + 1, arrayNodePosition.y, arrayNodePosition.z + 1);
					Vector3 bottomLeftPos = new Vector3 (arrayNodePosition.x - 1, arrayNodePosition.y, arrayNodePosition.z - 1);
					Vector3 bottomRightPos = new Vector3 (arrayNodePosition.x + 1, arrayNodePosition.y, arrayNodePosition.z - 1);
					//2 Long Neighbours for flooring tiles.
					Vector3 longLeftPos = new Vector3 (arrayNodePosition.x - 2, arrayNodePosition.y, arrayNodePosition.z);
					Vector3 longRightPos = new Vector3 (arrayNodePosition.x + 2, arrayNodePosition.y, arrayNodePosition.z);
					Vector3 longForwardPos = new Vector3 (arrayNodePosition.x, arrayNodePosition.y, arrayNodePosition.z + 2);
					Vector3 longBackPos = new Vector3 (arrayNodePosition.x, arrayNodePosition.y, arrayNodePosition.z - 2);


					// neighbourCount counts side neighbours that IsWall accepts. wallConnectCount
					// packs the same neighbours into a bit mask with forward = 1, left = 2, right
					// = 4 and back = 8, so neighbourCount always equals the number of set bits.
					// Walls left and right give a count of 2 and a mask of 2 + 4 = 6. Walls
					// forward and back give 1 + 8 = 9.
					int neighbourCount = 0;
					int wallConnectCount = 0;

					//Wall neighbours
					bool f = false;
					// Named l2 because l is already the loop index in this scope. Wall flags are
					// true only for FreeWall or ConnectingWall, so a neighbour that IsWall accepts
					// but that is in another state sets its mask bit yet leaves its flag false.
					bool l2 = false;
					bool r = false;
					bool b = false;

					//Door neighbours
					bool fd = false;
					// Door flags, and the window flags below, mark a side neighbour in the free or
					// connecting door or window state. The door and window cases use them to find
					// the side on which the opening continues.
					bool ld = false;
					bool rd = false;
					bool bd = false;

					//Window neighbours
					bool fw = false;
					bool lw = false;
					bool rw = false;
					bool bw = false;

					// Side states are read once, before the switch. Claims made later in this
					// iteration do not show up in these locals.
					TileNodeState forwardNeighbourTileState = GetArrayNodeState (forwardPos);
					TileNodeState leftNeighbourTileState = GetArrayNodeState (leftPos);
					TileNodeState rightNeighbourTileState = GetArrayNodeState (rightPos);
					TileNodeState backNeighbourTileState = GetArrayNodeState (backPos);

					// Only the large inside floor corner reads these two-away locals. The small
					// inside corner looks up the same positions directly.
					TileNodeState longForwardNeighbourTileState = GetArrayNodeState (longForwardPos);
					TileNodeState longBackNeighbourTileState = GetArrayNodeState (longBackPos);
					TileNodeState longLeftNeighbourTileState = GetArrayNodeState (longLeftPos);
					TileNodeState longRightNeighbourTileState = GetArrayNodeState (longRightPos);

					// A None neighbour sets no bit and leaves all three flags false. For any other
					// state the three flags are assigned from it whether or not IsWall accepted
					// it.
					if (forwardNeighbourTileState != TileNodeState.None) {
						if (IsWall (forwardNeighbourTileState)) {
							neighbourCount++;
							wallConnectCount++;
						}
						f = forwardNeighbourTileState == TileNodeState.FreeWall || forwardNeighbourTileState == TileNodeState.ConnectingWall;
						fd = forwardNeighbourTileState == TileNodeState.FreeDoor || forwardNeighbourTileState == TileNodeState.ConnectingDoor;
						fw = forwardNeighbourTileState == TileNodeState.FreeWindow || forwardNeighbourTileState == TileNodeState.ConnectingWindow;
					}

					if (leftNeighbourTileState != TileNodeState.None) {
						if (IsWall (leftNeighbourTileState)) {
							neighbourCount++;
							wallConnectCount += 2;
						}
						l2 = leftNeighbourTileState == TileNodeState.FreeWall || leftNeighbourTileState == TileNodeState.ConnectingWall;
						ld = leftNeighbourTileState == TileNodeState.FreeDoor || leftNeighbourTileState == TileNodeState.ConnectingDoor;
						lw = leftNeighbourTileState == TileNodeState.FreeWindow || leftNeighbourTileState == TileNodeState.ConnectingWindow;
					}
					if (rightNeighbourTileState != TileNodeState.None) {
						if (IsWall (rightNeighbourTileState)) {
							neighbourCount++;
							wallConnectCount += 4;
						}
						r = rightNeighbourTileState == TileNodeState.FreeWall || rightNeighbourTileState == TileNodeState.ConnectingWall;
						rd = rightNeighbourTileState == TileNodeState.FreeDoor || rightNeighbourTileState == TileNodeState.ConnectingDoor;
						rw = rightNeighbourTileState == TileNodeState.FreeWindow || rightNeighbourTileState == TileNodeState.ConnectingWindow;
					}
					if (backNeighbourTileState != TileNodeState.None) {
						if (IsWall (backNeighbourTileState)) {
							neighbourCount++;
							wallConnectCount += 8;
						}
						b = backNeighbourTileState == TileNodeState.FreeWall || backNeighbourTileState == TileNodeState.ConnectingWall;
						bd = backNeighbourTileState == TileNodeState.FreeDoor || backNeighbourTileState == TileNodeState.ConnectingDoor;
						bw = backNeighbourTileState == TileNodeState.FreeWindow || backNeighbourTileState == TileNodeState.ConnectingWindow;
					}


					// type is fixed for the whole call, so every iteration takes the same case. A
					// matching case changes the node and its neighbours, caches the piece with a
					// yaw about y, and sets hasChanged.
					switch (type) {
                    case TileType.Wall_X:
                            // A cross needs all four mask bits (count 4) and a FreeWall node. Each
                            // of the four sides must also be flagged as a free or connecting wall.
                            if (neighbourCount == 4) {
    							if (GetArrayNodeState (arrayNodePosition) == TileNodeState.FreeWall && b && l2 && r && f) {
    								SetArrayNodeState (arrayNodePosition, TileNodeState.ClaimedWall);
    								// Every side the piece joins is passed to ConnectOrClaimWall,
    								// so those neighbours' states change before they are visited
    								// later in this sweep.
    								ConnectOrClaimWall (forwardPos);
    								ConnectOrClaimWall (backPos);
    								ConnectOrClaimWall (leftPos);
    								ConnectOrClaimWall (rightPos);
    								// Random.Range with int arguments excludes its upper bound, so
    								// it returns 0 to 4 and the yaw is 0, 90, 180, 270 or 360
    								// degrees. 360 is the same orientation as 0, so a cross gets
    								// one of four orientations at random.
    								CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.Euler (new Vector3 (0.0f, 90 * UnityEngine.Random.Range (0, 5), 0.0f)));
    								hasChanged = true;
    							}
    						}
                            break;

                    case TileType.Wall_T:
						// A T piece needs exactly three wall sides and a FreeWall node, and the
						// missing side decides the yaw. Mask 7 (forward 1 + left 2 + right 4)
						// leaves back open and yaws 270. 14 (left, right, back) leaves forward
						// open and yaws 90. 11 (forward, left, back) leaves right open and yaws
						// 180. 13 (forward, right, back) leaves left open at identity.
						if (neighbourCount == 3 && GetArrayNodeState (arrayNodePosition) == TileNodeState.FreeWall) {

							// The three flags are required as well as the mask, so a side that
							// IsWall counts but that is not a free or connecting wall makes the
							// branch fail.
							if (wallConnectCount == 7 && l2 && r && f) {
								SetArrayNodeState (arrayNodePosition, TileNodeState.ClaimedWall);
								// Only the three joined sides are connected. The open side keeps
								// its state.
								ConnectOrClaimWall (forwardPos);
								ConnectOrClaimWall (leftPos);
								ConnectOrClaimWall (rightPos);
								CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.Euler (new Vector3 (0.0f, 270.0f, 0.0f)));
								hasChanged = true;	

							} else if (wallConnectCount == 14 && l2 && r && b) {
								SetArrayNodeState (arrayNodePosition, TileNodeState.ClaimedWall);
								ConnectOrClaimWall (backPos);
								ConnectOrClaimWall (leftPos);
								ConnectOrClaimWall (rightPos);
								CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.Euler (new Vector3 (0.0f, 90.0f, 0.0f)));
								hasChanged = true;	

							} else if (wallConnectCount == 11 && l2 && f && b) {
								SetArrayNodeState (arrayNodePosition, TileNodeState.ClaimedWall);
								ConnectOrClaimWall (forwardPos);
								ConnectOrClaimWall (leftPos);
								ConnectOrClaimWall (backPos);
								CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.Euler (new Vector3 (0.0f, 180.0f, 0.0f)));
								hasChanged = true;	

							} else if (wallConnectCount == 13 && b && r && f) {
								SetArrayNodeState (arrayNodePosition, TileNodeState.ClaimedWall);
								ConnectOrClaimWall (forwardPos);
								ConnectOrClaimWall (backPos);
								ConnectOrClaimWall (rightPos);
								CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.identity);
								hasChanged = true;	
							}

						}
						break;
					case TileType.Wall_Corner:
						// A corner needs two wall sides that are not opposite. Mask 3 (forward +
						// left) yaws 270, 5 (forward + right) stays at identity, 10 (left + back)
						// yaws 180 and 12 (right + back) yaws 90. Opposite pairs, masks 6 and 9,
						// match no branch here and are left to Wall_Straight.
						if (neighbourCount == 2 && GetArrayNodeState (arrayNodePosition) == TileNodeState.FreeWall) {
							if (wallConnectCount == 3 && l2 && f) {
								SetArrayNodeState (arrayNodePosition, TileNodeState.ClaimedWall);
								ConnectOrClaimWall (forwardPos);
								ConnectOrClaimWall (leftPos);
								CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.Euler (new Vector3 (0.0f, 270.0f, 0.0f)));
								hasChanged = true;	

							} else if (wallConnectCount == 5 && r && f) {
								SetArrayNodeState (arrayNodePosition, TileNodeState.ClaimedWall);
								ConnectOrClaimWall (forwardPos);
								ConnectOrClaimWall (rightPos);
								CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.identity);
								hasChanged = true;	

							} else if (wallConnectCount == 10 && l2 && b) {
								SetArrayNodeState (arrayNodePosition, TileNodeState.ClaimedWall);
								ConnectOrClaimWall (backPos);
								ConnectOrClaimWall (leftPos);
								CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.Euler (new Vector3 (0.0f, 180.0f, 0.0f)));
								hasChanged = true;	

							} else if (wallConnectCount == 12 && r && b) {
								SetArrayNodeState (arrayNodePosition, TileNodeState.ClaimedWall);
								ConnectOrClaimWall (backPos);
								ConnectOrClaimWall (rightPos);
								CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.Euler (new Vector3 (0.0f, 90.0f, 0.0f)));
								hasChanged = true;	
							}
						}
						break;

					case TileType.Wall_Straight:
						//Set on Free Tiles then extend other free tiles 
						if (neighbourCount == 2 && GetArrayNodeState (arrayNodePosition) == TileNodeState.FreeWall) {
							// Mask 6 (left + right) yaws 90 and mask 9 (forward + back) yaws 180.
							// The node is claimed, and both ends are handed to ConnectOrClaimWall
							// so the run can extend from them on later sweeps.
							if (wallConnectCount == 6 && l2 && r) {
								SetArrayNodeState (arrayNodePosition, TileNodeState.ClaimedWall);
								ConnectOrClaimWall (leftPos);
								ConnectOrClaimWall (rightPos);
								CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.Euler (new Vector3 (0.0f, 90.0f, 0.0f)));
								hasChanged = true;

							} else if (wallConnectCount == 9 && f && b) {
								SetArrayNodeState (arrayNodePosition, TileNodeState.ClaimedWall);
								ConnectOrClaimWall (forwardPos);
								ConnectOrClaimWall (backPos);
								CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.Euler (new Vector3 (0.0f, 180.0f, 0.0f)));
								hasChanged = true;
							}
						}
						break;

					case TileType.Wall_Straight_Half:
						//Set on Free Tiles then extend other free tiles 
						if (neighbourCount == 2) {
							// Unlike the full straight piece, this branch needs a ConnectingWall
							// node rather than a FreeWall one and checks no mask. Sides are tried
							// in the order left, right, forward, back, and only the first flagged
							// side is connected. A node with walls left and right therefore takes
							// this left branch at 90 degrees.
							if (l2 && GetArrayNodeState (arrayNodePosition) == TileNodeState.ConnectingWall) {
								SetArrayNodeState (arrayNodePosition, TileNodeState.ClaimedWall);
								ConnectOrClaimWall (leftPos);
								CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.Euler (new Vector3 (0.0f, 90.0f, 0.0f)));
								hasChanged = true;

							} else if (r && GetArrayNodeState (arrayNodePosition) == TileNodeState.ConnectingWall) {
								SetArrayNodeState (arrayNodePosition, TileNodeState.ClaimedWall);
								ConnectOrClaimWall (rightPos);
								CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.Euler (new Vector3 (0.0f, 270.0f, 0.0f)));
								hasChanged = true;

							} else if (f && GetArrayNodeState (arrayNodePosition) == TileNodeState.ConnectingWall) {
								SetArrayNodeState (arrayNodePosition, TileNodeState.ClaimedWall);
								ConnectOrClaimWall (forwardPos);
								CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.Euler (new Vector3 (0.0f, 180.0f, 0.0f)));
								hasChanged = true;

							} else if (b && GetArrayNodeState (arrayNodePosition) == TileNodeState.ConnectingWall) {
								SetArrayNodeState (arrayNodePosition, TileNodeState.ClaimedWall);
								ConnectOrClaimWall (backPos);
								CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.Euler (new Vector3 (0.0f, 0.0f, 0.0f)));
								hasChanged = true;
							}
						}
						break;

					case TileType.Wall_Straight_Half_Edge:
						//Set on Free Tiles then extend other free tiles 
						if (neighbourCount == 1 && tempNodeTileSets [arrayNodePosition].FindTileDataOfType (TileType.Wall_Straight_Half_Edge) != null) {
							if (l2) { //Left Edge Tile


								if (GetArrayNodeState (arrayNodePosition) == TileNodeState.ConnectingWall || GetArrayNodeState (arrayNodePosition) == TileNodeState.FreeWall) {
									if (!r) { //Check No neighbour
										SetArrayNodeState (arrayNodePosition, TileNodeState.ClaimedWall);
										ConnectOrClaimWall (leftPos);
										CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.Euler (new Vector3 (0.0f, 90.0f, 0.0f)));
										hasChanged = true;
										// This break leaves the switch, not the for loop. Once one
										// direction is placed, the remaining direction checks are
										// skipped and the sweep moves to the next key.
										break;
									}
								}
							}
							// A right wall yields 270, forward yields 180 and back yields 0. The
							// direction blocks run in the order left, right, forward, back.
							if (r) {

								if (GetArrayNodeState (arrayNodePosition) == TileNodeState.ConnectingWall || GetArrayNodeState (arrayNodePosition) == TileNodeState.FreeWall) {
									if (!l2) {
										SetArrayNodeState (arrayNodePosition, TileNodeState.ClaimedWall);
										ConnectOrClaimWall (rightPos);
										CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.Euler (new Vector3 (0.0f, 270.0f, 0.0f)));
										hasChanged = true;
										break;
									}
								}
							}
							if (f) {

								if (GetArrayNodeState (arrayNodePosition) == TileNodeState.ConnectingWall || GetArrayNodeState (arrayNodePosition) == TileNodeState.FreeWall) {
									if (!b) {
										SetArrayNodeState (arrayNodePosition, TileNodeState.ClaimedWall);
										ConnectOrClaimWall (forwardPos);
										CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.Euler (new Vector3 (0.0f, 180.0f, 0.0f)));
										hasChanged = true;
										break;
									}
								}
							}
							if (b) {

								if (GetArrayNodeState (arrayNodePosition) == TileNodeState.ConnectingWall || GetArrayNodeState (arrayNodePosition) == TileNodeState.FreeWall) {
									if (!f) {
										SetArrayNodeState (arrayNodePosition, TileNodeState.ClaimedWall);
										ConnectOrClaimWall (backPos);
										CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.Euler (new Vector3 (0.0f, 0.0f, 0.0f)));
										hasChanged = true;
										break;
									}
								}
							}
						}
						break;

					case TileType.Wall_Door_LongEnd:
						// The end node of a long door is a FreeDoor with a door on one side and a
						// free or connecting wall on the opposite side. Only neighbourCount is
						// checked, not the mask. Door left with wall right yields 270, door right
						// with wall left yields 90, door forward with wall back yields 0, and door
						// back with wall forward yields 180.
						if (neighbourCount == 2) {
							if (ld && r && GetArrayNodeState (arrayNodePosition) == TileNodeState.FreeDoor) {
								// The door node is marked ClaimedWall like any wall piece, which
								// also drops it from sortedKeys the next time the sweep reaches
								// it.
								SetArrayNodeState (arrayNodePosition, TileNodeState.ClaimedWall);
								ConnectOrClaimWall (leftPos);
								ConnectOrClaimWall (rightPos);
								CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.Euler (new Vector3 (0.0f, 270.0f, 0.0f)));
								hasChanged = true;
								break;
							}

							//(mirrored of above)
							if (rd && l2 && GetArrayNodeState (arrayNodePosition) == TileNodeState.FreeDoor) {
								SetArrayNodeState (arrayNodePosition, TileNodeState.ClaimedWall);
								ConnectOrClaimWall (rightPos);
								ConnectOrClaimWall (leftPos);
								CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.Euler (new Vector3 (0.0f, 90.0f, 0.0f)));
								hasChanged = true;
								break;
							}

							// The same pairing along z: a door forward with a wall back yields 0,
							// and the next block swaps them for 180.
							if (fd && b && GetArrayNodeState (arrayNodePosition) == TileNodeState.FreeDoor) {
								SetArrayNodeState (arrayNodePosition, TileNodeState.ClaimedWall);
								ConnectOrClaimWall (forwardPos);
								ConnectOrClaimWall (backPos);
								CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.Euler (new Vector3 (0.0f, 0.0f, 0.0f)));
								hasChanged = true;
								break;
							}
							if (bd && f && GetArrayNodeState (arrayNodePosition) == TileNodeState.FreeDoor) {
								SetArrayNodeState (arrayNodePosition, TileNodeState.ClaimedWall);
								ConnectOrClaimWall (backPos);
								ConnectOrClaimWall (forwardPos);
								CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.Euler (new Vector3 (0.0f, 180.0f, 0.0f)));
								hasChanged = true;
								break;
							}
						}
						break;

					case TileType.Wall_Door_LongMid:
						// The middle of a long door has doors on both opposite sides of a FreeDoor
						// node. Mask 6 with ld and rd yields 90, and mask 9 with fd and bd yields
						// identity. The mask can only read 6 or 9 if IsWall counts those door
						// neighbours, so both tests must agree.
						if (neighbourCount == 2 && GetArrayNodeState (arrayNodePosition) == TileNodeState.FreeDoor) {
							if (wallConnectCount == 6 && ld && rd) {
								SetArrayNodeState (arrayNodePosition, TileNodeState.ClaimedWall);
								ConnectOrClaimWall (leftPos);
								ConnectOrClaimWall (rightPos);
								CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.Euler (new Vector3 (0.0f, 90.0f, 0.0f)));
								hasChanged = true;
							} else if (wallConnectCount == 9 && fd && bd) {
								SetArrayNodeState (arrayNodePosition, TileNodeState.ClaimedWall);
								ConnectOrClaimWall (forwardPos);
								ConnectOrClaimWall (backPos);
								CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.identity);
								hasChanged = true;
							}
						}
						break;

					case TileType.Wall_Door_Single:
						// A single door sits between two plain walls. The node is a FreeDoor, and
						// the opposite sides must be free or connecting walls rather than doors.
						// Mask 6 yields 90 and mask 9 yields identity.
						if (neighbourCount == 2 && GetArrayNodeState (arrayNodePosition) == TileNodeState.FreeDoor) {
							if (wallConnectCount == 6 && r && l2) {
								SetArrayNodeState (arrayNodePosition, TileNodeState.ClaimedWall);
								ConnectOrClaimWall (leftPos);
								ConnectOrClaimWall (rightPos);
								CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.Euler (new Vector3 (0.0f, 90.0f, 0.0f)));
								hasChanged = true;
							} else if (wallConnectCount == 9 && f && b) {
								SetArrayNodeState (arrayNodePosition, TileNodeState.ClaimedWall);
								ConnectOrClaimWall (forwardPos);
								ConnectOrClaimWall (backPos);
								CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.identity);
								hasChanged = true;
							}
						}
						break;
					case TileType.Wall_Window_LongEnd:
						// Same rules as the long door end, with window flags and a FreeWindow
						// node. Window left with wall right yields 270, window right with wall
						// left yields 90, window forward with wall back yields 0, and window back
						// with wall forward yields 180.
						if (neighbourCount == 2) {
							if (lw && r && GetArrayNodeState (arrayNodePosition) == TileNodeState.FreeWindow) {
								SetArrayNodeState (arrayNodePosition, TileNodeState.ClaimedWall);
								ConnectOrClaimWall (leftPos);
								ConnectOrClaimWall (rightPos);
								CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.Euler (new Vector3 (0.0f, 270.0f, 0.0f)));
								hasChanged = true;
								break;
							}
							//(mirrored of above)
							if (rw && l2 && GetArrayNodeState (arrayNodePosition) == TileNodeState.FreeWindow) {
								SetArrayNodeState (arrayNodePosition, TileNodeState.ClaimedWall);
								ConnectOrClaimWall (rightPos);
								ConnectOrClaimWall (leftPos);
								CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.Euler (new Vector3 (0.0f, 90.0f, 0.0f)));
								hasChanged = true;
								break;
							}

							if (fw && b && GetArrayNodeState (arrayNodePosition) == TileNodeState.FreeWindow) {
								SetArrayNodeState (arrayNodePosition, TileNodeState.ClaimedWall);
								ConnectOrClaimWall (forwardPos);
								ConnectOrClaimWall (backPos);
								CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.Euler (new Vector3 (0.0f, 0.0f, 0.0f)));
								hasChanged = true;
								break;
							}
							if (bw && f && GetArrayNodeState (arrayNodePosition) == TileNodeState.FreeWindow) {
								SetArrayNodeState (arrayNodePosition, TileNodeState.ClaimedWall);
								ConnectOrClaimWall (backPos);
								ConnectOrClaimWall (forwardPos);
								CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.Euler (new Vector3 (0.0f, 180.0f, 0.0f)));
								hasChanged = true;
								break;
							}
						}
						break;
					case TileType.Wall_Window_LongMid:
						// Window counterpart of Wall_Door_LongMid. The FreeWindow node needs
						// windows on both opposite sides, and the mask must also read 6 or 9.
						if (neighbourCount == 2 && GetArrayNodeState (arrayNodePosition) == TileNodeState.FreeWindow) {
							if (wallConnectCount == 6 && lw && rw) {
								SetArrayNodeState (arrayNodePosition, TileNodeState.ClaimedWall);
								ConnectOrClaimWall (leftPos);
								ConnectOrClaimWall (rightPos);
								CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.Euler (new Vector3 (0.0f, 90.0f, 0.0f)));
								hasChanged = true;
							} else if (wallConnectCount == 9 && fw && bw) {
								SetArrayNodeState (arrayNodePosition, TileNodeState.ClaimedWall);
								ConnectOrClaimWall (forwardPos);
								ConnectOrClaimWall (backPos);
								CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.identity);
								hasChanged = true;
							}
						}
						break;

					case TileType.Wall_Window_Single:
						// A window between two plain walls, matched like Wall_Door_Single. The
						// first branch passes TileType.Wall_Window_Single by name, which is the
						// same value as type in this case.
						if (neighbourCount == 2 && GetArrayNodeState (arrayNodePosition) == TileNodeState.FreeWindow) {
							if (wallConnectCount == 6 && r && l2) {
								SetArrayNodeState (arrayNodePosition, TileNodeState.ClaimedWall);
								ConnectOrClaimWall (leftPos);
								ConnectOrClaimWall (rightPos);
								CacheTempTile (tempNodeTileSets [arrayNodePosition], TileType.Wall_Window_Single, arrayNodePosition, Quaternion.Euler (new Vector3 (0.0f, 90.0f, 0.0f)));
								hasChanged = true;
							} else if (wallConnectCount == 9 && f && b) {
								SetArrayNodeState (arrayNodePosition, TileNodeState.ClaimedWall);
								ConnectOrClaimWall (forwardPos);
								ConnectOrClaimWall (backPos);
								CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.identity);
								hasChanged = true;
							}
						}
						break;

					// Floor and roof types share cases and claim quarter-cells. Each node has UL,
					// UR, DL and DR quadrants, with U toward +z and L toward -x. Each corner
					// neighbour is only ever given its quadrant that faces this node, for example
					// DR for topLeftPos at x-1, z+1. The && chain calls CanConnectFloor for every
					// position first and stops at the first refusal, so ConnectOrClaimFloor runs
					// only after all positions have accepted.
					case TileType.Floor_Corner_Inside_Large:
					case TileType.Roof_Corner_Inside_Large:
						// The large inside corner takes the whole node plus the facing quadrants
						// all around it, except those next to one empty diagonal. In this branch
						// topLeftPos must be None, left gives only DR and forward only DR, and the
						// positions two cells forward and two cells left must not be None.
						if (CanConnectFloor (arrayNodePosition, TileNodeState.FloorClaimedFull) && 
							CanConnectFloor (leftPos, TileNodeState.FloorClaimedDR) &&
							CanConnectFloor (bottomLeftPos, TileNodeState.FloorClaimedUR) &&
							CanConnectFloor (backPos, TileNodeState.FloorClaimedUL | TileNodeState.FloorClaimedUR) &&
							CanConnectFloor (bottomRightPos, TileNodeState.FloorClaimedUL) &&
							CanConnectFloor (rightPos, TileNodeState.FloorClaimedUL | TileNodeState.FloorClaimedDL) &&
							CanConnectFloor (topRightPos, TileNodeState.FloorClaimedDL) &&
							CanConnectFloor (forwardPos, TileNodeState.FloorClaimedDR) &&
							GetArrayNodeState (topLeftPos) == TileNodeState.None && longForwardNeighbourTileState != TileNodeState.None && longLeftNeighbourTileState != TileNodeState.None) {

							ConnectOrClaimFloor (arrayNodePosition, TileNodeState.FloorClaimedFull);
							ConnectOrClaimFloor (leftPos, TileNodeState.FloorClaimedDR);
							ConnectOrClaimFloor (bottomLeftPos, TileNodeState.FloorClaimedUR);
							ConnectOrClaimFloor (backPos, TileNodeState.FloorClaimedUL | TileNodeState.FloorClaimedUR);
							ConnectOrClaimFloor (bottomRightPos, TileNodeState.FloorClaimedUL);
							ConnectOrClaimFloor (rightPos, TileNodeState.FloorClaimedUL | TileNodeState.FloorClaimedDL);
							ConnectOrClaimFloor (topRightPos, TileNodeState.FloorClaimedDL);
							ConnectOrClaimFloor (forwardPos, TileNodeState.FloorClaimedDR);

							// Yaw 270 marks the empty diagonal at top-left. The following branches
							// put it at top-right (identity), bottom-left (180) and bottom-right
							// (90).
							CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.Euler (new Vector3 (0.0f, 270.0f, 0.0f)));
							hasChanged = true;

						} else if (CanConnectFloor (arrayNodePosition, TileNodeState.FloorClaimedFull) && 
							CanConnectFloor (forwardPos, TileNodeState.FloorClaimedDL) &&
							CanConnectFloor (topLeftPos, TileNodeState.FloorClaimedDR) &&
							CanConnectFloor (leftPos, TileNodeState.FloorClaimedUR | TileNodeState.FloorClaimedDR) &&
							CanConnectFloor (bottomLeftPos, TileNodeState.FloorClaimedUR) &&
							CanConnectFloor (backPos, TileNodeState.FloorClaimedUL | TileNodeState.FloorClaimedUR) &&
							CanConnectFloor (bottomRightPos, TileNodeState.FloorClaimedUL) &&
							CanConnectFloor (rightPos, TileNodeState.FloorClaimedDL) &&
							GetArrayNodeState (topRightPos) == TileNodeState.None && longForwardNeighbourTileState != TileNodeState.None && longRightNeighbourTileState != TileNodeState.None) {

							ConnectOrClaimFloor (arrayNodePosition, TileNodeState.FloorClaimedFull);
							ConnectOrClaimFloor (forwardPos, TileNodeState.FloorClaimedDL);
							ConnectOrClaimFloor (topLeftPos, TileNodeState.FloorClaimedDR);
							ConnectOrClaimFloor (leftPos,TileNodeState.FloorClaimedUR | TileNodeState.FloorClaimedDR);
							ConnectOrClaimFloor (bottomLeftPos, TileNodeState.FloorClaimedUR);
							ConnectOrClaimFloor (backPos, TileNodeState.FloorClaimedUL | TileNodeState.FloorClaimedUR);
							ConnectOrClaimFloor (bottomRightPos, TileNodeState.FloorClaimedUL);
							ConnectOrClaimFloor (rightPos, TileNodeState.FloorClaimedDL);

							CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.identity);
							hasChanged = true;
														
						} else if (CanConnectFloor (arrayNodePosition, TileNodeState.FloorClaimedFull) && 
							CanConnectFloor (leftPos, TileNodeState.FloorClaimedUR) &&
							CanConnectFloor (topLeftPos, TileNodeState.FloorClaimedDR) &&
							CanConnectFloor (forwardPos, TileNodeState.FloorClaimedDL | TileNodeState.FloorClaimedDR) &&
							CanConnectFloor (topRightPos, TileNodeState.FloorClaimedDL) &&
							CanConnectFloor (rightPos, TileNodeState.FloorClaimedUL | TileNodeState.FloorClaimedDL) &&
							CanConnectFloor (bottomRightPos, TileNodeState.FloorClaimedUL) &&
							CanConnectFloor (backPos, TileNodeState.FloorClaimedUR) &&
							GetArrayNodeState (bottomLeftPos) == TileNodeState.None && longBackNeighbourTileState != TileNodeState.None && longLeftNeighbourTileState != TileNodeState.None) {

							ConnectOrClaimFloor (arrayNodePosition, TileNodeState.FloorClaimedFull);
							ConnectOrClaimFloor (leftPos, TileNodeState.FloorClaimedUR);
							ConnectOrClaimFloor (topLeftPos, TileNodeState.FloorClaimedDR);
							ConnectOrClaimFloor (forwardPos, TileNodeState.FloorClaimedDL | TileNodeState.FloorClaimedDR);
							ConnectOrClaimFloor (topRightPos, TileNodeState.FloorClaimedDL);
							ConnectOrClaimFloor (rightPos, TileNodeState.FloorClaimedUL | TileNodeState.FloorClaimedDL);
							ConnectOrClaimFloor (bottomRightPos, TileNodeState.FloorClaimedUL);
							ConnectOrClaimFloor (backPos, TileNodeState.FloorClaimedUR);

							CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.Euler (new Vector3 (0.0f, 180.0f, 0.0f)));
							hasChanged = true;
						} else if (CanConnectFloor (arrayNodePosition, TileNodeState.FloorClaimedFull) && 
							CanConnectFloor (rightPos, TileNodeState.FloorClaimedUL) &&
							CanConnectFloor (topRightPos, TileNodeState.FloorClaimedDL) &&
							CanConnectFloor (forwardPos, TileNodeState.FloorClaimedDL | TileNodeState.FloorClaimedDR) &&
							CanConnectFloor (topLeftPos, TileNodeState.FloorClaimedDR) &&
							CanConnectFloor (leftPos, TileNodeState.FloorClaimedUR | TileNodeState.FloorClaimedDR) &&
							CanConnectFloor (bottomLeftPos, TileNodeState.FloorClaimedUR) &&
							CanConnectFloor (backPos, TileNodeState.FloorClaimedUL) &&
							GetArrayNodeState (bottomRightPos) == TileNodeState.None && longBackNeighbourTileState != TileNodeState.None && longRightNeighbourTileState != TileNodeState.None) {
							ConnectOrClaimFloor (arrayNodePosition, TileNodeState.FloorClaimedFull);
							ConnectOrClaimFloor (rightPos, TileNodeState.FloorClaimedUL);
							ConnectOrClaimFloor (topRightPos, TileNodeState.FloorClaimedDL);
							ConnectOrClaimFloor (forwardPos, TileNodeState.FloorClaimedDL | TileNodeState.FloorClaimedDR);
							ConnectOrClaimFloor (topLeftPos, TileNodeState.FloorClaimedDR);
							ConnectOrClaimFloor (leftPos, TileNodeState.FloorClaimedUR | TileNodeState.FloorClaimedDR);
							ConnectOrClaimFloor (bottomLeftPos, TileNodeState.FloorClaimedUR);
							ConnectOrClaimFloor (backPos, TileNodeState.FloorClaimedUL);

							CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.Euler (new Vector3 (0.0f, 90.0f, 0.0f)));
							hasChanged = true;
						}
						break;

					case TileType.Floor_Corner_Inside_Small:
					case TileType.Roof_Corner_Inside_Small:
						// The small inside corner claims one quadrant of this node and the three
						// quadrants that meet it at one corner, here DR with right DL, back UR and
						// bottomRight UL. The opposite diagonal, topLeftPos, must be None. The
						// near sides forward and left must both be occupied. At least one of the
						// two-away positions, forward or left, must be None.
						if (CanConnectFloor (arrayNodePosition, TileNodeState.FloorClaimedDR) && 
							CanConnectFloor (rightPos, TileNodeState.FloorClaimedDL) &&
							CanConnectFloor (backPos, TileNodeState.FloorClaimedUR) &&
							CanConnectFloor (bottomRightPos, TileNodeState.FloorClaimedUL) &&
							GetArrayNodeState (topLeftPos) == TileNodeState.None) {
							// At least one two-away position must be None, and the test fails only
							// when the floor extends two cells in both directions; the large
							// inside corner requires both of them to be set.
							if (GetArrayNodeState (longForwardPos) == TileNodeState.None || GetArrayNodeState (longLeftPos) == TileNodeState.None) {
								if (forwardNeighbourTileState != TileNodeState.None && leftNeighbourTileState != TileNodeState.None) {
									ConnectOrClaimFloor (arrayNodePosition, TileNodeState.FloorClaimedDR);
									ConnectOrClaimFloor (rightPos, TileNodeState.FloorClaimedDL);
									ConnectOrClaimFloor (backPos, TileNodeState.FloorClaimedUR);
									ConnectOrClaimFloor (bottomRightPos, TileNodeState.FloorClaimedUL);

									CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.Euler (new Vector3 (0.0f, 270.0f, 0.0f)));
									hasChanged = true;
									// The break ends the case after the first orientation that
									// fits, so at most one small corner is placed per node per
									// sweep. The blocks try DR (270), DL (identity), UR (180) and
									// UL (90) in that order.
									break;
								}
							}
						}
						// Mirror with the corner at bottom-left: topRightPos must be None, forward
						// and right must be occupied, and forward or right two cells away must be
						// None.
						if (CanConnectFloor (arrayNodePosition, TileNodeState.FloorClaimedDL) && 
							CanConnectFloor (leftPos, TileNodeState.FloorClaimedDR) &&
							CanConnectFloor (backPos, TileNodeState.FloorClaimedUL) &&
							CanConnectFloor (bottomLeftPos, TileNodeState.FloorClaimedUR) &&
							GetArrayNodeState (topRightPos) == TileNodeState.None) {
							if (GetArrayNodeState (longForwardPos) == TileNodeState.None || GetArrayNodeState (longRightPos) == TileNodeState.None) {
								if (forwardNeighbourTileState != TileNodeState.None && rightNeighbourTileState != TileNodeState.None) {
									ConnectOrClaimFloor (arrayNodePosition, TileNodeState.FloorClaimedDL);
									ConnectOrClaimFloor (leftPos, TileNodeState.FloorClaimedDR);
									ConnectOrClaimFloor (backPos, TileNodeState.FloorClaimedUL);
									ConnectOrClaimFloor (bottomLeftPos, TileNodeState.FloorClaimedUR);

									CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.identity);
									hasChanged = true;
									break;
								}
							}
						}
						// Corner at top-right: bottomLeftPos must be None, back and left must be
						// occupied, and back or left two cells away must be None.
						if (CanConnectFloor (arrayNodePosition, TileNodeState.FloorClaimedUR) && 
							CanConnectFloor (forwardPos, TileNodeState.FloorClaimedDR) &&
							CanConnectFloor (rightPos, TileNodeState.FloorClaimedUL) &&
							CanConnectFloor (topRightPos, TileNodeState.FloorClaimedDL) &&
							GetArrayNodeState (bottomLeftPos) == TileNodeState.None) {
							if (GetArrayNodeState (longBackPos) == TileNodeState.None || GetArrayNodeState (longLeftPos) == TileNodeState.None) {
								if (backNeighbourTileState != TileNodeState.None && leftNeighbourTileState != TileNodeState.None) {
									ConnectOrClaimFloor (arrayNodePosition, TileNodeState.FloorClaimedUR);
									ConnectOrClaimFloor (forwardPos, TileNodeState.FloorClaimedDR);
									ConnectOrClaimFloor (rightPos, TileNodeState.FloorClaimedUL);
									ConnectOrClaimFloor (topRightPos, TileNodeState.FloorClaimedDL);
	
									CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.Euler (new Vector3 (0.0f, 180.0f, 0.0f)));
									hasChanged = true;
									break;
								}
							}
						}
						// Corner at top-left: bottomRightPos must be None, back and right must be
						// occupied, and back or right two cells away must be None.
						if (CanConnectFloor (arrayNodePosition, TileNodeState.FloorClaimedUL) && 
							CanConnectFloor (leftPos, TileNodeState.FloorClaimedUR) &&
							CanConnectFloor (forwardPos, TileNodeState.FloorClaimedDL) &&
							CanConnectFloor (topLeftPos, TileNodeState.FloorClaimedDR) &&
							GetArrayNodeState (bottomRightPos) == TileNodeState.None) {
							if (GetArrayNodeState (longBackPos) == TileNodeState.None || GetArrayNodeState (longRightPos) == TileNodeState.None) {
								if (backNeighbourTileState != TileNodeState.None && rightNeighbourTileState != TileNodeState.None) {
									ConnectOrClaimFloor (arrayNodePosition, TileNodeState.FloorClaimedUL);
									ConnectOrClaimFloor (leftPos, TileNodeState.FloorClaimedUR);
									ConnectOrClaimFloor (forwardPos, TileNodeState.FloorClaimedDL);
									ConnectOrClaimFloor (topLeftPos, TileNodeState.FloorClaimedDR);
									
									CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.Euler (new Vector3 (0.0f, 90.0f, 0.0f)));
									hasChanged = true;
									break;
								}
							}
						}
						break;

					case TileType.Floor_Corner_Outside:
					case TileType.Roof_Corner_Outside:
						// An outside corner checks only one quadrant of this node plus the three
						// quadrants meeting it, and needs both sides away from that corner to be
						// None. This branch uses the top-left corner (UL, left UR, topLeft DR,
						// forward DL) with right and back empty, and yaws 270.
						if (CanConnectFloor (arrayNodePosition, TileNodeState.FloorClaimedUL) && 
							CanConnectFloor (leftPos, TileNodeState.FloorClaimedUR) &&
							CanConnectFloor (topLeftPos, TileNodeState.FloorClaimedDR) &&
							CanConnectFloor (forwardPos, TileNodeState.FloorClaimedDL) &&
							GetArrayNodeState (rightPos) == TileNodeState.None && 
							GetArrayNodeState (backPos) == TileNodeState.None) {

							// Although only UL was checked, FloorClaimedFull is passed for the
							// node itself. Each neighbour gets only the quadrant touching the
							// chosen corner.
							ConnectOrClaimFloor (arrayNodePosition, TileNodeState.FloorClaimedFull);
							ConnectOrClaimFloor (leftPos, TileNodeState.FloorClaimedUR);
							ConnectOrClaimFloor (topLeftPos, TileNodeState.FloorClaimedDR);
							ConnectOrClaimFloor (forwardPos, TileNodeState.FloorClaimedDL);
							
							CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.Euler (new Vector3 (0.0f, 270.0f, 0.0f)));
							hasChanged = true;
							
						} else if (CanConnectFloor (arrayNodePosition, TileNodeState.FloorClaimedUR) && 
							CanConnectFloor (rightPos, TileNodeState.FloorClaimedUL) &&
							CanConnectFloor (topRightPos, TileNodeState.FloorClaimedDL) &&
							CanConnectFloor (forwardPos, TileNodeState.FloorClaimedDR) &&
							GetArrayNodeState (backPos) == TileNodeState.None && 
							GetArrayNodeState (leftPos) == TileNodeState.None) {
							
							ConnectOrClaimFloor (arrayNodePosition, TileNodeState.FloorClaimedFull);
							ConnectOrClaimFloor (rightPos, TileNodeState.FloorClaimedUL);
							ConnectOrClaimFloor (topRightPos, TileNodeState.FloorClaimedDL);
							ConnectOrClaimFloor (forwardPos, TileNodeState.FloorClaimedDR);
							
							CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.identity);
							hasChanged = true;
							
						} else if (CanConnectFloor (arrayNodePosition, TileNodeState.FloorClaimedDL) &&
							CanConnectFloor (leftPos, TileNodeState.FloorClaimedDR) &&
							CanConnectFloor (bottomLeftPos, TileNodeState.FloorClaimedUR) &&
							CanConnectFloor (backPos, TileNodeState.FloorClaimedUL) &&
							GetArrayNodeState (forwardPos) == TileNodeState.None && 
							GetArrayNodeState (rightPos) == TileNodeState.None) {
							
							ConnectOrClaimFloor (arrayNodePosition, TileNodeState.FloorClaimedFull);
							ConnectOrClaimFloor (leftPos,TileNodeState.FloorClaimedDR);
							ConnectOrClaimFloor (bottomLeftPos, TileNodeState.FloorClaimedUR);
							ConnectOrClaimFloor (backPos, TileNodeState.FloorClaimedUL);
						
							CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.Euler (new Vector3 (0.0f, 180.0f, 0.0f)));
							hasChanged = true;
							
						} else if (CanConnectFloor (arrayNodePosition, TileNodeState.FloorClaimedDR) &&
							CanConnectFloor (rightPos, TileNodeState.FloorClaimedDL) &&
							CanConnectFloor (bottomRightPos, TileNodeState.FloorClaimedUL) &&
							CanConnectFloor (backPos, TileNodeState.FloorClaimedUR) &&
							GetArrayNodeState (forwardPos) == TileNodeState.None && 
							GetArrayNodeState (leftPos) == TileNodeState.None) {
							
							ConnectOrClaimFloor (arrayNodePosition, TileNodeState.FloorClaimedFull);
							ConnectOrClaimFloor (rightPos, TileNodeState.FloorClaimedDL);
							ConnectOrClaimFloor (bottomRightPos, TileNodeState.FloorClaimedUL);
							ConnectOrClaimFloor (backPos, TileNodeState.FloorClaimedUR);
							
							CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.Euler (new Vector3 (0.0f, 90.0f, 0.0f)));
							hasChanged = true;
						}
						break;

					case TileType.Floor_StraightEdge:
					case TileType.Roof_StraightEdge:
						// A straight edge checks one half of this node together with the facing
						// halves and quadrants of the five neighbours on that side, and needs the
						// opposite side to be None. In this branch that is the upper half (UL|UR),
						// forward's lower half, left UR, right UL, topLeft DR and topRight DL,
						// with back empty, at yaw 270.
						if (CanConnectFloor (arrayNodePosition, TileNodeState.FloorClaimedUL | TileNodeState.FloorClaimedUR) && 
							CanConnectFloor (leftPos, TileNodeState.FloorClaimedUR) &&
							CanConnectFloor (topLeftPos, TileNodeState.FloorClaimedDR) &&
							CanConnectFloor (forwardPos, TileNodeState.FloorClaimedDL | TileNodeState.FloorClaimedDR) &&
							CanConnectFloor (topRightPos, TileNodeState.FloorClaimedDL) &&
							CanConnectFloor (rightPos, TileNodeState.FloorClaimedUL) &&
							GetArrayNodeState (backPos) == TileNodeState.None) {

							// As with the outside corner, the node is passed FloorClaimedFull even
							// though only one half was checked.
							ConnectOrClaimFloor (arrayNodePosition, TileNodeState.FloorClaimedFull);
							ConnectOrClaimFloor (leftPos, TileNodeState.FloorClaimedUR);
							ConnectOrClaimFloor (topLeftPos, TileNodeState.FloorClaimedDR);
							ConnectOrClaimFloor (forwardPos, TileNodeState.FloorClaimedDL | TileNodeState.FloorClaimedDR);
							ConnectOrClaimFloor (topRightPos, TileNodeState.FloorClaimedDL);
							ConnectOrClaimFloor (rightPos, TileNodeState.FloorClaimedUL);

							CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.Euler (new Vector3 (0.0f, 270.0f, 0.0f)));
							hasChanged = true;

						} else if (CanConnectFloor (arrayNodePosition, TileNodeState.FloorClaimedUL | TileNodeState.FloorClaimedDL) && 
							CanConnectFloor (forwardPos, TileNodeState.FloorClaimedDL) &&
							CanConnectFloor (topLeftPos, TileNodeState.FloorClaimedDR) &&
							CanConnectFloor (leftPos, TileNodeState.FloorClaimedUR | TileNodeState.FloorClaimedDR) &&
							CanConnectFloor (bottomLeftPos, TileNodeState.FloorClaimedUR) &&
							CanConnectFloor (backPos, TileNodeState.FloorClaimedUL) &&
							GetArrayNodeState (rightPos) == TileNodeState.None) {

							ConnectOrClaimFloor (arrayNodePosition, TileNodeState.FloorClaimedFull);
							ConnectOrClaimFloor (forwardPos, TileNodeState.FloorClaimedDL);
							ConnectOrClaimFloor (topLeftPos, TileNodeState.FloorClaimedDR);
							ConnectOrClaimFloor (leftPos, TileNodeState.FloorClaimedUR | TileNodeState.FloorClaimedDR);
							ConnectOrClaimFloor (bottomLeftPos, TileNodeState.FloorClaimedUR);
							ConnectOrClaimFloor (backPos, TileNodeState.FloorClaimedUL);

							CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.Euler (new Vector3 (0.0f, 180.0f, 0.0f)));
							hasChanged = true;

						} else if (CanConnectFloor (arrayNodePosition, TileNodeState.FloorClaimedDL | TileNodeState.FloorClaimedDR) && 
							CanConnectFloor (leftPos, TileNodeState.FloorClaimedDR) &&
							CanConnectFloor (bottomLeftPos, TileNodeState.FloorClaimedUR) &&
							CanConnectFloor (backPos, TileNodeState.FloorClaimedUL | TileNodeState.FloorClaimedUR) &&
							CanConnectFloor (bottomRightPos, TileNodeState.FloorClaimedUL) &&
							CanConnectFloor (rightPos, TileNodeState.FloorClaimedDL) &&
							GetArrayNodeState (forwardPos) == TileNodeState.None) {

							ConnectOrClaimFloor (arrayNodePosition, TileNodeState.FloorClaimedFull);
							ConnectOrClaimFloor (leftPos, TileNodeState.FloorClaimedDR);
							ConnectOrClaimFloor (bottomLeftPos, TileNodeState.FloorClaimedUR);
							ConnectOrClaimFloor (backPos, TileNodeState.FloorClaimedUL | TileNodeState.FloorClaimedUR);
							ConnectOrClaimFloor (bottomRightPos, TileNodeState.FloorClaimedUL);
							ConnectOrClaimFloor (rightPos, TileNodeState.FloorClaimedDL);

							CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.Euler (new Vector3 (0.0f, 90.0f, 0.0f)));
							hasChanged = true;

						} else if (CanConnectFloor (arrayNodePosition, TileNodeState.FloorClaimedUR | TileNodeState.FloorClaimedDR) && 
							CanConnectFloor (forwardPos, TileNodeState.FloorClaimedDR) &&
							CanConnectFloor (topRightPos, TileNodeState.FloorClaimedDL) &&
							CanConnectFloor (rightPos, TileNodeState.FloorClaimedUL | TileNodeState.FloorClaimedDL) &&
							CanConnectFloor (bottomRightPos, TileNodeState.FloorClaimedUL) &&
							CanConnectFloor (backPos, TileNodeState.FloorClaimedUR) &&
							GetArrayNodeState (leftPos) == TileNodeState.None) {

							ConnectOrClaimFloor (arrayNodePosition, TileNodeState.FloorClaimedFull);
							ConnectOrClaimFloor (forwardPos, TileNodeState.FloorClaimedDR);
							ConnectOrClaimFloor (topRightPos, TileNodeState.FloorClaimedDL);
							ConnectOrClaimFloor (rightPos, TileNodeState.FloorClaimedUL | TileNodeState.FloorClaimedDL);
							ConnectOrClaimFloor (bottomRightPos, TileNodeState.FloorClaimedUL);
							ConnectOrClaimFloor (backPos, TileNodeState.FloorClaimedUR);

							CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.identity);
							hasChanged = true;

						} 
						break;
					case TileType.Floor_HalfEdge:
					case TileType.Roof_HalfEdge:
						// These are the same checks and claims as Floor_Corner_Outside, but only
						// one side away from the corner must be None. Back is empty for the
						// top-left corner (270), left for top-right (identity), right for
						// bottom-left (180) and forward for bottom-right (90).
						if (CanConnectFloor (arrayNodePosition, TileNodeState.FloorClaimedUL) && 
							CanConnectFloor (leftPos, TileNodeState.FloorClaimedUR) &&
							CanConnectFloor (topLeftPos, TileNodeState.FloorClaimedDR) &&
							CanConnectFloor (forwardPos, TileNodeState.FloorClaimedDL) &&	
							GetArrayNodeState (backPos) == TileNodeState.None) {
							
							ConnectOrClaimFloor (arrayNodePosition, TileNodeState.FloorClaimedFull);
							ConnectOrClaimFloor (leftPos, TileNodeState.FloorClaimedUR);
							ConnectOrClaimFloor (topLeftPos, TileNodeState.FloorClaimedDR);
							ConnectOrClaimFloor (forwardPos, TileNodeState.FloorClaimedDL);

							CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.Euler (new Vector3 (0.0f, 270.0f, 0.0f)));
							hasChanged = true;

						} else if (CanConnectFloor (arrayNodePosition, TileNodeState.FloorClaimedUR) && 
							CanConnectFloor (rightPos, TileNodeState.FloorClaimedUL) &&
							CanConnectFloor (topRightPos, TileNodeState.FloorClaimedDL) &&
							CanConnectFloor (forwardPos, TileNodeState.FloorClaimedDR) &&
							GetArrayNodeState (leftPos) == TileNodeState.None) {
							
							ConnectOrClaimFloor (arrayNodePosition, TileNodeState.FloorClaimedFull);
							ConnectOrClaimFloor (rightPos, TileNodeState.FloorClaimedUL);
							ConnectOrClaimFloor (topRightPos, TileNodeState.FloorClaimedDL);
							ConnectOrClaimFloor (forwardPos, TileNodeState.FloorClaimedDR);

							CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.identity);
							hasChanged = true;

						} else if (CanConnectFloor (arrayNodePosition, TileNodeState.FloorClaimedDL) && 
							CanConnectFloor (leftPos, TileNodeState.FloorClaimedDR) &&
							CanConnectFloor (bottomLeftPos, TileNodeState.FloorClaimedUR) &&
							CanConnectFloor (backPos, TileNodeState.FloorClaimedUL) &&
							GetArrayNodeState (rightPos) == TileNodeState.None) {
							
							ConnectOrClaimFloor (arrayNodePosition, TileNodeState.FloorClaimedFull);
							ConnectOrClaimFloor (leftPos, TileNodeState.FloorClaimedDR);
							ConnectOrClaimFloor (bottomLeftPos, TileNodeState.FloorClaimedUR);
							ConnectOrClaimFloor (backPos, TileNodeState.FloorClaimedUL);

							CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.Euler (new Vector3 (0.0f, 180.0f, 0.0f)));
							hasChanged = true;

						} else if (CanConnectFloor (arrayNodePosition, TileNodeState.FloorClaimedDR) && 
							CanConnectFloor (rightPos, TileNodeState.FloorClaimedDL) &&
							CanConnectFloor (bottomRightPos, TileNodeState.FloorClaimedUL) &&
							CanConnectFloor (backPos, TileNodeState.FloorClaimedUR) &&
							GetArrayNodeState (forwardPos) == TileNodeState.None) {
							
							ConnectOrClaimFloor (arrayNodePosition, TileNodeState.FloorClaimedFull);
							ConnectOrClaimFloor (rightPos, TileNodeState.FloorClaimedDL);
							ConnectOrClaimFloor (bottomRightPos, TileNodeState.FloorClaimedUL);
							ConnectOrClaimFloor (backPos, TileNodeState.FloorClaimedUR);

							CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.Euler (new Vector3 (0.0f, 90.0f, 0.0f)));
							hasChanged = true;
						} 
						break;

					case TileType.Floor_Middle:
					case TileType.Roof_Middle:
						// A middle piece needs this node to be exactly FreeFloor, and every one of
						// the eight neighbours must accept the half or quadrant that faces it.
						if (GetArrayNodeState (arrayNodePosition) == TileNodeState.FreeFloor && 
							CanConnectFloor (rightPos, TileNodeState.FloorClaimedUL | TileNodeState.FloorClaimedDL) &&
							CanConnectFloor (leftPos, TileNodeState.FloorClaimedUR | TileNodeState.FloorClaimedDR) &&
							CanConnectFloor (forwardPos, TileNodeState.FloorClaimedDL | TileNodeState.FloorClaimedDR) &&
							CanConnectFloor (backPos, TileNodeState.FloorClaimedUL | TileNodeState.FloorClaimedUR) &&
							CanConnectFloor (topLeftPos, TileNodeState.FloorClaimedDR) &&
							CanConnectFloor (topRightPos, TileNodeState.FloorClaimedDL) &&
							CanConnectFloor (bottomLeftPos, TileNodeState.FloorClaimedUR) &&
							CanConnectFloor (bottomRightPos, TileNodeState.FloorClaimedUL)) {

							// The node is set straight to FloorClaimedFull with SetArrayNodeState,
							// not claimed through ConnectOrClaimFloor. Side neighbours give their
							// facing halves and corners their facing quadrants, all at identity.
							SetArrayNodeState (arrayNodePosition, TileNodeState.FloorClaimedFull);
							ConnectOrClaimFloor (topLeftPos, TileNodeState.FloorClaimedDR);
							ConnectOrClaimFloor (topRightPos, TileNodeState.FloorClaimedDL);
							ConnectOrClaimFloor (bottomLeftPos, TileNodeState.FloorClaimedUR);
							ConnectOrClaimFloor (bottomRightPos, TileNodeState.FloorClaimedUL);
							ConnectOrClaimFloor (forwardPos, TileNodeState.FloorClaimedDL | TileNodeState.FloorClaimedDR);
							ConnectOrClaimFloor (backPos, TileNodeState.FloorClaimedUL | TileNodeState.FloorClaimedUR);
							ConnectOrClaimFloor (leftPos, TileNodeState.FloorClaimedUR | TileNodeState.FloorClaimedDR);
							ConnectOrClaimFloor (rightPos, TileNodeState.FloorClaimedUL | TileNodeState.FloorClaimedDL);

							CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.identity);
							hasChanged = true;

						} 
						break;
					case TileType.Floor_Middle_Long:
					case TileType.Roof_Middle_Long:
						// A long middle piece covers one half of this node, the facing half of the
						// adjacent node in that direction, and the quadrants beside both. It
						// refuses a node that IsWall accepts. This branch uses the right half
						// (UR|DR), the left half of rightPos, forward DR, topRight DL, back UR and
						// bottomRight UL, at identity.
						if (CanConnectFloor (arrayNodePosition, TileNodeState.FloorClaimedUR | TileNodeState.FloorClaimedDR) && !IsWall(GetArrayNodeState (arrayNodePosition)) &&
							CanConnectFloor (rightPos, TileNodeState.FloorClaimedUL | TileNodeState.FloorClaimedDL) &&
							CanConnectFloor (forwardPos, TileNodeState.FloorClaimedDR) &&
							CanConnectFloor (topRightPos, TileNodeState.FloorClaimedDL) &&
							CanConnectFloor (backPos, TileNodeState.FloorClaimedUR) &&
							CanConnectFloor (bottomRightPos, TileNodeState.FloorClaimedUL)) {
							
							ConnectOrClaimFloor (arrayNodePosition, TileNodeState.FloorClaimedUR | TileNodeState.FloorClaimedDR);
							ConnectOrClaimFloor (rightPos, TileNodeState.FloorClaimedUL | TileNodeState.FloorClaimedDL);
							ConnectOrClaimFloor (forwardPos, TileNodeState.FloorClaimedDR);
							ConnectOrClaimFloor (topRightPos, TileNodeState.FloorClaimedDL);
							ConnectOrClaimFloor (backPos, TileNodeState.FloorClaimedUR);
							ConnectOrClaimFloor (bottomRightPos, TileNodeState.FloorClaimedUL);
							
							CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.identity);
							hasChanged = true;
							
						} else if (CanConnectFloor (arrayNodePosition, TileNodeState.FloorClaimedDL | TileNodeState.FloorClaimedDR) && !IsWall(GetArrayNodeState (arrayNodePosition)) &&
							CanConnectFloor (backPos, TileNodeState.FloorClaimedUL | TileNodeState.FloorClaimedUR) &&
							CanConnectFloor (leftPos, TileNodeState.FloorClaimedDR) &&
							CanConnectFloor (rightPos, TileNodeState.FloorClaimedDL) &&
							CanConnectFloor (bottomLeftPos, TileNodeState.FloorClaimedUR) &&
							CanConnectFloor (bottomRightPos, TileNodeState.FloorClaimedUL)) {
							
							ConnectOrClaimFloor (arrayNodePosition, TileNodeState.FloorClaimedDL | TileNodeState.FloorClaimedDR);
							ConnectOrClaimFloor (backPos, TileNodeState.FloorClaimedUL | TileNodeState.FloorClaimedUR);
							ConnectOrClaimFloor (leftPos, TileNodeState.FloorClaimedDR);
							ConnectOrClaimFloor (rightPos, TileNodeState.FloorClaimedDL);
							ConnectOrClaimFloor (bottomLeftPos, TileNodeState.FloorClaimedUR);
							ConnectOrClaimFloor (bottomRightPos, TileNodeState.FloorClaimedUL);
							
							CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.Euler (new Vector3 (0.0f, 90.0f, 0.0f)));
							hasChanged = true;
							
						} else if (CanConnectFloor (arrayNodePosition, TileNodeState.FloorClaimedUL | TileNodeState.FloorClaimedDL) && !IsWall(GetArrayNodeState (arrayNodePosition)) &&							
							CanConnectFloor (leftPos, TileNodeState.FloorClaimedUR | TileNodeState.FloorClaimedDR) &&
							CanConnectFloor (forwardPos, TileNodeState.FloorClaimedDL) &&
							CanConnectFloor (topLeftPos, TileNodeState.FloorClaimedDR) &&
							CanConnectFloor (backPos, TileNodeState.FloorClaimedUL) &&
							CanConnectFloor (bottomLeftPos, TileNodeState.FloorClaimedUR)) {
							
							ConnectOrClaimFloor (arrayNodePosition, TileNodeState.FloorClaimedUL | TileNodeState.FloorClaimedDL);
							ConnectOrClaimFloor (leftPos, TileNodeState.FloorClaimedUR | TileNodeState.FloorClaimedDR);
							ConnectOrClaimFloor (forwardPos, TileNodeState.FloorClaimedDL);
							ConnectOrClaimFloor (topLeftPos, TileNodeState.FloorClaimedDR);
							ConnectOrClaimFloor (backPos, TileNodeState.FloorClaimedUL);
							ConnectOrClaimFloor (bottomLeftPos, TileNodeState.FloorClaimedUR);
							
							CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.Euler (new Vector3 (0.0f, 180.0f, 0.0f)));
							hasChanged = true;
							
						} else if (CanConnectFloor (arrayNodePosition, TileNodeState.FloorClaimedUL | TileNodeState.FloorClaimedUR) && !IsWall(GetArrayNodeState (arrayNodePosition)) &&
							CanConnectFloor (forwardPos, TileNodeState.FloorClaimedDL | TileNodeState.FloorClaimedDR) &&
							CanConnectFloor (leftPos, TileNodeState.FloorClaimedUR) &&
							CanConnectFloor (rightPos, TileNodeState.FloorClaimedUL) &&
							CanConnectFloor (topLeftPos, TileNodeState.FloorClaimedDR) &&
							CanConnectFloor (topRightPos, TileNodeState.FloorClaimedDL)) {
							
							ConnectOrClaimFloor (arrayNodePosition, TileNodeState.FloorClaimedUL | TileNodeState.FloorClaimedUR);
							ConnectOrClaimFloor (forwardPos, TileNodeState.FloorClaimedDL | TileNodeState.FloorClaimedDR);
							ConnectOrClaimFloor (leftPos, TileNodeState.FloorClaimedUR);
							ConnectOrClaimFloor (rightPos, TileNodeState.FloorClaimedUL);
							ConnectOrClaimFloor (topLeftPos, TileNodeState.FloorClaimedDR);
							ConnectOrClaimFloor (topRightPos, TileNodeState.FloorClaimedDL);
							
							CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.Euler (new Vector3 (0.0f, 270.0f, 0.0f)));
							hasChanged = true;

						}
						break;
					case TileType.Floor_Middle_Small:
					case TileType.Roof_Middle_Small:
						// The smallest piece claims one quadrant of this node and the three
						// quadrants meeting it at one corner, and skips nodes that IsWall accepts.
						// No neighbour has to be empty. This branch uses the top-right corner (UR,
						// forward DR, topRight DL, right UL) at identity.
						if (CanConnectFloor (arrayNodePosition, TileNodeState.FloorClaimedUR) && !IsWall(GetArrayNodeState (arrayNodePosition)) && 
							CanConnectFloor (forwardPos, TileNodeState.FloorClaimedDR) &&
							CanConnectFloor (topRightPos, TileNodeState.FloorClaimedDL) &&
							CanConnectFloor (rightPos, TileNodeState.FloorClaimedUL)) {

							ConnectOrClaimFloor (arrayNodePosition, TileNodeState.FloorClaimedUR);
							ConnectOrClaimFloor (forwardPos, TileNodeState.FloorClaimedDR);
							ConnectOrClaimFloor (topRightPos, TileNodeState.FloorClaimedDL);
							ConnectOrClaimFloor (rightPos, TileNodeState.FloorClaimedUL);

							CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.identity);
							hasChanged = true;
						
						} else if (CanConnectFloor (arrayNodePosition, TileNodeState.FloorClaimedDR) && !IsWall(GetArrayNodeState (arrayNodePosition)) && 
							CanConnectFloor (backPos, TileNodeState.FloorClaimedUR) &&
							CanConnectFloor (bottomRightPos, TileNodeState.FloorClaimedUL) &&
							CanConnectFloor (rightPos, TileNodeState.FloorClaimedDL)) {
							
							ConnectOrClaimFloor (arrayNodePosition, TileNodeState.FloorClaimedDR);
							ConnectOrClaimFloor (backPos, TileNodeState.FloorClaimedUR);
							ConnectOrClaimFloor (bottomRightPos, TileNodeState.FloorClaimedUL);
							ConnectOrClaimFloor (rightPos, TileNodeState.FloorClaimedDL);

							CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.Euler (new Vector3 (0.0f, 90.0f, 0.0f)));
							hasChanged = true;
							
						} else if (CanConnectFloor (arrayNodePosition, TileNodeState.FloorClaimedDL) && !IsWall(GetArrayNodeState (arrayNodePosition)) && 
							CanConnectFloor (backPos, TileNodeState.FloorClaimedUL) &&
							CanConnectFloor (bottomLeftPos, TileNodeState.FloorClaimedUR) &&
							CanConnectFloor (leftPos, TileNodeState.FloorClaimedDR)) {
							
							ConnectOrClaimFloor (arrayNodePosition, TileNodeState.FloorClaimedDL);
							ConnectOrClaimFloor (backPos, TileNodeState.FloorClaimedUL);
							ConnectOrClaimFloor (bottomLeftPos, TileNodeState.FloorClaimedUR);
							ConnectOrClaimFloor (leftPos, TileNodeState.FloorClaimedDR);

							CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.Euler (new Vector3 (0.0f, 180.0f, 0.0f)));
							hasChanged = true;
							
						} else if (CanConnectFloor (arrayNodePosition, TileNodeState.FloorClaimedUL) && !IsWall(GetArrayNodeState (arrayNodePosition)) && 
							CanConnectFloor (forwardPos, TileNodeState.FloorClaimedDL) &&
							CanConnectFloor (topLeftPos, TileNodeState.FloorClaimedDR) &&
							CanConnectFloor (leftPos, TileNodeState.FloorClaimedUR)) {
							
							ConnectOrClaimFloor (arrayNodePosition, TileNodeState.FloorClaimedUL);
							ConnectOrClaimFloor (forwardPos, TileNodeState.FloorClaimedDL);
							ConnectOrClaimFloor (topLeftPos, TileNodeState.FloorClaimedDR);
							ConnectOrClaimFloor (leftPos, TileNodeState.FloorClaimedUR);

							CacheTempTile (tempNodeTileSets [arrayNodePosition], type, arrayNodePosition, Quaternion.Euler (new Vector3 (0.0f, 270.0f, 0.0f)));
							hasChanged = true;
							
						} 
						break;

					default:
						// A type without a case logs a warning for every position whose tile set
						// offers it. hasChanged is never set, so the call ends after one sweep,
						// though claimed positions are still removed from sortedKeys during that
						// sweep.
						Debug.LogWarning ("Missing handler for tileType: " + type + " in MatchTiles");
						break;
					}
				}
			}
		}	
    }

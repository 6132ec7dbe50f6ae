/*
 * Defines the map editor's undo steps, each implementing Undo, Redo and CleanUp against the editor
 * passed in. Object steps hide objects with SetActive rather than destroying them, so they can be
 * brought back, and CleanUp destroys those left inactive. Terrain and blueprint steps keep before
 * and after snapshots and write them back to the active terrain or to the editor's node
 * dictionaries. Grouped steps replay their children forward for redo and in reverse for undo.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class MapEditorGUI : AbstractGUIScreen
{
	/// <summary>
	/// Only a true result resets the edited map's published file id to the Steamworks invalid
	/// value; on false the stored id is kept.
	/// </summary>
	private void OnClearPublishedFileIdResult(bool res)
	{
		if (res)
		{
			this.editedMap.publishedFileID = Steamworks.PublishedFileId_t.Invalid.m_PublishedFileId;
		}
	}

	[Serializable]
	public class GroupedUndoableActions : IUndoableAction
	{
		public GroupedUndoableActions(List<IUndoableAction> actions)
		{
			this.actions = actions;
		}

		public void Undo(MapEditorGUI editor)
		{
			// Children are undone in reverse so each one sees the state it left behind. With
			// actions [move, delete], the delete is undone before the move.
			for (int i = this.actions.Count - 1; i >= 0; i--)
			{
				this.actions[i].Undo(editor);
			}
		}

		public void Redo(MapEditorGUI editor)
		{
			for (int i = 0; i < this.actions.Count; i++)
			{
				this.actions[i].Redo(editor);
			}
		}

		public void CleanUp(MapEditorGUI editor)
		{
			for (int i = 0; i < this.actions.Count; i++)
			{
				this.actions[i].CleanUp(editor);
			}
		}

		private List<IUndoableAction> actions;
	}

	[Serializable]
	public class TranslateAction : IUndoableAction
	{
		/// <summary>
		/// The selection list is copied, but the old position and rotation lists are kept as given,
		/// and CleanUp clears them. New values are read from the transforms here, so construct this
		/// after the move is applied. Every list is indexed in parallel with the selection.
		/// </summary>
		public TranslateAction(List<GameObject> selection, List<Vector3> oldPosValue, List<Quaternion> oldValue)
		{
			this.selection = new List<GameObject>(selection);
			this.oldRotValue = oldValue;
			this.oldPosValue = oldPosValue;
			this.newRotValue = new List<Quaternion>();
			this.newPosValue = new List<Vector3>();
			foreach (GameObject gameObject in selection)
			{
				this.newRotValue.Add(gameObject.transform.rotation);
				this.newPosValue.Add(gameObject.transform.position);
			}
		}

		public void Undo(MapEditorGUI editor)
		{
			// Assumes oldPosValue and oldRotValue hold one entry per selected object, in the same
			// order.
			for (int i = 0; i < this.selection.Count; i++)
			{
				this.selection[i].transform.position = this.oldPosValue[i];
				this.selection[i].transform.rotation = this.oldRotValue[i];
			}
		}

		public void Redo(MapEditorGUI editor)
		{
			for (int i = 0; i < this.selection.Count; i++)
			{
				this.selection[i].transform.position = this.newPosValue[i];
				this.selection[i].transform.rotation = this.newRotValue[i];
			}
		}

		public void CleanUp(MapEditorGUI editor)
		{
			this.oldRotValue.Clear();
			this.newRotValue.Clear();
			this.oldPosValue.Clear();
			this.newPosValue.Clear();
		}

		private List<GameObject> selection;
		private List<Quaternion> oldRotValue;
		private List<Quaternion> newRotValue;
		private List<Vector3> oldPosValue;
		private List<Vector3> newPosValue;
	}

	[Serializable]
	public class DeleteAction : IUndoableAction
	{
		/// <summary>
		/// Redo only deactivates the objects, so Undo can restore them. setSelection decides
		/// whether undo and redo also reset the editor's selection and translate gadget.
		/// </summary>
		public DeleteAction(List<GameObject> objects, bool setSelection)
		{
			this.objects = new List<GameObject>(objects);
			this.setSelection = setSelection;
		}

		public void Undo(MapEditorGUI editor)
		{
			foreach (GameObject gameObject in this.objects)
			{
				// Destroyed objects compare equal to null through Unity's overloaded equality, so
				// they are skipped here.
				if (gameObject != null)
				{
					gameObject.SetActive(true);
				}
			}
			if (this.setSelection)
			{
				editor.ClearSelection();
				// In terrain and detail-brush modes the selection is left empty instead of
				// reselecting the restored objects.
				if (editor.currentContent != EditorContent.terrain && editor.currentContent != EditorContent.detailBrush)
				{
					editor.Select(this.objects);
				}
				editor.UpdateTranslateGadget();
			}
			// Listeners are notified after reactivation, one call per object, mirroring the
			// deletion notices sent by Redo.
			foreach (GameObject go in this.objects)
			{
				Entity cachedComponent = Utilities.GetCachedComponent<Entity>(go);
				editor.OnEntityCreated(cachedComponent);
			}
		}

		public void Redo(MapEditorGUI editor)
		{
			foreach (GameObject gameObject in this.objects)
			{
				gameObject.SetActive(false);
			}
			if (this.setSelection)
			{
				editor.ClearSelection();
				editor.UpdateTranslateGadget();
			}
			foreach (GameObject go in this.objects)
			{
				Entity cachedComponent = Utilities.GetCachedComponent<Entity>(go);
				editor.OnEntityDeleted(cachedComponent);
			}
		}

		public void CleanUp(MapEditorGUI editor)
		{
			foreach (GameObject gameObject in this.objects)
			{
				// An object that is still inactive means the deletion stood, so it is destroyed
				// for good. activeInHierarchy is also false under an inactive parent.
				if (gameObject != null && !gameObject.activeInHierarchy)
				{
					UnityEngine.Object.Destroy(gameObject);
				}
			}
			this.objects.Clear();
		}

		private List<GameObject> objects;
		private bool setSelection;
	}

	[Serializable]
	public class CreateAction : IUndoableAction
	{
		public CreateAction(List<GameObject> createdObjects)
		{
			// Stores the caller's list itself, not a copy. Redo only reactivates the objects, so
			// they must already exist.
			this.createdObjects = createdObjects;
		}

		public void Redo(MapEditorGUI editor)
		{
			foreach (GameObject gameObject in this.createdObjects)
			{
				gameObject.SetActive(true);
				Entity cachedComponent = Utilities.GetCachedComponent<Entity>(gameObject);
				editor.OnEntityCreated(cachedComponent);
			}
		}

		public void Undo(MapEditorGUI editor)
		{
			foreach (GameObject gameObject in this.createdObjects)
			{
				gameObject.SetActive(false);
				Entity cachedComponent = Utilities.GetCachedComponent<Entity>(gameObject);
				editor.OnEntityDeleted(cachedComponent);
			}
		}

		public void CleanUp(MapEditorGUI editor)
		{
			foreach (GameObject gameObject in this.createdObjects)
			{
				// Only objects whose creation is currently undone are inactive, so only those are
				// destroyed; live ones stay in the scene.
				if (gameObject != null && !gameObject.activeInHierarchy)
				{
					UnityEngine.Object.Destroy(gameObject);
				}
			}
		}

		private List<GameObject> createdObjects;
	}

	[Serializable]
	public class DeleteUnitPrefabAction : IUndoableAction
	{
		public DeleteUnitPrefabAction(CharacterData unitPrefab)
		{
			this.unitPrefab = unitPrefab;
		}

		public void Undo(MapEditorGUI editor)
		{
			// List.Add appends, so the restored definition lands at the end of
			// characterDefinitions rather than at its former index. Redo removes the first match
			// found by Equals.
			editor.editedMap.characterDefinitions.Add(this.unitPrefab);
		}

		public void Redo(MapEditorGUI editor)
		{
			editor.editedMap.characterDefinitions.Remove(this.unitPrefab);
		}

		public void CleanUp(MapEditorGUI editor)
		{
			this.unitPrefab = null;
		}

		private CharacterData unitPrefab;
	}

	[Serializable]
	public class PasteAction : IUndoableAction
	{
		/// <summary>
		/// Same lifecycle as CreateAction: Redo shows the pasted objects and reports them created,
		/// and Undo hides them and reports them deleted.
		/// </summary>
		public PasteAction(List<GameObject> createdObjects)
		{
			this.createdObjects = createdObjects;
		}

		public void Redo(MapEditorGUI editor)
		{
			foreach (GameObject gameObject in this.createdObjects)
			{
				gameObject.SetActive(true);
				Entity cachedComponent = Utilities.GetCachedComponent<Entity>(gameObject);
				editor.OnEntityCreated(cachedComponent);
			}
		}

		public void Undo(MapEditorGUI editor)
		{
			foreach (GameObject gameObject in this.createdObjects)
			{
				gameObject.SetActive(false);
				Entity cachedComponent = Utilities.GetCachedComponent<Entity>(gameObject);
				editor.OnEntityDeleted(cachedComponent);
			}
		}

		public void CleanUp(MapEditorGUI editor)
		{
			foreach (GameObject gameObject in this.createdObjects)
			{
				if (gameObject != null && !gameObject.activeInHierarchy)
				{
					UnityEngine.Object.Destroy(gameObject);
				}
			}
		}

		private List<GameObject> createdObjects;
	}

	[Serializable]
	public class EditHeightMapAction : IUndoableAction
	{
		public EditHeightMapAction()
		{
			this.undoMaps = new List<HeightMapHistory>();
			this.redoMaps = new List<HeightMapHistory>();
		}

		public void Redo(MapEditorGUI editor)
		{
			foreach (HeightMapHistory heightMapHistory in this.redoMaps)
			{
				// Offsets are truncated to int sample coordinates, and SetHeights writes the patch
				// with its corner there. Later patches overwrite earlier ones where they overlap.
				Terrain.activeTerrain.terrainData.SetHeights((int)heightMapHistory.offset.x, (int)heightMapHistory.offset.y, heightMapHistory.heightMap);
			}
		}

		public void Undo(MapEditorGUI editor)
		{
			// Runs in reverse so the oldest snapshot wins. If patch 1 saved the original heights
			// and an overlapping patch 2 saved them after patch 1's stroke, writing 2 then 1
			// leaves the original values.
			for (int i = this.undoMaps.Count - 1; i >= 0; i--)
			{
				HeightMapHistory heightMapHistory = this.undoMaps[i];
				Terrain.activeTerrain.terrainData.SetHeights((int)heightMapHistory.offset.x, (int)heightMapHistory.offset.y, heightMapHistory.heightMap);
			}
		}

		public void CleanUp(MapEditorGUI editor)
		{
			this.undoMaps.Clear();
			this.redoMaps.Clear();
		}

		/// <summary>
		/// Before-edit patches, which Undo writes back newest first; redoMaps holds the after-edit
		/// patches.
		/// </summary>
		public List<HeightMapHistory> undoMaps;
		public List<HeightMapHistory> redoMaps;
	}

	[Serializable]
	public class EditSplatMapAction : IUndoableAction
	{
		public EditSplatMapAction()
		{
			this.undoMaps = new List<SplatMapHistory>();
			this.redoMaps = new List<SplatMapHistory>();
		}

		public void Redo(MapEditorGUI editor)
		{
			for (int i = 0; i < this.redoMaps.Count; i++)
			{
				SplatMapHistory splatMapHistory = this.redoMaps[i];
				Terrain.activeTerrain.terrainData.SetAlphamaps((int)splatMapHistory.offset.x, (int)splatMapHistory.offset.y, splatMapHistory.splatMap);
				// Applies the same patch to the editor's cached alpha maps, so the cache and the
				// terrain agree after each step.
				editor.ApplyUpdateToCachedAlphaMaps(splatMapHistory.splatMap, (int)splatMapHistory.offset.x, (int)splatMapHistory.offset.y);
			}
		}

		public void Undo(MapEditorGUI editor)
		{
			// Reverse order for the same overlap reason as the height undo: the earliest snapshot
			// is written last.
			for (int i = this.undoMaps.Count - 1; i >= 0; i--)
			{
				SplatMapHistory splatMapHistory = this.undoMaps[i];
				Terrain.activeTerrain.terrainData.SetAlphamaps((int)splatMapHistory.offset.x, (int)splatMapHistory.offset.y, splatMapHistory.splatMap);
				editor.ApplyUpdateToCachedAlphaMaps(splatMapHistory.splatMap, (int)splatMapHistory.offset.x, (int)splatMapHistory.offset.y);
			}
		}

		public void CleanUp(MapEditorGUI editor)
		{
			this.undoMaps.Clear();
			this.redoMaps.Clear();
		}

		public List<SplatMapHistory> undoMaps;
		public List<SplatMapHistory> redoMaps;
	}

	[Serializable]
	public class BluePrintAction : IUndoableAction
	{
		public BluePrintAction()
		{
		}

		/// <summary>
		/// Call this before the stroke changes anything. The dictionaries are copied, so later
		/// edits to the editor's collections leave this snapshot intact.
		/// </summary>
		public void StartDraw(Dictionary<Vector3, TileNodeState> nodeStates, Dictionary<Vector3, BPTileSet> nodeTileSets)
		{
			this.nodeStatesOld = new Dictionary<Vector3, TileNodeState>(nodeStates);
			this.nodeTileSetsOld = new Dictionary<Vector3, BPTileSet>(nodeTileSets);
		}

		/// <summary>
		/// Call this after the stroke; Redo reads these copies and needs EndDraw to have run first.
		/// </summary>
		public void EndDraw(Dictionary<Vector3, TileNodeState> nodeStates, Dictionary<Vector3, BPTileSet> nodeTileSets)
		{
			this.nodeStatesNew = new Dictionary<Vector3, TileNodeState>(nodeStates);
			this.nodeTileSetsNew = new Dictionary<Vector3, BPTileSet>(nodeTileSets);
		}

		public void Redo(MapEditorGUI editor)
		{
			// The snapshot is copied again, so later editing of editor.nodeStates cannot alter the
			// stored state and redo stays repeatable. forceBPReMatch is set before
			// HandleBlueprintModePlacement is called with Vector3.zero.
			editor.nodeStates = new Dictionary<Vector3, TileNodeState>(this.nodeStatesNew);
			editor.nodeTileSets = new Dictionary<Vector3, BPTileSet>(this.nodeTileSetsNew);
			editor.forceBPReMatch = true;
			editor.HandleBlueprintModePlacement(Vector3.zero);
		}

		public void Undo(MapEditorGUI editor)
		{
			editor.nodeStates = new Dictionary<Vector3, TileNodeState>(this.nodeStatesOld);
			editor.nodeTileSets = new Dictionary<Vector3, BPTileSet>(this.nodeTileSetsOld);
			editor.forceBPReMatch = true;
			editor.HandleBlueprintModePlacement(Vector3.zero);
		}

		public void CleanUp(MapEditorGUI editor)
		{
			// The null checks cover a step whose StartDraw or EndDraw never ran.
			if (this.nodeStatesOld != null)
			{
				this.nodeStatesOld.Clear();
			}
			if (this.nodeStatesNew != null)
			{
				this.nodeStatesNew.Clear();
			}
			if (this.nodeTileSetsOld != null)
			{
				this.nodeTileSetsOld.Clear();
			}
			if (this.nodeTileSetsNew != null)
			{
				this.nodeTileSetsNew.Clear();
			}
		}

		private Dictionary<Vector3, TileNodeState> nodeStatesOld;
		private Dictionary<Vector3, TileNodeState> nodeStatesNew;
		private Dictionary<Vector3, BPTileSet> nodeTileSetsOld;
		private Dictionary<Vector3, BPTileSet> nodeTileSetsNew;
	}

	public static int MAPIMAGEWIDTH = 768;
	public static int MAPIMAGEHEIGHT = 432;
	public static int TERRAINTOOLUPDATESPERSECOND = 20;
	private static float MAX_DETAIL_OVERLAP = 0.75f;

	public delegate GameObject CreatePlacedObjectInstance(Vector3 pos, Quaternion rot);
}

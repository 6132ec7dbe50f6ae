/// <summary>
/// An action in the map editor that can be undone and redone.
/// </summary>
public interface IUndoableAction
{
    /// <summary>
    /// Undo and Redo each take the editor they act on instead of storing one.
    /// </summary>
    void Undo(MapEditorGUI editor);
    void Redo(MapEditorGUI editor);
    /// <summary>
    /// CleanUp is given the editor too, so it can release whatever the action still holds in the
    /// editor.
    /// </summary>
    void CleanUp(MapEditorGUI editor);
}

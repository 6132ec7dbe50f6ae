/*
 * Runs the save/load window. Open pauses game time and input when a GameManager instance exists,
 * takes a camera snapshot and fills the list of SaveListElement rows from the map cache's
 * available saves through UpdateDynamicList. The new-save slot shows only while a game is running
 * on the in-game screen. CreateNewSave, OverWriteSave and LoadSave call Close and ResetInputAxes
 * before the map cache call, so time and input are restored first. DeleteSave removes the file and
 * rebuilds the list while the window stays open.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;

public class SaveListElement : MonoBehaviour, IDynamicListElement<SaveData>
{
    internal SaveData data;
    public Text saveName;
    public Text missionName;
    public Text saveDate;
    public RawImage image;
    public Button saveButton;
    public Image background;

    public void UpdateUI(SaveData data, bool selected)
    {
        // This is a reference comparison, so the labels, date and image are rebuilt only when the
        // row gets a different SaveData object; the button state below is checked on every call.
        if (this.data != data)
        {
            this.data = data;
            saveName.text = data.name.Length == 0 ? "New save file" : data.name;
            missionName.text = data.missionName + (data.campaignName.Length > 0 ? " / " + data.campaignName : string.Empty);
            // saveDate is read as a DateTime tick count and shown as a short date and short time
            // in the current culture.
            var date = new System.DateTime(data.saveDate);
            saveDate.text = date.ToShortDateString() + " " + date.ToShortTimeString();
            image.texture = data.image;
        }

        // Overwriting a row uses the same running, in-game condition that Open uses for the
        // new-save slot.
        saveButton.interactable =
            GameManager.GetInstance() != null
            && GameManager.GetInstance().currentState == GameState.Running
            && GUIManager.GetInstance().GetCurrentScreen() == GUIManager.GUIScreen.ingame;
    }

    /// <summary>
    /// Only the shared SaveData object changes; nothing is written to disk.
    /// </summary>
    public void UpdateSaveName(string newName)
    {
        data.name = newName;
    }
}

public class SaveLoadWindow : MonoBehaviour
{
    public GameObject newSaveSlot;
    public InputField newSaveName;
    public RawImage newSaveImage;
    /// <summary>
    /// Snapshot taken in Open; every save action uses it until the next Open replaces it.
    /// </summary>
    private Texture2D newSaveTex;
    public SaveListElement savePrefab;
    List<SaveListElement> activeSaveList = new List<SaveListElement>();

    public void Start()
    {
        newSaveName.onEndEdit.AddListener(delegate (string val) {
            // onEndEdit also fires when the field loses focus, so the key check limits saving to
            // Return or keypad Enter.
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                CreateNewSave();
            }
        });
    }

    public void Open()
    {
        gameObject.SetActive(true);
        if (GameManager.GetInstance() != null)
        {
            // Close sets timeScale back to 1 and clears ignoreInput whether or not this pause
            // happened.
            Time.timeScale = 0;
            InputHandler.ignoreInput = true;
        }
        var saves = GUIManager.GetInstance().mapCache.GetAvailableSaves();
        newSaveSlot.gameObject.SetActive(
            GameManager.GetInstance() != null
            && GameManager.GetInstance().currentState == GameState.Running
            && GUIManager.GetInstance().GetCurrentScreen() == GUIManager.GUIScreen.ingame);
        // savePrefab is the template handed to UpdateDynamicList; hiding it keeps the template row
        // out of view.
        savePrefab.gameObject.SetActive(false);
        newSaveName.text = string.Empty;
        if (GameManager.GetInstance() != null)
        {
            newSaveTex = Utilities.TakeSnapshot(Camera.main, 410, 230, RenderTextureReadWrite.Linear);
            newSaveImage.texture = newSaveTex;
        }
        AbstractUIScreen.UpdateDynamicList(savePrefab, activeSaveList, saves);
    }

    public void Close()
    {
        Time.timeScale = 1;
        InputHandler.ignoreInput = false;
        gameObject.SetActive(false);
    }

    void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            Close();
        }
    }

    public void CreateNewSave()
    {
        // The existence check uses the name with invalid filename characters stripped. If that
        // file exists, saving waits for Yes in the dialog; otherwise it saves at once.
        if (File.Exists(MapCache.SAVEDATAFOLDER + Path.DirectorySeparatorChar + Utilities.StripIvalidFilenameCharacters(newSaveName.text) + ".save"))
        {
            GUIManager.GetInstance().OpenMessageDialog(Texts.GetText("UI.SPMenu.OverwriteConfirmation"), DialogType.YesNoMessage, delegate (bool res) {
                if (res)
                {
                    Close();
                    // Clears input for a frame so the key or click that confirmed is not read
                    // again by game input.
                    Input.ResetInputAxes();
                    GUIManager.GetInstance().mapCache.SaveGame(newSaveName.text, newSaveTex);
                }
            });
        }
        else
        {
            Close();
            Input.ResetInputAxes();
            GUIManager.GetInstance().mapCache.SaveGame(newSaveName.text, newSaveTex);
        }
    }

    public void OverWriteSave(SaveListElement slot)
    {
        GUIManager.GetInstance().OpenMessageDialog(Texts.GetText("UI.SPMenu.OverwriteConfirmation"), DialogType.YesNoMessage, delegate (bool res) {
            if (res)
            {
                Close();
                Input.ResetInputAxes();
                // The save keeps the row's stored name but uses this session's snapshot, not the
                // row's old image.
                GUIManager.GetInstance().mapCache.SaveGame(slot.data.name, newSaveTex);
            }
        });
    }

    public void LoadSave(SaveListElement slot)
    {
        Close();
        Input.ResetInputAxes();
        // Loading needs no confirmation.
        GUIManager.GetInstance().mapCache.LoadSave(slot.data);
    }

    public void DeleteSave(SaveListElement slot)
    {
        GUIManager.GetInstance().OpenMessageDialog(Texts.GetText("UI.SPMenu.DeleteConfirmation"), DialogType.YesNoMessage, delegate (bool res) {
            if (res)
            {
                // The path is built from the stored name, then the rows are rebuilt from a fresh
                // query to the map cache.
                File.Delete(MapCache.SAVEDATAFOLDER + Path.DirectorySeparatorChar + slot.data.name + ".save");
                var saves = GUIManager.GetInstance().mapCache.GetAvailableSaves();

                AbstractUIScreen.UpdateDynamicList(savePrefab, activeSaveList, saves);
            }
        });
    }
}

/*
 * Holds the save slot and autosave setting for one play session and forwards saves and loads for
 * that slot to SaveManager. Negative slot indices are refused.
 */
using MiraRo.Serialization;
using UnityEngine;

public class SaveSession
{
    public int slotIndex;
    public bool autosavesEnabled;

    public SaveSession(int slotIndex, bool autosavesEnabled)
    {
        this.slotIndex = slotIndex;
        this.autosavesEnabled = autosavesEnabled;
    }

    public void AutosaveIfEnabled(string saveName)
    {
        // When autosaves are disabled the request is logged and skipped.
        if (autosavesEnabled)
        {
            Debug.Log($"Performing Autosave: {saveName}");
            Save(saveName);
        }
        else
        {
            Debug.LogWarning($"Skipping Autosave: autosaves are disabled");
        }
    }

    public void Save(string saveName)
    {
        if (slotIndex < 0)
        {
            Debug.LogWarning("Invalid save slot index, cannot save");
            return;
        }

        SaveManager.Save(slotIndex, saveName);
    }

    /// <summary>
    /// Returns true only once SaveManager.Load has been called; a negative or empty slot returns
    /// false, with a warning unless logWarnings is false.
    /// </summary>
    public bool LoadLastSave(bool logWarnings = true)
    {
        if (slotIndex < 0)
        {
            if (logWarnings)
                Debug.LogWarning("Invalid save slot index, cannot load");

            return false;
        }

        if (!SaveManager.SaveExists(slotIndex))
        {
            if (logWarnings)
                Debug.LogWarning($"No save found in slot {slotIndex}, cannot load");

            return false;
        }
        
        SaveManager.Load(slotIndex);
        return true;
    }
}

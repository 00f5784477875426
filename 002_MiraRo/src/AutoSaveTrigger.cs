/*
 * Autosaves under saveName when triggered, but only once the level has run more than one second.
 */
using MiraRo;
using MiraRo.Serialization;
using UnityEngine;

public class AutoSaveTrigger : Trigger
{
    [SerializeField]
    private string saveName = "Autosave";

    protected override void Execute()
    {
        if (Time.timeSinceLevelLoad > 1)
            SaveManager.PerformAutosave(saveName);
    }
}

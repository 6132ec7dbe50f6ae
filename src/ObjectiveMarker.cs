/*
 * Shows an objective as a spinning, pulsing marker in the world and on the minimap, moved to the
 * objective's target position every frame. Update handles motion and visibility, hiding everything
 * while the position is invalid or the objective is not Enabled. OnStateChanged refreshes the
 * label and the number shown on the minimap. Init runs both once, so a new marker is correct
 * before its first frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ObjectiveMarker : MonoBehaviour 
{
    public Objective data;

    public GameObject ingameMarker;
    public GameObject minimapMarker;
    public TMPro.TextMeshPro minimapObjectiveCountText;
    public TMPro.TextMeshPro ingameObjectiveText;

    private Vector3 targetScale;

    private void Awake()
    {
        // Captured once, so the pulse scales from the original size instead of compounding.
        targetScale = transform.localScale;
    }

    public void Init()
    {
        Update();
        OnStateChanged();
    }

    private void Update()
    {
        ingameMarker.transform.Rotate(Vector3.left, Time.deltaTime * 10f);
        minimapMarker.transform.Rotate(Vector3.left, Time.deltaTime * 10f);

        // |sin(2t)| repeats about every 1.57 s, so the scale swings between 1.0 and 1.1 times the
        // base; the minimap copy is twice as large.
        float sizeanim = Mathf.Abs(Mathf.Sin(Time.time * 2));
        ingameMarker.transform.localScale = targetScale * (1 + sizeanim / 10);
        minimapMarker.transform.localScale = 2 * targetScale * (1f + sizeanim / 10);

        Vector3 pos = data.GetTargetPosition();
        
        if (!pos.IsInvalid())
        {
            // An invalid position leaves the marker where it was, and the lines below hide it.
            transform.position = pos;
        }

        ingameMarker.gameObject.SetActive(!pos.IsInvalid() && data.state == ObjectiveState.Enabled);
        minimapMarker.gameObject.SetActive(!pos.IsInvalid() && data.state == ObjectiveState.Enabled);
        minimapObjectiveCountText.gameObject.SetActive(!pos.IsInvalid() && data.state == ObjectiveState.Enabled);
        ingameObjectiveText.gameObject.SetActive(!pos.IsInvalid() && data.state == ObjectiveState.Enabled);

        Vector3 objectiveEulerAngles = minimapObjectiveCountText.transform.parent.rotation.eulerAngles; //the objective rotates with the minimap
        objectiveEulerAngles.y = IsoCameraMovement.GetInstance().transform.rotation.eulerAngles.y; //the next part of the objective is the text. The text should rotate with the iso camera
        minimapObjectiveCountText.transform.parent.rotation = Quaternion.Euler(objectiveEulerAngles);
    }

    public void OnStateChanged()
    {
        if (GameManager.GetInstance() != null)
        {
            List<Objective> allObjectivesInMission = GameManager.GetInstance().currentMissionObjectives;

            int objCount = 0;
            // Counts earlier objectives that are not disabled and are visible to the local
            // player's team, where team -1 means every team. If data is missing from the list,
            // IndexOf gives -1 and nothing is counted.
            int ourIndex = allObjectivesInMission.IndexOf(data);
            for (int i = 0; i < ourIndex; i++)
            {
                if (allObjectivesInMission[i].state != ObjectiveState.Disabled && (allObjectivesInMission[i].team == -1 || allObjectivesInMission[i].team == GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).team)) //Count all active objectives that appear before this one
                {
                    objCount++;
                }
            }

            if (objCount > 0)
            {
                // Shows the 1-based position; two such earlier objectives show 3. When none come
                // before, the text is left unchanged.
                minimapObjectiveCountText.text = (objCount + 1).ToString();
            }

            ingameObjectiveText.text = data.GetMarkerText();

            // This visibility ignores the position check; Update applies it again on the next
            // frame.
            ingameMarker.gameObject.SetActive(data.state == ObjectiveState.Enabled);
            minimapMarker.gameObject.SetActive(data.state == ObjectiveState.Enabled);
            minimapObjectiveCountText.gameObject.SetActive(data.state == ObjectiveState.Enabled);
            ingameObjectiveText.gameObject.SetActive(data.state == ObjectiveState.Enabled);
        }
    }
}

/*
 * A tooltip for a dialogue topic button that previews the topic's first take as rich text: a
 * colored speaker name line, then the take's text. It reads the DialoueTopicButton on the same
 * object, fetched once in Awake.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DialogueTooltip : Tooltip, IPointerEnterHandler, IPointerExitHandler
{
    DialoueTopicButton topicButton;

    void Awake()
    {
        topicButton = GetComponent<DialoueTopicButton>();
    }

    public override string GetTooltipText()
    {
        string str = string.Empty;
        // With no takes the tooltip is empty; when takes exist, takeTargets[0] must exist too.
        if (topicButton.data.takes.Count > 0)
        {
        	string headerColor = string.Empty;
         	string sayColor = string.Empty;
          	string headerText = string.Empty;
          
            // The speaker is the first player unit for Player, the dialogue partner for NPC, and
            // otherwise the first entity tagged with the target's name.
            if (topicButton.data.takeTargets[0] == DialogueTakeType.Player.ToString())
            {
            	headerText = GUIManager.GetInstance().gameGUI.playerUnits[0].GetDisplayName();
                headerColor = "d1ff9b";
                sayColor = "a0ffec";
            }
            else if (topicButton.data.takeTargets[0] == DialogueTakeType.NPC.ToString())
            {
            	headerText = GUIManager.GetInstance().gameGUI.dialogueTarget.GetDisplayName();
                headerColor = "d1ff9b";
                sayColor = "a1b58a";
            }
            else
            {
                Entity target = ScriptEngine.GetInstance().FindFirstEntityWithTagName(topicButton.data.takeTargets[0]);
                // If no entity carries the tag, the name and colors stay empty but the take text
                // still appears.
                if (target != null)
                {
                	headerText = target.GetDisplayName();
                    headerColor = "d1ff9b";
                    sayColor = "a1b58a";
                }
            }
	    str += "\n<color=#" + headerColor + ">" + headerText + "</color>\n<color=#" + sayColor + ">" + topicButton.data.GetTakeText(0) + "</color>\n";   
        }
        return str;   
 
    }   
}

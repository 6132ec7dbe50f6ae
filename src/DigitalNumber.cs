/*
 * Shows displayedNumber with one digit sprite per slot and redraws it every frame; slot 0 holds
 * the units digit.
 */
using UnityEngine;
using UnityEngine.UI;

public class DigitalNumber : MonoBehaviour
{
    public Image[] slots;
    public Sprite[] font;
    public int displayedNumber;
    public bool truncate;

    public void Update()
    {        
        for (int i = 0; i < slots.Length; i++)
        {            
            // For 407: slot 0 gets 407%10/1 = 7, slot 1 gets 407%100/10 = 0 and slot 2 gets 4;
            // digits beyond the last slot are dropped.
            int numberForSlot = displayedNumber % (int)Mathf.Pow(10, i + 1) / (int)Mathf.Pow(10, i);
            slots[i].sprite = font[numberForSlot];     
            slots[i].gameObject.SetActive(true);       
        }
        if(truncate)
        {           
            // Hides zero slots from the highest down and stops at the first non-zero one. Slot 0
            // always shows, so 0 displays as a single zero, and 407 in four slots hides only slot
            // 3.
            for(int i = slots.Length - 1; i > 0 && slots[i].sprite == font[0]; i--)
                slots[i].gameObject.SetActive(false);
        }
    }
}

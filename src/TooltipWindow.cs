using UnityEngine;


//this is a shitty solution that is necessary to close the tooltip because of unicast/multicast delegate related issues
public class TooltipWindow : MonoBehaviour {
	internal Tooltip shownTooltip;

	 private void Update(){
		 // Closes the shared window once the element showing it becomes inactive, because that
		 // element can no longer hide it.
		 if (shownTooltip != null && !shownTooltip.gameObject.activeInHierarchy && gameObject.activeInHierarchy){
			 gameObject.SetActive(false);
			 shownTooltip = null;
		 }
	 }
}

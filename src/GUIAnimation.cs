/*
 * Fades a CanvasGroup in from transparent, adding 0.1 alpha per frame, then removes itself.
 */
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public class GUIAnimation : MonoBehaviour {
	CanvasGroup canvasGroup;
	
	void Start(){
		canvasGroup = GetComponent<CanvasGroup>();
		canvasGroup.alpha = 0;
	}
	void Update(){
		if(canvasGroup.alpha < 1){
			canvasGroup.alpha += 0.1f;
		}
		else{
			Destroy(this);
		}
	}
}

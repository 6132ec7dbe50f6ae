/*
 * Once at Start, writes the localized text for textId to a legacy Text and to a TextMeshPro text
 * on the same object, uppercased when upperCase is set. Either component may be absent.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using TMPro;

//Retrieves language database corresponding text and applies it on UI Text component
public class TextFromFile : MonoBehaviour
{
	public string textId;

	private Text textComponent;
	private TMP_Text textProComponent;

	public bool upperCase;

	public void Start ()
	{

		textComponent = GetComponent<Text>();
		if (textComponent != null){
			textComponent.text = upperCase? Texts.GetText(textId).ToUpper() : Texts.GetText(textId);



		}

		textProComponent = GetComponent<TMP_Text>();
		if (textProComponent != null){
			textProComponent.text = upperCase?  Texts.GetText(textId).ToUpper() : Texts.GetText(textId);



		}
	}
}

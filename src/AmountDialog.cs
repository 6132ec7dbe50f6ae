/*
 * Number-entry dialog for an item amount. Open sets the starting amount and the callback. Typed
 * digits, on-screen numpad keys, reset and full-amount buttons then change the amount, and the
 * weight and cost labels follow it. Done passes the amount to the callback and hides the dialog;
 * Cancel hides it without calling back.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AmountDialog : MonoBehaviour
{
	public RawImage itemImage;
	public Text weight;
	public Text cost;
	public DigitalNumber amount;
    public float costModifier;

	System.Action<int> callback;
	int currentAmount;
	Item item;
	/// <summary>
	/// True right after Open, so the first digit entered replaces the default amount instead of
	/// extending it.
	/// </summary>
	bool amountReset;

	public void Open(Item item, int defaultAmount, float costModifier, System.Action<int> dialogCallback)
	{
		gameObject.SetActive(true);
		currentAmount = defaultAmount;
        this.costModifier = costModifier;
		this.item = item;
		amountReset = true;
		callback = dialogCallback;
		UpdateUI();
		amount.Update();
	}

	/// <summary>
	/// Runs only on frames with a new key press and checks every KeyCode. Digits edit the amount,
	/// Backspace removes the last digit, Enter or Return confirms and Escape cancels.
	/// Input.ResetInputAxes after a handled key stops that press from also acting elsewhere this
	/// frame.
	/// </summary>
	public void Update()
	{
		if(Input.anyKeyDown)
		{
			foreach(KeyCode key in Utilities.GetEnumValues<KeyCode>())
			{
				if(key != KeyCode.None && Input.GetKeyDown(key))
				{
					// -1 means the key is not a digit.
					int keyInt = Utilities.GetIntKeyPress(key);
					if(keyInt != -1)
					{
						currentAmount = Utilities.AddAsString(currentAmount, keyInt);
						if(amountReset)
						{
							amountReset = false;
							currentAmount = keyInt;
						}
						UpdateUI();
						Input.ResetInputAxes();
					}
					else if(key == KeyCode.Backspace)
					{
						currentAmount = Utilities.RemoveLastDigit(currentAmount);
						UpdateUI();
					}
					else if(key == KeyCode.KeypadEnter || key == KeyCode.Return)
					{
						Done();
						Input.ResetInputAxes();
					}
					else if(key == KeyCode.Escape)
					{
						Cancel();
						Input.ResetInputAxes();
					}
				}
			}
		}
	}

	public void UpdateUI()
	{
		itemImage.texture = item.GetImage();
		// Totals grow linearly: a weight of 0.5 per unit at amount 3 shows "1.5". Cost is also
		// multiplied by costModifier, and "0.#" keeps at most one decimal place.
		weight.text = (item.itemData.collectibleProps.weight * currentAmount).ToString("0.#");
		cost.text = (item.itemData.collectibleProps.costPerUnit * currentAmount * costModifier).ToString("0.#");
		amount.displayedNumber = currentAmount;
	}

	/// <summary>
	/// Used by on-screen numpad buttons; follows the same first-digit rule as typed digits.
	/// </summary>
	public void NumpadKeyPress(int key)
	{
		currentAmount = Utilities.AddAsString(currentAmount, key);
		if(amountReset)
		{
			amountReset = false;
			currentAmount = key;
		}
		UpdateUI();
	}

	public void ResetAmount()
	{
		currentAmount = 0;
		UpdateUI();
	}

	/// <summary>
	/// Sets the amount to the item's full count.
	/// </summary>
	public void SetFullAmount()
	{
		currentAmount = item.GetAmount();
		UpdateUI();
	}

	public void Done()
	{
		callback(currentAmount);
		gameObject.SetActive(false);
	}

	public void Cancel()
	{
		gameObject.SetActive(false);
	}
}

/*
 * Purchase button that, unless disabled, passes its Product to the PurchaseClick delegate and to
 * an optional SendMessage target. The Disable setter swaps the enabled and disabled visuals. The
 * file also declares the ProductPurchaseType definition and the PurchaseEvent data record.
 */
using System;
using UnityEngine;

public class ProductPurchaseButton : MonoBehaviour
{
    public ProductPurchaseType Product;
    public tk2dUIItem Button;
    public Action<ProductPurchaseType> PurchaseClick;
    private bool _disable;
    public GameObject EnableState;
    public GameObject DisableState;
    public GameObject MessageTarget;
    public string MessageName;

    public bool Disable
    {
        get { return _disable; }
        set
        {
            _disable = value;
            if (EnableState != null)
            {
                EnableState.SetActive(!Disable);
            }
            if (DisableState != null)
            {
                DisableState.SetActive(Disable);
            }
        }
    }
    private void Awake()
    {
        if (Button == null)
        {
            // Falls back to a tk2dUIItem on the same object; if there is none, the subscription
            // below throws NullReferenceException.
            Button = GetComponent<tk2dUIItem>();
        }
        Button.OnClick += ButtonOnOnClick;
    }
    private void ButtonOnOnClick()
    {
        if(Disable)
        {
            return;
        }
        OnPurchaseClick(Product);
    }

    private void OnPurchaseClick(ProductPurchaseType product)
    {
        var handler = PurchaseClick;
        if(handler!=null)
        {
            handler(product);
        }
		if (MessageTarget != null && !string.IsNullOrEmpty(MessageName))
		{
			// DontRequireReceiver keeps a missing handler method from causing an error.
			MessageTarget.SendMessage(MessageName, Product, SendMessageOptions.DontRequireReceiver);
		}
    }

    /// <summary>
    /// Unity also calls Reset in the editor when the component is added or reset, which clears both
    /// targets there too.
    /// </summary>
    public void Reset()
    {
        PurchaseClick = null;
		MessageTarget = null;
    }
}


[Serializable]
public class ProductPurchaseType : ItemUpgradeDefinition
{
	public PurchaseType PurchaseType;
}


[Serializable]
public class PurchaseEvent
{
    public bool Success;
    public string PurchaseState = String.Empty;
    public string ItemName = String.Empty;
    public int Price;
    public string Token = String.Empty;
    public string ExtraIfo = String.Empty;
}

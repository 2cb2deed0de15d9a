using UnityEngine;

/// <summary>
/// Fills its label with one random tip when it starts.
/// </summary>
[RequireComponent (typeof (UILabel))]
public class TipSelect : MonoBehaviour 
{
	[SerializeField]
	Tips tips;

	// Use this for initialization
	void Start () 
	{
		var label = gameObject.GetComponent<UILabel>();

		label.text = tips.GetRandomTip();
	}
		
	// Update is called once per frame
	void Update () 
	{
		
	}
}

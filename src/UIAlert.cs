/*
 * Shows an alert panel with a text and an optional image. The panel comes from a prefab that
 * Instance loads on first use; Preload keeps it hidden, and OnDestroy destroys the instance object
 * and unloads unused assets.
 */
using UnityEngine;

public class UIAlert : StaticUI
{
	[SerializeField]
	private UITexture texture;
	
	[SerializeField]
	private UILabel labelDescription;
	
	private static UIAlert _instance;
	public static UIAlert Instance
	{
		get
		{
			if (_instance == null)
			{
				Object prefab = Resources.Load("Prefabs/Menu/Panel Alert");
				GameObject rootGO = Instantiate(prefab) as GameObject;

				foreach (Transform childTransform in rootGO.transform)
				{
					childTransform.gameObject.hideFlags = HideFlags.DontSave;
				}
				
				_instance = rootGO.GetComponent<UIAlert>();
			}
			return _instance;
		}
	}

    public void ShowAlert(string text, Texture image = null)
    {
        gameObject.SetActive(true);
        labelDescription.text = text;
        // The image is assigned as given, and the texture object is turned on whether or not an
        // image was passed.
        texture.mainTexture = image;
        texture.gameObject.SetActive(true);
    }
    
    public void Preload()
    {
        gameObject.SetActive(false);
    }

    void Awake()
    {
        AttachToUI(-100);
    }
    
    void OnDestroy()
    {
        if (Instance != null)
        {
            Destroy(Instance.gameObject);
        }

        Resources.UnloadUnusedAssets();
    }
}

using UnityEngine;

public class MoodLightManager : MonoBehaviour {

	public GameObject normalLighting;
	public float extraIntensityForNormalLight = 0.05f;

	// 0 is lowest, 2 is highest
	// add 1 to this to get the dropdown option used in the project settings
	public int minQualityLevelToEnable = 1;

	void Start () 
	{
		if(QualitySettings.GetQualityLevel() < minQualityLevelToEnable)
		{
			// Start keeps running after deactivation. normalLighting must be assigned, and a
			// missing Light is skipped.
			gameObject.SetActive(false);
			Light normalLight = normalLighting.light;
			if(normalLight)
			{
				normalLight.intensity += extraIntensityForNormalLight;
			}
		}
	}
}

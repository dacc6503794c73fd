/*
 * Places and scales this plane to cover the playfield at Z layer 45. The layout is recomputed
 * whenever LevelScreenControl reports a screen setup change.
 */
using UnityEngine;

public sealed class FullscreenPlane : MonoBehaviour
{
	private const int ZLayer = 45;

	// Use this for initialization
	void Start ()
	{
		// Without a LevelScreenControl at Start, the plane keeps its scene placement.
		if(LevelScreenControl.Instance != null)
		{
			LevelScreenControl.Instance.OnScreenSetupChangedEvent += LevelScreenControl_OnScreenSetupChangedEvent;
            LevelScreenControl_OnScreenSetupChangedEvent(LevelScreenControl.Instance, null);
		}
	}

    void LevelScreenControl_OnScreenSetupChangedEvent(object sender, System.EventArgs e)
    {
        // Takes the wider of the playfield widths at height 0 and at basePlaneTopY, so the plane
        // covers both edges.
        float worldWidth = Mathf.Max(LevelScreenControl.Instance.GetPlayfieldWorldWidth(0, ZLayer), LevelScreenControl.Instance.GetPlayfieldWorldWidth(LevelScreenControl.Instance.basePlaneTopY, ZLayer));
        Vector3 topCenterPoint = LevelScreenControl.Instance.GetPlayfieldCenterPoint(LevelScreenControl.Instance.basePlaneTopY, ZLayer);
        Vector3 bottomCenterPoint = LevelScreenControl.Instance.GetPlayfieldCenterPoint(0, ZLayer);
          
        // The plane is centred midway between the top and bottom centre points. Its height scale
        // follows their distance.
        transform.position = Vector3.Lerp(topCenterPoint, bottomCenterPoint, 0.5f);
        transform.localScale = new Vector3(worldWidth * 0.1f, (topCenterPoint - bottomCenterPoint).magnitude * 0.1f, 1f);
        transform.rotation = Quaternion.identity;
    }
}

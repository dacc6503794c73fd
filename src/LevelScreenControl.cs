using System;
using UnityEngine;

/// <summary>
/// Builds the tilted perspective camera for the playfield and a frustum whose top plane is lowered
/// to sit under the title bar.
/// </summary>
[ExecuteInEditMode, RequireComponent(typeof(Camera))]
public sealed class LevelScreenControl : MonoBehaviour
{
	// Flying plane
	public GameObject playfieldReference;
	public Camera guiCamera;
	public LevelGuiManager levelGui;

	// Perspective Values
		
	// Pitch
	public float zRotation = 5f;

	// Width
	public float basePlaneY0WorldWidth = 10f;

	// Cam dist from Playfield center
	public float basePlaneY0CameraDist = 10f;

	// plane for levelgui
	public float topPlaneScale = 0.8f;
	public float levelGuiVisiblityBorderScale = 0.9f;
    public Plane[] frustrum;

	internal static LevelScreenControl Instance
	{
		get;
		private set;
	}

	internal event EventHandler OnScreenSetupChangedEvent;

	internal float playfieldFieldOfView;
	internal float basePlaneTopY;
	internal float basePlaneTopYCameraDist;
	internal float playfieldScalePerZ;
	internal float basePlaneMinCamDist;
	internal float basePlaneY0ToCamHeightAngle;
	internal float basePlaneCamHeightToTopYAngle;
	private Matrix4x4 playfieldProjection;

	private void Awake()
	{
		// Only one instance may exist at a time; a second instance's Awake throws.
		if (LevelScreenControl.Instance != null)
		{
			throw new Exception("There can only be one GameScreenControl");
		}
		LevelScreenControl.Instance = this;
		refreshScreenSetup();

		this.GetComponent<Camera>().transparencySortMode = TransparencySortMode.Orthographic;
	}

	private void OnDestroy()
	{
		if (LevelScreenControl.Instance == this)
		{
			LevelScreenControl.Instance = null;
		}
	}

	/// <summary>
	/// Cheap change detection: a sum of the inputs. Changes that cancel out in the sum are not
	/// detected.
	/// </summary>
	private float sumAllParams()
	{
		return zRotation
			+ basePlaneY0WorldWidth
			+ basePlaneY0CameraDist
			+ Screen.width - Screen.height
			+ ((this.levelGui == null) ? topPlaneScale : this.levelGui.titleBarViewHeight * this.levelGuiVisiblityBorderScale);
	}

	private float oldParamsSum = 0.0f;
	private void Update()
	{
		float currentSum = sumAllParams();
		if (oldParamsSum != currentSum)
		{
			refreshScreenSetup();
		}
	}

	private void refreshScreenSetup()
	{
		PlatformScreen.UpdateScreenParams();
		oldParamsSum = sumAllParams();

		// calculate vertical fieldOfView angle to the rect
		float basePlaneY0Height = this.basePlaneY0WorldWidth / PlatformScreen.GameAspectRatio;
		// This is the vertical angle subtended by the base plane at the camera distance. Asin is
		// NaN when half the height exceeds the distance.
		playfieldFieldOfView = Mathf.Asin(basePlaneY0Height * 0.5f / basePlaneY0CameraDist) * Mathf.Rad2Deg * 2;

		// calculate projection
		playfieldProjection = Matrix4x4.Perspective(playfieldFieldOfView, PlatformScreen.GameAspectRatio, basePlaneY0CameraDist * 0.1f, basePlaneY0CameraDist*100);

		// abort on invalid parameters
		if (float.IsNaN(Mathf.Tan((playfieldFieldOfView * 0.5f + zRotation) * Mathf.Deg2Rad)))
		{
			// only warn once so we don't flood the log
			if (this.warnEditor)
			{
				Debug.LogWarning("Invalid view parameters.");
			}
			this.warnEditor = false;
			return;
		}
		// good parameters, allow warning again
		this.warnEditor = true;

		// move the rect to the right place
		if (this.playfieldReference != null)
		{
			this.playfieldReference.transform.position = new Vector3(0, Mathf.Sin(zRotation * Mathf.Deg2Rad) * basePlaneY0CameraDist, 0.1f);
			this.playfieldReference.transform.localScale = new Vector3(basePlaneY0WorldWidth, 1f, 0.1f);
		}

		// calculate pitch idependent values
		basePlaneY0ToCamHeightAngle = playfieldFieldOfView * 0.5f - zRotation;
		basePlaneCamHeightToTopYAngle = -playfieldFieldOfView * 0.5f + zRotation;

		// move camera to the right place
		basePlaneMinCamDist = -Mathf.Cos(basePlaneY0ToCamHeightAngle * Mathf.Deg2Rad) * basePlaneY0CameraDist;
		// The camera sits behind (negative z) and above the playfield origin so that the bottom
		// edge of the view meets y 0.
		transform.position = new Vector3(0, Mathf.Sin(basePlaneY0ToCamHeightAngle * Mathf.Deg2Rad) * basePlaneY0CameraDist, basePlaneMinCamDist);
		
		// set camera rotation to pitch
		transform.rotation = Quaternion.AngleAxis(-zRotation, Vector3.right);

		// calculate y position of top plane and distance from camera
		basePlaneTopY = -basePlaneMinCamDist * Mathf.Tan((playfieldFieldOfView * 0.5f + zRotation) * Mathf.Deg2Rad) + transform.position.y;

		// abort on invalid parameters
		if (basePlaneTopY < 0)
		{
			// only warn once so we don't flood the log
			if (this.warnEditor)
			{
				Debug.LogWarning("Invalid view parameters.");
			}
			this.warnEditor = false;
			return;
		}
		// good parameters, allow warning again
		this.warnEditor = true;
		
		// distance from camera to top right corner
		basePlaneTopYCameraDist = ((transform.position - new Vector3(0, basePlaneTopY, 0))).magnitude;
		playfieldScalePerZ = Mathf.Sin(basePlaneCamHeightToTopYAngle * Mathf.Deg2Rad);

		// apply new dimension to camera
		GetComponent<Camera>().projectionMatrix = playfieldProjection;
		GetComponent<Camera>().aspect = PlatformScreen.GameAspectRatio;
		GetComponent<Camera>().rect = PlatformScreen.GameViewport;
		GetComponent<Camera>().fieldOfView = playfieldFieldOfView;
		GetComponent<Camera>().nearClipPlane = basePlaneY0CameraDist * 0.1f;
		GetComponent<Camera>().farClipPlane = basePlaneY0CameraDist * 100f;

		if (this.levelGui != null)
		{
			// A title bar height of 0.1 with a scale of 0.9 gives 0.91 of the upper angle still
			// visible.
			this.topPlaneScale = 1f - this.levelGui.titleBarViewHeight * this.levelGuiVisiblityBorderScale;
		}
		else
		{
			Debug.LogWarning("LevelScreenController should have levelGui set. Otherwise visiblity of enemies will not be exact.");
		}

        // calculate frustrum planes
        frustrum = GeometryUtility.CalculateFrustumPlanes(GetComponent<Camera>());

		// alter top plane of frustrum to fit the screen above the healthbar
		Vector3 arbitraryPonVisiblePlane = -(frustrum[3].normal.normalized) * frustrum[3].distance;
		// calculate angle pitch in degrees
		float hFOV = Vector3.Angle(GetComponent<Camera>().transform.forward, arbitraryPonVisiblePlane - GetComponent<Camera>().transform.position);
		// calculate new angle based on gui screen parameters
		hFOV *= this.topPlaneScale;
		// calculate new arbitrary point on visibleplane (using quaternion rotation around "right" world axis)
		arbitraryPonVisiblePlane = Quaternion.AngleAxis(-hFOV, GetComponent<Camera>().transform.right) * GetComponent<Camera>().transform.forward * 5f + GetComponent<Camera>().transform.position;
		// set new top plane to our frustum calculation
		frustrum[3] = new Plane(Vector3.Cross(GetComponent<Camera>().transform.right, arbitraryPonVisiblePlane - GetComponent<Camera>().transform.position).normalized, arbitraryPonVisiblePlane);

		// and at last, inform the world about our new parameters
		if (this.OnScreenSetupChangedEvent != null)
		{
			this.OnScreenSetupChangedEvent(this, null);
		}
	}

	internal float GetScreenAspectRatio()
	{
		return PlatformScreen.GameAspectRatio;
	}

	internal Vector3 GetBasePlaneBottomCenter()
	{
		return Vector3.zero;
	}

	internal Vector3 GetBasePlaneTopCenter()
	{
		return new Vector3(0f, basePlaneTopY);
	}

	internal Vector3 GetPlayfieldCenterPoint(float basePlaneY, float z)
	{
		Vector3 result = new Vector3(0, basePlaneY, 0) - this.transform.position;
		// Scales the camera-to-point ray so its z moves by z; undefined when the point lies at the
		// camera's z.
		Vector3 bar = (z + result.z) / (result.z) * result;
		return  bar + this.transform.position;
	}

	internal float GetPlayfieldWorldWidth(float basePlaneY, float z = 0f)
	{
        float basePlaneY0Dist = this.transform.position.y - basePlaneY;
        float basePlaneY0Width = this.basePlaneY0WorldWidth;

        float wiredShortDist = Mathf.Sqrt(basePlaneY0Dist * basePlaneY0Dist + this.transform.position.z * this.transform.position.z);
        float wiredWidthDist = wiredShortDist / basePlaneY0CameraDist * basePlaneY0Width;

        Vector3 result = new Vector3(0, basePlaneY, 0) - this.transform.position;
        Vector3 bar = (z + result.z) / (result.z) * result;
        float foo = bar.magnitude / result.magnitude;

        float zPlayfieldWidth = foo * wiredWidthDist;

        return zPlayfieldWidth;
		}

	internal Vector3 GetPlayfieldPosition(Vector3 worldPosition)
	{
        Vector3 result = worldPosition - this.transform.position;
        // x is normalized by the playfield width at that depth and y by the top edge, so 1 marks
        // the top.
        return new Vector3(worldPosition.x / GetPlayfieldWorldWidth(this.transform.position.y - result.y / result.z * this.transform.position.z, worldPosition.z), worldPosition.y / this.basePlaneTopY, worldPosition.z);
	}


	// internals
	private bool warnEditor = true;
}

/*
 * Pins a transform to the visible area of an orthographic camera and can rescale it to the
 * screen's aspect. Start checks the camera, then UpdateAnchor reads the pixel size and derives
 * screenRatio against the chosen reference ratio. It then rebuilds cameraRect from the camera's
 * world bounds and writes scale and position through ApplyScale and ApplyPosition, each gated by
 * its own flag. In play mode the update is repeated at up to two frame ends if the pixel size
 * changed. The component then disables itself, so later resizes are not tracked.
 */
namespace Alnolix.Unity.GameGUI
{
	using System;
	using System.Collections;
	using UnityEngine;

	[ExecuteInEditMode()]
	public class ScreenAnchor : MonoBehaviour
	{
		public AnchorTypes anchorType = AnchorTypes.AlignPosition;
		public AnchorAligns anchorAlign = AnchorAligns.MiddleCenter;
		public AnchorScales anchorScale;
		public ScreenRatioTypes ratioType = ScreenRatioTypes.Ratio4x3;
		public int roundPosDigits = 2;
		public float screenRatio = 1f;
		public Vector3 sourcePosition;
		public Vector3 sourceScreenPosition;
		public Vector3 screenSize;
		public Rect cameraRect;
		public bool applyPosition = true;
		public bool applyScale = true;
		public Camera screenCamera;

		[SerializeField]
		[HideInInspector]
		private Transform selfTransform;

		public Transform SelfTransform
		{
			get
			{
				return this.selfTransform;
			}
		}

		#region MonoBehaviour
		void Awake()
		{
			// Cached and serialized here; ApplyScale, ApplyPosition and both gizmo methods read
			// it, so Awake must run before them.
			this.selfTransform = this.transform;
		}

		IEnumerator Start()
		{
			// Only an active orthographic camera is accepted; otherwise an error is logged and the
			// coroutine ends without disabling the component.
			if (this.screenCamera == null || !this.screenCamera.gameObject.activeInHierarchy || !this.screenCamera.orthographic)
			{
				Debug.LogError("Объекту \"" + this.name + "\" для правильной работы, необходимо указать активную камеру, на которую он будет ориентироваться!", this);
				yield break;
			}
			this.screenSize = new Vector3(this.screenCamera.pixelWidth, this.screenCamera.pixelHeight);
			this.UpdateAnchor();
			if (Application.isPlaying)
			{
				// The camera's pixel size can still change after the first frame, so it is
				// compared at two frame ends and the anchor is recomputed only when it differs.
				yield return new WaitForEndOfFrame();
				if (this.screenSize != new Vector3(this.screenCamera.pixelWidth, this.screenCamera.pixelHeight))
				{
					this.UpdateAnchor();
				}
				yield return new WaitForEndOfFrame();
				if (this.screenSize != new Vector3(this.screenCamera.pixelWidth, this.screenCamera.pixelHeight))
				{
					this.UpdateAnchor();
				}
			}
			// Also reached in edit mode, right after the single update.
			this.enabled = false;
		}

		public void UpdateAnchor()
		{
			this.screenSize = new Vector3(this.screenCamera.pixelWidth, this.screenCamera.pixelHeight);
			// Pixel width is cast to float first so the division is not integral; a zero pixel
			// height would give infinity.
			float aspect = (float)this.screenCamera.pixelWidth / this.screenCamera.pixelHeight;
			// The enum's integer value is read as a ratio in millionths: with a value of 1500000
			// (1.5) and a 1.8 screen aspect, screenRatio becomes 1.2.
			this.screenRatio = aspect / (((int)this.ratioType) / 1000000f);
			this.GetScreenPosition();
			// Free stretches only x by screenRatio, Proportion scales x and y alike, and NoScale
			// resets the scale to 1.
			if (this.anchorScale == AnchorScales.Free)
			{
				this.ApplyScale(new Vector3(this.screenRatio, 1, 1));
			}
			else
			{
				if (this.anchorScale == AnchorScales.Proportion)
				{
					this.ApplyScale(new Vector3(this.screenRatio, this.screenRatio, 1));
				}
				else
				{
					this.ApplyScale(new Vector3(1, 1, 1));
				}
			}
			if (this.anchorType == AnchorTypes.ScalePosition)
			{
				// Keeps the authored sourcePosition and scales only its x by screenRatio; y is
				// kept and z is forced to 0.
				this.ApplyPosition(this.RoundVector(this.sourcePosition.x * this.screenRatio, this.sourcePosition.y, 0));
				return;
			}
			// Each alignment takes the left edge, centre or right edge of cameraRect on x and the
			// bottom edge, centre or top edge on y; z is always 0.
			switch (this.anchorAlign)
			{
				case AnchorAligns.TopLeft:
					this.ApplyPosition(this.RoundVector(this.cameraRect.x, this.cameraRect.yMax, 0));
					break;
				case AnchorAligns.TopCenter:
					this.ApplyPosition(this.RoundVector(this.cameraRect.center.x, this.cameraRect.yMax, 0));
					break;
				case AnchorAligns.TopRight:
					this.ApplyPosition(this.RoundVector(this.cameraRect.xMax, this.cameraRect.yMax, 0));
					break;
				case AnchorAligns.MiddleLeft:
					this.ApplyPosition(this.RoundVector(this.cameraRect.x, this.cameraRect.center.y, 0));
					break;
				case AnchorAligns.MiddleCenter:
					this.ApplyPosition(this.RoundVector(this.cameraRect.center.x, this.cameraRect.center.y, 0));
					break;
				case AnchorAligns.MiddleRight:
					this.ApplyPosition(this.RoundVector(this.cameraRect.xMax, this.cameraRect.center.y, 0));
					break;
				case AnchorAligns.BottomLeft:
					this.ApplyPosition(this.RoundVector(this.cameraRect.x, this.cameraRect.y, 0));
					break;
				case AnchorAligns.BottomCenter:
					this.ApplyPosition(this.RoundVector(this.cameraRect.center.x, this.cameraRect.y, 0));
					break;
				case AnchorAligns.BottomRight:
					this.ApplyPosition(this.RoundVector(this.cameraRect.xMax, this.cameraRect.y, 0));
					break;
			}
		}

		void ApplyScale(Vector3 scale)
		{
			if (this.applyScale)
			{
				this.selfTransform.localScale = scale;
			}
		}

		void ApplyPosition(Vector3 pos)
		{
			if (this.applyPosition)
			{
				this.selfTransform.position = pos;
			}
		}

		Vector3 RoundVector(float x, float y, float z)
		{
			// Math.Round on doubles rounds halves to even by default, so 2.5 at 0 digits gives 2;
			// a roundPosDigits value outside 0 to 15 throws.
			return new Vector3((float)Math.Round(x, this.roundPosDigits), (float)Math.Round(y, this.roundPosDigits), (float)Math.Round(z, this.roundPosDigits));
		}

		public enum AnchorTypes
		{
			ScalePosition,
			AlignPosition
		}

		public enum AnchorScales
		{
			NoScale,
			Free,
			Proportion
		}

		public enum AnchorAligns
		{
			TopLeft,
			TopCenter,
			TopRight,
			MiddleLeft,
			MiddleCenter,
			MiddleRight,
			BottomLeft,
			BottomCenter,
			BottomRight
		}
		#endregion

		#region Functions
		void GetScreenPosition()
		{
			Bounds orthographicBounds = ScreenAnchor.OrthographicBounds(this.screenCamera);
			// The rect starts at the lower-left corner of the bounds, so x and y are the left and
			// bottom edges and xMax and yMax the right and top.
			this.cameraRect = new Rect(orthographicBounds.min.x, orthographicBounds.min.y, orthographicBounds.size.x, orthographicBounds.size.y);
		}

		public static Bounds OrthographicBounds(Camera ortCamera)
		{
			// Height is twice orthographicSize and width is that height times the pixel aspect,
			// centred on the camera with zero depth: size 5 at 1600x900 gives 17.78 by 10.
			float aspect = (float)ortCamera.pixelWidth / ortCamera.pixelHeight;
			float vertSize = ortCamera.orthographicSize * 2f;
			return new Bounds(ortCamera.transform.position, new Vector3(vertSize * aspect, vertSize, 0));
		}
		#endregion

		public void OnDrawGizmosSelected()
		{
			Gizmos.color = Color.yellow;
			Gizmos.DrawWireSphere(this.selfTransform.position, 0.8f);
		}

		public void OnDrawGizmos()
		{
			if (this.screenCamera == null || !this.screenCamera.orthographic || !this.screenCamera.gameObject.activeInHierarchy)
			{
				return;
			}
			// In ScalePosition mode the marker shows the authored source point one unit past the
			// camera in z; otherwise it sits at the current transform.
			Vector3 position = this.sourcePosition;
			position.z = this.screenCamera.transform.position.z + 1;
			// The clear colour makes the cube invisible, leaving only the icon visible.
			Gizmos.color = Color.clear;
			if (this.anchorType == AnchorTypes.ScalePosition)
			{
				Gizmos.DrawCube(position, Vector3.one * 0.8f);
				Gizmos.DrawIcon(position, "anchor.png", false);
				return;
			}
			Gizmos.DrawCube(this.selfTransform.position, Vector3.one * 0.8f);
			Gizmos.DrawIcon(this.selfTransform.position, "anchor.png", false);
		}
	}
}

/*
 * Shows one object in a RawImage by rendering it with a dedicated camera into an off-screen
 * RenderTexture. UpdateParams runs from OnValidate and Start: it creates a new texture at
 * renderWidth by renderHeight and points the camera and image at it. It also applies outlineColor
 * to the camera background and the outline, and re-seats the current object under renderPoint.
 * SetRenderObject can be called again to swap the displayed object, and OnDestroy releases the
 * last texture.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Alnolix.Utils
{ 
	public class RenderObjectToUI : MonoBehaviour 
    {
        public Camera renderCamera;
        public Transform renderPoint;
        public RawImage uiImage;    
        public Outline uiOutline;
        public Transform renderObjectTransform;
         
        private RenderTexture renderTexture;
        public int renderWidth = 512;
        public int renderHeight = 512;
             
        public Color outlineColor = Color.clear;
         

        
		void OnValidate()
		{
            UpdateParams();
        }

        void UpdateParams()
        {
            renderCamera.backgroundColor = outlineColor;

            var prev = renderTexture;
            // The third argument is the depth buffer size in bits; a new texture is built each
            // time, so size changes take effect.
            renderTexture = new RenderTexture(renderWidth, renderHeight,24, RenderTextureFormat.ARGB32);
            renderTexture.dimension = UnityEngine.Rendering.TextureDimension.Tex2D;
            // Kept out of scene saves because OnValidate also runs in the editor; each texture is
            // destroyed on the next update or when the component is destroyed.
            renderTexture.hideFlags = HideFlags.HideAndDontSave;
            renderCamera.targetTexture = renderTexture;

            if (uiImage != null)
            {
                uiImage.texture = renderTexture;
            }

            if (uiOutline != null)
            {
                Color newColor = outlineColor;
                // The outline keeps its own alpha, so outlineColor only sets its RGB.
                newColor.a = uiOutline.effectColor.a;
                uiOutline.effectColor = newColor;
            }
            
            // Re-seats the current object at unit scale without destroying it; if
            // renderObjectTransform is null, nothing happens.
            SetRenderObject(renderObjectTransform, Vector3.one, false);           

            // The old texture is destroyed only after the camera and image have switched to the
            // new one, so neither keeps a destroyed texture.
            if (prev != null)
            {
                DestroyImmediate(prev);
            }
        }

		void Start()
		{
            UpdateParams();
        }

        void OnDestroy()
        {
            if (renderTexture != null)
            {
                // Clears the camera target only if it still points at this texture.
                if (renderCamera != null && renderCamera.targetTexture == renderTexture)
                {
                    renderCamera.targetTexture = null;
                }
                DestroyImmediate(renderTexture);
                renderTexture = null;
            }
        }
            
		public void SetRenderObject(Transform renderObject, Vector3 scale, bool destroyPrev)
		{
            // Destroy is deferred to the end of the frame, so the old object is still there during
            // this call.
            if(destroyPrev && renderObjectTransform != null)
            {
                Destroy(renderObjectTransform.gameObject);
            }

            if(renderObject != null)
            {
                renderObjectTransform = renderObject;
                renderObjectTransform.SetParent(renderPoint);
                renderObjectTransform.localPosition = Vector3.zero;
                renderObjectTransform.localScale = scale;
                renderObjectTransform.localRotation = Quaternion.identity;

                FreakTruck.GameManager.SetObjectLayer(renderObjectTransform, LayerMask.NameToLayer("PlayerBonus"));


                // Passing true also includes renderers on inactive children, so they also get the
                // Standard shader.
                Renderer[] rend = renderObjectTransform.GetComponentsInChildren<Renderer>(true);
                foreach (var item in rend)
                { 
                    item.material.shader = Shader.Find("Standard");
                }
            }
		}
	}
}

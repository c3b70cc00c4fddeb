/*
 * Turns a set of control points into a denser polyline by sampling a clamped B-spline with a
 * recursive de Boor evaluation, and stores the result on a MonoBehaviour. CalculatePath builds the
 * integer knot vector nV from ControlDatas, steps the curve parameter by 0.1, evaluates each step
 * with CustomDeBoor and then appends the last control point. It writes the samples to Datas and a
 * reversed copy to InverseDatas. The static overloads run the same steps on a given
 * ControlPointData or Vector3 array and return a list. DispatchChangeEvent sets a shared changed
 * flag that ChangedSinceLastCall reads and clears, so a polling caller learns whether a change was
 * flagged since its last check.
 */
using UnityEngine;
using System.Collections.Generic;


namespace Alnolix.Unity.Core {
	public class SmoothPath : MonoBehaviour {
		[HideInInspector][SerializeField]
		private Transform selfTransform;
		public Transform SelfTransform { get { return selfTransform; } }
		public bool DeactivateOnPlay = true;
		public bool FixedX;
		public bool FixedY;
		public bool FixedZ;
		public bool UseCollider2D;
		public bool UsePolyCollider;
		public bool UsePolyShapeCollider;
		public PolygonCollider2D poly;
		public Color color = Color.white;
		public float speed = 1;
		public Quaternion euler = Quaternion.identity;
		public ChangeEvent changeEvent;
		[HideInInspector]
		internal bool changed = true;
		[HideInInspector]
		public bool blocked;
		[HideInInspector]
		public ControlPointData[] Datas = new ControlPointData[2];
		[HideInInspector]
		public ControlPointData[] InverseDatas = new ControlPointData[2];
		[HideInInspector]
		public ControlPointData[] ControlDatas;
		/// <summary>
		/// Spline degree used by the instance methods; with n = 2 each sample blends three
		/// neighbouring control points.
		/// </summary>
		private int n = 2;
		/// <summary>
		/// Knot vector built by CreateNodeVector; CustomDeBoor reads it, so it must exist before
		/// any evaluation.
		/// </summary>
		private int[] nV;
		public bool smooth = true;

		/// <summary>
		/// Uses the serialized transform if one was set and otherwise caches its own, then hides
		/// the object when DeactivateOnPlay is set.
		/// </summary>
		private void Awake() {
			if (selfTransform == null) {
				selfTransform = transform;
			}
			if (DeactivateOnPlay) {
				gameObject.SetActive(false);
			}
			if (Debug.isDebugBuild) {
				bool onPath = false;
                // The outline is built only in debug builds, and only when the active scene name
                // starts with non_graph, because IndexOf must return 0.
                if (onPath || UnityEngine.SceneManagement.SceneManager.GetActiveScene().name.IndexOf("non_graph") == 0) {
					var obj = new GameObject(name);
					var line = obj.AddComponent<LineRenderer>();
					line.transform.SetParent(selfTransform);
					// Points are read as local to the parent, so the line follows the path
					// object's transform.
					line.useWorldSpace = false;
					int index = 0;


					line.material = new Material(Shader.Find("GUI/Text Shader"));

					// Lowering the sorting order by 99999 draws the line behind most renderers in
					// its sorting layer.
					line.sortingOrder -= 99999;
					line.startColor = color;
					line.endColor = color;
					line.startWidth = 0.1f;
					line.endWidth = 0.1f;
					line.transform.localScale = Vector3.one;
					line.transform.localRotation = Quaternion.identity;

					// A PolygonCollider2D on the same object takes precedence, and its points are
					// shifted by the collider offset; otherwise the sampled Datas are drawn.
					var polyCol2d = GetComponent<PolygonCollider2D>();
					if (polyCol2d != null) {
						Vector2[] points = polyCol2d.points;
						line.transform.localPosition = polyCol2d.offset;
						line.positionCount = points.Length;
						foreach (var p in points) {
							line.SetPosition(index, (Vector3)p);
							index ++;
						}
					} else {
						line.positionCount = Datas.Length;
						foreach (var p in Datas) {
							line.SetPosition(index, p.position);
							index ++;
						}
					}
				}
			}
		}

		/// <summary>
		/// Read-and-clear: two calls in a row after a change return true, then false.
		/// </summary>
		public bool ChangedSinceLastCall() {
			var c = changed;
			changed = false;
			return c;
		}

		public void DispatchChangeEvent() {
			changed = true;
			if (changeEvent != null) {
				changeEvent();
			}
		}

		/// <summary>
		/// Level r blends the level r−1 results for points i and i+1 by alpha, so a call with r = n
		/// combines points i through i + n, which must stay below ControlDatas.Length.
		/// </summary>
		private ControlPointData CustomDeBoor (int r, int i, float u){
		    if(r == 0){
		        return ControlDatas[i];
		    }

		    // Example with four control points and n = 2: nV is 0,0,0,1,2,2,2, and for i = 0, r =
		    // 2 the denominator is nV[3] − nV[2] = 1, so alpha equals u.
		    float denominator = (nV[i + n + 1] - nV[i + r]);
		    float alpha = (u - nV[i + r]) / denominator;
		    return CustomDeBoor(r - 1, i, u) * (1 - alpha) + CustomDeBoor(r - 1, i + 1, u) * alpha;
		}

		/// <summary>
		/// Writes n + 1 zeros, then 1, 2, … up to ControlDatas.Length − n, and repeats that last
		/// value through index n + ControlDatas.Length; four points with n = 2 give 0,0,0,1,2,2,2,
		/// leaving two unused trailing slots.
		/// </summary>
		private void CreateNodeVector(){

		    int counter = 0;

		    for (int j = 0; j < n+ControlDatas.Length+1; j++) {

		        if(j > n){
		            if(j <= ControlDatas.Length){
		                counter ++;
		                nV[j] = counter;
		                continue;
		            } else{
		                nV[j] = counter;
		                continue;
		            }
		        }

		        nV[j] = 0;
		    }
		}

		/// <summary>
		/// Same recursion as the instance version, with knots, points and degree passed in for the
		/// static CalculatePath overloads.
		/// </summary>
		private static ControlPointData CustomDeBoor (int[] nV, ControlPointData[] controlDatas, int n, int r, int i, float u){
		    if(r == 0){
		        return controlDatas[i];
		    }

		    float denominator = (nV[i + n + 1] - nV[i + r]);
		    float alpha = (u - nV[i + r]) / denominator;
		    return CustomDeBoor(nV, controlDatas, n, r - 1, i, u) * (1 - alpha) + CustomDeBoor(nV, controlDatas, n, r - 1, i + 1, u) * alpha;
		}

		private static Vector3 CustomDeBoor (int[] nV, Vector3[] controlDatas, int n, int r, int i, float u){
		    if(r == 0){
		        return controlDatas[i];
		    }

		    float denominator = (nV[i + n + 1] - nV[i + r]);
		    float alpha = (u - nV[i + r]) / denominator;
		    return CustomDeBoor(nV, controlDatas, n, r - 1, i, u) * (1 - alpha) + CustomDeBoor(nV, controlDatas, n, r - 1, i + 1, u) * alpha;
		}

		/// <summary>
		/// Static copy of the knot builder; nV must hold at least n + controlDatas.Length + 1
		/// entries.
		/// </summary>
		private static void CreateNodeVector(int[] nV, ControlPointData[] controlDatas, int n){

		    int counter = 0;

		    for (int j = 0; j < n+controlDatas.Length+1; j++) {

		        if(j > n){
		            if(j <= controlDatas.Length){
		                counter ++;
		                nV[j] = counter;
		                continue;
		            } else{
		                nV[j] = counter;
		                continue;
		            }
		        }

		        nV[j] = 0;
		    }
		}

		private static void CreateNodeVector(int[] nV, Vector3[] controlDatas, int n){

		    int counter = 0;

		    for (int j = 0; j < n+controlDatas.Length+1; j++) {

		        if(j > n){
		            if(j <= controlDatas.Length){
		                counter ++;
		                nV[j] = counter;
		                continue;
		            } else{
		                nV[j] = counter;
		                continue;
		            }
		        }

		        nV[j] = 0;
		    }
		}

        /// <summary>
        /// Both outputs are reset to empty first, so an empty ControlDatas leaves them empty.
        /// </summary>
        public void CalculatePath() {
            Datas = new ControlPointData[0];
            InverseDatas = new ControlPointData[0];
            if (ControlDatas.Length <= 0) {
                return;
            }

            List<ControlPointData> path = new List<ControlPointData>();
            // Without smoothing, the path is the control points themselves, placed in a new array.
            if (!smooth) {
                Datas = new List<ControlPointData>(ControlDatas).ToArray();
                InverseDatas = new ControlPointData[Datas.Length];
                Datas.CopyTo(InverseDatas, 0);
                System.Array.Reverse(InverseDatas);
                return;
            }
            // The five extra slots cover the n + Length + 1 knots written for n = 2.
            nV = new int[ControlDatas.Length + 5];

            CreateNodeVector();

            ControlPointData sampledPoint = new ControlPointData();
            int index = 0;
            // The parameter runs from 0 toward the last knot, Length − n. Four points give about
            // 20 samples, since summed 0.1 steps can land just below 2. With two or fewer points
            // the last knot is 0, the loop is skipped, and the path is only the last control
            // point.
            for (float i = 0; i < nV[n + ControlDatas.Length]; i+= 0.1f) {
                // Only the largest j not above i survives, which is the start of the knot span
                // that contains i; samples for smaller j are computed and overwritten.
                for (int j = 0; j < ControlDatas.Length; j++) {
                    if (i >= j) {
                        sampledPoint = CustomDeBoor(n, j, i);
                    }

                }

                if (index > 0) {
                    path[index - 1] = path[index - 1];
                }
                path.Add(sampledPoint);
                index ++;
            }

            // An empty ControlDatas has already returned, but with too few points the loop may not
            // run at all, so index can still be 0 here.
            if (index > 0) {
                path[index - 1] = path[index - 1];
            }
            // Sampling stops before the last knot, so the end point is appended; because the knots
            // are clamped, it is also the curve's end.
            path.Add(ControlDatas[ControlDatas.Length - 1]);

            Datas = path.ToArray();
            InverseDatas = new ControlPointData[Datas.Length];
            Datas.CopyTo(InverseDatas, 0);
            System.Array.Reverse(InverseDatas);
        }

		/// <summary>
		/// Static form with a chosen degree: returns null for an empty array, and otherwise the
		/// sampled list ending with the last control point.
		/// </summary>
		public static List<ControlPointData> CalculatePath (ControlPointData[] controlDatas, int n = 2) {
            if (controlDatas.Length <= 0) {
                return null;
            }

			List<ControlPointData> path = new List<ControlPointData>();

			int[] nV = new int[controlDatas.Length + 5];

			CreateNodeVector(nV, controlDatas, n);

			ControlPointData sampledPoint = new ControlPointData();
			int index = 0;
			for (float i = 0; i < nV[n + controlDatas.Length]; i+= 0.1f) {
				for (int j = 0; j < controlDatas.Length; j++) {
					if (i >= j) {
						sampledPoint = CustomDeBoor(nV, controlDatas, n, n, j, i);
					}
				}

                if (index > 0) {
                    path[index - 1] = path[index - 1];
                }
                path.Add(sampledPoint);
                index ++;
			}

            if (index > 0) {
                path[index - 1] = path[index - 1];
            }
           	path.Add(controlDatas[controlDatas.Length - 1]);

            return path;
		}

		/// <summary>
		/// Same steps as the ControlPointData overload, applied to plain Vector3 points.
		/// </summary>
		public static List<Vector3> CalculatePath (Vector3[] controlDatas, int n = 2) {
            if (controlDatas.Length <= 0) {
                return null;
            }

			List<Vector3> path = new List<Vector3>();

			int[] nV = new int[controlDatas.Length + 5];

			CreateNodeVector(nV, controlDatas, n);

			Vector3 sampledPoint = new Vector3();
			int index = 0;
			for (float i = 0; i < nV[n + controlDatas.Length]; i+= 0.1f) {
				for (int j = 0; j < controlDatas.Length; j++) {
					if (i >= j) {
						sampledPoint = CustomDeBoor(nV, controlDatas, n, n, j, i);
					}
				}

                if (index > 0) {
                    path[index - 1] = path[index - 1];
                }
                path.Add(sampledPoint);
                index ++;
			}

            if (index > 0) {
                path[index - 1] = path[index - 1];
            }
           	path.Add(controlDatas[controlDatas.Length - 1]);

            return path;
		}

		/// <summary>
		/// Sets the cached transform directly to the new component's own transform.
		/// </summary>
		public static SmoothPath CreateSmoothPath(GameObject go, bool rebuild) {
			var smoothPath = go.AddComponent<SmoothPath>();
			smoothPath.selfTransform = smoothPath.transform;
			return smoothPath;
		}
	}
}

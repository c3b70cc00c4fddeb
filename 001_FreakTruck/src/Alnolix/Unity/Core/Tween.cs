/*
 * Animates Unity transforms and material alpha over time, in one of two modes: TimeAnimate, where
 * a value is a duration in seconds and progress follows accumulated Time.deltaTime, or
 * SpeedAnimate, where a value is a step size. Each concrete tween sets its start state in its
 * constructor and a private InitParams, then moves it forward in an UpdateAnimation override. The
 * base class's frame callbacks call that override and then raise EndAnimationEvent once the
 * subclass has set isComplete. The path tweens chain segments by calling InitParams again, which
 * advances a point index, until the last point is reached.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Alnolix.Unity.Core
{
	/// <summary>
	/// Base for all tweens; subclasses only override UpdateAnimation and set isComplete, and the
	/// base turns that flag into the end event on every frame callback.
	/// </summary>
	public class Tween : IUpdatable, IEquatable<IUpdatable>
	{
		/// <summary>
		/// Set by every subclass constructor that takes a target; Equals uses it when compared
		/// against null.
		/// </summary>
		protected Component targetComponent;
		/// <summary>
		/// Left at its default of TimeAnimate (the first enum member) unless a constructor that
		/// takes a mode assigns it.
		/// </summary>
		protected AnimatorMode animMode;
		protected bool isComplete;

		public enum AnimatorMode
		{
			TimeAnimate,
			SpeedAnimate
		}

		public struct AxisLocked
		{
			public bool X;
			public bool Y;
			public bool Z;

			public AxisLocked(bool x,bool y,bool z)
			{
				X = x;
				Y = y;
				Z = z;
			}
		}
		
		public delegate void AnimationAction<in T>(T obj); 

		public AnimatorMode AnimMode {
			get { return animMode; }
		}

		public bool IsComplete {
			get { return isComplete; }
		}

		AnimationAction<Tween> endAnimationExt;

		public AnimationAction<Tween> EndAnimationEvent {
			get{ return endAnimationExt; }
			set{ endAnimationExt=value; }
		}
		
		


		/// <summary>
		/// Passes the tween itself, so one handler can tell which tween finished.
		/// </summary>
		protected virtual void DispatchEndAnimation ()
		{
			if(EndAnimationEvent != null)
				EndAnimationEvent (this);
		}

		/// <summary>
		/// No-op in the base, so a plain Tween never completes on its own.
		/// </summary>
		protected virtual void UpdateAnimation ()
		{
			
		}

		/// <summary>
		/// A null argument counts as equal only when this tween has no target component; otherwise
		/// this is reference identity, since Tween defines no == operator.
		/// </summary>
		public bool Equals (IUpdatable other)
		{
			if(other==null)
			{
				return targetComponent==null;
			}
			return this==other;
		}
		
		
		/// <summary>
		/// Stored and exposed only; the On* callbacks below run whatever these flags hold.
		/// </summary>
		[SerializeField] protected bool updateEnable;
		[SerializeField] protected bool lateUpdateEnable;
		[SerializeField] protected bool fixedUpdateEnable;
		[SerializeField] protected bool lateFixedUpdateEnable;
		[SerializeField] protected bool endOfFrameEnable;		

		public bool UpdateEnable {
			get{ return updateEnable; }
			set{ updateEnable = value; }
		}

		public bool LateUpdateEnable {
			get{ return lateUpdateEnable; }
			set{ lateUpdateEnable = value; }
		}

		public bool FixedUpdateEnable {
			get{ return fixedUpdateEnable; }
			set{ fixedUpdateEnable=value; }
		}

		public bool LateFixedUpdateEnable {
			get{ return lateFixedUpdateEnable; }
			set{ lateFixedUpdateEnable=value; }
		}

		public bool EndOfFrameEnable {
			get{ return endOfFrameEnable;}
			set{ endOfFrameEnable=value; }
		}
		/// <summary>
		/// The end event is raised on every call made while IsComplete is true, so if the caller
		/// keeps invoking this after completion the handler runs again each time; the other four
		/// callbacks behave the same way.
		/// </summary>
		public virtual void OnUpdate ()
		{
			UpdateAnimation();
			if(IsComplete)
				DispatchEndAnimation();
		}

		public virtual void OnLateUpdate ()
		{
			UpdateAnimation();
			if(IsComplete)
				DispatchEndAnimation();
		}

		public virtual void OnFixedUpdate ()
		{
			UpdateAnimation();
			if(IsComplete)
				DispatchEndAnimation();
		}

		public virtual void OnLateFixedUpdate ()
		{
			UpdateAnimation();
			if(IsComplete)
				DispatchEndAnimation();
		}

		public virtual void OnEndOfFrame ()
		{
			UpdateAnimation();
			if(IsComplete)
				DispatchEndAnimation();
		}
	}

	/// <summary>
	/// Fades the alpha of every material on the target's renderers and on those of all its
	/// descendants.
	/// </summary>
	public class TweenFade : Tween
	{
		/// <summary>
		/// Filled once, in the constructor, by GetMaterials; entries that become null or lack
		/// _Color are pruned while updating.
		/// </summary>
		readonly List<Material> materials=new List<Material>();
		readonly Transform target;
		float startValue;
		readonly float endValue;
		readonly float actionValue;
		float nowTime;
		float alphaDiff;
		float stepAlpha;
		float nowAlpha;
		float passedWay;

		public TweenFade (Transform target, float endAlpha, float value)
		{
			targetComponent = this.target = target;
			// A negative start value means the start alpha is read from the first material that
			// has _Color, falling back to 1.
			startValue = -1;
			endValue = endAlpha;
			actionValue = value;
			InitParams ();
		}

		public TweenFade (Transform target, float startAlpha, float endAlpha, float value)
		{
			targetComponent = this.target = target;
			startValue = startAlpha;
			endValue = endAlpha;
			actionValue = value;
			InitParams ();
		}

		public TweenFade (Transform target, AnimatorMode mode, float endAlpha, float value)
		{
			targetComponent = this.target = target;
			animMode = mode;
			startValue = -1;
			endValue = endAlpha;
			actionValue = value;
			InitParams ();
		}

		public TweenFade (Transform target, AnimatorMode mode, float startAlpha, float endAlpha, float value)
		{
			targetComponent = this.target = target;
			animMode = mode;
			startValue = startAlpha;
			endValue = endAlpha;
			actionValue = value;
			InitParams ();
		}

		public Transform Target {
			get{ return target; }
		}

		/// <summary>
		/// With no materials at all, the tween is marked complete at once, so the end event fires
		/// on its first update.
		/// </summary>
		void InitParams ()
		{
			GetMaterials (target);
			if(materials.Count==0)
			{
				Debug.LogError("AnimatorManager could not find any material!",target);
				isComplete = true;
				return;
			}
			if(startValue<0)
			{
				for(int i=0;i<materials.Count;i++)
				{
					Material mat = materials[i];
					if(mat==null||!mat.HasProperty("_Color"))continue;
					startValue=mat.color.a;
					break;
				}
				if(startValue<0)
				{
					startValue=1;
				}
			}
			if(animMode == AnimatorMode.TimeAnimate)
			{
				nowTime = 0;
			}else if(animMode == AnimatorMode.SpeedAnimate)
			{
				// SpeedAnimate precomputes the total alpha distance and a signed per-call step.
				// Example: start 1, end 0.2, value 0.1 gives alphaDiff 0.8 and stepAlpha -0.1.
				alphaDiff = Mathf.Abs (endValue - startValue);
				stepAlpha = endValue > startValue ? actionValue : -actionValue;
				nowAlpha = startValue;
				passedWay = 0;
			}
		}

		/// <summary>
		/// Recursive depth-first walk; the target's own renderer is added before its children's.
		/// </summary>
		void GetMaterials (Transform from)
		{
			if(from.GetComponent<Renderer> ()!=null)
			{
				materials.AddRange(from.GetComponent<Renderer> ().materials);
			}
			foreach(Transform child in from)
			{
				GetMaterials (child);
			}
		}

		/// <summary>
		/// All three branches remove invalid materials in place and decrement i, so the element
		/// that shifts into slot i is not skipped.
		/// </summary>
		protected override void UpdateAnimation ()
		{
			Color color = Color.clear;
			if(animMode == AnimatorMode.TimeAnimate)
			{
				nowTime += Time.deltaTime;
				// Mathf.Lerp clamps t to 0..1. Example: duration 2 after 0.5 s gives t 0.25 and
				// alpha a quarter of the way from start to end.
				nowAlpha = Mathf.Lerp (startValue, endValue, nowTime / actionValue);
				for(int i=0;i<materials.Count;i++)
				{
					Material mat=materials[i];
					if(mat==null||!mat.HasProperty("_Color"))
					{
						materials.RemoveAt(i);
						i--;
						continue;
					}
					color = mat.color;
					color.a = nowAlpha;
					mat.color=color;
				}
				if(nowAlpha == endValue)
				{
					isComplete = true;
				}
			}else if(animMode == AnimatorMode.SpeedAnimate)
			{
				// The step is per call and not scaled by deltaTime, so the fade speed depends on
				// how often this runs. With alphaDiff 0.8 and value 0.1, the eighth call reaches
				// the end and writes endValue exactly.
				passedWay += actionValue;
				if(passedWay>=alphaDiff)
				{
					for(int i=0;i<materials.Count;i++)
					{
						Material mat=materials[i];
						if(mat==null||!mat.HasProperty("_Color"))
						{
							materials.RemoveAt(i);
							i--;
							continue;
						}
						color = mat.color;
						color.a = endValue;
						mat.color=color;
					}
					isComplete = true;
				}else
				{
					nowAlpha += stepAlpha;
					for(int i=0;i<materials.Count;i++)
					{
						Material mat=materials[i];
						if(mat==null||!mat.HasProperty("_Color"))
						{
							materials.RemoveAt(i);
							i--;
							continue;
						}
						color = mat.color;
						color.a = nowAlpha;
						mat.color=color;
					}
				}
			}
		}
	}

	/// <summary>
	/// Moves target.position in world space from a start point, which defaults to the current
	/// position, to an end point.
	/// </summary>
	public class TweenMove : Tween
	{
		readonly Transform target;
		readonly Vector3 startVector;
		readonly Vector3 endVector;
		readonly float actionValue;
		float nowTime;
		Vector3 moveDirection;
		float moveDistance;
		Vector3 stepWay;
		Vector3 passedWay;

		public TweenMove (Transform target, Vector3 endPos, float value)
		{
			targetComponent = this.target = target;
			startVector = target.position;
			endVector = endPos;
			actionValue = value;
			InitParams ();
		}

		public TweenMove (Transform target, Vector3 startPos, Vector3 endPos, float value)
		{
			targetComponent = this.target = target;
			startVector = startPos;
			endVector = endPos;
			actionValue = value;
			InitParams ();
		}

		public TweenMove (Transform target, AnimatorMode mode, Vector3 endPos, float value)
		{
			targetComponent = this.target = target;
			animMode = mode;
			startVector = target.position;
			endVector = endPos;
			actionValue = value;
			InitParams ();
		}

		public TweenMove (Transform target, AnimatorMode mode, Vector3 startPos, Vector3 endPos, float value)
		{
			targetComponent = this.target = target;
			animMode = mode;
			startVector = startPos;
			endVector = endPos;
			actionValue = value;
			InitParams ();
		}

		public Transform Target {
			get{ return target; }
		}

		void InitParams ()
		{
			if(animMode == AnimatorMode.TimeAnimate)
			{
				nowTime = 0;
			}else if(animMode == AnimatorMode.SpeedAnimate)
			{
				// SpeedAnimate walks a fixed vector per call. Example: from (0,0,0) to (3,4,0)
				// with value 1 gives distance 5 and step (0.6,0.8,0), so the fifth call snaps to
				// the end.
				moveDirection = endVector - startVector;
				moveDistance = moveDirection.magnitude;
				stepWay = moveDirection.normalized * actionValue;
				passedWay = Vector3.zero;
			}
		}

		protected override void UpdateAnimation ()
		{
			if(target==null)
			{
				isComplete = true;
				return;
			}
			if(animMode == AnimatorMode.TimeAnimate)
			{
				nowTime += Time.deltaTime;
				// Vector3.Lerp clamps t, and Vector3 == is Unity's approximate comparison, so the
				// check below holds once nowTime reaches the duration.
				Vector3 nowPos = Vector3.Lerp (startVector, endVector, nowTime / actionValue);
				target.position = nowPos;
				if(nowPos == endVector)
				{
					isComplete = true;
				}
			}else if(animMode == AnimatorMode.SpeedAnimate)
			{
				// The end position is written outright once the accumulated path reaches or passes
				// the distance, so overshoot is never applied.
				passedWay += stepWay;
				if(passedWay.magnitude>=moveDistance)
				{
					target.position=endVector;
					isComplete = true;
				}else
				{
					target.position = startVector + passedWay;
				}
			}
		}
	}

	/// <summary>
	/// Moves along a polyline of points, giving each segment an equal share of the total time, and
	/// can turn the target to face the current segment.
	/// </summary>
	public class TweenPathMove : Tween
	{
		readonly Transform target;
		readonly IList<Vector3> points;
		readonly float actionValue;

		private Vector3 currentPosition;
		public Vector3 CurrentPosition
		{
			get
			{
				return currentPosition;
			}
		}

		private Vector3 currentAngles;
		public Vector3 CurrentAngles
		{
			get
			{
				return currentAngles;
			}
		}

		readonly int pointsCount;
		int pointId;
		Vector3 startVector;
		Vector3 endVector;

		Vector3 startDirection;
		Vector3 endDirection;

		float nowTime;
		float stateTime;

		Vector3 moveDirection;
		float moveDistance;
		Vector3 stepWay;
		Vector3 passedWay;
		float percent;

		/// <summary>
		/// When true, InitParams records start and end directions and the update paths set forward
		/// or CurrentAngles from them.
		/// </summary>
		bool withRotation=true;

		public TweenPathMove (Transform target, IList<Vector3> points, float value)
		{
			// A single point becomes a two-point path from the target's current position to that
			// point.
			if(points.Count < 2)
			{
				points = new [] { target.position, points[0] };
			}
			pointsCount = points.Count;
			targetComponent = this.target = target;
			this.points = points;
			actionValue = value;
			// Time per segment. Example: 5 points with value 2 gives 4 segments of 0.5 s each.
			stateTime = actionValue / (pointsCount - 1);
			InitParams ();
		}

		public TweenPathMove (Transform target, AnimatorMode mode, IList<Vector3> points, float value)
		{
			if(points.Count < 2)
			{
				points = new [] { target.position, points[0] };
			}
			pointsCount = points.Count;
			targetComponent = this.target = target;
			animMode = mode;
			this.points = points;
			actionValue = value;
			stateTime = actionValue / (pointsCount - 1);
			InitParams ();
		}
		
		/// <summary>
		/// Without a target, UpdateAnimation completes on its first call, so this form is driven
		/// through CustomUpdate and read through CurrentPosition and CurrentAngles.
		/// </summary>
		public TweenPathMove (IList<Vector3> points, float time)
		{
			if(points.Count < 2)
			{
				throw new ArgumentException("points count cannot be less than two");
			}
			pointsCount = points.Count;
			this.points = points;
			actionValue = time;
			stateTime = actionValue / (pointsCount - 1);
			InitParams ();
		}

		/// <summary>
		/// Builds target-less shake offsets: the first and last key points are zero and the points
		/// between get random x and y offsets scaled by a power that shrinks toward zero. Example:
		/// power 1 and 30 steps gives point 1 up to ±1 and point 2 up to ±(1 - 1/30).
		/// </summary>
		public static TweenPathMove CreateShakePath(float shakePower,float shakeTime,int stepCount=30)
		{
			float power=shakePower;
			Vector3[] keyPoints = new Vector3[stepCount + 1];
			keyPoints[0] = Vector3.zero;
			keyPoints[stepCount] = Vector3.zero;
			for (int i = 1; i < stepCount; i++)
			{
				keyPoints[i]=new Vector3(UnityEngine.Random.Range(-1f,1f)*power, UnityEngine.Random.Range(-1f,1f)*power, 0);
				// Updated after use, so point i uses shakePower * (1 - (i-1)/stepCount).
				power = shakePower * (1 - (float)i / stepCount);
			}
			return new TweenPathMove(SmoothPath.CalculatePath(keyPoints,2), shakeTime);
		}
		
		

		public Transform Target {
			get{ return target; }
		}

		public bool WithRotation
		{
			get { return withRotation; }
			set { withRotation = value; }
		}

		/// <summary>
		/// Loads the segment that starts at pointId and then increments pointId, so after the first
		/// call pointId names the current segment's end point; reaching pointsCount - 1 therefore
		/// means the last segment is under way.
		/// </summary>
		void InitParams ()
		{
			startVector = points [pointId];
			endVector = points [pointId + 1];

			moveDirection = endVector - startVector;
			moveDistance = moveDirection.magnitude;

			if(animMode == AnimatorMode.TimeAnimate)
			{
				nowTime = 0;
			}else if(animMode == AnimatorMode.SpeedAnimate)
			{
				stepWay = moveDirection.normalized * actionValue;
				passedWay = Vector3.zero;
			}

			if(withRotation)
			{
				startDirection = currentAngles;
				endDirection = moveDirection;
				if(endDirection == Vector3.zero)
				{
					endDirection = currentAngles;
				}
			}
			// passedWay carries over from the finished segment in SpeedAnimate, since only
			// TimeAnimate resets progress here and SpeedAnimate resets passedWay to zero.
			percent = passedWay.magnitude / moveDistance;
			pointId++;
		}

		/// <summary>
		/// Splits a large delta into chunks no longer than one segment's time, so each
		/// DoCustomUpdate crosses at most one segment boundary. Example: stateTime 0.5 and delta
		/// 1.2 give calls with 0.5, 0.5 and 0.2.
		/// </summary>
		public void CustomUpdate(float deltaTime)
		{
			while (deltaTime>stateTime)
			{
				deltaTime -= stateTime;
				DoCustomUpdate(stateTime);
			}
			if (deltaTime>0)
			{
				DoCustomUpdate(deltaTime);
			}
		}
		
		/// <summary>
		/// Same progression as the TimeAnimate branch of UpdateAnimation, but it writes
		/// CurrentPosition and CurrentAngles instead of a transform.
		/// </summary>
		private void DoCustomUpdate(float deltaTime)
		{			
			nowTime += deltaTime;
			// Time left over past stateTime is dropped when InitParams sets nowTime back to zero.
			passedWay = moveDirection * (nowTime / stateTime);
			percent = passedWay.magnitude / moveDistance;
			if (nowTime >= stateTime)
			{
				currentPosition = endVector;
				if(withRotation)
					currentAngles = endDirection;
				if(pointId == pointsCount - 1)
				{
					isComplete = true;
				}else
				{
					InitParams ();
				}
			}
			else
			{
				currentPosition = startVector + passedWay;
				if(withRotation)
					currentAngles = Vector3.Lerp (startDirection, endDirection, percent);
			}
		}
		
		/// <summary>
		/// In TimeAnimate, forward is set to a linear blend of the start and end directions,
		/// weighted by the fraction of the segment covered.
		/// </summary>
		protected override void UpdateAnimation ()
		{
			if(target==null)
			{
				isComplete = true;
				return;
			}
			if(animMode == AnimatorMode.TimeAnimate)
			{
				nowTime += Time.deltaTime;
				passedWay = moveDirection * (nowTime / stateTime);
				percent = passedWay.magnitude / moveDistance;
				if(nowTime >= stateTime)
				{
					target.position = endVector;
					if(withRotation)
						target.forward = endDirection;
					if(pointId == pointsCount - 1)
					{
						isComplete = true;
					}else
					{
						InitParams ();
					}
				}
				else
				{
					target.position = startVector + passedWay;
					if(withRotation)
						target.forward = Vector3.Lerp (startDirection, endDirection, percent);
				}
			}else if(animMode == AnimatorMode.SpeedAnimate)
			{
				// Lerp with t = deltaTime adds stepWay * deltaTime when deltaTime is at most 1, so
				// here the value acts as units per second. Example: value 4 and deltaTime 0.02 add
				// 0.08 units along the segment.
				passedWay = Vector3.Lerp (passedWay, passedWay + stepWay, Time.deltaTime);
				percent = passedWay.magnitude / moveDistance;
				if(passedWay.magnitude>=moveDistance)
				{
					target.position = endVector;
					if(withRotation)
						target.forward = endDirection;
					if(pointId == pointsCount - 1)
					{
						isComplete = true;
					}else
					{
						InitParams ();
					}
				}else
				{
					target.position = startVector + passedWay;
					if(withRotation)
						target.forward = Vector3.Lerp (startDirection, endDirection, percent);
				}
			}
		}
	}

	/// <summary>
	/// Moves along control points that each carry position, scale, speed and euler data,
	/// interpolating position and scale and varying the playback rate between the points' speeds.
	/// </summary>
	public class TweenPathMove2 : Tween
	{
		readonly Transform target;
		readonly ControlPointData[] points;
		readonly float actionValue;
		private int pointId;
		private int nextPointId;
		private Vector3 startVector;
		private Vector3 endVector;
		private Vector3 startDirection;
		private Vector3 endDirection;
		private Vector3 startScale;
		private Vector3 endScale;
		private float startSpeed;
		private float endSpeed;
		float nowTime;
		float stateTime;
		Vector3 moveDirection;
		float moveDistance;
		Vector3 lastRtn;

		private float percent;
		private Vector3 stepWay;
		private Vector3 passedWay;
		bool withRotation=true;
		/// <summary>
		/// A multiplier on elapsed time or distance, reset to the start point's speed per segment
		/// and re-lerped toward the end speed by progress each update.
		/// </summary>
		private float speedFactor = 1f;

		public TweenPathMove2(Transform target, ControlPointData[] points, int startPoint, float value)
		{
			if (points.Length < 2)
			{
				points = new [] { new ControlPointData(target.position, target.localScale, Color.white, 1, target.eulerAngles), points[0] };
			}
			targetComponent = this.target = target;
			this.points = points;
			actionValue = value;
			pointId = startPoint;
			InitParams(0);
		}

		public TweenPathMove2(Transform target, AnimatorMode mode, ControlPointData[] points, int startPoint, float value)
		{
			if (points.Length < 2)
			{
				points = new [] { new ControlPointData(target.position, target.localScale, Color.white, 1, target.eulerAngles), points[0] };
			}
			targetComponent = this.target = target;
			animMode = mode;
			this.points = points;
			actionValue = value;
			pointId = startPoint;
			InitParams(0);
		}

		public Transform Target
		{
			get { return target; }
		}

		public bool WithRotation
		{
			get { return withRotation; }
			set { withRotation = value; }
		}

		public int PointId
		{
			get { return pointId; }
		}

		/// <summary>
		/// valueOffset is the overshoot carried from the previous segment, so progress continues
		/// into the next one instead of restarting at zero.
		/// </summary>
		void InitParams(float valueOffset)
		{
			nextPointId = pointId + 1;
			var start = points[pointId];
			var end = points[nextPointId];
			
			startVector = start.position;
			endVector = end.position;

			startScale = start.scale;
			endScale = end.scale;

			startSpeed = start.speed;
			endSpeed = end.speed;
			
			moveDirection = endVector - startVector;
			moveDistance = moveDirection.magnitude;

			speedFactor = startSpeed;

			if (animMode == AnimatorMode.TimeAnimate)
			{
				nowTime = valueOffset;
				// Divides by the full point count even when startPoint is not zero, so each
				// segment gets the same share of the total time.
				stateTime = actionValue / (points.Length - 1);
				stepWay = moveDirection.normalized;
				passedWay = moveDirection.normalized * valueOffset;
			}
			else if (animMode == AnimatorMode.SpeedAnimate)
			{
				stepWay = moveDirection.normalized * actionValue;
				passedWay = moveDirection.normalized * valueOffset;
				// A zero-length segment has no direction in SpeedAnimate; it is skipped by
				// recursing into the next one, or the tween completes if it was the last.
				if (stepWay == Vector3.zero)
				{
					pointId++;
					if (pointId == points.Length - 1)
					{
						isComplete = true;
					}
					else
					{
						InitParams(valueOffset);
					}

					return;
				}
			}

			if (withRotation)
			{
				startDirection = target.forward;
				// Vector3.Scale multiplies component by component, so each axis of the movement is
				// weighted by the end point's euler value.
				endDirection = Vector3.Scale(moveDirection, end.euler);
				if (endDirection == Vector3.zero)
				{
					endDirection = target.forward;
				}
			}

			percent = passedWay.magnitude / moveDistance;

			pointId++;
		}

		/// <summary>
		/// Returns early once complete so a finished path never writes the transform again.
		/// </summary>
		protected override void UpdateAnimation()
		{
			if(isComplete)
				return;
			if (target == null)
			{
				isComplete = true;
				return;
			}
			
			if (animMode == AnimatorMode.TimeAnimate)
			{
				// Elapsed time is scaled by speedFactor. Example: speed 2 and deltaTime 0.01
				// advance 0.02 s of the segment's time.
				nowTime += Time.deltaTime * speedFactor;
				passedWay = moveDirection * (nowTime / stateTime);
				// For a zero-length segment the fraction falls back to elapsed time over segment
				// time, so scale and speed still interpolate without dividing by zero.
				percent = moveDistance > 0f ? passedWay.magnitude / moveDistance : nowTime / stateTime;
				
				speedFactor = Mathf.Lerp(startSpeed, endSpeed, percent);
				
				if (nowTime >= stateTime)
				{
					target.position = endVector;
					target.localScale = endScale;
					
					if (withRotation)
					{
						target.forward = endDirection;
					}

					if (pointId == points.Length - 1)
					{
						isComplete = true;
					}
					else
					{
						// Hands the overshoot to the next segment. Example: stateTime 0.5 and
						// nowTime 0.53 start the next segment at 0.03.
						InitParams(nowTime - stateTime);
					}
				}
				else
				{
					target.position = startVector + passedWay;
					target.localScale = Vector3.Lerp(startScale, endScale, percent);
					if (withRotation)
					{
						target.forward = Vector3.Lerp(startDirection, endDirection, percent);
					}
				}
			}
			else if (animMode == AnimatorMode.SpeedAnimate)
			{
				// As in TweenPathMove, this adds stepWay * deltaTime * speedFactor while that
				// product is at most 1.
				passedWay = Vector3.Lerp(passedWay, passedWay + stepWay, Time.deltaTime*speedFactor);
				percent = passedWay.magnitude / moveDistance;

				speedFactor = Mathf.Lerp(startSpeed, endSpeed, percent);

				if (passedWay.magnitude >= moveDistance)
				{
					target.position = endVector;
					target.localScale = endScale;
					
					if (withRotation)
					{
						target.forward = endDirection;
					}

					if (pointId == points.Length - 1)
					{
						isComplete = true;
					}
					else
					{
						// Distance past the segment end is carried over as the next segment's
						// starting offset along its own direction.
						InitParams(passedWay.magnitude - moveDistance);
					}
				}
				else
				{
					target.position = startVector + passedWay;					
					target.localScale = Vector3.Lerp(startScale, endScale, percent);
					if (withRotation)
					{
						target.forward = Vector3.Lerp(startDirection, endDirection, percent);
					}
				}
			}
		}
	}

	/// <summary>
	/// Rotates by interpolating euler angles component by component with no wrapping. Example: from
	/// (0,350,0) to (0,10,0), y passes through 180 instead of crossing 0.
	/// </summary>
	public class TweenRotate : Tween
	{
		readonly Transform target;
		readonly Vector3 startVector;
		readonly Vector3 endVector;
		readonly float actionValue;
		float nowTime;
		Vector3 rotateDirection;
		float rotateDistance;
		Vector3 stepWay;
		Vector3 passedWay;

		public TweenRotate (Transform target, Vector3 endAngles, float value)
		{
			targetComponent = this.target = target;
			startVector = target.eulerAngles;
			endVector = endAngles;
			actionValue = value;
			InitParams ();
		}

		public TweenRotate (Transform target, Vector3 startAngles, Vector3 endAngles, float value)
		{
			targetComponent = this.target = target;
			startVector = startAngles;
			endVector = endAngles;
			actionValue = value;
			InitParams ();
		}

		public TweenRotate (Transform target, AnimatorMode mode, Vector3 endAngles, float value)
		{
			targetComponent = this.target = target;
			animMode = mode;
			startVector = target.eulerAngles;
			endVector = endAngles;
			actionValue = value;
			InitParams ();
		}

		public TweenRotate (Transform target, AnimatorMode mode, Vector3 startAngles, Vector3 endAngles, float value)
		{
			targetComponent = this.target = target;
			animMode = mode;
			startVector = startAngles;
			endVector = endAngles;
			actionValue = value;
			InitParams ();
		}

		public Transform Target {
			get{ return target; }
		}

		void InitParams ()
		{
			if(animMode == AnimatorMode.TimeAnimate)
			{
				nowTime = 0;
			}else if(animMode == AnimatorMode.SpeedAnimate)
			{
				rotateDirection = endVector - startVector;
				rotateDistance = rotateDirection.magnitude;
				stepWay = rotateDirection.normalized * actionValue;
				passedWay = Vector3.zero;
			}
		}

		protected override void UpdateAnimation ()
		{
			if(target==null)
			{
				isComplete = true;
				return;
			}
			if(animMode == AnimatorMode.TimeAnimate)
			{
				nowTime += Time.deltaTime;
				// The duration is actionValue seconds; the clamped lerp together with Unity's
				// approximate Vector3 == ends the tween once nowTime reaches it.
				Vector3 nowRotate = Vector3.Lerp (startVector, endVector, nowTime / actionValue);
				target.eulerAngles = nowRotate;
				if(nowRotate == endVector)
				{
					isComplete = true;
				}
			}else if(animMode == AnimatorMode.SpeedAnimate)
			{
				passedWay += stepWay;
				if(passedWay.magnitude>=rotateDistance)
				{
					target.eulerAngles=endVector;
					isComplete = true;
				}else
				{
					target.eulerAngles = startVector + passedWay;
				}
			}
		}
	}

	/// <summary>
	/// Scales target.localScale from a start scale, which defaults to the current one, to an end
	/// scale.
	/// </summary>
	public class TweenScale : Tween
	{
		readonly Transform target;
		readonly Vector3 startVector;
		readonly Vector3 endVector;
		readonly float actionValue;
		float nowTime;
		Vector3 scaleDirection;
		float scaleDistance;
		Vector3 stepWay;
		Vector3 passedWay;

		public TweenScale (Transform target, Vector3 endScale, float value)
		{
			targetComponent = this.target = target;
			startVector = target.localScale;
			endVector = endScale;
			actionValue = value;
			InitParams ();
		}

		public TweenScale (Transform target, Vector3 startScale, Vector3 endScale, float value)
		{
			targetComponent = this.target = target;
			startVector = startScale;
			endVector = endScale;
			actionValue = value;
			InitParams ();
		}

		public TweenScale (Transform target, AnimatorMode mode, Vector3 endScale, float value)
		{
			targetComponent = this.target = target;
			animMode = mode;
			startVector = target.localScale;
			endVector = endScale;
			actionValue = value;
			InitParams ();
		}

		public TweenScale (Transform target, AnimatorMode mode, Vector3 startScale, Vector3 endScale, float value)
		{
			targetComponent = this.target = target;
			animMode = mode;
			startVector = startScale;
			endVector = endScale;
			actionValue = value;
			InitParams ();
		}

		public Transform Target {
			get{ return target; }
		}

		void InitParams ()
		{
			if(animMode == AnimatorMode.TimeAnimate)
			{
				nowTime = 0;
			}else if(animMode == AnimatorMode.SpeedAnimate)
			{
				scaleDirection = endVector - startVector;
				scaleDistance = scaleDirection.magnitude;
				stepWay = scaleDirection.normalized * actionValue;
				passedWay = Vector3.zero;
			}
		}

		protected override void UpdateAnimation ()
		{
			if(target==null)
			{
				isComplete = true;
				return;
			}
			if(animMode == AnimatorMode.TimeAnimate)
			{
				nowTime += Time.deltaTime;
				Vector3 nowScale = Vector3.Lerp (startVector, endVector, nowTime / actionValue);
				target.localScale = nowScale;
				if(nowScale == endVector)
				{
					isComplete = true;
				}
			}else if(animMode == AnimatorMode.SpeedAnimate)
			{
				// A fixed step per call, independent of deltaTime. Example: (1,1,1) to (2,2,2)
				// with value 0.5 has distance of about 1.73 and reaches it on the fourth call.
				passedWay += stepWay;
				if(passedWay.magnitude>=scaleDistance)
				{
					target.localScale=endVector;
					isComplete = true;
				}else
				{
					target.localScale = startVector + passedWay;
				}
			}
		}
	}

	/// <summary>
	/// Jitters target.localPosition around a center with a strength that falls off linearly over
	/// the given time.
	/// </summary>
	public class TweenShake : Tween
	{
		readonly Transform target;
		readonly float amount;
		readonly AxisLocked axisLocked; 
		readonly float actionValue;

		/// <summary>
		/// Captured from localPosition at construction; public so the center can be moved while
		/// shaking. The target returns to this point when the shake ends.
		/// </summary>
		public Vector3 ShakeCenter;
		float nowTime;

		public TweenShake (Transform target, float amount, float time)
		{
			targetComponent=this.target = target;
			this.amount = amount;
			axisLocked=new AxisLocked();
			ShakeCenter = target.localPosition;
			actionValue = time;
			InitParams ();
		}

		public TweenShake (Transform target,float amount,float time,AxisLocked axisLocked)
		{	
			targetComponent=this.target = target;
			this.amount = amount;
			this.axisLocked = axisLocked;
			ShakeCenter = target.localPosition;
			actionValue = time;
			InitParams ();
		}

		public Transform Target {
			get{ return target; }
		}

		void InitParams ()
		{
			nowTime = 0;
		}

		protected override void UpdateAnimation ()
		{
			if(target==null)
			{
				isComplete = true;
				return;
			}
			nowTime += Time.deltaTime;
			// Falls from 1 to 0 over the duration. Example: time 0.5 at nowTime 0.25 gives power
			// 0.5, so with amount 2 each free axis moves within ±1.
			float power = 1 - nowTime / actionValue;
			if(nowTime >= actionValue)
			{
				target.localPosition = ShakeCenter;
				isComplete = true;
			}else
			{
				Vector3 shakeNow = Vector3.zero;
				if (!axisLocked.X)
				{
					shakeNow.x += UnityEngine.Random.Range(-power, power) * amount;
				}

				if (!axisLocked.Y)
				{
					shakeNow.y += UnityEngine.Random.Range(-power, power) * amount;
				}

				if (!axisLocked.Z)
				{
					shakeNow.z += UnityEngine.Random.Range(-power, power) * amount;
				}
				
				// Each offset is taken from the center, not the previous frame's position, so the
				// jitter never drifts.
				target.localPosition = ShakeCenter + shakeNow;	
			}
		}
	}
}

/*
 * Spawns a line of walking humans for the menu background. Each human is parented under its own
 * move point whose animation carries it along a path, and the points start at staggered normalized
 * times. StopStream and StartStream pause and resume both animations and the humans' updates; they
 * use the arrays filled by InitStream, so InitStream must run first.
 */
using Alnolix.Unity.Core;
using UnityEngine;

namespace FreakTruck.MainScene
{
	public class MenuHumanStream : BaseObject
	{
		public MenuHumanPoint humanMovePrefab;
		public AIHuman[] humansPrefabs;
		public int numOfHumans;
		public float overageSpeed;
		MenuHumanPoint[] spawnedPoints;
		AIHuman[] spawnedHumans;

		public void InitStream()
		{
			var normTime = Random.value;
			spawnedPoints = new MenuHumanPoint[numOfHumans];
			spawnedHumans = new AIHuman[numOfHumans];
			for (var i = 0; i < numOfHumans; ++i)
			{
				var movePoint = Instantiate(humanMovePrefab);
				movePoint.SelfTransform.SetParent(SelfTransform);
				movePoint.SelfTransform.localPosition = Vector3.zero;
				// The prefab is picked at random, so humansPrefabs must not be empty.
				var human = Instantiate(humansPrefabs[Random.Range(0, humansPrefabs.Length)]);
				human.SelfTransform.SetParent(movePoint.SelfTransform);
				human.SelfTransform.localPosition = Vector3.zero;
				human.SelfTransform.localRotation = Quaternion.identity;
				
				movePoint.animController.SetNormalizedTime(normTime);
				human.animController.SetNormalizedTime(human.walkAnimName, 0);
				// Scales the walk cycle so the steps match the travel speed. Example: overageSpeed
				// 2 and walkSpeed 1 double the walk animation speed.
				var modSpeed = overageSpeed / human.walkSpeed;
				human.animController.Speed *= modSpeed;
				movePoint.animController.Speed = overageSpeed;
				movePoint.animController.IsPlaying = true;
				human.animController.FrameLength = 0.01f;
				human.animController.IsPlaying = true;
				UpdateManager.Current.RegisterUpdate(human);
				human.UpdateEnable = true;

				// Each next human starts 0.04 to 0.2 of a cycle later, wrapped into 0 to 1.
				// Example: 0.95 plus 0.1 gives 0.05.
				normTime = (normTime + Random.Range(0.04f, 0.2f)) % 1;
				
				spawnedPoints[i] = movePoint;
				spawnedHumans[i] = human;
			}
		}

		public void StopStream()
		{
			foreach (var human in spawnedHumans)
			{
				human.UpdateEnable = false;
				human.animController.IsPaused = true;
			}
		
			foreach (var point in spawnedPoints)
			{
				point.animController.IsPaused = true;
			}
		}

		public void StartStream()
		{
			foreach (var human in spawnedHumans)
			{
				human.UpdateEnable = true;
				human.animController.IsPaused = false;
			}
		
			foreach (var point in spawnedPoints)
			{
				point.animController.IsPaused = false;
			}
		}
	}
}

/*
 * Plays flying icons that move from the player or HUD sources to HUD targets for stars, collected
 * items, steps, time items and ad rewards. Each flight takes a pooled object from GetInstance and
 * starts its ViewFlyItem with a source, a target and an optional arrival callback. It also passes
 * this controller, so the object can be handed back through Recycle. Player world positions are
 * mapped into UI camera space before flying. A static instance is set in Start, cleared on disable
 * and otherwise found in the scene on demand.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Gravity.DataBinding;
using Gravity.DOB;

public class StarFlyController : MonoBehaviour, IInstanceContainer {
	[Serializable]
	public class StarConfig  {
		public Transform target;
		public ParticleSystem fx;
	}

	public GameObject collectFlyPrefab;
	public Vector3 playerOffset = new Vector3(0f, 1f, 0f);
	public Camera uiCamera;
	public StarConfig[] starTarget;
	public StarConfig stepSource;
	public StarConfig stepSourceB;
	public StarConfig stepTarget;
	public StarConfig normalAdsStart;
	public StarConfig cardAdsStart;
	public StarConfig diamondTarget;
	public StarConfig cardDiamondTarget;
	public StarConfig multipleStepSource;
	public Vector3 adsOffset;
	public Transform collectTarget;
	public Transform cardTarget;
	public Transform collectStepTarget;
	public Animator helpFlickerAnimator;
	public Animator accFlickerAnimator;

	private Camera mainCamera;
	private StarConfig currentStarConfig;
	/// <summary>
	/// Pool of inactive fly objects; Recycle adds to it and GetInstance takes from it first.
	/// </summary>
	private Queue<GameObject> instanceContainer;
	private static StarFlyController instance;

	public static StarFlyController Instance {
		get {
			// Unity's overloaded bool test also treats a destroyed instance as missing, so the
			// scene is searched again.
			if (!instance) {
				instance = FindObjectOfType<StarFlyController>();
			}
			return instance;
		}
	}

	void Start() {
		instance = this;
		instanceContainer = new Queue<GameObject>();
		mainCamera = MapManager.Instance.sceneCamera;
	}

	void OnDisable() {
		instance = null;
	}

	GameObject GetInstance() {
		if (instanceContainer.Count > 0) {
			GameObject instance = instanceContainer.Dequeue();
			instance.SetActive(true);
			// Trails are cleared so a reused object does not draw a streak from where it last
			// ended.
			var trails = instance.GetComponentsInChildren<TrailRenderer>();
			foreach (var trail in trails) {
				trail.Clear();
			}
			return instance;
		} else {
			GameObject instance = Instantiate(collectFlyPrefab);
			var trails = instance.GetComponentsInChildren<TrailRenderer>();
			foreach (var trail in trails) {
				// New objects get their trails on the Player sorting layer; pooled objects keep
				// the layer they were given at creation.
				trail.sortingLayerName = "Player";
			}
			return instance;
		}

	}

	public void EnableStar(int count) {
		// Flies stars 1 to count from the step target; count 3 runs OnStepItem(1), (2) and (3).
		for (var i = 1; i <= count; i++) {
			OnStepItem(i);
		}
	}

	public void OnCollectItemInStepLevel() {
		Vector3 sourcePosition = MapManager.Instance.CharacterList[0].transform.position;
		// Going from world to screen through the scene camera, then from screen to world through
		// the UI camera, maps the player onto the UI plane.
		var p = mainCamera.WorldToScreenPoint(sourcePosition);
		sourcePosition = uiCamera.ScreenToWorldPoint(p);
		sourcePosition.z = collectTarget.position.z;
		var instance = GetInstance();
		var view = instance.GetComponent<ViewFlyItem>();
		view.StartFlying(this, sourcePosition, collectTarget.position, () => {
			InGameCollectItemController.Instance.CurrentCollectCount++;
            InGameCollectItemController.Instance.FxEvent.Invoke(true);
		});
	}

	public void OnCollectItem(int count, bool enableNewCollect) {
		// count is a one-based star number: 0 and anything above starTarget.Length are ignored, so
		// with three targets count 2 uses starTarget[1].
		if (count > starTarget.Length || count == 0) return;

		currentStarConfig = starTarget[count - 1];

		Vector3 sourcePosition = MapManager.Instance.CharacterList[0].transform.position;
		var p = mainCamera.WorldToScreenPoint(sourcePosition);
		sourcePosition = uiCamera.ScreenToWorldPoint(p);
		sourcePosition.z = currentStarConfig.target.position.z;

		// Locals are captured for the callback because the next star overwrites currentStarConfig
		// before this one lands.
		var fx = currentStarConfig.fx;
		var targetGameObject = currentStarConfig.target.gameObject;

		var instance = GetInstance();
		var view = instance.GetComponent<ViewFlyItem>();
		view.StartFlying(this, sourcePosition, currentStarConfig.target.position, () => {
			ParticleSystemPlayHelper.PlayFx(fx, true);
			targetGameObject.SetActive(true);


			var audioManager = GameAudioManager.GetInstance();
			if (audioManager != null) {
				// Each of the first three stars plays its own sound; higher counts play none.
				switch (count) {
				case 1:
					audioManager.PlayMultipleAudio(AudioName.AddStarA, this);
					break;
				case 2:
					audioManager.PlayMultipleAudio(AudioName.AddStarB, this);
					break;
				case 3:
					audioManager.PlayMultipleAudio(AudioName.AddStarC, this);
					break;
				}	
			}

			// Only a newly collected item also raises the collect count and fires its effect
			// event.
			if (enableNewCollect) {
				InGameCollectItemController.Instance.CurrentCollectCount++;
                InGameCollectItemController.Instance.FxEvent.Invoke(true);
			}
		});
	}

	public void OnStepItem(int count) {
		if (count > starTarget.Length || count == 0) return;

		currentStarConfig = starTarget[count - 1];

		// Stars here fly from the step counter position rather than from the player.
		var targetPosition = stepTarget.target.position;
		var fx = currentStarConfig.fx;
		var targetGameObject = currentStarConfig.target.gameObject;

		var instance = GetInstance();
		var view = instance.GetComponent<ViewFlyItem>();
		view.StartFlying(this, targetPosition, currentStarConfig.target.position, () => {
			ParticleSystemPlayHelper.PlayFx(fx, true);
			targetGameObject.SetActive(true);
		});
	}

	public void OnCollectStep() {
		Vector3 sourcePosition = MapManager.Instance.CharacterList[0].transform.position;
		var p = mainCamera.WorldToScreenPoint(sourcePosition);
		sourcePosition = uiCamera.ScreenToWorldPoint(p);
		sourcePosition.z = stepTarget.target.position.z;

		var targetPosition = stepTarget.target.position;

		var instance = GetInstance();
		var view = instance.GetComponent<ViewFlyItem>();

		view.StartFlying(this, sourcePosition, targetPosition, null);
	}

	public void OnUseMultipleStepItem(Action flyDone) {
		var sourcePosition = multipleStepSource.target.position;
		var targetPosition = stepTarget.target.position;
		
		var instance = GetInstance();
		var view = instance.GetComponent<ViewFlyItem>();
		view.StartFlying(this, sourcePosition, targetPosition, () => {
			if (flyDone != null) {
				flyDone();
			}
		});
	}
	
	public void OnUseStepItem(Action flyDone) {
		var sourcePosition = stepSource.target.position;
		// In AutoMove mode the step item flies from the second source instead.
		if (GamePlayStateController.Instance.gameMode == GamePlayStateController.GameMode.AutoMove) {
			sourcePosition = stepSourceB.target.position;
		}

		var targetPosition = stepTarget.target.position;
		
		var instance = GetInstance();
		var view = instance.GetComponent<ViewFlyItem>();
		view.StartFlying(this, sourcePosition, targetPosition, () => {
			if (flyDone != null) {
				flyDone();
			}
		});
	}

	public void OnUseTimeItem() {
		Vector3 sourcePosition = MapManager.Instance.CharacterList[0].transform.position + playerOffset;
		var targetPosition = stepSource.target.position;
		var p = mainCamera.WorldToScreenPoint(sourcePosition);
		sourcePosition = uiCamera.ScreenToWorldPoint(p);
		sourcePosition.z = targetPosition.z;

		var instance = GetInstance();
		var view = instance.GetComponent<ViewFlyItem>();
		// Source and target are swapped here: the icon flies from the step source to the player,
		// raised by playerOffset.
		view.StartFlying(this, targetPosition, sourcePosition, null);
	}

	public void OnAdsViewDone(bool hasCard) {
		var t = hasCard? cardDiamondTarget.target: diamondTarget.target;
		var targetPosition = t.position + adsOffset;
		// The conditional binds before the addition, so adsOffset shifts only the normal start and
		// not the card start; the target always gets the offset.
		var s = hasCard? cardAdsStart.target.position: normalAdsStart.target.position + adsOffset;

		var instance = GetInstance();
		var view = instance.GetComponent<ViewFlyItem>();
		view.StartFlying(this, s, targetPosition, null);
	}

	public void Recycle(GameObject instance) {
		// Deactivated objects wait in the queue until GetInstance reuses them.
		instance.SetActive(false);
		instanceContainer.Enqueue(instance);
	}
}

/*
 * Sets a start or goal block's facing and runs the card vanish animation. InitDirection shows only
 * the view whose direction matches and records that entry's start point. CardDisappear switches
 * the block's state machine to the state registered in AddStates. That state plays an effect,
 * shrinks the card over cardDisappearDuration and then returns to IdleState.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using Gravity.Audio;

public class StartGoalBlock : BlockItem {
	[Serializable]
	public class ConfigData {
		public Direction direction;
		public GameObject view;
		public GameObject cardView;
		public Transform startPoint;
	}

	public ConfigData[] configData;
	public GameObject card;
	public GameObject cardRoot;
	public ParticleSystem cardDisappearFx;
	public ParticleSystem goalZoneFx;

	public float cardDisappearDuration = 0.75f;

	internal Transform startPoint;

	protected override void AddStates (List<IState> sourceStatesList)
	{
		sourceStatesList.Add(new CardDisappearState(this, hsm));
	}

	public void InitDirection(Direction direction) {
		var hasCard = false;
		
		foreach (var data in configData) {
			if (terrainType == TerrainType.GoalZone) {
				if (hasCard) {
					// 显示带card的方向View，显示外部card
					data.view.SetActive(data.direction == direction);
					card.SetActive(true);
				} else {
					// 显示正常方向View，隐藏外部card
					card.SetActive(false);
					data.view.SetActive(data.direction == direction);
				}
			} else {
				data.view.SetActive(data.direction == direction);
			}
			
			if (data.direction == direction) {
				// If no entry matches, startPoint and terrainDirection keep their earlier values.
				startPoint = data.startPoint;
				terrainDirection = direction;
			}
		}

		if (terrainType == TerrainType.GoalZone) {
			cardRoot.SetActive(hasCard);
		}
	}

	public void CardDisappear() {
		hsm.ChangeState("CardDisappearState", true);
	}

	class CardDisappearState : State<StartGoalBlock> {
		Timer timer;

		public CardDisappearState(StartGoalBlock owner, HierarchicalStateMachine hsm) : base(owner, hsm) {
			this.timer = new Timer(owner.cardDisappearDuration, false);
		}

		public override void OnEnter ()
		{
			timer.Reset();
			ParticleSystemPlayHelper.PlayFx(owner.cardDisappearFx, true);

			var animator = owner.card.GetComponent<Animator>();
			if (animator) {
				// The animator is disabled so it cannot keep driving the card while Update scales
				// it.
				animator.enabled = false;
			}
			owner.cardRoot.SetActive(false);
		}

		public override void Update ()
		{
			timer.Update();
			if (timer.IsEnd) {
				hsm.ChangeState("IdleState", true);
			}
			// The scale below still applies on the frame the state changes; a t of 0.5 gives a
			// half-size card.
			var t = timer.NormalizedTime;

			owner.card.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, t);
		}

		public override void OnExit ()
		{
			// Leaving the state for any reason hides the card.
			owner.card.gameObject.SetActive(false);
		}

	}
}

/*
 * Builds the visible character model and an optional pet. It loads prefabs by name from the
 * Resources folders Character and Pet, parents them under the set roots with reset transforms, and
 * puts the first renderer found on a named layer. Awake picks the names: the bag's current avatar
 * and pet when external data is used, otherwise the serialized fields. It clears the pet when
 * disablePet is set, then builds both, but does nothing on the role menu. Each successful change
 * destroys the earlier instance first, so a controller holds at most one character and one pet.
 */
using UnityEngine;

public class CustomizationController : MonoBehaviour
{
	/// <summary>
	/// 角色预设名字
	/// </summary>
	public string assetName;
	/// <summary>
	/// 宠物名字
	/// </summary>
	public string petAssetName;
	/// <summary>
	/// 角色动画控制器
	/// </summary>
	public RuntimeAnimatorController animatorController;
	/// <summary>
	/// 角色挂载根节点
	/// </summary>
	public Transform modelParent;
	/// <summary>
	/// 宠物挂载根节点
	/// </summary>
	public Transform petModelParent;
	public string layerName = "Player";

	public MainCharacter owner;
	public ParticleSystem changeFx;

	public bool roleMenu;
	public bool disablePet;
	private GameObject currentCharacter;        // 当前角色模型
	private GameObject currentPet;              // 当前宠物模型

	public GameObject CurrentCharacter
	{
		get { return currentCharacter; }
	}
 
	public GameObject CurrentPet
	{
		get { return currentPet; }
	}

	private void Awake()
	{
		if(roleMenu)
		{
			return;
		}

		// 初始状态
		if(InGameGameData.Instance.UseExternal)
		{
			assetName = BagManager.Instance.CurrentAvaterItem.AssetName;
			// A missing current pet gives a null name, so Awake then skips ChangePet.
			petAssetName = BagManager.Instance.CurrentPetItem != null ? BagManager.Instance.CurrentPetItem.AssetName : null;
		}

		if (disablePet)
		{
			petAssetName = null;
		}

		// Called even with an empty name; ChangeAvatar then returns without touching the current
		// model.
		ChangeAvatar(assetName);
		if (!string.IsNullOrEmpty(petAssetName))
		{
			ChangePet(petAssetName);
		}
	}

	/// <summary>
	/// ignoreFx defaults to true, so the change effect plays only when a caller passes false. An
	/// unknown or empty name leaves the current model in place.
	/// </summary>
	public void ChangeAvatar(string name, bool ignoreFx = true)
	{
		GameObject characterPrefab = GetCharacterPrefab(name);
		if (characterPrefab == null)
		{
			return;
		}

		if(currentCharacter)
		{
			Destroy(currentCharacter);
		}

		currentCharacter = Instantiate(characterPrefab);
		currentCharacter.transform.SetParent(modelParent);
		currentCharacter.transform.localPosition = Vector3.zero;
		currentCharacter.transform.localRotation = Quaternion.identity;
		currentCharacter.transform.localScale = Vector3.one;
		// Only the first Renderer found in the children gets the layer; any other renderers keep
		// their own.
		currentCharacter.GetComponentInChildren<Renderer>().gameObject.layer = LayerMask.NameToLayer(this.layerName);

		// 修改Animation
		Animator animator = currentCharacter.GetComponent<Animator>();
		if (animator)
		{
			animator.runtimeAnimatorController = animatorController;
		}

		if(owner)
		{
			// The owner is handed the new Animator even when the model has none, in which case it
			// receives null.
			owner.UpdateAnimator(animator);
		}

		AutoAnimate autoAnimate = currentCharacter.GetComponent<AutoAnimate>();
		if (autoAnimate)
		{
			// AutoAnimate is enabled only on the role menu, and only there is its action started.
			autoAnimate.enabled = roleMenu;
		}

		if (autoAnimate && roleMenu)
		{
			autoAnimate.AnimateAction();
		}

		if(!ignoreFx)
		{
			ParticleSystemPlayHelper.PlayFx(changeFx, true);
		}
	}

	private GameObject GetCharacterPrefab(string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return null;
		}

		GameObject obj = Resources.Load<GameObject>("Character/" + name);
		return obj;
	}

	public void ChangePet(string name)
	{
		GameObject petPrefab = GetPetPrefab(name);
		if (petPrefab == null)
		{
			return;
		}

		if (currentPet != null)
		{
			Destroy(currentPet);
		}

		currentPet = Instantiate(petPrefab);
		currentPet.transform.SetParent(petModelParent);
		currentPet.transform.localPosition = Vector3.zero;
		currentPet.transform.localRotation = Quaternion.identity;
		currentPet.transform.localScale = Vector3.one;
		currentPet.GetComponentInChildren<Renderer>().gameObject.layer = LayerMask.NameToLayer(this.layerName);
	}

	public void UnchangePet()
	{
		if (currentPet != null)
		{
			Destroy(currentPet);
			currentPet = null;
		}
	}

	private GameObject GetPetPrefab(string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return null;
		}

		GameObject obj = Resources.Load<GameObject>("Pet/" + name);
		return obj;
	}
}

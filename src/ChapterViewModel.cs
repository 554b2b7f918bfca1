/*
 * Drives the book-style chapter selector. Start fills one list with the endless chapter followed
 * by every level chapter, gives each item its select and unlock commands, and registers this
 * object as a binding source. Selection runs through SelectingItemIndex, which highlights an item
 * and sets the main-menu background and mode, and then through SelectedItemIndex, which may start
 * an unlock animation. Unlock and purchase requests go to the server, and their replies come back
 * as ClientService events that refresh the chapter and turn the event system back on. Most bound
 * properties read selectedItem directly, so Start sets it before any binding can query them.
 */
using Gravity.DataBinding;
using Gravity.DOB;
using Gravity.Platform;
using System.Collections;
using UnityEngine;

public class ChapterViewModel : BindableMonoBehaviour
{
	public const bool EnableEndless = true;
	const string BindName = "ChapterViewModel";

	/// <summary>
	/// EnterLevelNodePanel sets this to false when an endless chapter is entered and to true
	/// otherwise. Other code can read it to tell which panel was opened.
	/// </summary>
	public static bool EnterNormalLevel = true;

	/// <summary>
	/// Set by EnterIntroductionWithoutEnterLevelNode. When it is set, IntroductionEnterLevelNode
	/// only closes the introduction and does not also open the level node panel.
	/// IntroductionEnterLevelNode clears it afterwards.
	/// </summary>
	bool fromContents = false;

	/// <summary>
	/// The chapter currently highlighted. Start sets it to the first entry, and the
	/// SelectingItemIndex setter replaces it. The display properties below read it without a null
	/// check.
	/// </summary>
	IBookChapter selectedItem;

	ObservableList<IBookChapter> levelChapterList;
	public ObservableList<IBookChapter> LevelChapterList
	{
		get
		{
			return levelChapterList;
		}
		set
		{
			SetProperty(ref levelChapterList, value);
		}
	}

	int selectedItemIndex;
	/// <summary>
	/// The setter looks at selectedItem, not at the new index. SelectingItemIndex must therefore
	/// already point at the same chapter, which is why UpdateData sets SelectingItemIndex first.
	/// </summary>
	public int SelectedItemIndex
	{
		get
		{
			return selectedItemIndex;
		}
		set
		{
			if (SetProperty(ref selectedItemIndex, value))
			{
				// Only a lock chapter whose state has already become Unlock plays its unlock
				// event. Input is disabled first so the player cannot interact during the
				// animation.
				if (selectedItem.IsLockChapter && selectedItem.UnlockState == LevelUnlockState.Unlock)
				{
                    InstanceManager.Instance.eventSystem.SetActive(false);
                    selectedItem.UnlockEvent.Invoke(true);
				}
			}
		}
	}

	int selectingItemIndex;
	/// <summary>
	/// An index into levelChapterList. Because LoadData adds the endless chapter first, 0 is the
	/// endless chapter and 1 is the first level chapter.
	/// </summary>
	public int SelectingItemIndex
	{
		get
		{
			return selectingItemIndex;
		}
		set
		{
			if (SetProperty(ref selectingItemIndex, value))
			{
				// The previous item is deselected before the new one is marked. This leaves
				// exactly one chapter with IsSelected set, and the select commands' CanExecute
				// depends on that flag.
				if(selectedItem != null)
				{
					selectedItem.IsSelected = false;
				}
				selectedItem = levelChapterList[selectingItemIndex];
				selectedItem.IsSelected = true;

				InstanceManager.Instance.mainMenu.BgName = selectedItem.BGIconName;
				InstanceManager.Instance.mainMenu.GameModeName = selectedItem.GameModeName;

				// Every display property is re-raised because all of them read from selectedItem,
				// which has just changed.
				NotifyAllPropertiesChanged();

				if (GameAudioManager.GetInstance())
				{
					GameAudioManager.GetInstance().PlayMultipleAudio(AudioName.SelectAvater, this);
				}
			}
		}
	}

	public string ChapterIndex
	{
		get
		{
			return selectedItem.ChapterIndex;
		}
	}

	public string ChapterName
	{
		get
		{
			return selectedItem.ChapterName;
		}
	}

	public string Progress
	{
		get
		{
			return selectedItem.Progress;
		}
	}

	public string ProgressAmount
	{
		get
		{
			return selectedItem.ProgressAmount;
		}
	}

	public bool IsComplete
	{
		get
		{
			return selectedItem.IsComplete;
		}
	}

	public bool IsComingSoon
	{
		get
		{
			return selectedItem.IsComingSoon;
		}
	}

	[SerializeField]
	private float delayUnlock = 0.5f;

	public string PaymentTitle
	{
		get
		{
			return Localization.Instance.Get(992);
		}
	}

	public string PaymentDesc
	{
		get
		{
			return Localization.Instance.Get(993);
		}
	}

	/// <summary>
	/// Both price properties go through GetLocalizedCost. They are empty for the endless chapter,
	/// which is not a LevelChapterModel.
	/// </summary>
	public string FragmentUnlockPrice
	{
		get
		{
			return GetLocalizedCost(true);
		}
	}

	public string MoneyUnlockPrice
	{
		get
		{
			return GetLocalizedCost(false);
		}
	}

	public ICommand FragmentUnlockCommand { get; private set; }
	public ICommand MoneyUnlockCommand { get; private set; }
	public ICommand CancelPurchaseCommand { get; private set; }

    /// <summary>
    /// Each read looks up the chapter's localization key, so raising the property after a language
    /// change shows the new text.
    /// </summary>
    public string BookIntrduction
    {
        get
        {
            string id = selectedItem.BookIntrduction;
            string result = Localization.Instance.Get(id);
            return result;
        }
    }
    public string BookWellKnownRemark
    {
        get
        {
            string id = selectedItem.BookWellKnownRemark;
            string result = Localization.Instance.Get(id);
            return result;
        }
    }
    public string BookRemarkName
    {
        get
        {
            string id = selectedItem.BookRemarkName;
            string result = Localization.Instance.Get(id);
            return result;
        }
    }

    public ICommand IntroductionEnterLevelNodeCommand
    {
        get; set;
    }


	/// <summary>
	/// LoadData must run before levelChapterList[0] is read. selectedItem is set before AddSource
	/// so that bindings see a valid selection from the first query.
	/// </summary>
	private void Start()
	{
		levelChapterList = new ObservableList<IBookChapter>();

		LoadData();

		FragmentUnlockCommand = new RelayCommand(FragmentUnlockAction);
		MoneyUnlockCommand = new RelayCommand(MoneyUnlockAction);
		CancelPurchaseCommand = new RelayCommand(ExitUnlockChaperPanel);

        IntroductionEnterLevelNodeCommand = new RelayCommand(IntroductionEnterLevelNode);

		selectedItem = levelChapterList[0];
		selectedItem.IsSelected = true;

		BindUtility.AddSource(this, BindName);

		Localization.Instance.LanguageChanged += Instance_LanguageChanged;

		// Replies to unlock-state requests and to purchase requests arrive here. OnDestroy removes
		// these handlers again.
		ClientService.Instance.ReplySetLevelChapterUnlockStateEvent += OnReplySetLevelChapterUnlockStateEvent;
		ClientService.Instance.ReplyUnlockChapterEvent += OnReplyUnlockChapterEvent;

		ServiceProviderManager storeManager = ServiceProviderManager.Instance;
		if(storeManager != null)
		{
			storeManager.StoreInitCompleted += OnStoreInitCompleted;
		}

        // Registers OnEnterMenu for the MainMenuPanel state, so the progress fields are re-read
        // whenever that menu is entered.
        ScreenManager.Instance.RegisterStateEvent("MainMenuPanel", OnEnterMenu, null);
	}

    void OnEnterMenu()
    {
        NotifyPropertyChanged("Progress");
        NotifyPropertyChanged("IsComplete");
        NotifyPropertyChanged("ProgressAmount");
    }

	/// <summary>
	/// Once the store is ready, the money price can come from the store's localized price string
	/// instead of the fallback format, so both prices are re-raised.
	/// </summary>
	void OnStoreInitCompleted()
	{
		NotifyPropertyChanged("FragmentUnlockPrice");
		NotifyPropertyChanged("MoneyUnlockPrice");
	}

	/// <summary>
	/// Clears the commands on each chapter so the shared chapter models no longer hold lambdas that
	/// point back to this view model. The list is then emptied.
	/// </summary>
	private void OnDestroy()
	{
		if(levelChapterList != null)
		{
			foreach(var temp in levelChapterList)
			{
				temp.SelectedCommand = null;
				temp.UnlockedCommand = null;
			}
		}

		levelChapterList.Clear();

		BindUtility.RemoveSource(this);

		Localization.Instance.LanguageChanged -= Instance_LanguageChanged;

		ClientService.Instance.ReplySetLevelChapterUnlockStateEvent -= OnReplySetLevelChapterUnlockStateEvent;
		ClientService.Instance.ReplyUnlockChapterEvent -= OnReplyUnlockChapterEvent;

		ServiceProviderManager storeManager = ServiceProviderManager.Instance;
		if (storeManager != null)
		{
			storeManager.StoreInitCompleted -= OnStoreInitCompleted;
		}
	}

	/// <summary>
	/// Reply to SetLevelChapterUnlockState. On failure, input is turned back on and nothing else
	/// happens. On success, the unlock sound plays, the material updates, and the coroutine later
	/// finishes the unlock and turns input back on.
	/// </summary>
	void OnReplySetLevelChapterUnlockStateEvent(LevelResult result)
	{
		if(result != LevelResult.Success)
		{
			InstanceManager.Instance.eventSystem.SetActive(true);
			return;
		}

		PlayUnlockBookAudio();

		selectedItem.UpdateMaterial();

		StartCoroutine(DelayUnlockChapter());
	}

	/// <summary>
	/// Reply to a purchase. On success the flag is set before ExitUnlockChaperPanel runs, so that
	/// method plays the unlock event. A PurchaseFailed result shows a toast with the localized
	/// reason, or the raw reason when the lookup returns an empty string. Any other result only
	/// clears the flag.
	/// </summary>
	void OnReplyUnlockChapterEvent(LevelResult result, string reason)
	{
		if(result == LevelResult.Success)
		{
			markNewChapterUnlocked = true;
			ExitUnlockChaperPanel();
		}
		else if(result == LevelResult.PurchaseFailed)
		{
			InstanceManager instance = InstanceManager.Instance;
			if (instance != null && instance.toast != null)
			{
				string errorString = Localization.Instance.Get(reason);
				errorString = string.IsNullOrEmpty(errorString) ? reason : errorString;
				instance.toast.ShowGeneralText(errorString);
			}
			markNewChapterUnlocked = false;
		}
		else
		{
			markNewChapterUnlocked = false;
		}
	}
    /// <summary>
    /// True only between a successful purchase reply and the closing of the unlock panel.
    /// ExitUnlockChaperPanel clears it once it has acted on it.
    /// </summary>
    bool markNewChapterUnlocked = false;

	/// <summary>
	/// Waits delayUnlock seconds, then refreshes the unlock info. The chapter stays selected only
	/// if it is no longer locked, and input is turned back on.
	/// </summary>
	IEnumerator DelayUnlockChapter()
	{
		yield return new WaitForSeconds(delayUnlock);

		selectedItem.UpdateChapterUnlockInfo();
		selectedItem.IsSelected = (selectedItem.IsLockChapter == false);

		InstanceManager.Instance.eventSystem.SetActive(true);

		PlayerMessage player = PlayerCharacter.Instance.PlayerMsg;
		// For the chapter with ID 2, the rating prompt is shown only if the player's UnlockBookB
		// flag bit is still clear. Setting the flag on the server stops the prompt from showing
		// again.
		if((selectedItem.ChapterID == 2) && (player.RateGameFlag & PopItemFlag.UnlockBookB) == 0)
		{
			ServiceProviderManager.Instance.RateGame();
			ClientService.Instance.ServerService.SetRateGameFlag(PopItemFlag.UnlockBookB);
		}
	}

	/// <summary>
	/// The handler behind each chapter's SelectedCommand. Coming-soon chapters are ignored. A
	/// locked endless chapter shows a toast, and a locked level chapter opens the purchase box. An
	/// unlocked chapter opens the introduction first if the chapter asks for it, and otherwise
	/// enters its panel.
	/// </summary>
	void SelectedLevelChapterItem(IBookChapter item)
	{
		if(item.IsComingSoon)
		{
			return;
		}

		if (item.IsLockChapter)
		{
			if(item as EndlessChapterModel != null)
			{
				InstanceManager.Instance.toast.ShowGeneralText(Localization.Instance.Get(1105));
			}
			else
			{
				MessageBoxManager.Instance.Open("UnlockChapterMessageBox", new MessageBoxManager.MessageBoxArgs());

			}
			// Re-raises all properties so the purchase box shows prices for the chapter that is
			// selected now.
			NotifyAllPropertiesChanged();

			return;
		}

		GameStateManager manager = GameStateManager.Instance;
		bool isOpenIntroduction = item.CheckWillPopIntroduction();
        if (isOpenIntroduction)
        {
			EnterIntroduction();
            return;
        }
        else
        {
			EnterLevelNodePanel(item);
		}
	}

	/// <summary>
	/// Stores the chosen chapter and page on the item before switching menus. The endless chapter
	/// opens EndlessForePanel, and every other chapter opens LevelNodePanel.
	/// </summary>
	void EnterLevelNodePanel(IBookChapter item)
	{
		PlayOpenBookAudio();

		item.SetSelectChapter();
		item.SetSelectPage();

		if(item as EndlessChapterModel != null)
		{
			EnterNormalLevel = false;
			ScreenManager.Instance.EnterMenu("EndlessForePanel");
		}
		else
		{
			EnterNormalLevel = true;
			ScreenManager.Instance.EnterMenu("LevelNodePanel");
		}
    }
	void EnterIntroduction()
	{
		PlayConfirmAudio();
		MessageBoxManager.Instance.Open("BookItroductionPanel", new MessageBoxManager.MessageBoxArgs());
    }
    void CloseIntroduction()
	{
        MessageBoxManager.Instance.Close("BookItroductionPanel", true);
    }

	/// <summary>
	/// The handler behind each chapter's UnlockedCommand. It asks the server to set the unlock
	/// state, and OnReplySetLevelChapterUnlockStateEvent handles the answer.
	/// </summary>
	void UnlockSelectedLevelChapterItem(IBookChapter item)
	{
		if (item.IsComingSoon)
		{
			return;
		}

		ClientService.Instance.ServerService.SetLevelChapterUnlockState(item.ChapterID);
	}

	void LoadData()
	{
		GameStateManager manager = GameStateManager.Instance;

		// The endless chapter is added before the level chapters, so it is always at index 0.
		levelChapterList.Add(manager.EndlessChapter);

		foreach (LevelChapterModel item in manager.LevelChapterList)
		{
			levelChapterList.Add(item);
		}

		foreach(IBookChapter item in levelChapterList)
		{
			item.IsSelected = false;

			// A per-item copy so each lambda captures its own chapter.
			IBookChapter curItem = item;

			// CanExecute returns the item's IsSelected flag, so only the highlighted chapter's
			// select command can run.
			item.SelectedCommand = new RelayCommand(() => { SelectedLevelChapterItem(curItem); }, () => 
			{
				return curItem.IsSelected;
			});

			item.UnlockedCommand = new RelayCommand(() => { UnlockSelectedLevelChapterItem(curItem); });
		}
	}

	/// <summary>
	/// Lets each chapter refresh its own text, then re-raises the properties that hold localized
	/// strings.
	/// </summary>
	void Instance_LanguageChanged()
	{
		foreach (var item in LevelChapterList)
		{
			item.OnLanguageChanged();
		}
        NotifyPropertyChanged("ChapterName");
        NotifyPropertyChanged("ChapterIndex");
        NotifyPropertyChanged("BookIntrduction");
        NotifyPropertyChanged("BookWellKnownRemark");
        NotifyPropertyChanged("BookRemarkName");
        NotifyPropertyChanged("ProgressAmount");

    }

    void PlayConfirmAudio()
    {
        if (GameAudioManager.GetInstance())
        {
            GameAudioManager.GetInstance().PlaySingleAudio(AudioName.Confirm);
        }
    }

    void PlayOpenBookAudio()
    {
        if (GameAudioManager.GetInstance())
        {
            GameAudioManager.GetInstance().PlaySingleAudio(AudioName.OpenBook);
        }
    }

    void PlayUnlockBookAudio()
    {
        if (GameAudioManager.GetInstance())
        {
            GameAudioManager.GetInstance().PlaySingleAudio(AudioName.UnlockStory);
        }
    }

    #region Resume Chapter page
    /// <summary>
    /// Closes the introduction and then opens the page selection box.
    /// </summary>
    void CloseIntrodutionResumePagePanel()
	{
        CloseIntroduction();
        MessageBoxManager.Instance.Open("SelectPageMessageBox", new MessageBoxManager.MessageBoxArgs());
    }

    #endregion

    #region DiamondUnlockChapterPanel
    /// <summary>
    /// Returns the raw price text. Fragment prices use the "#" format, so 30 becomes "30" and 0
    /// becomes an empty string. Money prices use the product's default price with two decimals, so
    /// 6 becomes "6.00".
    /// </summary>
    string GetUnlockPriceDesc(bool fragmentUnlock)
	{
		if(!(selectedItem is LevelChapterModel))
		{
			return string.Empty;
		}

		LevelChapterModel selectedChapterItem = selectedItem as LevelChapterModel;

		if (fragmentUnlock)
		{
			return selectedChapterItem.NestLevelChapterData.FragmentPrice.ToString("#");
		}
		else
		{
			ProductData product = GameDataSet.Instance.GetProductData(selectedChapterItem.NestLevelChapterData.ProductID);
			return product.defaultPrice.ToString("0.00");
		}
	}

	/// <summary>
	/// Checks run in this order. A non-level chapter gives an empty string, and a coming-soon
	/// chapter gives "$0.00". A money price uses the store's localized string when a store exists
	/// and returns one. Otherwise it falls back to format 964 with the currency symbol and the
	/// default price. A fragment price uses the Payment_Format_NoDesc format with the diamond icon
	/// name.
	/// </summary>
	string GetLocalizedCost(bool fragmentUnlock)
	{
		if (!(selectedItem is LevelChapterModel))
		{
			return string.Empty;
		}
		LevelChapterModel selectedChapterItem = selectedItem as LevelChapterModel;

		string currencyIcon = PlayerCharacter.GetLocalizedCurrencySymbol();
		string originalFormat = Localization.Instance.Get(964);

		if (selectedChapterItem.NestLevelChapterData.IsComingSoon)
		{
			return "$0.00";
		}

		ServiceProviderManager storeManger = ServiceProviderManager.Instance;
		if((storeManger != null) && (fragmentUnlock == false))
		{
			string str = storeManger.GetLocalizedPriceString(selectedChapterItem.NestLevelChapterData.ProductID);
			if (string.IsNullOrEmpty(str))
			{
				return string.Format(originalFormat, currencyIcon, GetUnlockPriceDesc(fragmentUnlock));
			}
			return str;
		}
		else
		{
			if (!fragmentUnlock)
			{
				return string.Format(originalFormat, currencyIcon, GetUnlockPriceDesc(fragmentUnlock));
			}
			
			string localizedFormatStr = "Payment_Format_NoDesc";
			string format = Localization.Instance.Get(localizedFormatStr);
			string iconName = PlayerCharacter.ConvertMoneyTypeToIconName(CurrencyType.Diamond);

			return string.Format(format, iconName, GetUnlockPriceDesc(fragmentUnlock));
		}
	}

	/// <summary>
	/// Only a chapter still in the Locked state sends a request. The fragment price is paid in
	/// Diamond, and OnReplyUnlockChapterEvent handles the reply.
	/// </summary>
	void FragmentUnlockAction()
	{
		if(selectedItem.UnlockState != LevelUnlockState.Locked)
		{
			return;
		}

		ClientService.Instance.ServerService.UnlockChapter(selectedItem.ChapterID, CurrencyType.Diamond);
	}

	/// <summary>
	/// The same guard as the fragment purchase, but the chapter is paid for in CNY.
	/// </summary>
	void MoneyUnlockAction()
	{
		if (selectedItem.UnlockState != LevelUnlockState.Locked)
		{
			return;
		}

		ClientService.Instance.ServerService.UnlockChapter(selectedItem.ChapterID, CurrencyType.CNY);
	}

	/// <summary>
	/// Also serves as the cancel command. After a successful purchase it disables input and plays
	/// the unlock event for the selected chapter.
	/// </summary>
	void ExitUnlockChaperPanel()
	{
		MessageBoxManager.Instance.Close("UnlockChapterMessageBox", true);

		if (markNewChapterUnlocked)
		{
			markNewChapterUnlocked = false;
            InstanceManager.Instance.eventSystem.SetActive(false);
            selectedItem.UnlockEvent.Invoke(true);
		}
	}

	#endregion

	#region Method Names Called By OutSide

	/// <summary>
	/// Both backing fields are reset to -1 so that both setters see a change even when the index is
	/// the same as before. For example, calling UpdateData(3) while already on 3 still re-selects
	/// the chapter and re-checks it for unlock. The selecting index is set first so that
	/// selectedItem is up to date.
	/// </summary>
	public void UpdateData(int index)
	{
		selectedItemIndex = -1;
		selectingItemIndex = -1;

		SelectingItemIndex = index;
		SelectedItemIndex = index;
	}


    /// <summary>
    /// Opens the introduction from a contents view. Because the flag is set, confirming in the
    /// introduction will only close it.
    /// </summary>
    public void EnterIntroductionWithoutEnterLevelNode()
    {
        EnterIntroduction();
        fromContents = true;
    }
    /// <summary>
    /// Bound to the introduction's confirm button. It enters the level node panel unless the
    /// introduction was opened from contents, then closes the introduction and clears the flag.
    /// </summary>
    void IntroductionEnterLevelNode()
    {
        if(fromContents == false)
        {
            EnterLevelNodePanel(selectedItem);
        }
        CloseIntroduction();

        fromContents = false;
    }

    #endregion
}

/*
 * Shows modal message boxes from a fixed set of panels and reports which button the user pressed.
 * Each panel GameObject gets a MessageBoxViewModel, keyed by the panel's name. Open copies
 * MessageBoxArgs into that view model, opens the panel through ScreenManager or ScreenManagerEx,
 * and pushes the name on msgboxNameStack. A Yes or No click goes from the view model's
 * ClosingCallback to ClosingMessageBox, which closes the box and delivers the result. Boxes can
 * also be queued with PendingOpen; Update shows them one at a time, lowest priority value first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Gravity.DataBinding;

/// <summary>
/// Bindable state for one message box panel. The setters go through SetProperty with the property's
/// name so bound UI can follow changes. YesCommand and NoCommand call ClickYes and ClickNo.
/// </summary>
public class MessageBoxViewModel : BindableObject
{
    public System.Action<object, MessageBoxResult> ClosingCallback;

    /// <summary>
    /// Set in Start to the MessageBoxItem that owns this view model. It is passed back through
    /// ClosingCallback so the manager knows which box was answered.
    /// </summary>
    public object owner;

    string noText;
    string yesText;
    string titleText;
    string messageText;

    string iconName;
    string frameBgName;
    string iconBgName;

    string iconObjectName;
    string iconObjectDesc;

    string level;
    string count;

    int clickYesButton;

    public int ClickYesButton
    {
        get { return clickYesButton; }
        set
        {
            SetProperty(ref clickYesButton, value, "ClickYesButton");
        }
    }

    public string NoText
    {
        get { return noText; }
        set
        {
            SetProperty(ref noText, value, "NoText");
        }
    }

    public string YesText
    {
        get { return yesText; }
        set
        {
            SetProperty(ref yesText, value, "YesText");
        }
    }

    public string TitleText
    {
        get { return titleText; }
        set
        {
            SetProperty(ref titleText, value, "TitleText");
        }
    }

    public string MessageText
    {
        get { return messageText; }
        set
        {
            SetProperty(ref messageText, value, "MessageText");
        }
    }

    public string FrameBgName {
        get { return frameBgName; }
        set {
            SetProperty(ref frameBgName, value, "FrameBgName");
        }
    }

	public string IconBgName{
		get { return iconBgName; }
		set {
            SetProperty(ref iconBgName, value, "IconBgName");
		}
	}

	public string IconName{
		get { return iconName; }
		set {
            SetProperty(ref iconName, value, "IconName");
		}
	}

    public string IconObjectName
    {
        get { return iconObjectName; }
        set
        {
            SetProperty(ref iconObjectName, value, "IconObjectName");
        }
    }

    public string IconObjectDesc
    {
        get { return iconObjectDesc; }
        set
        {
            SetProperty(ref iconObjectDesc, value, "IconObjectDesc");
        }
    }

    public string Level
    {
        get { return level; }
        set
        {
            SetProperty(ref level, value, "Level");
        }
    }

    public string Count
    {
        get { return count; }
        set
        {
            SetProperty(ref count, value, "Count");
        }
    }

    ICommand noCommand;

    public ICommand NoCommand
    {
        get { return noCommand; }
        private set
        {
            SetProperty(ref noCommand, value, "NoCommand");
        }
    }

    ICommand yesCommand;

    public ICommand YesCommand
    {
        get { return yesCommand; }
        private set
        {
            SetProperty(ref yesCommand, value, "YesCommand");
        }
    }

    public MessageBoxViewModel()
    {
        NoCommand = new RelayCommand(ClickNo);
        YesCommand = new RelayCommand(ClickYes);
    }
		
	/// <summary>
	/// Plays the confirm sound before reporting Yes. ClickNo reports No without a sound. Both do
	/// nothing beyond that when no ClosingCallback is set.
	/// </summary>
	public void ClickYes ()
	{
        ClickYesButton++;
        ClickYesButton = 0;
        PlayConfirmAudio();
        if (ClosingCallback != null)
            ClosingCallback (owner, MessageBoxResult.Yes);
	}

	public void ClickNo (){
        if (ClosingCallback != null)
            ClosingCallback (owner, MessageBoxResult.No);
	}

    void PlayConfirmAudio()
    {
        if (GameAudioManager.GetInstance())
            GameAudioManager.GetInstance().PlaySingleAudio(AudioName.Confirm);
    }
}

public class MessageBoxManager : MonoBehaviour
{
    /// <summary>
    /// Links a panel, its view model and the callback for the box currently shown on it. OpenState
    /// and CloseState are raised by Open and Close; outside code subscribes through
    /// RegisterStateEvent.
    /// </summary>
    public class MessageBoxItem
    {
        public GameObject panel;
        public MessageBoxViewModel viewModel;
        public System.Action<MessageBoxResult> resultCallback;

        internal event System.Action OpenState;
        internal event System.Action CloseState;

        public void OnOpenState()
        {
            if (OpenState != null)
                OpenState();
        }

        public void OnCloseState()
        {
            if (CloseState != null)
                CloseState();
        }
    }

    /// <summary>
    /// Open copies every field into the view model. Any field left unset becomes null there, which
    /// clears text left over from a previous showing.
    /// </summary>
    public class MessageBoxArgs
    {
        public string noText;
        public string yesText;
        public string titleText;
        public string messageText;
        public string frameBgName;
        public string iconBgName;
        public string iconName;
        public string level;
        public string count;
        public string iconObjectName;
        public string iconObjectDesc;
        public System.Action<MessageBoxResult> resultCallback;
    }

    public class MessageBoxPendingItem:System.IComparable
    {
        public string messageBoxName;
        public MessageBoxArgs args;
        public int priority;

        public MessageBoxPendingItem(string name, MessageBoxArgs args)
        {
            this.messageBoxName = name;
            this.args = args;
            this.priority = 0;
        }

        public MessageBoxPendingItem(string name, MessageBoxArgs args, int priority)
        {
            this.messageBoxName = name;
            this.args = args;
            this.priority = priority;
        }

        /// <summary>
        /// Orders by priority, smallest first. Update sorts the queue with this, so priority 0 is
        /// shown before priority 5. Equal priorities keep no guaranteed order, because List.Sort is
        /// not stable.
        /// </summary>
        public int CompareTo(object obj)
        {
            MessageBoxPendingItem item = obj as MessageBoxPendingItem;
            if(this.priority < item.priority)
            {
                return -1;
            }
            else if(this.priority > item.priority)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }
    }

    /// <summary>
    /// While true, Update opens nothing from the queue. PendingOpen still adds items, and they wait
    /// until it is false again.
    /// </summary>
    public bool pasue = false;

    /// <summary>
    /// True routes panels to ScreenManagerEx by GameObject name. False routes them to ScreenManager
    /// by GameObject reference.
    /// </summary>
    public bool useEx = false;

    public GameObject[] messageBoxList;

    /// <summary>
    /// A queued item stays in this list while it is on screen. Only ClosePending removes it.
    /// </summary>
    List<MessageBoxPendingItem> messageBoxPendingList;
    /// <summary>
    /// Not null while a queued box is shown. That blocks Update from opening the next one.
    /// </summary>
    MessageBoxPendingItem curPendingMsgBoxItem;

    Dictionary<string, MessageBoxItem> nameDictionary;

    /// <summary>The names of the message boxes that appear on the interface</summary>
    Stack<string> msgboxNameStack;

    /// <summary>
    /// Name of the most recently opened box still on the stack, or null when none is open.
    /// </summary>
    public string CurrentOpenMSG
    {
        get
        {
            return msgboxNameStack.Count > 0 ? msgboxNameStack.Peek() : null;
        }
    }

    public Stack<string> MsgboxNameStack
    {
        get { return msgboxNameStack;}
    }

    static MessageBoxManager instance;

    /// <summary>MessageBoxManager instance</summary>
    public static MessageBoxManager Instance {
        // Falls back to a scene search when no instance is cached, for example after OnDisable
        // cleared it. Returns null, and logs, when there is no manager in the scene.
        get {
            if (!instance) {
                instance = FindObjectOfType (typeof(MessageBoxManager)) as MessageBoxManager;
                if (!instance) {
                    Debug.Log ("Can not find MessageBoxManager instance");
                }
            }
            return instance;
        }
    }

    private void OnDisable()
    {
        instance = null;
    }

    /// <summary>
    /// Hides every panel and builds the name lookup. Dictionary.Add throws if two panels share a
    /// GameObject name.
    /// </summary>
    void Awake()
    {
        instance = this;

        messageBoxPendingList = new List<MessageBoxPendingItem>();
        msgboxNameStack = new Stack<string>();

        foreach (var go in messageBoxList) {
            go.SetActive (false);
        }

        nameDictionary = new Dictionary<string, MessageBoxItem> ();
        foreach (var go in messageBoxList) {
            var mi = new MessageBoxItem () {
                panel = go,
                viewModel = new MessageBoxViewModel ()
            };
            nameDictionary.Add (go.name, mi);
        }
    }

    /// <summary>
    /// Binds each panel's IDataContext to its view model and hooks Yes/No back to
    /// ClosingMessageBox. The early return stops the loop, so this panel and every later one stay
    /// unwired.
    /// </summary>
    private void Start()
    {
        foreach (var go in messageBoxList) {
            var mi = nameDictionary [go.name];
            var dc = go.GetComponent<IDataContext>();
            if(dc == null)
            {
                Debug.LogError("MessageBox need data context");
                return;
            }
            dc.Source = mi.viewModel;
            mi.viewModel.ClosingCallback = new System.Action<object, MessageBoxResult>(ClosingMessageBox);
            mi.viewModel.owner = mi;
        }
    }

    void OnDestroy () {
    }

    /// <summary>
    /// A box with no resultCallback is ignored: its panel stays open. The callback is cleared
    /// before the panel closes and before it is invoked, so a second click delivers nothing. This
    /// path closes through ClosePending, so msgboxNameStack and curPendingMsgBoxItem are updated.
    /// </summary>
    private void ClosingMessageBox(object owner, MessageBoxResult result)
    {
        var mi = owner as MessageBoxItem;

        if (mi.resultCallback == null)
            return;

        var callback = mi.resultCallback;

        mi.resultCallback = null;

        ClosePending (mi.panel.name, false);
        callback (result);
    }

    /// <summary>
    /// Opens at most one queued box at a time. With queued priorities 5, 0 and 2, the sort puts 0
    /// first and that box opens. The others wait until ClosePending clears curPendingMsgBoxItem.
    /// </summary>
    void Update()
    {
        if (pasue)
            return;
        
        if (messageBoxPendingList == null || messageBoxPendingList.Count < 1)
            return;
        
        if (curPendingMsgBoxItem != null)
            return;

        messageBoxPendingList.Sort();
        curPendingMsgBoxItem = messageBoxPendingList[0];
        Open(curPendingMsgBoxItem.messageBoxName, curPendingMsgBoxItem.args);
    }

    public MessageBoxItem GetMessageBoxItem(string name)
    {
        MessageBoxItem mi;
        nameDictionary.TryGetValue(name, out mi);
        return mi;
    }

    /// <summary>
    /// Null or empty names are dropped. Nothing removes duplicates, so the same box can be queued
    /// more than once.
    /// </summary>
    public void PendingOpen(string messageBoxName, MessageBoxArgs args, int priority = 0)
    {
        if (string.IsNullOrEmpty (messageBoxName))
            return;
        messageBoxPendingList.Add(new MessageBoxPendingItem(messageBoxName, args, priority));
    }

    public void Open(string messageBoxName)
    {
        Open(messageBoxName, new MessageBoxArgs());
    }

    /// <summary>
    /// args must not be null. An unknown name is logged and nothing opens. The name is pushed even
    /// if already on the stack.
    /// </summary>
    public void Open(string messageBoxName, MessageBoxArgs args)
    {
        var mi = GetMessageBoxItem (messageBoxName);
        if (mi == null) {
            Debug.LogError ("Invalid message box name " + messageBoxName);
            return;
        }

        // Replaces any callback left from an earlier, unanswered opening of the same box, so that
        // earlier caller is never told the result.
        mi.resultCallback = args.resultCallback;

        var vm = mi.viewModel;
        vm.TitleText = args.titleText;
        vm.MessageText = args.messageText;
        vm.YesText = args.yesText;
        vm.NoText = args.noText;
        vm.FrameBgName = args.frameBgName;
        vm.IconBgName = args.iconBgName;
        vm.IconName = args.iconName;
        vm.Level = args.level;
        vm.Count = args.count;
        vm.IconObjectName = args.iconObjectName;
        vm.IconObjectDesc = args.iconObjectDesc;
        // Open-state handlers run after the view model is filled but before the panel is opened.
        mi.OnOpenState ();

        if(useEx)
        {
            ScreenManagerEx.Instance.OpenPanel (mi.panel.name);
        }else
        {
            ScreenManager.Instance.OpenPanel (mi.panel);
        }
        msgboxNameStack.Push(messageBoxName);
    }

    /// <summary>
    /// With isCallback true, a pending callback receives Cancel and is cleared, so it cannot fire
    /// twice. With false, the box closes without telling the caller.
    /// </summary>
    public void Close(string messageBoxName, bool isCallback = true)
    {
        var mi = GetMessageBoxItem (messageBoxName);
        if (mi == null) {
            Debug.LogError ("Invalid message box name " + messageBoxName);
            return;
        }

        if (isCallback) {
            if (mi.resultCallback != null) {
                
                mi.resultCallback (MessageBoxResult.Cancel);
                mi.resultCallback = null;
            }
        } 

        mi.OnCloseState ();

        if(useEx)
        {
            ScreenManagerEx.Instance.ClosePanel (mi.panel.name);
        }else
        {
            ScreenManager.Instance.ClosePanel (mi.panel);
        }

        // Pops only when this box is on top. Otherwise the error is logged and the stack is left
        // unchanged.
        if (msgboxNameStack.Count == 0)
            return;

        string name = msgboxNameStack.Peek();
        if (name == messageBoxName)
            msgboxNameStack.Pop();
        else
            Debug.LogError("The message box is not on the top of the stack :"+messageBoxName);
    }

    /// <summary>
    /// Same as Close. If this was the queued box on screen, it also removes it from the queue and
    /// frees Update to open the next one.
    /// </summary>
    public void ClosePending(string messageBoxName, bool isCallback = true)
    {
        Close(messageBoxName, isCallback);

        if (curPendingMsgBoxItem == null || curPendingMsgBoxItem.messageBoxName != messageBoxName)
            return;

        if (messageBoxPendingList != null && messageBoxPendingList.Count > 0)
        {
            messageBoxPendingList.Remove(curPendingMsgBoxItem);
        }

        curPendingMsgBoxItem = null;
    }

    /// <summary>
    /// Prefers the queued box on screen over the stack top. Does nothing when the stack is empty.
    /// </summary>
    public void CloseCurrentMessagebox(bool isCallback = true)
    {
        if (msgboxNameStack.Count == 0)
            return;
        if(curPendingMsgBoxItem != null)
        {
            ClosePending (curPendingMsgBoxItem.messageBoxName, isCallback);
        }else
        {
            string peek = msgboxNameStack.Peek ();

            Close (peek, isCallback);
        }
    }

    /// <summary>
    /// Handlers accumulate. Registering the same delegate twice makes it run twice, and each
    /// Unregister removes one copy.
    /// </summary>
    public void RegisterStateEvent (string name, System.Action open, System.Action close)
    {
        MessageBoxItem mi;
        if(!nameDictionary.TryGetValue(name, out mi))
        {
            Debug.LogError("Unknown panel state "+name);
            return;
        }
        mi.OpenState += open;
        mi.CloseState += close;
    }

    public void UnregisterStateEvent(string name, System.Action open, System.Action close)
    {
        MessageBoxItem mi;
        if(!nameDictionary.TryGetValue(name, out mi))
        {
            Debug.LogError("Unknown panel state "+name);
            return;
        }
        mi.OpenState -= open;
        mi.CloseState -= close;
    }
}

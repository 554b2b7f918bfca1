/*
 * Builds test data for a paged level list: pageNumber pages of nodePerPage LevelNode items. The
 * current page's nodes are exposed through a bindable ObservableList registered with
 * BindingManager as "BookTest". BookController's prepare events move CurrentPageIndex by one and
 * refill that list, so the list changes between the controller's two snapshots.
 */
using System.Collections.Generic;
using Gravity.DataBinding;
using UnityEngine;

public class BookControllerTest : BindableMonoBehaviour 
{
    /// <summary>
    /// Bindable list item; each setter notifies under the property's own name through SetProperty.
    /// </summary>
    public class LevelNode : BindableObject
    {
        private string levelName;

        private int nodeStarNumber;

        private ICommand selectCommand;

        public string LevelName
        {
            get { return levelName; }
            set
            {
                SetProperty(ref levelName, value, "LevelName");
            }
        }

        public int NodeStarNumber
        {
            get { return nodeStarNumber; }
            set
            {
                SetProperty(ref nodeStarNumber, value, "NodeStarNumber");
            }
        }

        public ICommand SelectCommand
        {
            get { return selectCommand; }
            set
            {
                SetProperty(ref selectCommand, value, "SelectCommand");
            }
        }
    }

    public class Page
    {

        public List<LevelNode> nodeList;
    }

    public int pageNumber = 3;

    public int nodePerPage = 20;

    private List<Page> pageList;

    private ObservableList<LevelNode> levelNodeList;

    public ObservableList<LevelNode> LevelNodeList
    {
        get
        {
            return this.levelNodeList;
        }

        set
        {
            this.SetProperty(ref this.levelNodeList, value, "LevelNodeList");
        }
    }

    private int currentPageIndex;

    public int CurrentPageIndex
    {
        get
        {
            return this.currentPageIndex;
        }

        set
        {
            this.SetProperty(ref this.currentPageIndex, value, "CurrentPageIndex");
        }
    }

    private void Start()
    {
        // Subscribes before InitData, but the events can only fire once a turn starts, after the
        // data exists.
        BookController.Instance.PrepareNextPage += this.OnPrepareNextPage;
        BookController.Instance.PreparePreviousPage += this.OnPreparePreviousPage;
        this.InitData();

        BindingManager.Instance.AddSource(this, "BookTest");
    }

    private void OnDestroy()
    {
        BindingManager.Instance.RemoveSource(this);
    }

    private void OnPrepareNextPage()
    {
        int pageIndex = this.currentPageIndex + 1;
        this.SelectPage(pageIndex);
    }

    private void OnPreparePreviousPage()
    {
        int pageIndex = this.currentPageIndex - 1;
        this.SelectPage(pageIndex);
    }

    public void SelectNode(LevelNode node)
    {
        Debug.LogFormat("SelectNode {0}", node.LevelName);
    }

    /// <summary>
    /// CurrentPageIndex is set before indexing, so an index outside 0..pageNumber-1 (next from the
    /// last page, previous from page 0) changes the property, then throws from the List indexer and
    /// leaves levelNodeList unchanged. Clear followed by AddRange refills the same bound list
    /// instead of assigning a new one.
    /// </summary>
    public void SelectPage(int pageIndex)
    {
        Debug.LogFormat("SelectPage {0}", pageIndex);

        CurrentPageIndex = pageIndex;

        Page page = this.pageList[pageIndex];
        this.levelNodeList.Clear();
        this.levelNodeList.AddRange(page.nodeList);
    }

    /// <summary>
    /// Names come from one counter running across pages, zero-padded to two digits: with 20 per
    /// page, page 1 starts at "20", and past 99 three digits appear. Random.Range with int bounds
    /// excludes the max, so stars are 0 to 3.
    /// </summary>
    private void InitData()
    {
        this.pageList = new List<Page>();
        this.levelNodeList = new ObservableList<LevelNode>();

        int nodeIndex = 0;
        for (int i = 0; i < this.pageNumber; i++)
        {
            Page page = new Page();
            page.nodeList = new List<LevelNode>();

            for (int j = 0; j < this.nodePerPage; j++)
            {
                LevelNode node = new LevelNode();
                node.LevelName = string.Format("{0:D2}", nodeIndex++);
                node.NodeStarNumber = Random.Range(0, 4);
                // node is declared inside the loop, so each lambda captures its own node.
                node.SelectCommand = new RelayCommand(() =>
                    {
                        this.SelectNode(node);
                    },
                    null);

                page.nodeList.Add(node);
            }

            this.pageList.Add(page);
        }

        // Fills levelNodeList with page 0 before Start registers this object as a binding source.
        this.SelectPage(0);
    }
}

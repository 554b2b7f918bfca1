/*
 * Stands in for a platform store and service layer by giving fixed answers. It reports itself
 * ready and allows every purchase. It prices products from the default prices in the collection
 * passed to Setup, and rating, forum, recording and restore do nothing. Setup must run before
 * Purchase or any price query, because those read the listener and collection it stores. A
 * purchase is not answered inside Purchase: the success callback is queued and delivered from a
 * later Update, so callers get it on a later frame, as with a real store.
 */
using Gravity.DOB;
using UnityEngine;

namespace Gravity.Platform
{
    public class DummyServiceProvider : MonoBehaviour , IServiceProvider
    {

        private static DummyServiceProvider instance;

        /// <summary>
        /// Creates the provider on first access. Unity's overloaded bool test also treats a
        /// destroyed instance as missing, so in that case a new GameObject is made.
        /// </summary>
        public static DummyServiceProvider Instance
        {
            get
            {
                if (!instance)
                {
                    instance = CreateInstance();
                }
                return instance;
            }
        }

        private static DummyServiceProvider CreateInstance()
        {
            GameObject obj = new GameObject("DummyServiceProvider");
            DummyServiceProvider provider = obj.AddComponent<DummyServiceProvider>();
            return provider;
        }

        /// <summary>
        /// 服务是否已准备好
        /// </summary>
        public bool IsReady
        {
            get { return true; }
        }

        private IServiceProviderListener listener;
        private ProductDataCollection productCollection;
        /// <summary>
        /// Holds at most one queued callback. A second Purchase before the next Update replaces the
        /// first, so only the last purchase is reported.
        /// </summary>
        private System.Action pendingAction;

        private bool enableDebug = false;

        void Awake()
        {
            Debug.Log("Created DummyServiceProvider");
            // Keeps the provider alive across scene loads so the lazily created instance stays
            // reusable.
            DontDestroyOnLoad(this.gameObject);
        }

        // Update is called once per frame
        void Update()
        {
            // Runs the queued callback once, on the first frame after Purchase queued it.
            if (pendingAction != null)
            {
                pendingAction();
                pendingAction = null;
            }
        }



        /// <summary>
        /// 安装供应商
        /// </summary>
        public void Setup(IServiceProviderListener listener, ProductDataCollection collection)
        {
            this.listener = listener;
            this.productCollection = collection;

        }
        /// <summary>
        /// 初始化供应商服务
        /// </summary>
        public void Initialize()
        {

        }


        public bool CanPurchase(string productID)
        {
            return true;
        }

        public void Purchase(PurchaseArgs args)
        {
            if (listener == null)
            {
                Debug.LogWarning("Listener is null");
                return;
            }
            if (enableDebug)
            {
                Debug.LogFormat("DummyStore purchase product {0}", JsonExtension.ToJson(args));
            }
            // The closure captures args; the listener is called when Update runs it, not during
            // Purchase.
            pendingAction = () => { listener.OnPurchaseSucceeded(args); };
        }



        /// <summary>
        /// 评分
        /// </summary>
        public void RateGame()
        {

        }
        /// <summary>
        /// 显示论坛
        /// </summary>
        public void ShowForum()
        {

        }

        /// <summary>
        /// 录制视频
        /// </summary>
        public void StartRecord()
        {

        }
        public void StopRecording()
        {

        }


        /// <summary>
        /// 恢复我的购买
        /// </summary>
        public void RestorePurchases()
        {

        }

        /// <summary>
        /// 获取本地商品价格
        /// </summary>
        public string GetLocalizedPriceString(string productID)
        {
            ProductData data = productCollection.GetProductDataByProductID(productID);
            // Formats with two decimals, so a default price of 2 gives "$ 2.00" and 0.5 gives "$
            // 0.50". The decimal separator follows the current culture.
            var priceString = string.Format("$ {0:F2}", data.defaultPrice);
            return priceString;
        }

        /// <summary>
        /// 获取本地化货币代码
        /// </summary>
        public string GetLocalizedCurrencyCode(string productID)
        {
            ProductData data = productCollection.GetProductDataByProductID(productID);
            // The code is fixed to "USD" for every product.
            var priceString = "USD";
            return priceString;
        }

        /// <summary>
        /// 获取本地化价格
        /// </summary>
        public decimal GetLocalizedPrice(string productID)
        {
            ProductData data = productCollection.GetProductDataByProductID(productID);
            // Returns the collection's default price unchanged, without any conversion.
            decimal price = data.defaultPrice;
            return price;
        }

        /// <summary>
        /// 退出游戏
        /// </summary>
		public void ExitGame()
		{
			// Application.Quit has no effect when running in the editor.
			Application.Quit();
		}



    }
}

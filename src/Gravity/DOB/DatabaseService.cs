using System;
using System.IO;
using Newtonsoft.Json.Converters;
using UnityEngine;

namespace Gravity.DOB
{
	/// <summary>
	/// Database Service
	/// </summary>
	public class DatabaseService
	{
		/// <summary>
		/// Data for create new save file
		/// </summary>
		private NewUserData        newUserData;

		/// <summary>
		/// Player document
		/// </summary>
		internal Player            playerDoc;

		/// <summary>
		/// Inventory document
		/// </summary>
		internal Inventory         inventoryDoc;

		/// <summary>
		/// State Document
		/// </summary>
		internal State             stateDoc;

		/// <summary>
		/// Version Document
		/// </summary>
		internal Version           versionDoc;

		/// <summary>
		/// Is save player
		/// </summary>
		private bool               savePlayer;

		/// <summary>
		/// Is save inventory
		/// </summary>
		private bool               saveInventory;

		/// <summary>
		/// Is save state
		/// </summary>
		private bool               saveState;

		/// <summary>
		/// Is save version
		/// </summary>
		private bool               saveVersion;

		/// <summary>
		/// Worker thread for save documents
		/// </summary>
		private WorkerThread       worker;

		/// <summary>
		/// The service of encryption/decryption
		/// </summary>
		private EncryptionService  encryptionService;

		/// <summary>
		/// Enum converter
		/// </summary>
		private StringEnumConverter enumConverter;

		/// <summary>
		/// Game save manager
		/// </summary>
		private GameSaveManager gameSaveManager;

		/// <summary>
		/// Diagnose save time
		/// </summary>
		private System.Diagnostics.Stopwatch sw;

		/// <summary>
		/// Print debug informations
		/// </summary>
		private bool enableDebug = false;


		#region Document Path

		/// <summary>
		/// Player save path
		/// </summary>
		public readonly string PlayerDocPath;

		/// <summary>
		/// Inventory save path
		/// </summary>
		public readonly string InventoryDocPath;

		/// <summary>
		/// State save path
		/// </summary>
		public readonly string StateDocPath;

		/// <summary>
		/// Version save path
		/// </summary>
		public readonly string VersionDocPath;

		#endregion

		/// <summary>
		/// Private so the only instance comes from Nested. Building it reads
		/// Application.persistentDataPath and EncryptionService.Instance, so first access to
		/// Instance belongs on Unity's main thread. Building it also starts the save worker.
		/// </summary>
		private DatabaseService()
		{
			// Init save file path
			PlayerDocPath      = string.Format("{0}/{1}", Application.persistentDataPath, "Player.json");
			InventoryDocPath   = string.Format("{0}/{1}", Application.persistentDataPath, "Inventory.json");
			StateDocPath       = string.Format("{0}/{1}", Application.persistentDataPath, "State.json");
			VersionDocPath     = string.Format("{0}/{1}", Application.persistentDataPath, "Version.json");

			// Init save file converter
			enumConverter      = new StringEnumConverter();
			gameSaveManager    = new GameSaveManager();

			// Init save file encryption/decryption service
			encryptionService  = EncryptionService.Instance;
			sw                 = new System.Diagnostics.Stopwatch();

			// Init worker thread
			worker             = new WorkerThread(SaveDocuments);
			worker.Start();
		}

		public static DatabaseService Instance
		{
			get { return Nested.instance; }
		}

		public void Shutdown()
		{
			worker.Stop();
		}

		/// <summary>
		/// Holds the single DatabaseService, built by the static field initializer on first use.
		/// </summary>
		class Nested
		{
			internal static readonly DatabaseService instance = new DatabaseService();
		}

		/// <summary>
		/// Load documents
		/// </summary>
		public bool Load()
		{
			if (enableDebug)
			{
				UnityEngine.Debug.LogFormat("Save path: {0}", Application.persistentDataPath);
			}

			// The return value is true when fresh NewUserData documents replaced the save, and
			// false when the saved files loaded.
			bool createNewSaveFile = true;
			if (VerifyFile())
			{
				// load save file data
				if (LoadData())
				{
					createNewSaveFile = false;
				}
				else
				{
					if (enableDebug)
					{
						UnityEngine.Debug.LogFormat("Load data failed");
					}
				}
			}

			if (createNewSaveFile)
			{
				if (enableDebug)
				{
					UnityEngine.Debug.Log("Create new save files.");
				}

				// create new save file
				newUserData = DataManager.Instance.Load<NewUserData>("Local/NewUserData");
				
				// All four documents are flagged dirty. The worker then writes them as a new save,
				// in SaveDocuments order rather than this order.
				versionDoc         = newUserData.version;
				playerDoc          = newUserData.player;
				inventoryDoc       = newUserData.inventory;
				stateDoc           = newUserData.state;
				
				Update(versionDoc);
				Update(playerDoc);
				Update(inventoryDoc);
				Update(stateDoc);
			}

			return createNewSaveFile;
		}

		/// <summary>
		/// Verify save file
		/// </summary>
		private bool VerifyFile()
		{
			// A document counts as present if either its main file or its "_" backup exists. Any
			// document missing both means a new save.
			if (!File.Exists(VersionDocPath)
				&& !File.Exists(GetBackupPath(VersionDocPath)))
			{
				if (enableDebug)
				{
					UnityEngine.Debug.LogFormat("File {0} not exist", VersionDocPath);
				}
				return false;
			}

			if (!File.Exists(PlayerDocPath)
				&& !File.Exists(GetBackupPath(PlayerDocPath)))
			{
				if (enableDebug)
				{
					UnityEngine.Debug.LogFormat("File {0} not exist", PlayerDocPath);
				}
				return false;
			}

			if (!File.Exists(InventoryDocPath)
				&& !File.Exists(GetBackupPath(InventoryDocPath)))
			{
				if (enableDebug)
				{
					UnityEngine.Debug.LogFormat("File {0} not exist", InventoryDocPath);
				}
				return false;
			}

			if (!File.Exists(StateDocPath)
				&& !File.Exists(GetBackupPath(StateDocPath)))
			{
				if (enableDebug)
				{
					UnityEngine.Debug.LogFormat("File {0} not exist", StateDocPath);
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Load save data
		/// </summary>
		private bool LoadData()
		{
			try
			{
				versionDoc               = LoadFromJson<Version>(VersionDocPath);
				if (versionDoc == null)
				{
					return false;
				}

				// compare save version
				if (!string.Equals(versionDoc.saveVersion, "1.0.3"))
				{
					// Any stored version other than "1.0.3" goes through UpgradeSave, and its
					// result becomes the load result. A false result makes Load start a new save.
					return UpgradeSave();
				}

				playerDoc                = LoadFromJson<Player>(PlayerDocPath);
				inventoryDoc             = LoadFromJson<Inventory>(InventoryDocPath);
				stateDoc                 = LoadFromJson<State>(StateDocPath);

				// One unreadable document fails the whole load. Load then overwrites all four with
				// new user data.
				if (playerDoc    == null
					|| inventoryDoc == null
					|| stateDoc     == null)
				{
					return false;
				}
				return true;
			}
			catch(Exception)
			{
				// Decrypt or parse exceptions are treated like a missing save, so Load falls back
				// to a new save.
				UnityEngine.Debug.LogWarning("Save file corrupted");
				return false;
			}
		}

		/// <summary>
		/// Load save file
		/// </summary>
		public T LoadFromJson<T>(string path)
		{
			// Tries the main file first, then the backup. Returns default(T) (null for these
			// document classes) when neither exists or yields data.
			T data = TryLoadFromJson<T>(path);
			if (data != null)
			{
				return data;
			}

			// load data from backup file if save file corrupted
			string tempPath = GetBackupPath(path);
			data = TryLoadFromJson<T>(tempPath);
			if (data != null)
			{
				// restore the unreadable save file from the good backup
				File.Copy(tempPath, path, true);
				return data;
			}

			return default(T);
		}

		private T TryLoadFromJson<T>(string path)
		{
			if (!File.Exists(path))
			{
				return default(T);
			}

			return SaveHelper.Load<T>(path, encryptionService);
		}

		/// <summary>
		/// Save to json file
		/// </summary>
		public void SaveToJson(object obj, string path)
		{
			// The current file is copied over the old backup before the overwrite, so an
			// interrupted write still leaves the previous good copy in "_" form.
			if (File.Exists(path))
			{
				string tempPath = GetBackupPath(path);
				File.Copy(path, tempPath, true);
			}
			SaveHelper.Save(obj, path, encryptionService, enumConverter);
		}

		/// <summary>
		/// Get temp file name
		/// </summary>
		private string GetBackupPath(string path)
		{
			// Prefixes the file name with "_" in the same folder, e.g. ".../Player.json" becomes
			// ".../_Player.json".
			string tempPath = string.Format("{0}/_{1}", System.IO.Path.GetDirectoryName(path), System.IO.Path.GetFileName(path));
			return tempPath;
		}

		/// <summary>
		/// Upgrade save file
		/// </summary>
		private bool UpgradeSave()
		{
			if (enableDebug)
			{
				UnityEngine.Debug.LogFormat("UpgradeSave");
			}

			// update save version
			bool result = gameSaveManager.UpdateSave(versionDoc.saveVersion);
			if (result == false)
			{
				return false;
			}
			// The version is bumped only after UpdateSave succeeds. A failed upgrade leaves the
			// stored version unchanged.
			versionDoc.saveVersion = "1.0.3";
			Update(versionDoc);

			Update(playerDoc);
			Update(inventoryDoc);
			Update(stateDoc);

			return true;
		}

		/// <summary>
		/// Save documents
		/// </summary>
		private void SaveDocuments()
		{
			if (enableDebug)
			{
				sw.Reset();
				sw.Start();
			}

			// Each flag is cleared before its write, so an Update arriving during the write sets
			// it again for the next pass instead of being lost. Version is written last of the
			// four.
			if (savePlayer)
			{
				savePlayer = false;
				// reset dirty flags
				SaveToJson(playerDoc, PlayerDocPath);
			}

			if (saveInventory)
			{
				saveInventory = false;
				// reset dirty flags
				SaveToJson(inventoryDoc, InventoryDocPath);
			}

			if (saveState)
			{
				saveState = false;
				// reset dirty flags
				SaveToJson(stateDoc, StateDocPath);
			}

			if (saveVersion)
			{
				saveVersion = false;
				// reset dirty flags
				SaveToJson(versionDoc, VersionDocPath);
			}

			if (enableDebug)
			{
				sw.Stop();
				UnityEngine.Debug.LogFormat("SaveDocuments cost: {0}ms", sw.Elapsed.TotalMilliseconds);
			}
		}

		/// <summary>
		/// Update player document
		/// </summary>
		public void Update(Player doc)
		{
			if (enableDebug)
			{
				UnityEngine.Debug.LogFormat("Update {0}", doc.GetType().Name);
			}

			// Only sets the dirty flag. The argument is used just for logging, and the playerDoc
			// field is what gets written.
			savePlayer = true;
			worker.DoWork();
		}

		/// <summary>
		/// Update inventory document
		/// </summary>
		public void Update(Inventory doc)
		{
			if (enableDebug)
			{
				UnityEngine.Debug.LogFormat("Update {0}", doc.GetType().Name);
			}

			saveInventory = true;
			worker.DoWork();
		}

		/// <summary>
		/// Update state document
		/// </summary>
		public void Update(State doc)
		{
			if (enableDebug)
			{
				UnityEngine.Debug.LogFormat("Update {0}", doc.GetType().Name);
			}

			saveState = true;
			worker.DoWork();
		}

		/// <summary>
		/// Update version document
		/// </summary>
		public void Update(Version doc)
		{
			if (enableDebug)
			{
				UnityEngine.Debug.LogFormat("Update {0}", doc.GetType().Name);
			}

			saveVersion = true;
			worker.DoWork();
		}

		/// <summary>
		/// Find player document
		/// </summary>
		public Player FindPlayer()
		{
			// Returns the live document. Changes persist only after a matching Update call.
			return playerDoc;
		}

		/// <summary>
		/// Find inventory document
		/// </summary>
		public Inventory FindInventory()
		{
			return inventoryDoc;
		}

		/// <summary>
		/// Find state document
		/// </summary>
		public State FindState()
		{
			return stateDoc;
		}
	}
}

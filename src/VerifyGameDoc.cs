// 检查游戏文档合法性，过滤掉不合法的版本
using System.IO;
using Gravity.DOB;
using Newtonsoft.Json.Converters;
using System.Security.Cryptography;
using UnityEngine;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// A startup ITask that first moves save files to the current encryption and then checks the saved
/// version. Progress jumps from 0 to 1 only when the check passes; otherwise the task stays
/// unfinished while a message box is shown.
/// </summary>
public class VerifyGameDoc : MonoBehaviour , ITask {
    private float progress;
    private bool done;
    private StringEnumConverter enumConverter;
    private EncryptionService encryptionService;
    private string VersionDocPath;
    public string messageBoxName;

    public float Progress {
        get {
            return progress;
        }
    }

    public bool IsDone {
        get {
            return done;
        }
    }

    private void Awake() {
        encryptionService = EncryptionService.Instance;
        // Save files live under persistentDataPath, and Version.json serves as the marker for both
        // the encryption check and the version check.
        VersionDocPath = string.Format("{0}/{1}", Application.persistentDataPath, "Version.json");
        enumConverter = new StringEnumConverter();
    }

    public void StartTask() {
        // Runs first so that the version document can be read with the current encryption below.
        CheckAndUpdateEncryption();
        if (!File.Exists(VersionDocPath)) {
            done = true;
            progress = 1;
            return;
        }

        Version document = SaveHelper.Load<Version>(VersionDocPath, encryptionService);
        string version = document.saveVersion;
        // The versions are compared as strings, not numbers; e.g. "1.0.4" sorts after "1.0.3" and
        // fails, while "1.0.3" itself passes.
        if (version.CompareTo("1.0.3") > 0) {
            // 不应该有这么高版本，可能是main branch带来的版本问题
            VerifyGameSaveDocFailed();
            // done is left false here, so the startup sequence keeps waiting on this task.
            return;
        }

        done = true;
        progress = 1;
    }

    private void VerifyGameSaveDocFailed() {
        MessageBoxManager.MessageBoxArgs arg = new MessageBoxManager.MessageBoxArgs();
        arg.titleText = Localization.Instance.Get(983); 
        arg.messageText =  Localization.Instance.Get(984); 
        arg.yesText = Localization.Instance.Get(985);
        arg.resultCallback = OnMessageBox;
        MessageBoxManager.Instance.Open(messageBoxName, arg);
    }
    
    private void OnMessageBox(MessageBoxResult result) {
        // 退出系统
        if (result == MessageBoxResult.Yes) {
            Application.Quit();
        }
        
        // The box is closed for every result, so an answer other than Yes dismisses it while this
        // task stays unfinished.
        MessageBoxManager.Instance.Close(messageBoxName, true);
    }
    
    // 检查加密算法的版本，如果有误则更新存档加密
    private void CheckAndUpdateEncryption() {
        if (!File.Exists(VersionDocPath)) {
            return;
        }
        
        // A document that loads with the current service means the files already use the current
        // encryption; null means they must be migrated or deleted.
        Version document = SaveHelper.Load<Version>(VersionDocPath, encryptionService);
        
        // 已经是最新的记录，直接返回
        if (document != null) {
            return;
        }
        
        string playerDocPath = string.Format("{0}/{1}", Application.persistentDataPath, "Player.json");
        string inventoryDocPath = string.Format("{0}/{1}", Application.persistentDataPath, "Inventory.json");
        string stateDocPath = string.Format("{0}/{1}", Application.persistentDataPath, "State.json");
        
        // 如果获取不到密码，那么之前的数据无法解密
        // 将所有数据的备份和存档删除，防止游戏直接崩溃
        SymmetricAlgorithm correctCodec = GetCorrectCodec();
        if (correctCodec == null) {
            Debug.Log("Failed to get legacy code, iv is changed.");
            // Each delete also removes the underscore-prefixed backup next to the file.
            DeleteDoc(VersionDocPath);
            DeleteDoc(playerDocPath);
            DeleteDoc(inventoryDocPath);
            DeleteDoc(stateDocPath);
            return;
        }
        
        Debug.Log("Success to get legacy code.");
        // 将所有存档用旧密码解密后，再用新密码加密进行存储
        // 更新Player，Inventory，State表及其备份
        UpdateDoc<Version>(VersionDocPath, correctCodec);
        UpdateDoc<Player>(playerDocPath, correctCodec);
        UpdateDoc<Inventory>(inventoryDocPath, correctCodec);
        UpdateDoc<State>(stateDocPath, correctCodec);
    }
    
    private byte[] GetIV(string password, string salt, int ivSize) {
        var saltByte = Encoding.UTF8.GetBytes(salt);
        // Derives ivSize bytes with PBKDF2 (Rfc2898DeriveBytes) from the password and the UTF-8
        // salt, so the same inputs always give the same IV.
        var derive = new Rfc2898DeriveBytes(password, saltByte);
        var result = derive.GetBytes(ivSize);
        return result;
    }
    
    private string GetBackupPath(string path) {
        string backupPath = string.Format("{0}/_{1}", Path.GetDirectoryName(path), Path.GetFileName(path));
        return backupPath;
    }
    
    // 删除会在下次启动时重新生成默认存档
    private void DeleteDoc(string path) {
        if (File.Exists(path)) {
            File.Delete(path);
        }

        string backupPath = GetBackupPath(path);
        if (File.Exists(backupPath)) {
            File.Delete(backupPath);
        }
    }
    
    /// <summary>
    /// 尝试获取本机符合版本的codec
    /// </summary>
    /// <returns>获取到的序列加密密钥，获取失败时返回null</returns>
    private SymmetricAlgorithm GetCorrectCodec() {
        List<string> codeList = new List<string>();
        // The device identifier is the only candidate, so the derived IV depends on the device;
        // empty entries are skipped below.
        codeList.Add(SystemInfo.deviceUniqueIdentifier);
        
        // The key is reused from the current codec; only the IV changes from one candidate to the
        // next.
        var aes = new AesManaged {
            Key = encryptionService.Codec.Key
        };
            
        // 可能有空记录，跳过空记录
        foreach (string code in codeList) {
            if (string.IsNullOrEmpty(code)) {
                continue;
            }
            
            // 构建当前的codec
            var tempIV = GetIV(code, encryptionService.uidSalt, encryptionService.ivSize);
            aes.IV = tempIV;
            // A candidate is taken as correct when the version document loads with it and the
            // current Hmac.
            Version document = SaveHelper.LoadDataLegacy<Version>(VersionDocPath, aes, encryptionService.Hmac);
            if (document != null) {
                return aes;
            }
        }

        return null;
    }

    private void UpdateDoc<T>(string path, SymmetricAlgorithm codec) {
        // If the main file is missing, its backup is not touched either.
        if (!File.Exists(path)) {
            return;
        }

        T doc = SaveHelper.LoadDataLegacy<T>(path, codec, encryptionService.Hmac);
        // A document that fails to load is left as it was, and the backup is still processed.
        if (doc != null) {
            Debug.LogFormat("Update doc with new encryption. path={0}", path);          
            SaveHelper.Save(doc, path, encryptionService, enumConverter);
        }
        
        // 备份文档的路径
        string backupPath = GetBackupPath(path);
        if (!File.Exists(backupPath)) {
            return;
        }

        // 读取备份文档
        T backDoc = SaveHelper.LoadDataLegacy<T>(backupPath, codec, encryptionService.Hmac);
        if (backDoc != null) {
            Debug.LogFormat("Update doc with new encryption. path={0}", backupPath);          
            SaveHelper.Save(backDoc, backupPath, encryptionService, enumConverter);
        }
    }
}

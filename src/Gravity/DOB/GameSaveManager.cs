/*
 * Upgrades a save by stepping through the known versions, oldest to newest. UpdateSave finds the
 * version that exactly matches the string and loads it. If that version is the newest, its Setup
 * runs straight away. Otherwise each later version's Update receives the one before it, and the
 * newest version's Setup installs the result.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Gravity.DOB
{
    public class GameSaveManager
    {
        List<IGameSave> versionList;

        public GameSaveManager()
        {
            versionList = new List<IGameSave>();
            // Order matters, because each Update accepts only the version just before it.
            versionList.Add(new Client.GameSaveV100());
            versionList.Add(new Client.GameSaveV101());
            versionList.Add(new Client.GameSaveV102());
            versionList.Add(new Client.GameSaveV103());
        }

        public bool UpdateSave(string versionString)
        {            
            IGameSave cached = versionList.Find(x => x.VersionString == versionString);
            if(cached == null)
            {
                // An unknown version string returns false before anything is loaded.
                return false;
            }

            cached.Load();
            if(cached == versionList.Last())
            {
                cached.Setup();
                return true;
            }

            IGameSave last = cached;
            IGameSave current = null;
            // Example: for 1.0.1 this index is 2, so V102.Update(V101) runs first and
            // V103.Update(V102) runs next.
            int currentIndex = versionList.IndexOf(cached) + 1;
            for(int i = currentIndex; i < versionList.Count; ++i)
            {
                current = versionList[i]; 
                bool result = current.Update(last);
                if(result == false)
                {
                    Debug.LogErrorFormat("Update save failed. from {0} to {1}", last.VersionString, current.VersionString);
                    // A failed step stops the chain before Setup, so the database service is not
                    // given any documents from this save.
                    return false;
                }
                Debug.LogFormat("Update save files. from {0} to {1}", last.VersionString, current.VersionString);
                last = current;
            }            
            current.Setup();
            return true;
        }
    }
}

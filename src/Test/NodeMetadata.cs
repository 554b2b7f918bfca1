/*
 * Turns a node description set in the inspector into JSON. The chosen MetadataType selects which
 * of the three data objects goes into a Metadata wrapper, and that wrapper is passed to
 * JsonExtension.ToJsonWithTypeName.
 */
using UnityEngine;

using Gravity;
using Newtonsoft.Json;

namespace Test
{
    public class NodeMetadata : MonoBehaviour, INodeMetadata
    {
        public enum MetadataType
        {
            Level,
            BossLevel,
            Fx,
        }

        [System.Serializable]
        public class LevelData
        {
            public int index;
        }

        [System.Serializable]
        public class BossLevelData
        {
            public int index;
            public int starNumber;
        }

        
        [System.Serializable]
        public class FxData
        {
            public string fxName;
            public int duration;
        }

        /// <summary>
        /// data is typed as object so that one wrapper class can carry any of the three payload
        /// classes, paired with the type field.
        /// </summary>
        public class Metadata
        {
            public MetadataType type;
            public object data;
        }

        public MetadataType type;
        public LevelData levelData;
        public BossLevelData bossLevelData;
        public FxData fxData;

        public string GetJson()
        {
            var metadata = new Metadata();
            metadata.type = type;
            // Only the payload that matches type is written; the other two fields are left out
            // even if they are filled in.
            switch(type) {
            case MetadataType.Level:
                metadata.data = levelData;
                break;
            case MetadataType.BossLevel:
                metadata.data = bossLevelData;
                break;
            case MetadataType.Fx:
                metadata.data = fxData;
                break;
            }

            return JsonExtension.ToJsonWithTypeName(metadata);
        }
    }
}
